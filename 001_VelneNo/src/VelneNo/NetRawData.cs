/*
 * Declares two plain data holders: NetRawData pairs a byte buffer with a length, and PackageRec
 * carries a DT code, a body length and the body bytes.
 */
using System;

namespace VelneNo
{
    #region NetRawData
    public struct NetRawData
    {
        /// <summary>
        /// Length属性
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// data属性
        /// </summary>
        public byte[] data { get; set; }
    }

    public class PackageRec
    {
        public UInt16 DT { get; set; }
        public UInt16 BodyLen { get; set; }
        public byte[] Body { get; set; }

        ~PackageRec()
        {
            Body = null;
        }
    }


    #endregion


 }
