/*
 * Extracts the 16-bit reply code from a received byte buffer.
 */
using System;

namespace PriraLia
{
    public static class Utils
    {
        /// <summary>回覆電文的代碼 (本體第一欄)</summary>
        public static ushort get_code(byte[] src)
        {
            // Reads bytes 19 and 20 in host byte order.
            return BitConverter.ToUInt16(src, 19);
        }
    }
}
