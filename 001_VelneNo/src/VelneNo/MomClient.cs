/*
 * Keeps one TCP connection to a message server, writes framed messages to it and runs a background
 * reader thread that parses incoming frames and dispatches them. Connect opens the socket and
 * starts ReceiveLoop on that connection's stream. The server's handshake frame then sets UserNo
 * and moves Status to CS_CONNECTED; only after that do Publish, Subscribe and Unsubscribe send
 * anything. Send and Close share _sendLock, so a write never overlaps the stream being cleared.
 * Close compares the stream it was given with the current one, so only the first closer of a
 * connection tears it down, clears the subscription list and raises the status event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace VelneNo
{
    /// <summary>
    /// MOM 用戶端: 一條 TCP 連線, 訂閱主題, 發布電文到服務主題
    /// 封包: STX, dataType(2), topic(16), 保留(1), length(2), body, ETX
    /// </summary>
    public class MomClient
    {
        /// <summary>
        /// Counts the 21 bytes between STX and the body. A whole frame is 1 + 21 + body + 1 bytes,
        /// so a 10-byte body gives a 33-byte frame.
        /// </summary>
        private const int FRAME_HEAD = 2 + 16 + 1 + 2;   //dataType + topic + 保留 + length

        /// <summary>
        /// Static, so every MomClient with the same LogFile path writes through one LogWriter.
        /// Access is guarded by locking the dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, LogWriter> _logWriters = new Dictionary<string, LogWriter>();

        /// <summary>
        /// Serializes frame writes against each other and against the teardown in Close.
        /// </summary>
        private readonly object _sendLock = new object();
        private TcpClient _tcp;
        private NetworkStream _stream;
        /// <summary>
        /// Written by the reader thread on each heartbeat and read by ServerTime without a lock.
        /// </summary>
        private ulong _serverTime;

        /// <summary>使用者訂閱的主題 (序號, 主題)</summary>
        protected Dictionary<int, string> _channels = new Dictionary<int, string>();
        /// <summary>
        /// Only ever increments, so the first user subscription gets key 1 and keys are not reused
        /// after an Unsubscribe.
        /// </summary>
        private int _channelSeq;

        /// <summary>
        /// Raised on the reader thread, from OnFrame.
        /// </summary>
        public event OnRcvData_EventHandler OnRcvData;
        /// <summary>
        /// Raised on the reader thread, or on the thread that calls Connect or Disconnect.
        /// </summary>
        public event OnStatus_EventHandler OnStatus;

        /// <summary>連線狀態</summary>
        public CONNECTION_STATUS Status { get; private set; } = CONNECTION_STATUS.CS_DISCONNECTED;

        /// <summary>伺服器交握時給的使用者編號</summary>
        public ushort UserNo { get; private set; }

        /// <summary>本機 IPv4 位址</summary>
        public byte[] IP { get; private set; } = new byte[4];

        /// <summary>可訂閱數量上限</summary>
        public int Qnum { get; set; } = 255;

        /// <summary>伺服器強制斷線</summary>
        public bool FroceToDisconnect { get; set; }

        /// <summary>日誌檔路徑, 空白則不寫日誌</summary>
        public string LogFile { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MomClient.log");

        public readonly DateTime unixBaseTime = new DateTime(1970, 1, 1);

        /// <summary>
        /// Counts only subscriptions made with flag true, since only those are added to _channels.
        /// </summary>
        public int SubscribeCount { get { lock (_channels) return _channels.Count; } }

        /// <summary>伺服器時間: 1970 年起的奈秒數 (心跳帶來)</summary>
        public ulong ServerTime() { return _serverTime; }

        /// <summary>連線到伺服器, 交握完成時發出 CONNECT_SUCCESS</summary>
        /// <returns>0:已連線, -1:連線失敗</returns>
        public int Connect(string host, int port)
        {
            // Drops any previous connection without raising a status event. The old server still
            // gets a DT_DISCONNECT frame first.
            Disconnect(false);
            // Cleared so that a later drop of this connection is not reported as forced by the
            // server.
            FroceToDisconnect = false;
            Status = CONNECTION_STATUS.CS_CONNECTING;
            TcpClient tcp = null;
            try
            {
                tcp = new TcpClient();
                tcp.NoDelay = true;
                // Blocks until the socket connects or throws. Any exception lands in the catch
                // below.
                tcp.Connect(host, port);
                _tcp = tcp;
                _stream = tcp.GetStream();
                // Mapped to IPv4 so IP is always 4 bytes, even when the socket reports an
                // IPv4-mapped IPv6 address.
                IP = ((IPEndPoint)tcp.Client.LocalEndPoint).Address.MapToIPv4().GetAddressBytes();
            }
            catch (Exception ex)
            {
                // On failure the half-made client is closed, _tcp and _stream are left unchanged,
                // and CONNECT_FAIL carries the UTF-8 reason text.
                if (tcp != null) tcp.Close();
                Status = CONNECTION_STATUS.CS_DISCONNECTED;
                Log("[M]連線失敗:" + ex.Message);
                RaiseStatus(MESSAGE_TYPE.CONNECT_FAIL, Encoding.UTF8.GetBytes("[M]連線失敗:" + ex.Message));
                return -1;
            }
            // The socket is open but the handshake has not arrived yet, so Publish and Subscribe
            // still return -1 until OnFrame sets CS_CONNECTED.
            Status = CONNECTION_STATUS.CS_CONNECTREADY;
            Log("[M]連線:" + host + ":" + port);
            // A background thread does not keep the process alive. The stream is passed as state,
            // so the loop and its final Close refer to this connection even if a later Connect
            // replaces _stream.
            Thread reader = new Thread(ReceiveLoop) { IsBackground = true, Name = "MomClient" };
            reader.Start(_stream);
            return 0;
        }

        /// <summary>中斷連線</summary>
        public void Disconnect()
        {
            Disconnect(true);
        }

        /// <summary>
        /// notify is false only when called from Connect, which suppresses both the log line and
        /// the status event.
        /// </summary>
        private void Disconnect(bool notify)
        {
            NetworkStream stream = _stream;
            if (stream == null) return;
            // Sent with an empty topic before closing. If the write fails, Send just returns false
            // and the close goes on.
            Send((ushort)DATA_TYPE.DT_DISCONNECT, "", new byte[0]);
            // FroceToDisconnect is true once the server has sent DT_DISCONNECT, which picks the
            // forced-disconnect reason.
            Close(stream, notify ? (FroceToDisconnect ? "[M]伺服器強制斷線" : "[M]已中斷連線") : null);
        }

        private void Close(NetworkStream stream, string reason)
        {
            lock (_sendLock)
            {
                // A stream that is no longer current means this connection was already closed or
                // replaced. For example, after Disconnect, the reader thread's own Close returns
                // here, so the event is not raised twice.
                if (_stream != stream) return;
                _stream = null;
                Status = CONNECTION_STATUS.CS_DISCONNECTED;
                // Errors from closing the socket are ignored so the cleanup below still runs.
                try { _tcp.Close(); } catch { }
                _tcp = null;
            }
            // Every user subscription is forgotten, so after reconnecting the topics must be
            // subscribed again.
            lock (_channels) _channels.Clear();
            // A null reason closes quietly, with no log line and no CONNECT_FAIL.
            if (reason != null)
            {
                Log(reason);
                RaiseStatus(MESSAGE_TYPE.CONNECT_FAIL, Encoding.UTF8.GetBytes(reason));
            }
        }

        /// <summary>發布電文到主題</summary>
        /// <returns>0:已送出, -1:網路不通, -2:無電文, -4:主題長度超過16</returns>
        public sbyte Publish(string topic, ushort dataType, byte[] body)
        {
            // The limit is in characters, matching the 16-byte topic field. An empty topic passes.
            if (topic == null || topic.Length > 16) return -4;
            if (body == null) return -2;
            if (Status != CONNECTION_STATUS.CS_CONNECTED) return -1;
            // A write that fails after the status check also gives -1.
            return (sbyte)(Send(dataType, topic, body) ? 0 : -1);
        }

        /// <summary>訂閱主題</summary>
        /// <param name="flag">true: 列入使用者訂閱清單 (受 Qnum 限制)</param>
        /// <returns>0:成功, -1:網路不通, -3:超過訂閱數量, -4:主題長度超過16</returns>
        public int Subscribe(string topic, bool flag)
        {
            if (topic == null || topic.Length > 16) return -4;
            if (Status != CONNECTION_STATUS.CS_CONNECTED) return -1;
            lock (_channels)
            {
                // A topic already in the user list returns 0 without resending. A topic subscribed
                // with flag false is never listed, so subscribing to it again sends again.
                if (_channels.ContainsValue(topic)) return 0;
                // Qnum caps only listed subscriptions; unlisted ones are not counted.
                if (flag && _channels.Count >= Qnum) return -3;
                // Sending while holding the _channels lock keeps the list in step with what was
                // sent. A failed send adds nothing.
                if (!Send((ushort)DATA_TYPE.DT_SUBSCRIBE_TOPIC, topic, new byte[0])) return -1;
                if (flag) _channels.Add(++_channelSeq, topic);
            }
            return 0;
        }

        /// <summary>取消訂閱主題</summary>
        /// <returns>0:成功, -1:網路不通, -4:主題長度超過16</returns>
        public int Unsubscribe(string topic)
        {
            if (topic == null || topic.Length > 16) return -4;
            if (Status != CONNECTION_STATUS.CS_CONNECTED) return -1;
            // Sent to the server even when the topic is not in the user list.
            if (!Send((ushort)DATA_TYPE.DT_UNSUBSCRIBE_TOPIC, topic, new byte[0])) return -1;
            lock (_channels)
            {
                // Removes only the first match and breaks at once, so the dictionary is not
                // enumerated after it has been modified.
                foreach (KeyValuePair<int, string> ch in _channels)
                    if (ch.Value == topic) { _channels.Remove(ch.Key); break; }
            }
            return 0;
        }

        public void Log(string msg)
        {
            // A null or empty LogFile turns logging off.
            if (string.IsNullOrEmpty(LogFile)) return;
            LogWriter writer;
            lock (_logWriters)
            {
                // Writers are created lazily per path. If the constructor throws, the message is
                // dropped and the next call tries again.
                if (!_logWriters.TryGetValue(LogFile, out writer))
                {
                    try { writer = new LogWriter(LogFile); }
                    catch (Exception) { return; }
                    _logWriters.Add(LogFile, writer);
                }
            }
            writer.Add(msg);
        }

        private bool Send(ushort dataType, string topic, byte[] body)
        {
            // Byte layout: 0 STX, 1–2 dataType, 3–18 topic, 19 reserved, 20–21 body length, 22
            // onward body, last byte ETX. The fresh array is zero-filled, so a short topic is
            // NUL-padded and the reserved byte is 0.
            byte[] frame = new byte[1 + FRAME_HEAD + body.Length + 1];
            frame[0] = 0xFE;
            // BitConverter uses the machine's byte order, which is little-endian on common
            // platforms.
            BitConverter.GetBytes(dataType).CopyTo(frame, 1);
            // Characters outside ASCII become '?' when encoded.
            Encoding.ASCII.GetBytes(topic).CopyTo(frame, 3);
            BitConverter.GetBytes((ushort)body.Length).CopyTo(frame, 20);
            body.CopyTo(frame, 22);
            frame[frame.Length - 1] = 0xFD;
            // The frame is built outside the lock. Only the write is locked, so concurrent senders
            // never interleave bytes.
            lock (_sendLock)
            {
                // Returns false once Close has cleared the stream.
                if (_stream == null) return false;
                try { _stream.Write(frame, 0, frame.Length); return true; }
                catch (Exception) { return false; }
            }
        }

        private void ReceiveLoop(object state)
        {
            NetworkStream stream = (NetworkStream)state;
            try
            {
                byte[] one = new byte[1];
                while (true)
                {
                    // Bytes are read one at a time and discarded until an STX appears, which lets
                    // the reader resync after garbage.
                    if (!ReadFully(stream, one, 1)) break;
                    if (one[0] != 0xFE) continue;
                    byte[] head = new byte[FRAME_HEAD];
                    if (!ReadFully(stream, head, FRAME_HEAD)) break;
                    ushort dataType = BitConverter.ToUInt16(head, 0);
                    // The length sits at head offset 19.
                    int len = BitConverter.ToUInt16(head, FRAME_HEAD - 2);
                    // src holds the topic and reserved byte (19 bytes) followed by the body. For
                    // example, an 8-byte heartbeat gives a 27-byte src with the body at 19–26.
                    byte[] src = new byte[FRAME_HEAD - 2 + len];
                    Array.Copy(head, 2, src, 0, FRAME_HEAD - 2);
                    // The body is read straight into src at offset 19, then one more byte that
                    // should be ETX.
                    if (!ReadFully(stream, src, len, FRAME_HEAD - 2) || !ReadFully(stream, one, 1)) break;
                    // A frame without ETX is dropped after its body has been consumed, and
                    // scanning resumes from the next byte.
                    if (one[0] != 0xFD) continue;
                    // A false return means the server asked to disconnect, which ends the loop.
                    if (!OnFrame(dataType, src)) break;
                }
            }
            catch (Exception ex)
            {
                Log("[M]接收錯誤:" + ex.Message);
            }
            // Runs on every exit: end of stream, read error or forced disconnect. It does nothing
            // if the connection was already closed or replaced.
            Close(stream, FroceToDisconnect ? "[M]伺服器強制斷線" : "[M]連線中斷");
        }

        /// <returns>false: 伺服器結束連線</returns>
        private bool OnFrame(ushort dataType, byte[] src)
        {
            int bodyStart = FRAME_HEAD - 2;
            switch ((DATA_TYPE)dataType)
            {
                case DATA_TYPE.DT_HAND_SHAKE:
                    // The first two body bytes are the user number. Setting CS_CONNECTED is what
                    // enables Publish, Subscribe and Unsubscribe.
                    UserNo = BitConverter.ToUInt16(src, bodyStart);
                    Status = CONNECTION_STATUS.CS_CONNECTED;
                    Log("[M]交握完成 UserNo:" + UserNo);
                    RaiseStatus(MESSAGE_TYPE.CONNECT_SUCCESS, null);
                    return true;
                case DATA_TYPE.DT_HEART_BEAT:
                    // A body shorter than 8 bytes throws here; ReceiveLoop catches it, logs it and
                    // closes the connection. The whole heartbeat body is passed on with HEARTBEAT.
                    _serverTime = BitConverter.ToUInt64(src, bodyStart);
                    byte[] beat = new byte[src.Length - bodyStart];
                    Array.Copy(src, bodyStart, beat, 0, beat.Length);
                    RaiseStatus(MESSAGE_TYPE.HEARTBEAT, beat);
                    return true;
                case DATA_TYPE.DT_DISCONNECT:
                    // Marks the close as forced so ReceiveLoop picks the forced reason.
                    FroceToDisconnect = true;
                    return false;
                // These control frames are consumed here and never reach OnRcvData.
                case DATA_TYPE.DT_SUBSCRIBE_TOPIC:
                case DATA_TYPE.DT_UNSUBSCRIBE_TOPIC:
                case DATA_TYPE.DT_ENCODE_KEY:
                case DATA_TYPE.DT_RECONNECT:
                    return true;
            }
            // Every other type goes to OnRcvData with the full src: topic at 0–15 and body from
            // 19. Copying the delegate first avoids a race with handlers being removed.
            OnRcvData_EventHandler handler = OnRcvData;
            if (handler != null)
            {
                // Handler exceptions are logged so they do not end the receive loop.
                try { handler(this, dataType, src); }
                catch (Exception ex) { Log("[M]處理電文錯誤(" + dataType + "):" + ex); }
            }
            return true;
        }

        private void RaiseStatus(MESSAGE_TYPE status, byte[] msg)
        {
            OnStatus_EventHandler handler = OnStatus;
            if (handler == null) return;
            // msg may be null, as with CONNECT_SUCCESS.
            try { handler(this, status, msg); }
            catch (Exception ex) { Log("[M]處理狀態錯誤(" + status + "):" + ex); }
        }

        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than asked; 21 bytes arriving as 10
        /// then 11 take two reads. A return of 0 means the peer closed, giving false.
        /// </summary>
        private static bool ReadFully(Stream stream, byte[] buf, int count, int offset = 0)
        {
            int end = offset + count;
            while (offset < end)
            {
                int n = stream.Read(buf, offset, end - offset);
                if (n <= 0) return false;
                offset += n;
            }
            return true;
        }
    }
}
