/*
 * Decodes one received group cover-detail message from a byte array into header fields and a list
 * of CoverDetailEx records, and renders the result as a pipe-separated log line. Each record
 * carries its own list of MB306 offsetting entries. The constructor walks the buffer with a single
 * running offset, so every read depends on the widths of all earlier fields. Records and their
 * nested entries must be read strictly in order, because a record's length depends on its
 * Offsetting_rows count. toLog indexes the lists the constructor built using the same Rows and
 * Offsetting_rows counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VelneNo;

namespace PriraLia
{
    /// <summary>
    /// This message is only parsed from bytes and logged; its dataType is fixed to
    /// COVER_DETAIL_GROUP_R_EX.
    /// </summary>
    public class MB314 : MomBase
    {
        private readonly ushort DT = (ushort)MsgDataType.COVER_DETAIL_GROUP_R_EX;
        /// <summary>
        /// 别机代码，0：所有
        /// </summary>
        public ushort Code { get; set; }
        /// <summary>
        /// 本次取到的 回报明细条数
        /// </summary>
        public ushort Rows { get; set; }
        /// <summary>
        /// 群组合约指定<costom_id>，<branch_code>，<acc>，//<cust_grp>，<TraderNo>期货强平总记录条数
        /// </summary>
        public ushort Total_cnt { get; set; }
        /// <summary>
        /// 该条数据内的记录序号
        /// </summary>
        public ushort Now_cnt { get; set; }
        /// <summary>
        /// 用户自定义区，原值返回
        /// </summary>
        public string User_def { get; set; }
        /// <summary>
        /// 群组委托合约成交汇报<CoverDetail>明细
        /// </summary>
        public List<CoverDetailEx> cover_details;
        /// <summary>
        /// Reads a 20-byte header starting at the inherited momBodyStart: four 2-byte unsigned
        /// integers in host byte order, then a 12-byte user area. Rows variable-length records
        /// follow. The buffer must hold all of them, or the BitConverter reads throw.
        /// </summary>
        public MB314(byte[] src)
        {
            dataType = DT;
            // length stays 0 for this message built from received bytes, whereas the outgoing
            // MB315 sets its body length.
            length = 0;
            int offset = momBodyStart;
            //内层解取
            Code = BitConverter.ToUInt16(src, offset);
            offset += 2;
            Rows = BitConverter.ToUInt16(src, offset);
            offset += 2;
            Total_cnt = BitConverter.ToUInt16(src, offset);
            offset += 2;
            Now_cnt = BitConverter.ToUInt16(src, offset);
            offset += 2;
            // User_def only drops whitespace; Trim() with no argument does not remove NUL
            // characters, unlike the record fields below, which strip '\0' first.
            User_def = ASCIIEncoder.GetString(src, offset, 12).Trim();
            offset += 12;
            // When Rows is 0, cover_details stays null rather than empty, so callers must check
            // for null before enumerating it.
            if (Rows > 0)
            {
                cover_details = new List<CoverDetailEx>();
                // Each record has a fixed 164-byte part followed by Offsetting_rows entries of 80
                // bytes each. For example, a record with 2 entries spans 164 + 2 × 80 = 324 bytes,
                // so a record's position is known only after reading every earlier record.
                for (int i = 0; i < Rows; i++)
                {
                    CoverDetailEx cover_detail = new CoverDetailEx();
                    // Fields are fixed width and padded. Most strip NULs and then whitespace,
                    // while Account, Trade_Date and several later fields strip only NULs and keep
                    // any space padding.
                    cover_detail.Broker_id = ASCIIEncoder.GetString(src, offset, 7).Trim(new char[] { '\0' }).Trim();
                    offset += 7;
                    cover_detail.Account = ASCIIEncoder.GetString(src, offset, 7).Trim(new char[] { '\0' });
                    offset += 7;
                    cover_detail.CusGroup = ASCIIEncoder.GetString(src, offset, 3).Trim(new char[] { '\0' }).Trim();
                    offset += 3;
                    cover_detail.TraderNo = ASCIIEncoder.GetString(src, offset, 6).Trim(new char[] { '\0' }).Trim();
                    offset += 6;
                    cover_detail.SeqNo = ASCIIEncoder.GetString(src, offset, 4).Trim(new char[] { '\0' }).Trim();
                    offset += 4;
                    cover_detail.OrdNo = ASCIIEncoder.GetString(src, offset, 6).Trim(new char[] { '\0' }).Trim();
                    offset += 6;
                    cover_detail.Trade_Date = ASCIIEncoder.GetString(src, offset, 8).Trim(new char[] { '\0' });
                    offset += 8;
                    cover_detail.ComID = ASCIIEncoder.GetString(src, offset, 7).Trim(new char[] { '\0' }).Trim();
                    offset += 7;
                    // BS, Com_Type and CP are single raw bytes cast straight to char with no
                    // trimming, so a blank field arrives as a space or NUL character.
                    cover_detail.BS = (char)src[offset];
                    offset += 1;
                    cover_detail.Com_Type = (char)src[offset];
                    offset += 1;
                    cover_detail.CP = (char)src[offset];
                    offset += 1;
                    // The 13-character strike text goes through VelneNoLib.StrikePriceToStr with
                    // argument 6 and is kept as a string, not a number.
                    string strStrikePrice = ASCIIEncoder.GetString(src, offset, 13).Trim(new char[] { '\0' });
                    offset += 13;
                    cover_detail.StrikePrice = VelneNoLib.StrikePriceToStr(strStrikePrice, 6);
                    cover_detail.ComYM = ASCIIEncoder.GetString(src, offset, 6).Trim(new char[] { '\0' });
                    offset += 6;
                    string strQty = ASCIIEncoder.GetString(src, offset, 5).Trim(new char[] { '\0' });
                    offset += 5;
                    // Convert.ToUInt16 tolerates surrounding spaces but throws FormatException if
                    // the field is blank after NUL trimming, which aborts parsing of the whole
                    // message.
                    cover_detail.Qty = Convert.ToUInt16(strQty);
                    cover_detail.Currency = ASCIIEncoder.GetString(src, offset, 3).Trim(new char[] { '\0' });
                    offset += 3;
                    string strDeal_Price = ASCIIEncoder.GetString(src, offset, 14).Trim(new char[] { '\0' });
                    offset += 14;
                    // Deal_Price passes 6 to VelneNoLib.StrToDecimal, while Fee, Tax, PRTLOS and
                    // OSPRTLOS below pass 2.
                    cover_detail.Deal_Price = VelneNoLib.StrToDecimal(strDeal_Price, 6);
                    string strFee = ASCIIEncoder.GetString(src, offset, 9).Trim(new char[] { '\0' });
                    offset += 9;
                    cover_detail.Fee = VelneNoLib.StrToDecimal(strFee, 2);
                    string strTax = ASCIIEncoder.GetString(src, offset, 9).Trim(new char[] { '\0' });
                    offset += 9;
                    cover_detail.Tax = VelneNoLib.StrToDecimal(strTax, 2);
                    string strPRTLOS = ASCIIEncoder.GetString(src, offset, 14).Trim(new char[] { '\0' });
                    offset += 14;
                    cover_detail.PRTLOS = VelneNoLib.StrToDecimal(strPRTLOS, 2);
                    string strOSPRTLOS = ASCIIEncoder.GetString(src, offset, 14).Trim(new char[] { '\0' });
                    offset += 14;
                    cover_detail.OSPRTLOS = VelneNoLib.StrToDecimal(strOSPRTLOS, 2);
                    // Inse is read without any trimming, so all 10 characters, padding included,
                    // are kept as they arrive.
                    cover_detail.Inse = ASCIIEncoder.GetString(src, offset, 10);
                    offset += 10;
                    cover_detail.Omkt = (char)src[offset];
                    offset += 1;
                    cover_detail.MatchSeqP = ASCIIEncoder.GetString(src, offset, 10).Trim(new char[] { '\0' });
                    offset += 10;
                    cover_detail.OrderNoSeqP = ASCIIEncoder.GetString(src, offset, 3).Trim(new char[] { '\0' });
                    offset += 3;
                    // Offsetting_rows is a binary 2-byte unsigned count in host byte order, set
                    // among text fields. It decides how many 80-byte entries follow before the
                    // next record starts.
                    cover_detail.Offsetting_rows = BitConverter.ToUInt16(src, offset);
                    offset += 2;
                    // When Offsetting_rows is 0, offsetting_details stays null for that record.
                    if (cover_detail.Offsetting_rows > 0)
                    {
                        cover_detail.offsetting_details = new List<MB306>();
                        for (int j = 0; j < cover_detail.Offsetting_rows; j++)
                        {
                            // One MB306 instance is filled per offsetting entry, its fields taken
                            // directly from consecutive slices of the buffer.
                            MB306 offsetting_detail = new MB306();
                            offsetting_detail.OrdNo = ASCIIEncoder.GetString(src, offset, 6).Trim(new char[] { '\0' }).Trim();
                            offset += 6;
                            offsetting_detail.Ofmm = ASCIIEncoder.GetString(src, offset, 6).Trim(new char[] { '\0' });
                            offset += 6;
                            offsetting_detail.PoDate = ASCIIEncoder.GetString(src, offset, 8).Trim(new char[] { '\0' });
                            offset += 8;
                            string strPoQty = ASCIIEncoder.GetString(src, offset, 5).Trim(new char[] { '\0' });
                            offset += 5;
                            // PoQty is parsed as an int with Convert.ToInt32, unlike the record's
                            // Qty, which is parsed as a ushort.
                            offsetting_detail.PoQty = Convert.ToInt32(strPoQty);
                            string strPoPrice = ASCIIEncoder.GetString(src, offset, 14).Trim(new char[] { '\0' });
                            offset += 14;
                            offsetting_detail.PoPrice = VelneNoLib.StrToDecimal(strPoPrice, 6);
                            offsetting_detail.CoPrice = ASCIIEncoder.GetString(src, offset, 10).Trim(new char[] { '\0' });
                            offset += 10;
                            string strPoFee = ASCIIEncoder.GetString(src, offset, 9).Trim(new char[] { '\0' });
                            offset += 9;
                            offsetting_detail.PoFee = VelneNoLib.StrToDecimal(strPoFee, 2);
                            string strPoTax = ASCIIEncoder.GetString(src, offset, 9).Trim(new char[] { '\0' });
                            offset += 9;
                            offsetting_detail.PoTax = VelneNoLib.StrToDecimal(strPoTax, 2);
                            offsetting_detail.MatchSeqP = ASCIIEncoder.GetString(src, offset, 10).Trim(new char[] { '\0' });
                            offset += 10;
                            offsetting_detail.OrderNoSeqP = ASCIIEncoder.GetString(src, offset, 3).Trim(new char[] { '\0' });
                            offset += 3;
                            cover_detail.offsetting_details.Add(offsetting_detail);
                        }
                    }
                    cover_details.Add(cover_detail);
                }
            }
        }
        /// <summary>
        /// Writes dataType, Code, Rows and User_def, then 24 fields of each record, then the first
        /// six fields (OrdNo through CoPrice) of each of that record's offsetting entries. Each
        /// value is followed by '|'.
        /// </summary>
        public override string toLog()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(dataType).Append('|').Append(Code).Append('|').Append(Rows).Append('|').Append(User_def).Append('|');
            // Indexing up to Rows relies on the constructor having added exactly Rows records.
            // With Rows 0 the loop body never runs, so the null list is not dereferenced.
            for (ushort i = 0; i < Rows; i++)
            {
                sb.Append(cover_details[i].Broker_id).Append('|').
                    Append(cover_details[i].Account).Append('|').
                    Append(cover_details[i].CusGroup).Append('|').
                    Append(cover_details[i].SeqNo).Append('|').
                    Append(cover_details[i].OrdNo).Append('|').
                    Append(cover_details[i].Trade_Date).Append('|').
                    Append(cover_details[i].ComID).Append('|').
                    Append(cover_details[i].BS).Append('|').
                    Append(cover_details[i].Com_Type).Append('|').
                    Append(cover_details[i].CP).Append('|').
                    Append(cover_details[i].StrikePrice).Append('|').
                    Append(cover_details[i].ComYM).Append('|').
                    Append(cover_details[i].Qty).Append('|').
                    Append(cover_details[i].Currency).Append('|').
                    Append(cover_details[i].Deal_Price).Append('|').
                    Append(cover_details[i].Fee).Append('|').
                    Append(cover_details[i].Tax).Append('|').
                    Append(cover_details[i].PRTLOS).Append('|').
                    Append(cover_details[i].OSPRTLOS).Append('|').
                    Append(cover_details[i].Inse).Append('|').
                    Append(cover_details[i].Omkt).Append('|').
                    Append(cover_details[i].MatchSeqP).Append('|').
                    Append(cover_details[i].OrderNoSeqP).Append('|').
                    Append(cover_details[i].Offsetting_rows).Append('|');                    
                // The same reliance holds here: offsetting_details is null when Offsetting_rows is
                // 0, and the loop then does not run.
                for (ushort j = 0; j < cover_details[i].Offsetting_rows; j++)
                {
                    sb.Append(cover_details[i].offsetting_details[j].OrdNo).Append('|').
                    Append(cover_details[i].offsetting_details[j].Ofmm).Append('|').
                    Append(cover_details[i].offsetting_details[j].PoDate).Append('|').
                    Append(cover_details[i].offsetting_details[j].PoQty).Append('|').
                    Append(cover_details[i].offsetting_details[j].PoPrice).Append('|').
                    Append(cover_details[i].offsetting_details[j].CoPrice).Append('|');
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the same pipe-separated text as toLog.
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
