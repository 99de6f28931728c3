/*
 * Parses one type 202 record from a byte buffer into public fields and serializes it back. The
 * constructor advances an index from momBodyStart through fixed-width ASCII text and one-byte
 * flags, trimming each text field. There is no variable-length tail, so the body size is always
 * the 120 in LEN. toBytes writes the fields between an STX, type, topic and length header and an
 * ETX byte. toLog, used by ToString, joins them with '|'.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace PriraLia
{
    public class MB202 : VelneNo.MomBase
    {
        public string user_def;
        public char fcode;
        public string order_no;
        public string branch_id;
        public string acno;
        public string sub_acno;
        public string ord_seq_no;
        public string mtime;
        public string market_no;
        public char omkt;
        public string symbol;
        public char bscode;
        public char timeinforce;
        public char offset;
        public string tdate;
        public char cmbf;
        public string deal_price;
        public string qty_deal;
        public string qty_cum;
        public string qty_leave;

        /// <summary>
        /// This is the sum of the field widths: 12+1+5+3+7+7+8+9+10+1+20+1+1+1+8+1+10+5+5+5 = 120.
        /// Change it whenever a width changes.
        /// </summary>
        private readonly UInt16 LEN = 120;
        private readonly UInt16 DT = 202;

        /// <summary>
        /// The widths and order read here must equal those written in toBytes, so that a parsed
        /// record serializes back to the same layout.
        /// </summary>
        public MB202(byte[] src)
        {
            this.dataType = DT;
            // No field has a variable size, so length keeps the fixed 120 after parsing.
            this.length = LEN;

            int index = momBodyStart;
            user_def = ASCIIEncoder.GetString(src, index, 12).Trim();
            index += 12;
            fcode = (char)src[index];
            index++;
            order_no = ASCIIEncoder.GetString(src, index, 5).Trim();
            index += 5;
            branch_id = ASCIIEncoder.GetString(src, index, 3).Trim();
            index += 3;
            acno = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
            sub_acno = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
            ord_seq_no = ASCIIEncoder.GetString(src, index, 8).Trim();
            index += 8;
            mtime = ASCIIEncoder.GetString(src, index, 9).Trim();
            index += 9;
            market_no = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            omkt = (char)src[index];
            index++;
            symbol = ASCIIEncoder.GetString(src, index, 20).Trim();
            index += 20;
            bscode = (char)src[index];
            index++;
            timeinforce = (char)src[index];
            index++;
            offset = (char)src[index];
            index++;
            tdate = ASCIIEncoder.GetString(src, index, 8).Trim();
            index += 8;
            cmbf = (char)src[index];
            index++;
            deal_price = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            qty_deal = ASCIIEncoder.GetString(src, index, 5).Trim();
            index += 5;
            qty_cum = ASCIIEncoder.GetString(src, index, 5).Trim();
            index += 5;
            qty_leave = ASCIIEncoder.GetString(src, index, 5).Trim();
            index += 5;
        }

        /// <summary>
        /// Data type first, then every field in wire order, separated by '|' with no escaping.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.dataType).Append('|')
            .Append(user_def).Append('|')
            .Append(fcode).Append('|')
            .Append(order_no).Append('|')
            .Append(branch_id).Append('|')
            .Append(acno).Append('|')
            .Append(sub_acno).Append('|')
            .Append(ord_seq_no).Append('|')
            .Append(mtime).Append('|')
            .Append(market_no).Append('|')
            .Append(omkt).Append('|')
            .Append(symbol).Append('|')
            .Append(bscode).Append('|')
            .Append(timeinforce).Append('|')
            .Append(offset).Append('|')
            .Append(tdate).Append('|')
            .Append(cmbf).Append('|')
            .Append(deal_price).Append('|')
            .Append(qty_deal).Append('|')
            .Append(qty_cum).Append('|')
            .Append(qty_leave);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

        /// <summary>
        /// Frame layout is STX, two-byte type, topic padded to TOPIC_LEN, one zero byte, two-byte
        /// length, the 120-byte body, then ETX.
        /// </summary>
        public override byte[] toBytes()
        {
            var ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] bytes = null;
            try
            {
                bw.Write(STX);
                bw.Write(BitConverter.GetBytes(DT), 0, 2);
                // The 10 topic characters plus zero bytes from index 10 up to TOPIC_LEN fill the
                // topic slot to a fixed size.
                bw.Write(ASCIIEncoder.GetBytes("FReport.Sv"));
                for (int i = 10; i < TOPIC_LEN; i++)
                    bw.Write((byte)0x00);
                bw.Write((byte)0x00);
                // The length comes from the field, not from LEN, so a changed length would be
                // written as is.
                bw.Write(BitConverter.GetBytes(this.length), 0, 2);
                // Short values are right-padded with spaces, and long ones are written whole. Any
                // value over its width shifts every later field.
                bw.Write(ASCIIEncoder.GetBytes((user_def).PadRight(12, ' ')));
                // One-character flags pass through BinaryWriter's UTF-8 char encoding and take one
                // byte only for ASCII values.
                bw.Write(fcode);
                bw.Write(ASCIIEncoder.GetBytes((order_no).PadRight(5, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((branch_id).PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((acno).PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((sub_acno).PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((ord_seq_no).PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((mtime).PadRight(9, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((market_no).PadRight(10, ' ')));
                bw.Write(omkt);
                bw.Write(ASCIIEncoder.GetBytes((symbol).PadRight(20, ' ')));
                bw.Write(bscode);
                bw.Write(timeinforce);
                bw.Write(offset);
                bw.Write(ASCIIEncoder.GetBytes((tdate).PadRight(8, ' ')));
                bw.Write(cmbf);
                bw.Write(ASCIIEncoder.GetBytes((deal_price).PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((qty_deal).PadRight(5, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((qty_cum).PadRight(5, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((qty_leave).PadRight(5, ' ')));

                bw.Write(ETX);
                bytes = ms.ToArray();
            }
            finally
            {
                // The bytes were copied by ToArray before these closes run, so the returned array
                // stays valid.
                bw.Close();
                ms.Close();
                bw = null;
                ms = null;
            }
            return bytes;
        }

    }
}
