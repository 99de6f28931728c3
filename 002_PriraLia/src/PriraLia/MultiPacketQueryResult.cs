/*
 * Data holder with no logic: a UserDef key, total and current counters, a data type, a MomBase
 * message and an update tick.
 */
using VelneNo;

namespace PriraLia
{
    public class MultiPacketQueryResult
    {
        public string UserDef { get; set; }
        public int TotalNo { get; set; }
        public int CurrentNo { get; set; }

        public int DataType { get; set; }
        public MomBase MBdata { get; set; }
        public int UpdateTick { get; set; }
    }
}
