using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net.NetworkInformation;

namespace VelneNo
{
    /// <summary>2.2-1 帳號管理組 </summary>
    public class MB105Account
    {
        #region PROPERTY
        /// <summary> 分行代號</summary>
        public string branch_code;

        /// <summary> 帳號</summary>
        public string account_id;

        /// <summary> 部門代號</summary>
        public string Dept;

        /// <summary> 委託人ID(分戶)</summary>
        public string subaccount_id;

        /// <summary> 營業員代號</summary>
        public string sales_code;

        /// <summary>
        /// Holds a single character rather than a string like OrderFlag, so it defaults to '\0' on
        /// a new instance until assigned.
        /// </summary>
        public char actKind;

        /// <summary> 權限註記 Y:詢價下單, N:沒有詢價下單權限</summary>
        public char EquityFlag;

        /// <summary> 營業員姓名</summary>
        public string SName;

        /// <summary> 電子交易員代號</summary>
        public string AgentID;

        /// <summary> 電子交易員電話</summary>
        public string AgentTel;

        /// <summary> 電子交易員姓名</summary>
        public string AgentName;

        /// <summary> 委託書註記 Y或N</summary>
        public string OrderFlag;

        /// <summary>
        /// Has no initializer, so it stays null on a new instance until a caller assigns an array.
        /// </summary>
        public byte[] temp;
        #endregion
    }
}
