/*
 * Abstract base for message objects. It supplies two frame marker bytes, a topic length of 16, a
 * '|' separator, a body start offset of 19, and ASCII, UTF-8 and code page 950 encoders.
 * Subclasses must implement toLog; toBytes returns null unless overridden.
 */
using System;
using System.Text;

namespace VelneNo
{
    [Serializable]
    public abstract class MomBase
    {
        protected readonly byte STX = 0xFE; //頭檔
        protected readonly byte ETX = 0xFD;	//尾檔

        public UInt16 dataType { get; set; }   //訊息別
        protected UInt16 length { get; set; }

        protected readonly UInt16 TOPIC_LEN = 16;	//資料代碼長度
        protected readonly char breakChar = '|';	//分隔字元
        protected readonly int momBodyStart = 19;	//訊息本體起始位置
        protected readonly char NULL = '\0';

        protected System.Text.ASCIIEncoding ASCIIEncoder = new ASCIIEncoding();
        protected System.Text.UTF8Encoding UTF8Encoder = new UTF8Encoding();
        protected System.Text.Encoding CP950Encoding = System.Text.Encoding.GetEncoding(950);

        protected readonly decimal StkPriceDecimal = 10000m;   //StkPriceDecimal


        public virtual byte[] toBytes() { return null; }
        public abstract string toLog();
        /// <summary>
        /// Releases nothing; it only tells the GC to skip finalizing this object.
        /// </summary>
        public void Dispose() { GC.SuppressFinalize(this); }


    }
}
