// Stand-in for the broker's trading server, used for development and tests.
using System;
using System.IO;
using System.Text;

namespace TradeServer
{
    /// <summary>
    /// One frame on the wire: STX 0xFE, dataType (UInt16 LE), topic (16 bytes ASCII, NUL-padded),
    /// a reserved byte 0, body length (UInt16 LE), body, ETX 0xFD.
    /// </summary>
    public static class Frame
    {
        public const byte STX = 0xFE;
        public const byte ETX = 0xFD;
        public const int TopicLength = 16;
        private const int HeadLength = 2 + TopicLength + 1 + 2;

        public const ushort HandShake = 0;
        public const ushort HeartBeat = 1;
        public const ushort Subscribe = 2;
        public const ushort Unsubscribe = 3;
        public const ushort Disconnect = 5;

        public static byte[] Build(ushort dataType, string topic, byte[] body)
        {
            topic = topic ?? "";
            body = body ?? new byte[0];
            if (topic.Length > TopicLength)
                throw new ArgumentException("topic longer than " + TopicLength + ": " + topic);
            if (body.Length > ushort.MaxValue)
                throw new ArgumentException("body longer than " + ushort.MaxValue);

            byte[] frame = new byte[1 + HeadLength + body.Length + 1];
            frame[0] = STX;
            BitConverter.GetBytes(dataType).CopyTo(frame, 1);
            Encoding.ASCII.GetBytes(topic).CopyTo(frame, 3);
            BitConverter.GetBytes((ushort)body.Length).CopyTo(frame, 3 + TopicLength + 1);
            body.CopyTo(frame, 1 + HeadLength);
            frame[frame.Length - 1] = ETX;
            return frame;
        }

        /// <summary>Reads the next frame; false at the end of the stream.</summary>
        public static bool Read(Stream stream, out ushort dataType, out string topic, out byte[] body)
        {
            byte[] one = new byte[1];
            byte[] head = new byte[HeadLength];
            while (true)
            {
                dataType = 0;
                topic = null;
                body = null;
                if (!ReadFully(stream, one)) return false;
                if (one[0] != STX) continue;
                if (!ReadFully(stream, head)) return false;
                body = new byte[BitConverter.ToUInt16(head, HeadLength - 2)];
                if (!ReadFully(stream, body) || !ReadFully(stream, one)) return false;
                if (one[0] != ETX) continue;

                dataType = BitConverter.ToUInt16(head, 0);
                topic = Encoding.ASCII.GetString(head, 2, TopicLength);
                int nul = topic.IndexOf('\0');
                if (nul >= 0) topic = topic.Substring(0, nul);
                return true;
            }
        }

        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                int n = stream.Read(buffer, offset, buffer.Length - offset);
                if (n <= 0) return false;
                offset += n;
            }
            return true;
        }
    }
}
