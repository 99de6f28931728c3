/*
 * Builds a manual price change request that is signed and sent as a binary message. The caller
 * fills the properties, and toBytes writes a login header, the type code, a fixed-width plaintext
 * block and a 25-space filler. After these it writes two length-prefixed blocks: the Base64 of the
 * plaintext block and SignedData. PlaintextToString and PlaintextBase64ToString rebuild the same
 * plaintext byte sequence that toBytes embeds. toLog and ToString give a pipe-separated line of
 * the fields. Every string field except CertNo must be non-null before toBytes runs, or PadRight
 * throws.
 */
using System;
using System.Data;
using System.IO;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// 手動改價申請
    /// </summary>
    public class MB226 : VelneNo.MomBase
    {
        /// <summary>
        /// Topic always returns this fixed string and cannot be changed per instance.
        /// </summary>
        private const string _topic = "FModify.Sv";
        public string Topic
        {
            get { return _topic; }
        }
        ///<summary>交談者代號,每條通訊線路對主機都有一個獨立的使用者代號,
        ///值域為1~256
        ///1~8為餘額追繳通知線路
        ///255~256為開平倉成交回報線路
        ///</summary>
        public UInt16 UserNo { get; set; }
        /// <summary>
        /// 登入源,EQ(Equity),FU(Futures),CM(Commodity)
        /// </summary>
        public string Source { get; set; }
        /// <summary>
        /// 登入帳號,身份證字號
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// 使用者憑證
        /// </summary>
        public string CertNo { get; set; }
        /// <summary>
        /// Starts as a 4-byte array of zeros. toBytes writes the whole array unchanged, and toLog
        /// reads exactly indexes 0 to 3, so the array should stay four bytes long.
        /// </summary>
        public byte[] IP
        {
            get;
            set;
        }= new byte[4];

        /// <summary>
        /// 使用者自訂欄位
        /// </summary>
        public string Userdef { get; set; }
        /// <summary>
        /// 營業員帳號, API 填入 營業員帳號 即可
        /// </summary>
        public string Branch_id { get; set; }
        /// <summary>
        /// 帳號
        /// </summary>
        public string Acno { get; set; }
        /// <summary>
        /// 欲套利商品
        /// </summary>
        public string CommID { get; set; }
        /// <summary>
        /// 交割年月
        /// </summary>
        public string ComYM1 { get; set; }
        /// <summary>
        /// 買賣權
        /// </summary>
        public char CP { get; set; }
        /// <summary>
        /// 履約價
        /// </summary>
        public string StrikePrice1 { get; set; }
        /// <summary>
        /// 買賣別
        /// </summary>
        public char BS { get; set; }
        /// <summary>
        /// 欲套利商品
        /// </summary>
        public string CommID2 { get; set; }
        /// <summary>
        /// 交割年月
        /// </summary>
        public string ComYM2 { get; set; }
        /// <summary>
        /// 買賣權
        /// </summary>
        public char CP2 { get; set; }
        /// <summary>
        /// 履約價
        /// </summary>
        public string StrikePrice2 { get; set; }
        /// <summary>
        /// 買賣別
        /// </summary>
        public char BS2 { get; set; }
        /// <summary>
        /// 申請數量
        /// </summary>
        public string ApplyQty { get; set; }
        /// <summary>
        /// 是否為電子憑證註冊註銷 "Y" or "N"
        /// </summary>
        public char CAFlag { get; set; }

        ///<summary>客戶帳號明文長度= 71 </summary> 
        public readonly UInt16 PlainTextLen = 71;

        /// <summary>
        /// 訊息明文Base64長度
        /// </summary>
        public int PlantxtBase64Len { get; set; }

        /// <summary>
        /// 訊息明文Base64
        /// </summary>
        public string PlantxtBase64 { get; set; }

        /// <summary>
        /// 憑證簽章值長度
        /// </summary>
        public int SignedDataLen { get; set; }

        /// <summary>
        /// 憑證簽章值
        /// </summary>
        public string SignedData { get; set; }

        private readonly UInt16 LEN = 1;

        readonly UInt16 DT = 226;

        public MB226()
        {
            this.dataType = DT;
            this.length = LEN;
        }

        /// <summary>
        /// Convert Object to Array byte
        /// </summary>
        public override byte[] toBytes()
        {
            // The Base64 text and the signature bytes are produced before the stream opens so that
            // their lengths are known when the length prefixes are written. Both lengths are cast
            // through UInt16, so a length above 65535 wraps.
            byte[] plantxtBase64Arr = ASCIIEncoder.GetBytes(PlaintextBase64ToString());
            PlantxtBase64Len = (UInt16)plantxtBase64Arr.Length;
            byte[] signedDataArr = ASCIIEncoder.GetBytes(SignedData);
            SignedDataLen = (UInt16)signedDataArr.Length;
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter streamWriter = new BinaryWriter(memoryStream);
            byte[] commBytes = null;
            try
            {
                // UserNo takes 2 bytes in the machine's byte order.
                streamWriter.Write(BitConverter.GetBytes(UserNo), 0, 2);
                streamWriter.Write(IP);
                // PadRight and PadLeft only widen a value and never cut it. A value longer than
                // its width enlarges that field and shifts every byte after it.
                streamWriter.Write(ASCIIEncoder.GetBytes(Source.PadRight(3, ' ')));
                streamWriter.Write(ASCIIEncoder.GetBytes(ID.PadRight(12, ' ')));
                // A null CertNo becomes 50 spaces. This is the only null check, so any other null
                // string field throws here.
                if (CertNo == null)
                    streamWriter.Write(ASCIIEncoder.GetBytes(new string(' ', 50)));
                else
                    streamWriter.Write(ASCIIEncoder.GetBytes(CertNo.PadRight(50, ' ')));

                // The type code and PlainTextLen are written as 2-byte integers. The plaintext
                // fields follow in the same order that the two Plaintext methods use.
                streamWriter.Write(BitConverter.GetBytes(DT), 0, 2);
                streamWriter.Write(BitConverter.GetBytes(PlainTextLen), 0, 2);
                streamWriter.Write(ASCIIEncoder.GetBytes(Userdef.PadRight(12, ' ')));
                streamWriter.Write(ASCIIEncoder.GetBytes(Branch_id.PadRight(7, ' ')));
                streamWriter.Write(ASCIIEncoder.GetBytes(Acno.PadRight(7, ' ')));
                streamWriter.Write(ASCIIEncoder.GetBytes(CommID.ToString().PadRight(10, ' ')));
                streamWriter.Write(ASCIIEncoder.GetBytes(ComYM1.PadRight(6, ' ')));
                // BinaryWriter writes a char through its text encoding, which is one byte for an
                // ASCII character.
                streamWriter.Write(CP);
                // Strike prices are left-padded with zeros, so "1500" becomes "0000000001500"
                // (nine zeros followed by the four digits).
                streamWriter.Write(ASCIIEncoder.GetBytes(StrikePrice1.PadLeft(13, '0')));
                streamWriter.Write(BS);
                streamWriter.Write(ASCIIEncoder.GetBytes(CommID2.ToString().PadRight(10, ' ')));
                streamWriter.Write(ASCIIEncoder.GetBytes(ComYM2.PadRight(6, ' ')));
                streamWriter.Write(CP2);
                streamWriter.Write(ASCIIEncoder.GetBytes(StrikePrice2.PadLeft(13, '0')));
                streamWriter.Write(BS2);
                // ApplyQty is right-aligned with spaces, so "3" becomes four spaces followed by 3.
                streamWriter.Write(ASCIIEncoder.GetBytes(ApplyQty.ToString().PadLeft(5, ' ')));
                streamWriter.Write(CAFlag);
                // A 25-space filler separates CAFlag from the length-prefixed blocks.
                streamWriter.Write(ASCIIEncoder.GetBytes("".PadRight(25, ' ')));
                // The length is written as decimal text padded on the right to 4 characters, so
                // 112 becomes "112 ". A length of 10000 or more takes five characters.
                streamWriter.Write(ASCIIEncoder.GetBytes(PlantxtBase64Len.ToString().PadRight(4, ' ')));
                streamWriter.Write(plantxtBase64Arr);
                streamWriter.Write(ASCIIEncoder.GetBytes(SignedDataLen.ToString().PadRight(4, ' ')));
                streamWriter.Write(signedDataArr);
                // The bytes are copied out before the finally block closes the writer and the
                // stream.
                commBytes = memoryStream.ToArray();
            }
            finally
            {
                streamWriter.Close();
                memoryStream.Close();
            }

            return commBytes;
        }

        /// <summary>
        /// 記錄Log所用的字串
        /// </summary>
        /// <returns>記錄用的字串</returns>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.dataType).Append('|');
            sb.Append(this.UserNo).Append('|');
            // The four IP bytes are shown as a dotted quad, so the default array logs as 0.0.0.0.
            sb.Append(IP[0]).Append('.').Append(IP[1]).Append('.').Append(IP[2]).Append('.').Append(IP[3]).Append('|');
            sb.Append(this.Source).Append('|');
            sb.Append(this.ID).Append('|');
            sb.Append(this.CertNo).Append('|');
            // dataType appears a second time to mirror where the type code sits on the wire.
            // Unlike the reply classes, the trailing '|' is kept.
            sb.Append(this.dataType).Append('|');
            sb.Append(this.PlainTextLen).Append('|');
            sb.Append(this.Branch_id).Append('|');
            sb.Append(this.Acno).Append('|');
            sb.Append(this.CommID).Append('|');
            sb.Append(this.ComYM1).Append('|');
            sb.Append(this.CP).Append('|');
            sb.Append(this.StrikePrice1).Append('|');
            sb.Append(this.BS).Append('|');
            sb.Append(this.CommID2).Append('|');
            sb.Append(this.ComYM2).Append('|');
            sb.Append(this.CP2).Append('|');
            sb.Append(this.StrikePrice2).Append('|');
            sb.Append(this.BS2).Append('|');
            sb.Append(this.ApplyQty).Append('|');
            sb.Append(this.CAFlag).Append('|');
            sb.Append(this.PlantxtBase64).Append('|');
            sb.Append(this.SignedData).Append('|');
            return sb.ToString();
        }

        public override string ToString()
        {
            return toLog();
        }

        /// <summary>
        /// Writes the same plaintext field sequence as toBytes and PlaintextBase64ToString, then
        /// returns it decoded as ASCII text instead of Base64.
        /// </summary>
        public string PlaintextToString()
        {
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter streamWriter = new BinaryWriter(memoryStream);
            try
            {
                streamWriter.Write(ASCIIEncoder.GetBytes(Branch_id.PadRight(7, ' ')));
                streamWriter.Write(ASCIIEncoder.GetBytes(Acno.PadRight(7, ' ')));
                streamWriter.Write(ASCIIEncoder.GetBytes(CommID.ToString().PadRight(10, ' ')));
                streamWriter.Write(ASCIIEncoder.GetBytes(ComYM1.PadRight(6, ' ')));
                streamWriter.Write(CP);
                streamWriter.Write(ASCIIEncoder.GetBytes(StrikePrice1.PadLeft(13, '0')));
                streamWriter.Write(BS);
                streamWriter.Write(ASCIIEncoder.GetBytes(CommID2.ToString().PadRight(10, ' ')));
                streamWriter.Write(ASCIIEncoder.GetBytes(ComYM2.PadRight(6, ' ')));
                streamWriter.Write(CP2);
                streamWriter.Write(ASCIIEncoder.GetBytes(StrikePrice2.PadLeft(13, '0')));
                streamWriter.Write(BS2);
                streamWriter.Write(ASCIIEncoder.GetBytes(ApplyQty.ToString().PadLeft(5, ' ')));
                streamWriter.Write(CAFlag);
                return ASCIIEncoder.GetString(memoryStream.ToArray());
            }
            finally
            {
                streamWriter.Close();
                memoryStream.Close();
            }
        }

        /// <summary>
        /// With every field at its nominal width the block is 82 bytes, which Base64-encodes to 112
        /// characters. toBytes sends this string and writes its length in front of it.
        /// </summary>
        public string PlaintextBase64ToString()
        {
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter streamWriter = new BinaryWriter(memoryStream);
            try
            {
                streamWriter.Write(ASCIIEncoder.GetBytes(Branch_id.PadRight(7, ' ')));
                streamWriter.Write(ASCIIEncoder.GetBytes(Acno.PadRight(7, ' ')));
                streamWriter.Write(ASCIIEncoder.GetBytes(CommID.ToString().PadRight(10, ' ')));
                streamWriter.Write(ASCIIEncoder.GetBytes(ComYM1.PadRight(6, ' ')));
                streamWriter.Write(CP);
                streamWriter.Write(ASCIIEncoder.GetBytes(StrikePrice1.PadLeft(13, '0')));
                streamWriter.Write(BS);
                streamWriter.Write(ASCIIEncoder.GetBytes(CommID2.ToString().PadRight(10, ' ')));
                streamWriter.Write(ASCIIEncoder.GetBytes(ComYM2.PadRight(6, ' ')));
                streamWriter.Write(CP2);
                streamWriter.Write(ASCIIEncoder.GetBytes(StrikePrice2.PadLeft(13, '0')));
                streamWriter.Write(BS2);
                streamWriter.Write(ASCIIEncoder.GetBytes(ApplyQty.ToString().PadLeft(5, ' ')));
                streamWriter.Write(CAFlag);
                return Convert.ToBase64String(memoryStream.ToArray());
            }
            finally
            {
                streamWriter.Close();
                memoryStream.Close();
            }
        }

    }
}
