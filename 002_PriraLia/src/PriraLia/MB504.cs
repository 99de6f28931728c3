/*
 * Parses an incoming type-504 body into an on/off flag and four trimmed account text fields, and
 * prints them pipe-joined. The body is 22 bytes read from momBodyStart: 1, 3, 7, 4 and 7.
 */
using System;
using System.Linq;
using System.Text;

namespace PriraLia
{
    public class MB504 : VelneNo.MomBase
    {
        private readonly ushort LEN = 1;
        private readonly ushort DT = 504;


        public MB504(byte[] src)
        {
            this.dataType = DT;
            // The constructor never changes length, so it stays at LEN, 1.
            this.length = LEN;

            int pt = momBodyStart;
                    
            // Only a zero byte gives '0'; any other byte value gives '1'.
            this.on_off = ((src[pt] == ((byte)0)) ? '0' : '1'); pt++;
            this.broker_id = ASCIIEncoder.GetString(src, pt, 3).Trim(); pt += 3;
            this.account = ASCIIEncoder.GetString(src, pt, 7).Trim(); pt += 7;
            this.Department = ASCIIEncoder.GetString(src, pt, 4).Trim(); pt += 4;
            this.SubAcc = ASCIIEncoder.GetString(src, pt, 7).Trim(); pt += 7;
        }

        public char on_off;
        public string broker_id;
        public string account;
        public string Department;
        public string SubAcc;
  

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(dataType).Append('|');
            sb.Append(on_off).Append('|');
            sb.Append(broker_id).Append('|');
            sb.Append(account).Append('|');
            sb.Append(Department).Append('|');
            sb.Append(SubAcc);
            return sb.ToString(); 
        }

        public override string ToString()
        {
            return (this.toLog()); 
        }
    }
}
