/*
 * Parses a type 204 notice: an on/off byte, a 3-character broker id and a 7-character account.
 * Only parsing and logging are defined for it here.
 */
using System;
using System.Linq;
using System.Text;

namespace PriraLia
{
    public class MB204 : VelneNo.MomBase
    {
        public Char on_off;

        public string broker_id;

        public string account;
        
        private readonly UInt16 LEN = 1;
        private readonly UInt16 DT = 204;
        
        public MB204(byte[] src)
        {
            this.dataType = DT;
            this.length = LEN;

            int index = momBodyStart;
            // A zero byte becomes '0' and any other byte becomes '1', so on_off only ever holds
            // those two characters.
            if(src[index]==(byte)0x00)
            {
                on_off = '0';
            }
            else
            {
                on_off = '1';
            }
            
            index++;
            broker_id = ASCIIEncoder.GetString(src, index, 3).Trim();
            index += 3;
            account = ASCIIEncoder.GetString(src, index, 7).Trim();
            index += 7;
        }

        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            // Unlike the other records, this line ends with a '|' after account.
            sb.Append(this.dataType).Append('|')
            .Append(on_off).Append('|')
            .Append(broker_id).Append('|')
            .Append(account).Append('|');
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }
    }
}
