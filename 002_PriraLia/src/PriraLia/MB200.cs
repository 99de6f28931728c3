/*
 * Builds, parses and serializes a 144-byte order message: 57 bytes of user, address, credential
 * and type header, then an 87-byte order area. The byte[] constructor reads the same field order
 * that toBytes writes. Fields are trimmed of space padding on the way in and padded with spaces on
 * the way out, so a parsed instance can be written back. PlaintextToString renders only the
 * 87-byte order area as text. SetForSpeedyAlternative switches both type codes to 207 before
 * serializing, and toLog flattens every field into a '|'-separated line.
 */
using System;
using System.IO;
using System.Runtime;
using System.Text;
using VelneNo;

namespace PriraLia
{
    public class MB200 : MomBase
    {
        public ushort user_no; // 使用者的User_No
        public string source; // 封包通道識別ID
        public string id; // 使用者帳號
        public string cert_no; // 該交易所之認證字串

        /// <summary>
        /// Type code that toBytes writes into the body. It starts at 200, is replaced by the value
        /// read from a packet, and becomes 207 through SetForSpeedyAlternative, independently of
        /// the inherited dataType.
        /// </summary>
        public ushort dt = 200;
        /// <summary>
        /// 87 = 3+1+5+3+7+1+7+1+20+8+1+5+1+10+1+1+12, the widths of the order area. Despite
        /// readonly, the byte[] constructor may replace it with the packet's value.
        /// </summary>
        public readonly ushort plaintext_len = 87;					//the number of bytes from order_mod to user_def
        public byte[] ip = new byte[4];									// IP Address
        public string order_mod;								//3 bytes ORD
        public char fcode;										//char, 1 byte N:new order  C:cancel order
        public string order_no;									//5 bytes
        public string branch_id;								//3 bytes
        public string acno;										//7 bytes
        public char acno_flag;									//char, 1 byte
        public string sub_acno;									//7 bytes
        public char omkt;										//char, 1 byte
        public string symbol;									//20 bytes
        public string seq_no;									//8 bytes
        public char bscode;									//char, 1 byte B:buy  S:Sell
        public string qty;										//5 bytes
        public char price_flag;								//char, 1 byte
        public string price;									//10 bytes
        public char time_in_force;								//char, 1 byte
        public char offset;									//char, 1 byte
        public string user_def;									//12 bytes

        public string topic { get; set; }
        /// <summary>
        /// 144 = 57 header bytes (2+4+3+12+32+2+2) plus the 87-byte order area. This is the size
        /// toBytes produces when every string fits its width.
        /// </summary>
        private readonly ushort LEN = 144;
        private readonly ushort DT = 200;

        /// <summary>
        /// Leaves every string null. Before toBytes, a caller must set every string that toBytes
        /// pads without a null check, or PadRight throws NullReferenceException.
        /// </summary>
        public MB200()
        {
            topic = "FOrder.Sv";
            dataType = DT;
            length = LEN;
        }

        /// <summary>
        /// Reads the body from momBodyStart in the same order toBytes writes it, so src needs at
        /// least momBodyStart + 144 bytes. Trim() strips whitespace padding but not NUL bytes.
        /// </summary>
        public MB200(byte[] src)
        {
            topic = "FOrder.Sv";
            dataType = DT;
            length = LEN;

            int p = momBodyStart;
            user_no = BitConverter.ToUInt16(src, p); p += 2;

            ip[0] = src[p]; p++;
            ip[1] = src[p]; p++;
            ip[2] = src[p]; p++;
            ip[3] = src[p]; p++;
            source = ASCIIEncoder.GetString(src, p, 3).Trim(); p += 3;
            id = ASCIIEncoder.GetString(src, p, 12).Trim(); p += 12;
            cert_no = ASCIIEncoder.GetString(src, p, 32).Trim(); p += 32;
            // dt and plaintext_len come from the packet and replace the defaults 200 and 87.
            // dataType stays 200 even when the packet carries 207.
            dt = BitConverter.ToUInt16(src, p); p += 2;
            plaintext_len = BitConverter.ToUInt16(src, p); p += 2;
            order_mod = ASCIIEncoder.GetString(src, p, 3).Trim(); p += 3;

            // Single-byte fields are cast straight to char, so byte 0x4E reads as 'N'.
            fcode = (char)src[p]; p++;
            order_no = ASCIIEncoder.GetString(src, p, 5).Trim(); p += 5;

            branch_id = ASCIIEncoder.GetString(src, p, 3).Trim(); p += 3;
            acno = ASCIIEncoder.GetString(src, p, 7).Trim(); p += 7;
            acno_flag = (char)src[p]; p++;
            sub_acno = ASCIIEncoder.GetString(src, p, 7).Trim(); p += 7;
            omkt = (char)src[p]; p++;
            symbol = ASCIIEncoder.GetString(src, p, 20).Trim(); p += 20;
            seq_no = ASCIIEncoder.GetString(src, p, 8).Trim(); p += 8;
            bscode = (char)src[p]; p++;
            qty = ASCIIEncoder.GetString(src, p, 5).Trim(); p += 5;

            price_flag = (char)src[p]; p++;
            price = ASCIIEncoder.GetString(src, p, 10).Trim(); p += 10;

            time_in_force = (char)src[p]; p++;
            offset = (char)src[p]; p++;
            user_def = ASCIIEncoder.GetString(src, p, 12).Trim(); p += 12;
        }

