/*
 * Decodes reply type 322. It reads a 20-byte header (Code, Rows, TotalCount, nowCount,
 * 12-character UserDef) at momBodyStart, followed by Rows records of 92 bytes parsed into
 * MB322item objects. Unlike MB320, quantities and prices are parsed to int and decimal while
 * reading, so one malformed number aborts the whole constructor. toLog joins everything with '|';
 * toBytes is unsupported.
 */
using VelneNo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// F_Account_Position 查詢交易人遠端詢價部位
    /// 
    ///UINT16   Code;	/* 回應代碼 */
    ///UINT16   Rows;	/* 項目數 */
    ///UINT16   TotalCount; /*總筆數 */
    ///UINT16   nowCount;     /* 次數 */
    ///BYTE   User_def[12]; /* 使用者自訂資料 */
    ///max 730
    ///	BYTE BrokerId[4];
    ///	BYTE Account[7];
    ///	BYTE SubAccount[7];
    ///	BYTE ComID[20];
    ///	BYTE Qty[5];
    ///	BYTE BS[1];
    ///	BYTE Currency[3];
    ///	BYTE ComType[1];
    ///	BYTE DealPrice[10];
    ///	BYTE PRTLOS[14];
    ///	BYTE MPrice[10];
    ///	BYTE MPrice2[10];
    ///	BYTE BrokerId[4];
    ///	BYTE Account[7];
    ///	BYTE SubAccount[7];
    ///	BYTE ComID[20];
    ///	BYTE Qty[5];
    ///	BYTE BS[1];
    ///	BYTE Currency[3];
    ///	BYTE ComType[1];
    ///	BYTE DealPrice[10];
    ///	BYTE PRTLOS[14];
    ///	BYTE MPrice[10];
    ///	BYTE MPrice2[10];
    /// </summary>
    /// 

    public class MB322item
    {
        public string BrokerId;
        public string Account;
        public string SubAccount;
        public string ComID;
        /// <summary>
        /// Qty and the four decimals are parsed during construction; BS and ComType are single raw
        /// bytes cast to char.
        /// </summary>
        public int Qty;
        public char BS;
        public string Currency;
        public char ComType;
        public decimal DealPrice;
        public decimal PRTLOS;
        public decimal MPrice;
        public decimal MPrice2;

        public MB322item()
        {
        }
    }
    public class MB322 : MomBase
    {
        //訊息傳回結果
        public UInt16 Code;
        //項目數
        public UInt16 Rows;
        //總筆數
        public UInt16 TotalCount;
        //次數
        public UInt16 nowCount;
        //UserDef
        public string UserDef;
        /// <summary>
        /// Holds exactly Rows entries; TotalCount and nowCount are only stored and logged, never
        /// used to size or index it.
        /// </summary>
        public MB322item[] item;

        //---------------------------------
        private readonly ushort LEN = 1;
        private readonly ushort DT = 322;

        public MB322(byte[] src) : base()
        {
            dataType = DT;
            length = LEN;
            int offset = momBodyStart;
            // Header: four UInt16 values in machine byte order, then 12 bytes of UserDef, 20 bytes
            // in all.
            Code = BitConverter.ToUInt16(src, offset);
            offset += 2;
            Rows = BitConverter.ToUInt16(src, offset);
            offset += 2;
            TotalCount = BitConverter.ToUInt16(src, offset);
            offset += 2;
            nowCount = BitConverter.ToUInt16(src, offset);
            offset += 2;
            UserDef = ASCIIEncoder.GetString(src, offset, 12).Trim();
            offset += 12;
            // Record x starts at momBodyStart + 20 + 92·x, since 4+7+7+20+5+1+3+1+10+14+10+10 = 92
            // bytes.
            item = new MB322item[Rows];
            for (int x =0;x< Rows; x++)
            {
                item[x] = new MB322item();
                item[x].BrokerId = ASCIIEncoder.GetString(src, offset,4).Trim();
                offset += 4;
                item[x].Account = ASCIIEncoder.GetString(src, offset, 7).Trim();
                offset += 7;
                item[x].SubAccount = ASCIIEncoder.GetString(src, offset, 7).Trim();
                offset += 7;
                item[x].ComID = ASCIIEncoder.GetString(src, offset, 20).Trim();
                offset += 20;
                // int.Parse throws FormatException on a blank or non-numeric field; five spaces
                // trim to "" and fail.
                item[x].Qty = int.Parse(ASCIIEncoder.GetString(src, offset, 5).Trim());
                offset += 5;
                // The byte is cast straight to char, so values above 127 become the matching
                // Latin-1 code points rather than being decoded.
                item[x].BS = (char)src[offset];
                offset++;
                item[x].Currency = ASCIIEncoder.GetString(src, offset, 3).Trim();
                offset += 3;
                item[x].ComType = (char)src[offset];
                offset++;
                // decimal.Parse uses the current culture's number format, so text like "12.50"
                // parses as intended only where the thread culture uses '.' as the decimal
                // separator.
                item[x].DealPrice = decimal.Parse(ASCIIEncoder.GetString(src, offset, 10).Trim());
                offset += 10;
                item[x].PRTLOS = decimal.Parse(ASCIIEncoder.GetString(src, offset, 14).Trim());
                offset += 14;
                item[x].MPrice = decimal.Parse(ASCIIEncoder.GetString(src, offset, 10).Trim());
                offset += 10;
                item[x].MPrice2 = decimal.Parse(ASCIIEncoder.GetString(src, offset, 10).Trim());
                offset += 10;
            }
        }

        override public string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(dataType).Append('|').
                Append(Code).Append('|').
                Append(Rows).Append('|').
                Append(TotalCount).Append('|').
                Append(nowCount).Append('|').
                Append(UserDef).Append('|');
            for (int i=0;i< Rows;i++)
            {
                sb.Append(item[i].BrokerId).Append('|').
                 Append(item[i].Account).Append('|').
                 Append(item[i].SubAccount).Append('|').
                 Append(item[i].ComID).Append('|').
                 Append(item[i].Qty).Append('|').
                 Append(item[i].BS).Append('|').
                 Append(item[i].Currency).Append('|').
                 Append(item[i].ComType).Append('|').
                 Append(item[i].DealPrice).Append('|').
                 Append(item[i].PRTLOS).Append('|').
                 Append(item[i].MPrice).Append('|').
                 Append(item[i].MPrice2).Append('|');
            }
            // Drops only the final '|'; with Rows 0 that is the separator after UserDef, giving
            // e.g. "322|0|0|0|0|ABC".
            sb.Remove(sb.Length-1,1);
            return sb.ToString();
        }

        override public string ToString()
        {
            return toLog();
        }

        override public byte[] toBytes()
        {
            throw new NotSupportedException();
        }
    }
}
