/*
 * Parses and rebuilds a type-103 notice body. The constructor reads a code, a row count and that
 * many notice records from momBodyStart into notices, and stores the end offset in length. toLog
 * joins all fields with '|', and toBytes writes the body fields back in the same order.
 */
using System;
using System.Text;
using System.Linq;
using System.IO;
using System.Collections.Generic;

namespace VelneNo
{
  public struct NoticeMsg
  {
    public char notice_type;
    public char kind;
    public string post_time;
    public UInt16 content_len;
    public string content;
  }
  public class MB103 : MomBase
  {
    public List<NoticeMsg> notices;
    private readonly UInt16 DT = 103;

    #region "Public Properties"

    public UInt16 code { get; set; }
    public UInt16 rows { get; set; }

    #endregion
    public MB103(byte[] src)
    {
      dataType = DT; length = 0;
      Int32 i = momBodyStart;
      code = BitConverter.ToUInt16(src, i); i += 2;
      rows = BitConverter.ToUInt16(src, i); i += 2;
      notices = new List<NoticeMsg>();
      // Each row takes 18 + content_len bytes. With rows = 2 and content lengths 10 and 5, the
      // loop ends 4 + 28 + 23 = 55 bytes past momBodyStart.
      for (int c = 0; c < rows; c++)
      {
        NoticeMsg n;
        n.notice_type = (char)src[i]; i++;
        n.kind = (char)src[i]; i++;
        n.post_time = ASCIIEncoder.GetString(src, i, 14).Trim("\0".ToArray()); i += 14;
        n.content_len = BitConverter.ToUInt16(src, i); i += 2;
        n.content = UTF8Encoder.GetString(src, i, n.content_len).Trim("\0".ToArray());
        i += n.content_len;
        notices.Add(n);
      }
      // length is the absolute offset after the last row, so it includes the bytes before
      // momBodyStart.
      length = (UInt16)i;
    }
    public override string toLog()
    {
      StringBuilder s = new StringBuilder();
      s.Append(code).Append('|').Append(rows);
      for (int i = 0; i < rows; i++)
      {
        var m = notices[i];
        s.Append('|').Append(m.notice_type).Append('|').Append(m.kind)
          .Append('|').Append(m.post_time).Append('|').Append(m.content_len)
          .Append('|').Append(m.content);
      }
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
        wr.Write(BitConverter.GetBytes(code), 0, 2);
        wr.Write(BitConverter.GetBytes(rows), 0, 2);
        for (int i = 0; i < rows; i++)
        {
          var m = notices[i];
          wr.Write(m.notice_type);
          wr.Write(m.kind);
          // Space padding takes the place of the NULs trimmed on parse, so a round trip need not
          // give back the original bytes.
          wr.Write(ASCIIEncoder.GetBytes(m.post_time.PadRight(14, ' ')));
          wr.Write(BitConverter.GetBytes(m.content_len), 0, 2);
          // Content is padded to content_len and then cut to its first content_len encoded bytes,
          // which keeps the declared length.
          wr.Write(UTF8Encoder.GetBytes(m.content.PadRight(m.content_len, ' ')), 0, m.content_len);
        }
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