        public override string toLog()
        {
            StringBuilder strMessage = new StringBuilder();
            // user_def is logged right after dataType, ahead of the header fields, and does not
            // appear again at the end.
            strMessage.Append(dataType).Append('|');
            strMessage.Append(user_def).Append('|');
            strMessage.Append(user_no).Append('|');
            strMessage.Append(ip[0]).Append('.').Append(ip[1]).Append('.').Append(ip[2]).Append('.').Append(ip[3]).Append('|');
            strMessage.Append(source).Append('|');
            strMessage.Append(id).Append('|');
            strMessage.Append(cert_no).Append('|');
            strMessage.Append(dt).Append('|');
            strMessage.Append(plaintext_len).Append('|');
            strMessage.Append(order_mod).Append('|');
            strMessage.Append(fcode).Append('|');
            strMessage.Append(order_no).Append('|');
            strMessage.Append(branch_id).Append('|');
            strMessage.Append(acno).Append('|');
            strMessage.Append(acno_flag).Append('|');
            strMessage.Append(sub_acno).Append('|');
            strMessage.Append(omkt).Append('|');
            strMessage.Append(symbol).Append('|');
            strMessage.Append(seq_no).Append('|');
            strMessage.Append(bscode).Append('|');
            strMessage.Append(qty).Append('|');
            strMessage.Append(price_flag).Append('|');
            strMessage.Append(price).Append('|');
            strMessage.Append(time_in_force).Append('|');
            strMessage.Append(offset);

            return strMessage.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }

        /// <summary>
        /// 實作byte[]的轉換功能
        /// </summary>
        public override byte[] toBytes()
        {
            // Writes only the message body, with no start or end markers and no topic, unlike
            // toBytes in the report messages. Strings are space-padded with PadRight, which never
            // truncates. A value longer than its width therefore lengthens the output and shifts
            // every later field.
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            byte[] result = null;

            try
            {
                // 建立封包
                /* 
                 * 1. user_no(2 bytes)
                 * 2. ip(4 bytes)
                 * 3. source(3 bytes)
                 * 4. id(12 bytes)
                 * 5. cert_no(32 bytes)
                 * 6. dt(2 bytes)
                 * 7. plaintext_len(2 bytes)
                 * 
                 * Plaintext area:
                 * 8. order_mod(3 bytes)
                 * 9. fcode(1 byte)
                 * 10. order_no(5 bytes)
                 * 11. branch_id(3 bytes)
                 * 12. acno(7 bytes)
                 * 13. acno_flag(1 byte)
                 * 14. sub_acno(7 bytes)
                 * 15. omkt(1 byte)
                 * 16. symbol(20 bytes)
                 * 17. seq_no(8 bytes)
                 * 18. bscode(1 byte)
                 * 19. qty(5 bytes)
                 * 20. price_flag(1 byte)
                 * 21. price(10 bytes)
                 * 22. time_in_force(1 byte)
                 * 23. offset(1 byte)
                 * 24. user_def(12 bytes)
                 */
                w.Write(BitConverter.GetBytes(user_no), 0, 2);						     // 1. user_no(2 bytes)
                // The ip array is written as-is, so it must hold exactly 4 bytes to keep the
                // 144-byte layout.
                w.Write(this.ip);									 // 2. ip(4 bytes)
                w.Write(ASCIIEncoder.GetBytes(source.PadRight(3, ' ')));			 // 3. source(3 bytes)
                w.Write(ASCIIEncoder.GetBytes(id.PadRight(12, ' ')));				 // 4. id(12 bytes)
                // A null cert_no becomes 32 spaces. source and id have no such check and must be
                // non-null.
                if (cert_no != null)
                    w.Write(ASCIIEncoder.GetBytes(cert_no.PadRight(32, ' ')));			 // 5. cert_no(32 bytes)    
                else
                    w.Write(ASCIIEncoder.GetBytes(new string(' ', 32)));

                // Writes dt, not dataType, at body offset 53 (2+4+3+12+32). Numbers use
                // BitConverter's host byte order, matching the constructor's reads.
                w.Write(BitConverter.GetBytes(dt), 0, 2);										//6. dt(2 bytes)
                w.Write(BitConverter.GetBytes(plaintext_len), 0, 2);                                // 7. plaintext_len(2 bytes)

                /* Plaintext area */
                w.Write(ASCIIEncoder.GetBytes(order_mod.PadRight(3, ' ')));			 //8. order_mod(3 bytes)
                // BinaryWriter.Write(char) uses the writer's default UTF-8 encoding. A char field
                // takes one byte only when the char is ASCII; any other char takes more bytes and
                // shifts the layout.
                w.Write(fcode);                                                                      //9. fcode(1 byte)
                // order_no and seq_no may be null and are then sent as blanks. Every other
                // order-area string is padded without a check.
                if (order_no != null)
                    w.Write(ASCIIEncoder.GetBytes(order_no.PadRight(5, ' ')));          //10. order_no(5 bytes)
                else
                    w.Write(ASCIIEncoder.GetBytes(new string(' ', 5)));                 //10-2. order_no(5 bytes) 因為主機command沒有g_glb.omode一定要上傳，如果g_glb.omode為null會發生StringNull Exeption
                w.Write(ASCIIEncoder.GetBytes(branch_id.PadRight(3, ' ')));		     //11. branch_id(3 bytes)
                w.Write(ASCIIEncoder.GetBytes(acno.PadRight(7, ' ')));				 //12. acno(7 bytes)
                w.Write(acno_flag);												     //13. acno_flag(1 byte)
                w.Write(ASCIIEncoder.GetBytes(sub_acno.PadRight(7, ' ')));			 //14. sub_acno(7 bytes)
                w.Write(omkt);													     //15. omkt(1 byte)
                w.Write(ASCIIEncoder.GetBytes(symbol.PadRight(20, ' ')));			 //16. symbol(20 bytes)
                if (seq_no != null)
                    w.Write(ASCIIEncoder.GetBytes(seq_no.PadRight(8, ' ')));            //17. seq_no(8 bytes)
                else
                    w.Write(ASCIIEncoder.GetBytes(new string(' ', 8)));	                //17-2. seq_no(8 bytes) 因為主機command沒有g_glb.seqnoc一定要上傳，如果g_glb.seqnoc為null會發生StringNull Exeption
                w.Write(bscode);													 //18. bscode(1 byte)
                w.Write(ASCIIEncoder.GetBytes(qty.PadRight(5, ' ')));				 //19. qty(5 bytes)
                w.Write(price_flag);												 //20. price_flag(1 byte)
                w.Write(ASCIIEncoder.GetBytes(price.PadRight(10, ' ')));                //21. price(10 bytes)

                w.Write(time_in_force);												 //22. time_in_force(1 byte)
                w.Write(offset);													 //23. offset(1 byte)
                w.Write(ASCIIEncoder.GetBytes(user_def.PadRight(12, ' ')));			 //24. user_def(12 bytes)

                // Taken before the finally block closes the stream. MemoryStream.ToArray returns a
                // copy, so the result stays usable after Close.
                result = m.ToArray();

            }
            finally
            {
                w.Close();
                m.Close();

                w = null;
                m = null;
            }

            return result;
        }

