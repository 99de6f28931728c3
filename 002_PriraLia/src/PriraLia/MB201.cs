/*
 * Parses one type 201 record from a byte buffer into public fields and writes it back in the same
 * layout. The constructor moves an index forward from momBodyStart through fixed-width ASCII
 * fields and one-byte flags. It then reads a UTF-8 message whose size comes from the
 * four-character length field just before it. toBytes puts the same field order inside an STX,
 * type, topic and length header and an ETX trailer. toLog, which ToString reuses, joins the fields
 * into one pipe-separated line.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace PriraLia
{
    public class MB201 : VelneNo.MomBase
    {
        public string user_def;
        public char fcode;
        public string order_no;
        public string branch_id;
        public string acno;
        public string sub_acno;
        public string seq_no;
        public string rtime;
        public char omkt;
        public string symbol;
        public char bscode;
        public char timeinforce;
        public char offset;
        public string tdate;
        public char price_flag;
        public string price;
        public string channel;
        public string qty_before;
        public string qty_after;
        public string err_code;
        public string err_length;
        public string err_msg;

        private readonly UInt16 LEN = 119;
        private readonly UInt16 DT = 201;

        /// <summary>
        /// Fields are read in wire order, and each width here must match the width toBytes writes,
        /// or parse and serialize stop agreeing. Every text field is trimmed, so the padding spaces
        /// are not kept in the fields.
        /// </summary>
        public MB201(byte[] src)
        {
            // LEN covers only the fixed part: 12+1+5+3+7+7+8+9+1+20+1+1+1+8+1+10+5+5+5+5+4 = 119
            // bytes before the message.
            this.dataType = DT;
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
            seq_no = ASCIIEncoder.GetString(src, index, 8).Trim();
            index += 8;
            rtime = ASCIIEncoder.GetString(src, index, 9).Trim();
            index += 9;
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
            price_flag = (char)src[index];
            index++;
            price = ASCIIEncoder.GetString(src, index, 10).Trim();
            index += 10;
            channel = ASCIIEncoder.GetString(src, index, 5).Trim();
            index += 5;
            qty_before = ASCIIEncoder.GetString(src, index, 5).Trim();
            index += 5;
            qty_after = ASCIIEncoder.GetString(src, index, 5).Trim();
            index += 5;
            err_code = ASCIIEncoder.GetString(src, index, 5).Trim();
            index += 5;
            err_length = ASCIIEncoder.GetString(src, index, 4).Trim();
            index += 4;
            // The message size is the decimal text of err_length. A blank or non-numeric value
            // makes Convert.ToInt32 throw, and the record is not built.
            int _len = Convert.ToInt32(err_length);
            err_msg = UTF8Encoder.GetString(src, index, _len).Trim();
            index += _len;

            // Length is replaced by the real body size, fixed part plus message. With err_length
            // "0012" it becomes 119 + 12 = 131, and toBytes puts this value in the header.
            this.length = (UInt16)(index - momBodyStart);
        }

        /// <summary>
        /// Fields come in wire order, led by the data type. Nothing is escaped, so a '|' inside a
        /// field reads as an extra separator.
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
            .Append(seq_no).Append('|')
            .Append(rtime).Append('|')
            .Append(omkt).Append('|')
            .Append(symbol).Append('|')
            .Append(bscode).Append('|')
            .Append(timeinforce).Append('|')
            .Append(offset).Append('|')
            .Append(tdate).Append('|')
            .Append(price_flag).Append('|')
            .Append(price).Append('|')
            .Append(channel).Append('|')
            .Append(qty_before).Append('|')
            .Append(qty_after).Append('|')
            .Append(err_code).Append('|')
            .Append(err_length).Append('|')
            .Append(err_msg);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

        /// <summary>
        /// Builds the whole frame in memory. PadRight adds spaces to short values but never
        /// shortens long ones, so a value longer than its width widens the frame and moves every
        /// field after it.
        /// </summary>
        public override byte[] toBytes()
        {
            var ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] bytes = null;
            try
            {
                bw.Write(STX);
                // The type here, and the length below, each go out as two bytes in the machine's
                // byte order, as BitConverter gives them.
                bw.Write(BitConverter.GetBytes(DT), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes("FReport.Sv"));
                // The 10-byte topic text is followed by zero bytes up to TOPIC_LEN. The single
                // zero byte after the loop is separate from that padding.
                for (int i = 10; i < TOPIC_LEN; i++)
                    bw.Write((byte)0x00);
                bw.Write((byte)0x00);
                bw.Write(BitConverter.GetBytes(this.length), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes((user_def).PadRight(12, ' ')));
                // BinaryWriter writes a char in its default UTF-8, so each flag takes one byte
                // only while it holds an ASCII value. A byte above 0x7F read into the flag would
                // come out as two bytes.
                bw.Write(fcode);
                bw.Write(ASCIIEncoder.GetBytes((order_no).PadRight(5, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((branch_id).PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((acno).PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((sub_acno).PadRight(7, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((seq_no).PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((rtime).PadRight(9, ' ')));
                bw.Write(omkt);
                bw.Write(ASCIIEncoder.GetBytes((symbol).PadRight(20, ' ')));
                bw.Write(bscode);
                bw.Write(timeinforce);
                bw.Write(offset);
                bw.Write(ASCIIEncoder.GetBytes((tdate).PadRight(8, ' ')));
                bw.Write(price_flag);
                bw.Write(ASCIIEncoder.GetBytes((price).PadRight(10, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((channel).PadRight(5, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((qty_before).PadRight(5, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((qty_after).PadRight(5, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((err_code).PadRight(5, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((err_length).PadRight(4, ' ')));
                int _len = Convert.ToInt32(err_length);
                // The message is padded to at least _len characters and then only its first _len
                // bytes are written. The field is therefore cut or space-filled to exactly the
                // size in err_length.
                bw.Write(UTF8Encoder.GetBytes((err_msg).PadRight(_len, ' ')), 0, _len);
                bw.Write(ETX);
                bytes = ms.ToArray();
            }
            finally
            {
                // ToArray has already copied the frame out, so closing the writer and stream here
                // does not lose the result.
                bw.Close();
                ms.Close();
                bw = null;
                ms = null;
            }
            return bytes;
        }

    }
}
