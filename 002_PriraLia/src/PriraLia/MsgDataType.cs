/*
 * Names three message data type numbers, 314 to 316, as ushort values.
 */
namespace PriraLia
{
    public enum MsgDataType : ushort
    {
        COVER_DETAIL_GROUP_R_EX = 314,  //平倉明細(群組)查詢回覆
        COVER_DETAIL_GROUP_Q_EX = 315,  //部位彙總查詢
        POSITION_SUM_EX_R = 316         //部位彙總查詢回覆
    }
}
