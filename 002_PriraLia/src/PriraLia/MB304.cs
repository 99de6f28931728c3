/*
 * Builds the outgoing request of data type 304 for the "FutFinaCN.Sv" topic from its public
 * properties. toBytes serializes the request into fixed-width fields: a 2-byte User_no, one Qtype
 * character and ASCII text padded on the right with spaces. toLog gives a breakChar-separated view
 * for logging.
 */
using System;
using System.IO;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /*
     * 04.1 依查詢條件帳號，回傳充提記錄
     * 04.2 依查詢條件帳號，回傳損益(買賣平損資料)
     * 4.3 依查詢條件帳號，回傳手續費資料
     * 04.10 依查詢條件帳號，回傳充提及其它資訊(組資料種類：00 起迄日期、歷史資料：01 充提資料、05 其它資訊)
     */

    public class MB304 : MomBase
    {
        public string Topic  { get; set; }
        public ushort User_no { get; set; } //Length:2  short         19   保留欄
        public string Branch_code { get; set; } //Length:7 char[7]   21   分公司
        public string Account { get; set; } //Length:7 char[7]       28   帳號
        public char Qtype { get; set; } //Length:1 char               35   資料種類
        public string StartDate { get; set; } //Length:8 char[8]      36   起始日期
        public string EndDate { get; set; } //Length:8 char[8]        44   結束日期
        public string OrderNo { get; set; } //Length:6 char[6]        52   流水號
        public string User_def { get; set; } //Length:12 char[12]     58   使用者自訂欄位

        private readonly ushort LEN = 37;
        private readonly ushort DT = 304;
        /// <summary>
        /// Every string property is left null, so the caller must set all of them before toBytes,
        /// where PadRight on null throws NullReferenceException.
        /// </summary>
        public MB304()
        {
            Topic = "FutFinaCN.Sv";
            base.dataType = DT;
            base.length = LEN;
        }

        public override string toLog()
        {
            StringBuilder outString = new StringBuilder();
            outString.Append(User_no); outString.Append(breakChar);
            outString.Append(Branch_code); outString.Append(breakChar);
            outString.Append(Account); outString.Append(breakChar);
            outString.Append(dataType); outString.Append(breakChar);
            outString.Append(StartDate); outString.Append(breakChar);
            outString.Append(EndDate); outString.Append(breakChar);
            outString.Append(OrderNo); outString.Append(breakChar);
            outString.Append(User_def); 
            return outString.ToString();
        }
        public override string ToString()
        {
            return toLog();
        }
        /// <summary>
        /// The order and widths here define the wire layout. PadRight only pads, so a value longer
        /// than its width is written in full and pushes every later field along. Qtype goes through
        /// BinaryWriter.Write(char), which uses one byte for an ASCII character under the default
        /// UTF-8 encoding.
        /// </summary>
        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] result = null;
            try
            {
                // The (array, 0, 2) overload writes exactly the two bytes of User_no, in host byte
                // order.
                bw.Write(BitConverter.GetBytes(User_no), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes(Branch_code.PadRight(7, ' '))); 
                bw.Write(ASCIIEncoder.GetBytes(Account.PadRight(7, ' ')));
                bw.Write(Qtype);
                bw.Write(ASCIIEncoder.GetBytes(StartDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(EndDate.PadRight(8, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(OrderNo.PadRight(6, ' ')));
                bw.Write(ASCIIEncoder.GetBytes(User_def.PadRight(12, ' ')));
                // The array is taken before finally closes the writer and stream; if a write
                // throws, no result is returned.
                result = ms.ToArray();
            }
            finally
            {
                bw.Close();
                ms.Close();
            }
            return result;
        }
    }
}
