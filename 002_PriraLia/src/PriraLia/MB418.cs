/*
 * Carries a 14-byte request body of type 418: a two-byte UserNo and a 12-byte space-padded
 * UserDef. The parameterless constructor prepares an outgoing message with its topic, and toBytes
 * writes the two fields in order. The byte[] constructor reads them back from momBodyStart,
 * trimming the padding.
 */
using System;
using System.IO;
using System.Text;

namespace PriraLia
{
    public class MB418 : VelneNo.MomBase 
    {
        public string topic { get; set; }
        public ushort UserNo { get; set; }
        public string UserDef { get; set; }

        private readonly ushort LEN  = 13;
        private readonly ushort DT = 418;

        public MB418()
        {
            topic = "SFinancial.Sv";
            this.dataType = DT;
            this.length = LEN;
        }

        public MB418(byte[] src)
        {
            this.dataType = DT;
            this.length = LEN;

            int index = momBodyStart;
            this.UserNo = BitConverter.ToUInt16(src, index); index += 2;
            this.UserDef = ASCIIEncoder.GetString(src, index, 12).Trim(); index += 12;
        }
        public override string toLog()
        {
            StringBuilder slog = new StringBuilder();

            slog.Append(dataType).Append('|').Append(UserNo).Append('|').Append(UserDef);

            return slog.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }

        /// <summary>
        /// UserDef must be non-null before this call. UserNo's two bytes come out in the machine's
        /// byte order, the same order BitConverter.ToUInt16 expects when reading.
        /// </summary>
        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] bytes = null;
            try
            {

                bw.Write(BitConverter.GetBytes(UserNo), 0, 2);

                bw.Write(ASCIIEncoder.GetBytes(UserDef.PadRight(12, ' ')));

                bytes = ms.ToArray();
            }
            finally
            {
                bw.Close();
                ms.Close();
                bw = null;
                ms = null;
            }
            return bytes;
        }


    }
}
