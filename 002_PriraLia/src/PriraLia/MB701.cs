/*
 * Decodes the reply to a transfer request from a raw packet whose body starts at momBodyStart. The
 * public constructor first runs the private one to set data type 701. It then reads fixed-width
 * fields in order with a running index, ending with a variable-length message whose byte count
 * comes from a two-character decimal field. The type is receive-only: toBytes throws, and toLog
 * renders every field pipe-separated.
 */
using VelneNo;
using System;
using System.Text;

namespace PriraLia
{
    /// <summary>
    /// 集保轉撥申請回報 
    /// </summary>
    public class MB701 : MomBase
    {
        /// <summary>
        /// 查詢結果
        /// </summary>
        public UInt16 Code { get; }

        /// <summary>
        /// 與 Money.Sv/MB700 Channel 相同，若查詢系統所有要求爲 ZZZZZ
        /// </summary>
        public string Channel { get; }

        /// <summary>
        /// 與 Money.Sv/MB700 UserDef 相同
        /// </summary>
        public string UserDef { get; }

        /// <summary>
        /// 與 Money.Sv/MB700 Channel 相同
        /// </summary>
        public string RequestUid { get; }

        /// <summary>
        /// 回覆申請狀態：'VR'/'ZZ'/'ER'/'CC'
        /// </summary>
        public string Status { get; }

        /// <summary>
        /// 申請日期：'YYYYMMDD'
        /// </summary>
        public string OrderDate { get; }

        /// <summary>
        /// 申請狀態最後異動時間：'YYYYMMDDHH'
        /// </summary>
        public string LastModify { get; }

        /// <summary>
        /// 交易日期：'YYYYMMDD'，ERROR 時為 0 (String 8 Bytes)
        /// </summary>
        public string TradeDate { get; }

        /// <summary>
        /// 回覆訊息長度
        /// </summary>
        public UInt16 MessageLength { get; }

        /// <summary>
        /// 回覆訊息
        /// </summary>
        public string Message { get; }

        private MB701()
        {
            dataType = 701;
            length = 0;
        }

        /// <summary>
        /// Fixed part after momBodyStart: Code 2, Channel 5, UserDef 7, RequestUid 36, Status 2,
        /// OrderDate 8, LastModify 10, TradeDate 8 and the length field 2, 80 bytes in all,
        /// followed by the message bytes.
        /// </summary>
        public MB701(byte[] src)
            : this()
        {
            int index = momBodyStart;

            // Code is binary in host byte order; every other field is UTF-8 text trimmed of
            // surrounding whitespace.
            Code = BitConverter.ToUInt16(src, index); index = index + 2;
            Channel = UTF8Encoder.GetString(src, index, 5).Trim(); index = index + 5;
            UserDef = UTF8Encoder.GetString(src, index, 7).Trim(); index = index + 7;
            RequestUid = UTF8Encoder.GetString(src, index, 36).Trim(); index = index + 36;
            Status = UTF8Encoder.GetString(src, index, 2).Trim(); index = index + 2;
            OrderDate = UTF8Encoder.GetString(src, index, 8).Trim(); index = index + 8;
            LastModify = UTF8Encoder.GetString(src, index, 10).Trim(); index = index + 10;
            TradeDate = UTF8Encoder.GetString(src, index, 8).Trim(); index = index + 8;
            // The message length arrives as text, not binary. "42" gives 42, so the largest
            // expressible length is 99; blank or non-numeric text yields 0, and Message then
            // becomes empty instead of failing.
            UInt16.TryParse(UTF8Encoder.GetString(src, index, 2).Trim(), out UInt16 messageLength);
            MessageLength = messageLength; index = index + 2;
            // The message is read as MessageLength bytes, not characters, so multi-byte UTF-8 text
            // yields fewer characters than the count.
            Message = MessageLength > 0 ? UTF8Encoder.GetString(src, index, MessageLength).Trim() : string.Empty;
        }

        public override byte[] toBytes()
            => throw new NotSupportedException();

        public override string toLog()
            => new StringBuilder().Append(dataType)
                .Append('|').Append(Code)
                .Append('|').Append(Channel)
                .Append('|').Append(UserDef)
                .Append('|').Append(RequestUid)
                .Append('|').Append(Status)
                .Append('|').Append(OrderDate)
                .Append('|').Append(LastModify)
                .Append('|').Append(TradeDate)
                .Append('|').Append(MessageLength)
                .Append('|').Append(Message)
                .ToString();
    }
}
