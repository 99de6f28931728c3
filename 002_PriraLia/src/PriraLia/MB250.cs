/*
 * Carries a type 250 record for the "CA.Sv" topic. It holds a user number, a four-byte address, a
 * source, an id, a certificate number, a two-byte dt value, and plaintext and signature strings
 * that each have a length prefix. The byte constructor reads these from momBodyStart. toBytes
 * recomputes both prefixes and the body length from the current strings before writing, so callers
 * only set the text. The output has no STX, header or ETX.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace PriraLia
{
    public class MB250 : VelneNo.MomBase
    {
        public string topic;

        public ushort user_no;

        public string source;

        public string id;

        public string cert_no;

        public ushort plaintext_len;

        public string plaintext;

        public ushort signature_len;

        public string signature;
        
        private readonly UInt16 DT = 250;

        public byte[] ip = new byte[4];
        /// <summary>
        /// dt is separate from dataType. It starts at 200 and is overwritten by the parsed value.
        /// </summary>
        public UInt16 dt = 200;
        public MB250()
        {
            topic = "CA.Sv";
            this.dataType = DT;
            this.length = 0;
        }

        public MB250(byte[] src)
        {
            topic = "CA.Sv";
            this.dataType = DT;
            this.length = 0;

            int index = momBodyStart;

            // Two-byte values here and in toBytes follow BitConverter's machine byte order.
            user_no = BitConverter.ToUInt16(src, index);
            index += 2;

            // The four address bytes are stored raw; toLog prints them in dotted form.
            ip[0] = src[index];
            index++;
            ip[1] = src[index];
            index++;
            ip[2] = src[index];
            index++;
            ip[3] = src[index];
            index++;
            source = ASCIIEncoder.GetString(src, index, 3).Trim();
            index += 3;
            id = ASCIIEncoder.GetString(src, index, 12).Trim();
            index += 12;
            cert_no = ASCIIEncoder.GetString(src, index, 32).Trim();
            index += 32;
            dt = BitConverter.ToUInt16(src,index);
            index += 2;
            // Each two-byte prefix is the byte count of the text after it, and the index skips
            // exactly that many bytes before the next prefix.
            plaintext_len = BitConverter.ToUInt16(src, index);
            index += 2;
            plaintext = ASCIIEncoder.GetString(src, index, plaintext_len).Trim();
            index += plaintext_len;
            signature_len = BitConverter.ToUInt16(src, index);
            index += 2;
            signature = ASCIIEncoder.GetString(src, index, signature_len).Trim();
            index += signature_len;

            // Here length is the end offset in src counted from 0, so it includes the bytes before
            // momBodyStart.
            this.length = (UInt16)index;
        }

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.dataType).Append('|')
            .Append(user_no).Append('|')
            .Append(ip[0]).Append('.')
            .Append(ip[1]).Append('.')
            .Append(ip[2]).Append('.')
            .Append(ip[3]).Append('|')
            .Append(source).Append('|')
            .Append(id).Append('|')
            .Append(cert_no).Append('|')
            .Append(dt).Append('|')
            .Append(plaintext_len).Append('|')
            .Append(plaintext).Append('|')
            .Append(signature_len).Append('|')
            .Append(signature);
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

        public override byte[] toBytes()
        {
            var ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] bytes = null;
            try
            {
                byte[] bPlaintext = ASCIIEncoder.GetBytes(plaintext);
                this.plaintext_len = (ushort)bPlaintext.Length;
                byte[] bSignature = ASCIIEncoder.GetBytes(signature);
                this.signature_len = (ushort)bSignature.Length;
                // The fixed part is 2+4+3+12+32+2+2+2 = 59 bytes. With 20 plaintext bytes and 344
                // signature bytes, length is 59 + 20 + 344 = 423.
                this.length = (UInt16)(2 + 4 + 3 + 12 + 32 + 2 + 2 + this.plaintext_len + 2 + this.signature_len);
                
                bw.Write(BitConverter.GetBytes(user_no), 0, 2);
                bw.Write(ip);
                bw.Write(ASCIIEncoder.GetBytes((source).PadRight(3, ' ')));
                bw.Write(ASCIIEncoder.GetBytes((id).PadRight(12, ' ')));
                // A null cert_no is written as 32 spaces. source and id have no such check, so a
                // null there makes PadRight throw.
                if(cert_no==null)
                    bw.Write(ASCIIEncoder.GetBytes(new string(' ',32)));
                else
                    bw.Write(ASCIIEncoder.GetBytes((cert_no).PadRight(32,' ')));
                
                bw.Write(BitConverter.GetBytes(dt), 0, 2);
                bw.Write(BitConverter.GetBytes(plaintext_len), 0, 2);
                bw.Write(bPlaintext);
                bw.Write(BitConverter.GetBytes(signature_len), 0, 2);
                bw.Write(bSignature);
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