        /// <summary>
        /// Builds the 87-character order area as text, in toBytes' field order, and null order_no
        /// or seq_no become blanks. Unlike toBytes, this method right-aligns seq_no, qty and price
        /// with PadLeft: qty "12" becomes "   12" here but "12   " in toBytes.
        /// </summary>
        public string PlaintextToString()
        {
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            string result = null;

            try
            {
                w.Write(ASCIIEncoder.GetBytes(order_mod.PadRight(3, ' ')));
                w.Write(fcode);
                w.Write(ASCIIEncoder.GetBytes((order_no ?? "").PadRight(5, ' ')));
                w.Write(ASCIIEncoder.GetBytes(branch_id.PadRight(3, ' ')));
                w.Write(ASCIIEncoder.GetBytes(acno.PadRight(7, ' ')));
                w.Write(acno_flag);
                w.Write(ASCIIEncoder.GetBytes(sub_acno.PadRight(7, ' ')));
                w.Write(omkt);
                w.Write(ASCIIEncoder.GetBytes(symbol.PadRight(20, ' ')));
                w.Write(ASCIIEncoder.GetBytes((seq_no ?? "").PadLeft(8, ' ')));
                w.Write(bscode);
                w.Write(ASCIIEncoder.GetBytes(qty.PadLeft(5, ' ')));

                w.Write(price_flag);
                w.Write(ASCIIEncoder.GetBytes(price.PadLeft(10, ' ')));

                w.Write(time_in_force);
                w.Write(offset);
                w.Write(ASCIIEncoder.GetBytes(user_def.PadRight(12, ' ')));

                // Each written byte is decoded back as one ASCII character, so the string length
                // equals the byte count.
                result = ASCIIEncoder.GetString(m.ToArray());
            }
            finally
            {
                w.Close();
                m.Close();

                w = null;
                m = null;
            }

            return result;
        }

        /// <summary>
        /// 作為集中式下單的封包
        /// </summary>
        public void SetForSpeedyAlternative()
        {
            // Both codes change together: dataType for the inherited fields and dt for the value
            // toBytes writes at offset 53. Calling this more than once has the same result.
            dataType = 207;
            dt = 207;
        }
    }
}
