// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.IO;
using System.Text;

namespace TradeServer
{
    /// <summary>Writes a message body field by field (little-endian numbers, fixed-width text).</summary>
    public sealed class BodyWriter
    {
        private readonly MemoryStream _ms = new MemoryStream();

        public BodyWriter U16(int value) { return Raw(BitConverter.GetBytes((ushort)value)); }
        public BodyWriter I32(int value) { return Raw(BitConverter.GetBytes(value)); }
        public BodyWriter U64(ulong value) { return Raw(BitConverter.GetBytes(value)); }
        public BodyWriter Char(char value) { _ms.WriteByte((byte)value); return this; }

        /// <summary>ASCII text cut or padded to width.</summary>
        public BodyWriter Ascii(string text, int width, char pad = ' ')
        {
            return Text(Encoding.ASCII, text, width, pad);
        }

        /// <summary>UTF-8 text cut or padded to width (in bytes).</summary>
        public BodyWriter Utf8(string text, int width, char pad = ' ')
        {
            return Text(Encoding.UTF8, text, width, pad);
        }

        public BodyWriter Raw(byte[] bytes)
        {
            _ms.Write(bytes, 0, bytes.Length);
            return this;
        }

        public byte[] ToArray() { return _ms.ToArray(); }

        private BodyWriter Text(Encoding encoding, string text, int width, char pad)
        {
            byte[] field = new byte[width];
            for (int i = 0; i < width; i++) field[i] = (byte)pad;
            byte[] bytes = encoding.GetBytes(text ?? "");
            Array.Copy(bytes, field, Math.Min(width, bytes.Length));
            return Raw(field);
        }
    }

    /// <summary>Reads a request body field by field, from offset 0.</summary>
    public sealed class BodyReader
    {
        private readonly byte[] _body;

        public BodyReader(byte[] body) { _body = body; }

        public int Position { get; set; }

        public ushort U16() { ushort v = BitConverter.ToUInt16(_body, Position); Position += 2; return v; }
        public int I32() { int v = BitConverter.ToInt32(_body, Position); Position += 4; return v; }
        public char Char() { return (char)_body[Position++]; }
        public BodyReader Skip(int count) { Position += count; return this; }
        public byte[] Bytes(int count) { byte[] b = new byte[count]; Array.Copy(_body, Position, b, 0, count); Position += count; return b; }

        /// <summary>Fixed-width text, spaces and NULs trimmed.</summary>
        public string Ascii(int width) { return Text(Encoding.ASCII, width); }
        public string Utf8(int width) { return Text(Encoding.UTF8, width); }

        private string Text(Encoding encoding, int width)
        {
            string s = encoding.GetString(_body, Position, Math.Min(width, _body.Length - Position));
            Position += width;
            return s.Trim(' ', '\0');
        }
    }
}
