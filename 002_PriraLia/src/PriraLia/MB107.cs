/*
 * Parses a received body tagged 107 into a header and a variable number of item records; it has no
 * toBytes. From momBodyStart it reads a code, a 2-char query type, 17 reserved chars and a row
 * count. It then reads Rows items, each a 2-char kind, 12-char id, one flag byte, 20-char exchange
 * and a length-prefixed UTF-8 ComID. toLog flattens the header and the items into one
 * pipe-separated line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// One row of an MB107 body; ComIDLength holds the byte count that came before ComID on the
    /// wire, not the length of the trimmed text.
    /// </summary>
    public class MB107item
    {
        public string Kind { get; set; }
        public string Id { get; set; }
        public char Foreign { get; set; }
        public string Exchange { get; set; }

        public int ComIDLength { get; set; }

        public string ComID { get; set; }
    }

    public class MB107 : MomBase
    {
        #region field         
        private readonly ushort LEN = 1;
        private readonly ushort DT = 107;
        public MB107item[] item;
        #endregion

        #region property
        public ushort Code { get; set; }
        public string QueryType { get; set; }
        public ushort Rows { get; set; }
        public string Temp { get; set; }
        #endregion
        #region construction
        public MB107(byte[] src)
        {
            dataType = DT;
            length = LEN;

            int index = momBodyStart;

            Code = BitConverter.ToUInt16(src, index);
            index += 2;

            // Trim() with no arguments strips whitespace but not NUL bytes.
            QueryType = ASCIIEncoder.GetString(src, index, 2).Trim();
            index += 2;

            Temp = ASCIIEncoder.GetString(src, index, 17).Trim();
            index += 17;
            
            Rows = BitConverter.ToUInt16(src, index);
            index += 2;

            // Rows comes straight from the buffer, so a zero gives an empty array and toLog prints
            // only the header fields.
            item = new MB107item[Rows];

            for (int i = 0; i < Rows; i++)
            {
                item[i] = new MB107item();
                item[i].Kind = ASCIIEncoder.GetString(src, index, 2).Trim();
                index += 2;
                item[i].Id = ASCIIEncoder.GetString(src, index, 12).Trim();
                index += 12;
                item[i].Foreign = (char)src[index];
                index += 1;                
                item[i].Exchange = ASCIIEncoder.GetString(src, index, 20).Trim();
                index += 20;
                
                // Each item is 37 fixed bytes plus this length. For example, a length of 10 moves
                // index 47 bytes past the start of the item, and the next item is found only
                // through that sum.
                item[i].ComIDLength = BitConverter.ToUInt16(src, index);
                
                int Length = Convert.ToInt32(item[i].ComIDLength);
                index += 2;
                item[i].ComID = UTF8Encoder.GetString(src, index, Length).Trim();
                index += Length;
            }
        }
        #endregion

        #region override methods
        public override string toLog()
        {
            StringBuilder log = new StringBuilder();
            log.Append(this.dataType).Append('|');
            log.Append(this.Code).Append('|');
            log.Append(this.Rows).Append('|');
            log.Append(this.QueryType).Append('|');
            log.Append(this.Temp).Append('|');
            for (int i = 0; i < Rows; i++)
            {
                log.Append(item[i].Kind).Append('|');
                log.Append(item[i].Id).Append('|');
                log.Append(item[i].Foreign).Append('|');
                log.Append(item[i].Exchange).Append('|');
                log.Append(item[i].ComIDLength).Append('|');
                log.Append(item[i].Exchange).Append('|');
                log.Append(item[i].ComID);
            }
            log.Remove(log.Length - 1, 1);
            return log.ToString();
        }

        public override string ToString()
        {
            return this.toLog();
        }
        #endregion
    }
}
