/*
 * Decodes one type-285 record from a byte buffer into string and char properties, and renders it
 * as a pipe-separated log line. The constructor moves a cursor forward from momBodyStart, which
 * comes from the base class, and reads each field at a fixed width in declaration order, so the
 * property order and the byte widths must stay in step. A message of variable length follows the
 * fixed fields. Its byte count comes from the ErrLength text, and the constructor finally
 * overwrites length with the cursor position it reached.
 */
using System;
using System.Linq;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// dataType, length, momBodyStart and the ASCII and UTF-8 encoders come from the base class.
    /// The fixed part of the body spans 141 bytes from momBodyStart, from the 12-byte UserDef
    /// through the 4-byte ErrLength, and the variable message text follows it.
    /// </summary>
    public class MB285 : VelneNo.MomBase
    {
        /// <summary>
        /// 自訂欄位
        /// </summary>
        public String UserDef { get; set; }

        /// <summary>
        /// 21新增,22異動, 22 功能鍵判斷可修改或刪除:1=>新增,2=>修改, 3=>刪除
        /// Z連線前置,X連線後置    
        /// </summary>
        public Char Fcode { get; set; }

        /// <summary>
        /// 委託書號
        /// </summary>
        public String OrderNo { get; set; }

        /// <summary>
        /// 受託分公司    
        /// </summary>
        public String BranchID { get; set; }

        /// <summary>
        /// 委託帳號    
        /// </summary>

        public String AcNo { get; set; }

        /// <summary>
        /// 子帳號    
        /// </summary>
        public String SubAcNo { get; set; }

        /// <summary>
        /// 原始委託書號流水號
        /// </summary>

        public String SeqNo { get; set; }
        
        /// <summary>
        /// 委託時間
        /// </summary>
        public String RTime { get; set; }

        /// <summary>
        /// 交易市場   
        /// 提供查詢市場(
        /// 0-TF(臺股),
        /// 1-TO(選擇權),
        /// 3-FF (複式單),
        /// 4-ES(國內跨市場), 
        /// 6-EU(國外跨市場), 
        /// A-TS(FTMB),
        /// B-TO(複式單),
        /// D-CH(大陸),
        /// E-CI(複式單))
        /// </summary>
        public Char Omkt { get; set; }

        /// <summary>
        /// 61	9	默溫,M體,打數	買賣代號,近月檔mtf10,遠月檔mttf10,價差檔mfw20,世界檔mftf10,歐洲檔mef25,台指選擇權有VA,VC,VP   
        /// </summary>
        public String Symbol { get; set; }

        /// <summary>
        /// 委託類型, 21新增,22異動, 22 功能鍵判斷可修改或刪除:
        /// 0=>買,1=>賣,
        /// 2=>改,3=>刪
        /// 新增時 句尾空白.異動時有變化.
        /// </summary>
        public Char BSCode { get; set; }

        /// <summary>
        /// 買賣別, 	0=>買進,1=>賣出
        /// </summary>
        public Char TimeInForce { get; set; }

        /// <summary>
        /// 倉別 ,0=>新倉 ,1=>平倉 ,2=>自動 ,3=>Cover
        /// </summary>
        public Char OffSet { get; set; }

        /// <summary>
        /// 委託日期 
        /// </summary>
        public String TDate { get; set; }

        /// <summary>
        /// 價格別
        /// 0=>訊疽旦,(ASCII 0)
        /// 1=>限價(ASCII 1)
        /// 2=>市價(ASCII 2)
        /// 3=>停損市價(ASCII 3)
        /// 4=>OWM_Market  (cbas廳舊版token 開盤市價   )
        /// 5=>停損限價(ASCII 5)
        /// 7=>限價next(ASCII 7)
        /// 8=>市價next(ASCII 8)
        /// 9=>停損市價Next(ASCII 9)
        /// A=>Odd Lot(ASCII A)
        /// R=>波動度報價，
        /// B=>BestLimit    
        /// J=>Range商品
        /// L=>OWM_BestFivePrice ,(ASCII L)
        /// L=>OWM_BestFivePriceNext (ASCII L)
        /// M=>cbas廳舊版token S_CBAS_BEST_LIMIT_NEXT (       base.new token支援 IOC最優)
        /// Q=>cbas廳舊版token S_CBAS_LIMIT_KL(               base.new token支援 Qee限價OWM_Limit_KL =101)
        /// N=>cbas廳舊版token S_CBAS_BLM         
        /// O=>cbas廳舊版token S_OWM_BEST_LIMIT_AND_MARKET   
        /// </summary>
        public Char PriceFlag { get; set; }

        /// <summary>
        /// 委託價格    
        /// </summary>
        public String Price { get; set; }
        
        /// <summary>
        /// 氠道 委託來源
        /// 00-16為國內受託(00為新單TP，01為新單NC，其他09為客戶委託，10為系統撤單，其它則為客戶刪改)
        /// </summary>
        public String Channel { get; set; }
        
        /// <summary>
        /// 異動前數量    
        /// </summary>
        public String BeforeQty { get; set; }
        
        /// <summary>
        /// 委託數量 
        /// </summary>
        public String AfterQty { get; set; }

        /// <summary>
        /// 原始分行 21新增時空白
        /// </summary>

        public String OrgWebID { get; set; }

        /// <summary>
        /// 原始請求代號 21新增時空白,22異動時有變化
        /// </summary>
        public String OrgReqID { get; set; } 

        /// <summary>
        /// 原始委託書號
        /// </summary>
        public String PreOrderSeqNo { get; set; }

        /// <summary>
        /// 來源系統 	
        /// P為CNB單，其餘為國內單
        /// </summary>
        public Char SysID { get; set; }

        /// <summary>
        /// 錯誤代號   
        /// </summary>
        public String ErrCode { get; set; }
        
        /// <summary>
        /// 資料長度
        /// </summary>
        public String ErrLength { get; set; }

        /// <summary>
        /// 錯誤資訊    
        /// </summary>
        public String ErrMsg { get; set; }


        /// <summary>
        /// This is only the starting value; the constructor replaces it with the cursor position
        /// once the message text has been read.
        /// </summary>
        private readonly ushort LEN = 119;
        private readonly ushort DT = 285;
        public MB285(byte[] src)
        {
            dataType = DT;
            length = LEN;

            // Every read below is relative to this cursor, and each field's width is added right
            // after the field is read, so inserting or resizing a field shifts all later ones.
            // Text fields are decoded as ASCII and trimmed of surrounding whitespace. Single-byte
            // fields (Fcode, Omkt, BSCode, TimeInForce, OffSet, PriceFlag, SysID) are cast
            // straight to char, so a space byte stays a space.
            int cursor = momBodyStart;
            UserDef = ASCIIEncoder.GetString(src, cursor, 12).Trim();
            cursor += 12;
            Fcode = (char)src[cursor];
            cursor += 1;
            OrderNo = ASCIIEncoder.GetString(src, cursor, 5).Trim();
            cursor += 5;
            BranchID = ASCIIEncoder.GetString(src, cursor, 3).Trim();
            cursor += 3;
            AcNo = ASCIIEncoder.GetString(src, cursor, 7).Trim();
            cursor += 7;
            SubAcNo = ASCIIEncoder.GetString(src, cursor, 7).Trim();
            cursor += 7;
            SeqNo = ASCIIEncoder.GetString(src, cursor, 8).Trim();
            cursor += 8;
            RTime = ASCIIEncoder.GetString(src, cursor, 9).Trim();
            cursor += 9;
            Omkt = (char)src[cursor];
            cursor++;
            Symbol = ASCIIEncoder.GetString(src, cursor, 20).Trim();
            cursor += 20;
            BSCode = (char)src[cursor];
            cursor++;
            TimeInForce = (char)src[cursor];
            cursor++;
            OffSet = (char)src[cursor];
            cursor++;
            TDate = ASCIIEncoder.GetString(src, cursor, 8).Trim();
            cursor += 8;
            PriceFlag = (char)src[cursor];
            cursor++;
            Price = ASCIIEncoder.GetString(src, cursor, 10).Trim();
            cursor += 10;
            Channel = ASCIIEncoder.GetString(src, cursor, 5).Trim();
            cursor += 5;
            BeforeQty = ASCIIEncoder.GetString(src, cursor, 5).Trim();
            cursor += 5;
            AfterQty = ASCIIEncoder.GetString(src, cursor, 5).Trim();
            cursor += 5;
            OrgWebID = ASCIIEncoder.GetString(src, cursor, 3).Trim();
            cursor += 3;
            OrgReqID = ASCIIEncoder.GetString(src, cursor, 8).Trim();
            cursor += 8;
            PreOrderSeqNo = ASCIIEncoder.GetString(src, cursor, 8).Trim();
            cursor += 8;
            SysID = (char)src[cursor];
            cursor += 1;
            ErrCode = ASCIIEncoder.GetString(src, cursor, 7).Trim();
            cursor += 7;
            ErrLength = ASCIIEncoder.GetString(src, cursor, 4).Trim();
            cursor += 4;
            // ErrLength is the trimmed 4-character text, and Convert.ToInt32 throws
            // FormatException if it is blank or not a number, so the record must carry digits
            // here, for example '0000' for no message.
            int errMsglength = Convert.ToInt32(ErrLength);
            // Clamps the declared size to the bytes actually left in src, so neither a short
            // buffer nor a negative count pushes the read out of range. For example, with 50 bytes
            // left, ErrLength '0300' yields 50 and '-010' yields 0.
            errMsglength = Math.Max(0, Math.Min(errMsglength, src.Length - cursor));
            // The message text is decoded as UTF-8, unlike the ASCII fixed fields, so it may hold
            // non-ASCII text. errMsglength counts bytes, not characters.
            ErrMsg = UTF8Encoder.GetString(src, cursor, errMsglength).Trim();   /* 若總長度 > 308 會本訊息會有2次收到; 若是錯誤訊息會有2次, 第1次有錯誤訊息; 第2次沒有錯誤訊息, 故需要Trim() */
            cursor += errMsglength;
            // The stored value is an absolute offset into src, so it includes the bytes that
            // precede momBodyStart.
            this.length = (ushort)cursor;       /* 由於剛開始宣告的length=119，會發現錯誤金額，並以 > 308 判斷本筆訊息有 2 次，但實際上不一定每一筆都有兩次訊息，有時是說明屬性的改變之類的訊息，所以在此重新定義長度 */ 
        }
        /// <summary>
        /// Builds one line with dataType first and then every parsed field in parse order,
        /// separated by '|' with no trailing separator. Values are logged as stored after trimming,
        /// so a blank field shows as two adjacent pipes.
        /// </summary>
        public override string toLog()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append(dataType).Append('|')
               .Append(UserDef).Append('|')
               .Append(Fcode).Append('|')
               .Append(OrderNo).Append('|')
               .Append(BranchID).Append('|')
               .Append(AcNo).Append('|')
               .Append(SubAcNo).Append('|')
               .Append(SeqNo).Append('|')
               .Append(RTime).Append('|')
               .Append(Omkt).Append('|')
               .Append(Symbol).Append('|')
               .Append(BSCode).Append('|')
               .Append(TimeInForce).Append('|')
               .Append(OffSet).Append('|')
               .Append(TDate).Append('|')
               .Append(PriceFlag).Append('|')
               .Append(Price).Append('|')
               .Append(Channel).Append('|')
               .Append(BeforeQty).Append('|')
               .Append(AfterQty).Append('|')
               .Append(OrgWebID).Append('|')
               .Append(OrgReqID).Append('|')
               .Append(PreOrderSeqNo).Append('|')
               .Append(SysID).Append('|')
               .Append(ErrCode).Append('|')
               .Append(ErrLength).Append('|')
               .Append(ErrMsg);
            return buf.ToString();
        }
        /// <summary>
        /// Delegates to toLog, so any string conversion of the record yields the log line.
        /// </summary>
        public override string ToString()
        {
            return this.toLog();
        }

        public override byte[] toBytes()
        {
            throw new NotImplementedException();
        }
    }
}
