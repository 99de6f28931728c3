/*
 * Parses and rebuilds a single type-114 body: a one-byte type, a two-byte length, and that many
 * bytes of UTF-8 content with trailing NULs trimmed. length ends at the offset just past the
 * content, and toBytes writes the three fields back, padding content with spaces.
 */
using System;
using System.Text;
using System.Linq;
using System.IO;

namespace VelneNo
{
  public class MB114 : MomBase
  {
    private readonly UInt16 DT = 114;

    #region "Public Properties"
    public char type;
    public UInt16 content_len;
    public string content;
    #endregion
    public MB114(byte[] src)
    {
      dataType = DT; length = 0;
      Int32 i = momBodyStart;
      type = (char)src[i]; i++;
      content_len = BitConverter.ToUInt16(src, i); i += 2;
      content = UTF8Encoder.GetString(src, i, content_len).Trim("\0".ToArray());
      i += content_len;
      // With content_len = 20, length is momBodyStart + 23.
      length = (UInt16)i;
    }
    public override string toLog()
    {
      StringBuilder s = new StringBuilder();
      s.Append(type)
        .Append('|').Append(content_len)
        .Append('|').Append(content);
      return s.ToString();
    }
    public override string ToString() { return toLog(); }
    public override byte[] toBytes()
    {
      MemoryStream ms = new MemoryStream();
      BinaryWriter wr = new BinaryWriter(ms);
      byte[] r = null;
      try
      {
        wr.Write(type);
        wr.Write(BitConverter.GetBytes(content_len), 0, 2);
        wr.Write(UTF8Encoder.GetBytes(content.PadRight(content_len, ' ')), 0, content_len);
        r = ms.ToArray();
      }
      finally
      {
        wr.Close(); ms.Close(); wr = null; ms = null;
      }
      return r;
    }
  }
}
