/*
 * Decodes the body of a login-result message from a byte buffer into header fields plus an array
 * of per-account records, and re-encodes them into a framed byte message. The constructor reads
 * fixed-width fields in order from momBodyStart and records the consumed byte count in length.
 * toBytes writes the same fields back in the same order and reuses that length, so the field order
 * and widths in both methods must stay in step. ToString and toLog give a pipe-separated text form
 * of the same data.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace VelneNo {
    /// <summary>
    /// 登入結果
    /// </summary>
    public class MB101: MomBase {
        /// <summary>
        /// 訊息交換代號
        /// </summary>
        public ushort code { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 報價數量
        /// </summary>
        public ushort qnum { get; set; }
        /// <summary>
        /// 登入類型: X: 一對一, O: 監理, B: 監理也是正要登入的ID, 0: 不需交易, 1: 系統入侵, 2: 正常, 3: 正要login也是正要login的ID, 4:同事
        /// </summary>
        public char login_type { get; set; }
        /// <summary>
        /// H: HK server, T: 上海 server
        /// </summary>
        public char server_flag { get; set; }
        /// <summary>
        /// T or F
        /// </summary>
        public char can_use_chart { get; set; }
        /// <summary>
        /// K or T
        /// </summary>
        public char accessDDE { get; set; }
        /// <summary>
        /// 帳戶數
        /// </summary>
        public ushort acc_count { get; set; }

        /// <summary>
        /// 帳戶
        /// </summary>
        public Account[] accounts = null;
        /// <summary>
        /// Message type number; it is assigned to dataType and written as the two-byte type in
        /// toBytes.
        /// </summary>
        readonly ushort DT = 101;
        /// <summary>
        /// Raw bytes kept unparsed from the body; toBytes writes them back unchanged, so it must
        /// stay 17 bytes long.
        /// </summary>
        public byte[] temp = new byte[17];
        
        public MB101(byte[] src) {
            dataType = DT;
            length = 0;
            // pos advances by each field's fixed width; the fixed header is 2+12+21+2+4+17+2 = 60
            // bytes before the account records.
            int pos = momBodyStart;

            code = BitConverter.ToUInt16(src, pos);
            pos += 2;

            // Only trailing or leading NUL bytes are stripped, so space padding stays in id.
            id = ASCIIEncoder.GetString(src, pos, 12).Trim('\0');
            pos += 12;

            // Name is read as 21 bytes of UTF-8, so a multi-byte character split at the 21-byte
            // edge decodes incompletely.
            name = UTF8Encoder.GetString(src, pos, 21).Trim('\0');
            pos += 21;

            qnum = BitConverter.ToUInt16(src, pos);
            pos += 2;

            login_type = (char)src[pos];
            pos++;

            server_flag = (char)src[pos];
            pos++;

            can_use_chart = (char)src[pos];
            pos++;

            accessDDE = (char)src[pos];
            pos++;

            Array.Copy(src, pos, temp, 0, 17);
            pos += 17;

            acc_count = BitConverter.ToUInt16(src, pos);
            pos += 2;

            // Each account record is 50 bytes (1+4+5+7+7+5, ten one-byte flags, 11 reserved), so
            // the body length is 60 + 50 × acc_count.
            if (acc_count > 0) {
                accounts = new Account[acc_count];
                for (int i = 0; i < acc_count; i++) {
                    Account acc = new Account();
                    acc.account_type = (char)src[pos];
                    pos++;
                    acc.branch_code = ASCIIEncoder.GetString(src, pos, 4).Trim('\0');
                    pos += 4;
                    acc.comp_code = ASCIIEncoder.GetString(src, pos, 5).Trim('\0');
                    pos += 5;
                    acc.account_id = ASCIIEncoder.GetString(src, pos, 7).Trim('\0');
                    pos += 7;
                    // Normalises the account number: for example "  123" is trimmed to "123" and
                    // becomes "0000123".
                    acc.account_id = acc.account_id.Trim().PadLeft(7, '0');
                    acc.subaccount_id = ASCIIEncoder.GetString(src, pos, 7).Trim('\0');
                    pos += 7;
                    // A blank sub-account is not zero-padded, so it stays empty rather than
                    // becoming "0000000".
                    if (acc.subaccount_id.Trim() != "")
                        acc.subaccount_id = acc.subaccount_id.Trim().PadLeft(7, '0');
                    acc.sales_code = ASCIIEncoder.GetString(src, pos, 5).Trim('\0');
                    pos += 5;
                    acc.is_foreign = (char)src[pos];
                    pos++;
                    acc.customer_type = (char)src[pos];
                    pos++;
                    acc.do_cert = (char)src[pos];
                    pos++;
                    acc.internal_order = (char)src[pos];
                    pos++;
                    acc.day_trade = (char)src[pos];
                    pos++;
                    acc.is_speed_act = (char)src[pos];
                    pos++;
                    acc.is_MIT = (char)src[pos];
                    pos++;
                    acc.is_WLT = (char)src[pos];
                    pos++;
                    acc.actKind = (char)src[pos];
                    pos++;
                    acc.is_ST = (char)src[pos];
                    pos++;
                    acc.temp = new byte[11];
                    Array.Copy(src, pos, acc.temp, 0, 11);
                    pos += 11;
                    // Every account carries the trimmed login id of the message it came from.
                    acc.login_id = id.Trim();
                    accounts[i] = acc;
                }
            } else {
                // Zero accounts give an empty array, never null, so later loops over accounts need
                // no null check.
                accounts = new Account[0];
            }
            // For 2 accounts this gives 60 + 100 = 160; toBytes writes this value as the body
            // length.
            length = (ushort)(pos - momBodyStart);
        }

        /// <summary>
        /// 輸出log
        /// </summary>
        public override string toLog() {
            StringBuilder sb = new StringBuilder();
            // The 17 reserved bytes are logged as the placeholder text "temp[17]", not their
            // contents.
            sb.Append(code).Append('|').Append(id).Append('|').Append(name).Append('|').Append(qnum).Append('|').Append(login_type).Append('|').
                Append(server_flag).Append('|').Append(can_use_chart).Append('|').Append(accessDDE).Append('|').Append("temp[17]").Append('|').Append(acc_count);
            // Loops to acc_count, so it relies on accounts having at least that many entries.
            for (int i = 0; i < acc_count; i++) {
                Account acc = accounts[i];
                sb.Append('|').Append(acc.account_type).Append('|').Append(acc.branch_code).Append('|').Append(acc.comp_code).Append('|').Append(acc.account_id);
                sb.Append('|').Append(acc.subaccount_id).Append('|').Append(acc.sales_code).Append('|').Append(acc.is_foreign).Append('|').Append(acc.customer_type);
                sb.Append('|').Append(acc.do_cert).Append('|').Append(acc.internal_order).Append('|').Append(acc.day_trade).Append('|').Append(acc.is_speed_act);
                sb.Append('|').Append(acc.is_MIT).Append('|').Append(acc.is_WLT).Append('|').Append("temp[13]");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 專用輸出log
        /// </summary>
        public override string ToString() {
            // Uses the same pipe-separated form as toLog.
            return toLog();
        }

        /// <summary>
        /// 轉為[]byte
        /// </summary>
        /// <returns>[]byte</returns>
        public override byte[] toBytes() {
            // Frame layout: STX, two-byte type, topic field of TOPIC_LEN bytes, one zero byte,
            // two-byte body length, body, ETX.
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            byte[] result = null;
            try {
                bw.Write(STX);
                // BitConverter uses the host byte order, matching how the constructor reads ushort
                // fields.
                bw.Write(BitConverter.GetBytes(DT), 0, 2);
                bw.Write(ASCIIEncoder.GetBytes("Login.Sv"));

                // The eight characters of "Login.Sv" are followed by zeros up to TOPIC_LEN.
                for (int i = 8; i < TOPIC_LEN; i++)
                    bw.Write((byte)0);
                bw.Write((byte)0);
                // Writes the length computed at construction; it is not recalculated from the
                // current field values.
                bw.Write(BitConverter.GetBytes(length), 0, 2);
                bw.Write(code);
                // Assumes id is at most 12 characters, since longer ids are not cut and would
                // shift every later field.
                bw.Write(ASCIIEncoder.GetBytes(id.PadRight(12, ' ')));
                // Padding to 21 characters ensures at least 21 UTF-8 bytes exist, and only the
                // first 21 are written.
                bw.Write(UTF8Encoder.GetBytes(name.PadRight(21, ' ')), 0, 21);
                bw.Write(qnum);
                // BinaryWriter.Write(char) writes one byte for ASCII characters, matching the
                // single byte the constructor read.
                bw.Write(login_type);
                bw.Write(server_flag);
                bw.Write(can_use_chart);
                bw.Write(accessDDE);
                bw.Write(temp);
                bw.Write(acc_count);
                for (int i = 0; i < acc_count; i++) {
                    Account acc = accounts[i];
                    bw.Write(acc.account_type);

                    bw.Write(ASCIIEncoder.GetBytes(acc.branch_code.PadRight(4, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(acc.comp_code.PadRight(5, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(acc.account_id.PadRight(7, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(acc.subaccount_id.PadRight(7, ' ')));
                    bw.Write(ASCIIEncoder.GetBytes(acc.sales_code.PadRight(5, ' ')));
                    bw.Write(acc.is_foreign);
                    bw.Write(acc.customer_type);
                    bw.Write(acc.do_cert);
                    bw.Write(acc.internal_order);
                    bw.Write(acc.day_trade);
                    bw.Write(acc.is_speed_act);
                    bw.Write(acc.is_MIT);
                    bw.Write(acc.is_WLT);
                    bw.Write(acc.actKind);
                    bw.Write(acc.is_ST);
                    // Reserved account bytes are written back as-is, preserving the 50-byte record
                    // width only while acc.temp has 11 bytes.
                    bw.Write(acc.temp);
                }
                

                bw.Write(ETX);
                result = ms.ToArray();
            } finally {
                // Closing in finally releases the writer and stream even if a write throws; result
                // then stays null and the exception propagates.
                bw.Close();
                ms.Close();
                bw = null;
                ms = null;
            }
            return result;
        }
    }
}
