/*
 * Parses and rebuilds the type-125 reply on topic Login.Sv. Its field layout, parsing steps and
 * output are the same as MB123's, and only the data type value differs. A 94-byte header of user
 * details, access flags, last-login text and 30 reserved bytes comes first. acc_count account
 * records of 99 bytes each follow and are read into Account objects. One running index carries the
 * read position from field to field, and the bytes consumed are stored in length. toBytes writes
 * that length inside a full frame between STX and ETX.
 */
using System;
using System.Linq;
using System.Text;

using System.IO;

using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net.NetworkInformation;

namespace VelneNo
{
    public class MB125 : MomBase
    {
        #region PROPERTY
        private readonly ushort DT = 125;

        public ushort code { get; set; }

        public string id { get; set; }

        public string name { get; set; }

        public ushort qnum { get; set; }

        /// <summary> 登入方式-A:帳號登入、E:Email登入</summary>
        public char login_type { get; set; }

        /// <summary> 0:專屬 1:前台</summary>
        public char server_flag { get; set; }

        /// <summary> 0:不可 1:可以</summary>
        public char can_use_chart { get; set; }

        /// <summary> 0:不可 1:可</summary>
        public char accessDDE { get; set; }

        /// <summary> 0:不可 1:可</summary>
        public char accessVWAP { get; set; }

        /// <summary> 最近登入日</summary>
        public string LoginDT { get; set; }

        /// <summary> 保留,付0值 </summary>
        public byte[] temp { get; set; } = new byte[30];

        /// <summary> 帳號筆數</summary>
        public ushort acc_count { get; set; }

        /// <summary> 帳號管理組 </summary>
        public Account[] accounts { get; set; }
        #endregion

        #region Case Init
        public MB125(byte[] src)
        {
            dataType = DT;
            // Zero until parsing ends. With 3 accounts the final value is 94 + 3 × 99 = 391.
            length = 0;

            int index = momBodyStart;

            code = BitConverter.ToUInt16(src, index);
            index += 2;

            id = ASCIIEncoder.GetString(src, index, 12).Trim("\0".ToArray());
            index += 12;

            name = UTF8Encoder.GetString(src, index, 21).Trim("\0".ToArray());
            index += 21;

            qnum = BitConverter.ToUInt16(src, index);
            index += 2;

            login_type = (char)src[index];
            index += 1;

            server_flag = (char)src[index];
            index += 1;

            can_use_chart = (char)src[index];
            index += 1;

            accessDDE = (char)src[index];
            index += 1;

            accessVWAP = (char)src[index];
            index += 1;

            // The 20-byte last-login field stays as text once NULs are trimmed; no date parsing
            // happens here.
            LoginDT = UTF8Encoder.GetString(src, index, 20).Trim("\0".ToArray());
            index += 20;

            Array.Copy(src, index, temp, 0, 30);
            index += 30;

            // This 2-byte count controls how many 99-byte records are read next. If src is shorter
            // than the records need, a read beyond its end throws.
            acc_count = BitConverter.ToUInt16(src, index);
            index += 2;

            // A count of 0 leads to the else branch, which assigns an empty array, not null, so
            // later loops over accounts do nothing.
            if (acc_count > 0)
            {
                // Sized to exactly acc_count, which the loops in toLog and toBytes use as their
                // bound.
                accounts = new Account[acc_count];

                for (int j = 0; j < acc_count; j++)
                {
                    Account a = new Account();

                    // Each record is type 1, branch 4, comp 5, account 7, subaccount 7, sales 5,
                    // twelve single-byte flags, birthday 8 and reserved 50, for 99 bytes.
                    a.account_type = (char)src[index];
                    index += 1;

                    a.branch_code = ASCIIEncoder.GetString(src, index, 4).Trim("\0".ToArray());
                    index += 4;

                    a.comp_code = ASCIIEncoder.GetString(src, index, 5).Trim("\0".ToArray());
                    index += 5;

                    a.account_id = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray());
                    index += 7;

                    // Trimmed and then left-padded with zeros to 7 characters. " 45 " becomes
                    // "0000045", and an empty field becomes "0000000".
                    a.account_id = a.account_id.Trim().PadLeft(7, '0');
                    a.subaccount_id = ASCIIEncoder.GetString(src, index, 7).Trim("\0".ToArray());
                    index += 7;

                    // Only a non-blank subaccount is zero-padded; a blank one is kept unchanged.
                    if (a.subaccount_id.Trim() != "")
                        a.subaccount_id = a.subaccount_id.Trim().PadLeft(7, '0');

                    a.sales_code = ASCIIEncoder.GetString(src, index, 5).Trim("\0".ToArray());
                    index += 5;

                    a.is_foreign = (char)src[index];
                    index += 1;

                    a.customer_type = (char)src[index];
                    index += 1;

                    a.do_cert = (char)src[index];
                    index += 1;

                    a.internal_order = (char)src[index];
                    index += 1;

                    a.day_trade = (char)src[index];
                    index += 1;

                    a.is_speed_act = (char)src[index];
                    index += 1;

                    a.is_MIT = (char)src[index];
                    index += 1;

                    a.is_WLT = (char)src[index];
                    index += 1;

                    a.actKind = (char)src[index];
                    index += 1;

                    a.is_ST = (char)src[index];
                    index += 1;

                    a.AC_CREDITION = (char)src[index];
                    index += 1;

                    a.AUTHORIZED = (char)src[index];
                    index += 1;

                    a.Birthday = ASCIIEncoder.GetString(src, index, 8).Trim("\0".ToArray());
                    index += 8;

                    // Each record gets its own new 50-byte array, so no two accounts share
                    // reserved bytes.
                    a.temp = new byte[50];
                    Array.Copy(src, index, a.temp, 0, 50);
                    index += 50;

                    // All accounts in the message share this login_id, which is taken from id and
                    // trimmed of whitespace.
                    a.login_id = id.Trim();

                    accounts[j] = a;
                }
            }
            else
                accounts = new Account[0];

