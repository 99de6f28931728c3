/*
 * Reads a fixed six-byte status body of type 9000: a market type char, a two-byte session, a
 * two-byte group and a status char, so length ends at momBodyStart + 6.
 */
using System;
using System.Text;

namespace VelneNo
{
  public class MB9000 : MomBase
  {
    public char MarketType { get; set; }
    public UInt16 Session { get; set; }
    public UInt16 Group { get; set; }
    public char Status { get; set; }
    private readonly UInt16 DT = 9000;

    public MB9000(byte[] src)
    {
      dataType = DT; length = 0;
      Int32 i = momBodyStart;
      MarketType = (char)src[i]; i++;
      Session = BitConverter.ToUInt16(src, i); i += 2;
      Group = BitConverter.ToUInt16(src, i); i += 2;
      Status = (char)src[i]; i++;
      length = (UInt16)i;
    }
    public override string toLog()
    {
      StringBuilder s = new StringBuilder();
      s.Append(MarketType).Append('|').Append(Session).Append('|').Append(Group)
        .Append('|').Append(Status);
      return s.ToString();
    }
    public override string ToString() { return toLog(); }
    /// <summary>
    /// Gives null, so this type has no byte form to send.
    /// </summary>
    public override byte[] toBytes()
    {
      return null;//no snd!!
    }
  }
}