            length = (ushort)(index - momBodyStart);
        }
        #endregion

        #region toLog
        public override string toLog()
        {
            StringBuilder str = new StringBuilder();

            // The 30 reserved header bytes appear in the log only as the text temp[30].
            str.Append(code)
               .Append('|').Append(id)
               .Append('|').Append(name)
               .Append('|').Append(qnum)
               .Append('|').Append(login_type)
               .Append('|').Append(server_flag)
               .Append('|').Append(can_use_chart)
               .Append('|').Append(accessDDE)
               .Append('|').Append("temp[30]")
               .Append('|').Append(acc_count);

            for (int i = 0; i < acc_count; i++)
            {
                // Per account, 20 values are appended, with the 50 reserved bytes shown as the
                // text temp[50].
                Account temp = accounts[i];

                str.Append('|').Append(temp.account_type)
                   .Append('|').Append(temp.branch_code)
                   .Append('|').Append(temp.comp_code)
                   .Append('|').Append(temp.account_id)
                   .Append('|').Append(temp.subaccount_id)
                   .Append('|').Append(temp.sales_code)
                   .Append('|').Append(temp.is_foreign)
                   .Append('|').Append(temp.customer_type)
                   .Append('|').Append(temp.do_cert)
                   .Append('|').Append(temp.internal_order)
                   .Append('|').Append(temp.day_trade)
                   .Append('|').Append(temp.is_speed_act)
                   .Append('|').Append(temp.is_MIT)
                   .Append('|').Append(temp.is_WLT)
                   .Append('|').Append(temp.actKind)
                   .Append('|').Append(temp.is_ST)
                   .Append('|').Append(temp.AC_CREDITION)
                   .Append('|').Append(temp.AUTHORIZED)
                   .Append('|').Append(temp.Birthday)
                   .Append('|').Append("temp[50]");
            }

            return str.ToString();
        }
        #endregion

        #region ToString
        public override string ToString()
        {
            return this.toLog();
        }
        #endregion

        #region toBytes
        public override byte[] toBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            byte[] rtn = null;

            try
            {
                // Header order: STX, 2-byte type, then the topic followed by zero bytes up to
                // TOPIC_LEN, then one more zero byte, then the length.
                bw.Write(STX);

                bw.Write(BitConverter.GetBytes(this.DT), 0, 2);

                bw.Write(ASCIIEncoder.GetBytes("Login.Sv"));

                for (int i = 8; i < TOPIC_LEN; i++)
                    bw.Write((byte)0);

                bw.Write((byte)0);

                // Writes the length set by the constructor unchanged. Edits to accounts made after
                // parsing do not update it.
                bw.Write(BitConverter.GetBytes(length), 0, 2);

                bw.Write(code);

                bw.Write(ASCIIEncoder.GetBytes(id.PadRight(12, ' ')));

                // The name write is capped at 21 bytes to match the 21-byte field the constructor
                // reads.
                bw.Write(UTF8Encoder.GetBytes(name.PadRight(21, ' ')), 0, 21);

                bw.Write(qnum);

                bw.Write(login_type);

                bw.Write(server_flag);

                bw.Write(can_use_chart);

                bw.Write(accessDDE);

                bw.Write(accessVWAP);

                // Padded with spaces to 20 characters, and no more than 20 bytes are written.
                bw.Write(UTF8Encoder.GetBytes(LoginDT.PadRight(20, ' ')), 0, 20);

                bw.Write(temp);

                bw.Write(acc_count);

                // Indexes accounts up to acc_count, so the array needs at least that many entries,
                // each with non-null strings and a temp array.
                for (int i = 0; i < acc_count; i++)
                {
                    Account temp = accounts[i];

                    bw.Write(temp.account_type);

                    bw.Write(ASCIIEncoder.GetBytes(temp.branch_code.PadRight(4, ' ')));

                    bw.Write(ASCIIEncoder.GetBytes(temp.comp_code.PadRight(5, ' ')));

                    // After parsing, account_id is exactly 7 characters and needs no padding. A
                    // subaccount trimmed to empty goes out as 7 spaces.
                    bw.Write(ASCIIEncoder.GetBytes(temp.account_id.PadRight(7, ' ')));

                    bw.Write(ASCIIEncoder.GetBytes(temp.subaccount_id.PadRight(7, ' ')));

                    bw.Write(ASCIIEncoder.GetBytes(temp.sales_code.PadRight(5, ' ')));

                    bw.Write(temp.is_foreign);

                    bw.Write(temp.customer_type);

                    bw.Write(temp.do_cert);

                    bw.Write(temp.internal_order);

                    bw.Write(temp.day_trade);

                    bw.Write(temp.is_speed_act);

                    bw.Write(temp.is_MIT);

                    bw.Write(temp.is_WLT);

                    bw.Write(temp.actKind);

                    bw.Write(temp.is_ST);

                    bw.Write(temp.AC_CREDITION);

                    bw.Write(temp.AUTHORIZED);

                    bw.Write(ASCIIEncoder.GetBytes(temp.Birthday.PadRight(8, ' ')));

                    // Writes the whole temp array, 50 bytes for a parsed record. An Account
                    // created elsewhere starts with temp null and must have it set first.
                    bw.Write(temp.temp);
                }

                // ETX ends the frame after the final account record.
                bw.Write(ETX);

                rtn = ms.ToArray();
            }
            finally
            {
                bw.Close();
                ms.Close();

                bw = null;
                ms = null;
            }

            return rtn;
        }
        #endregion

    }
}
