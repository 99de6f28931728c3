/*
 * Drives a MomClient against an in-process server through MomHarness, checking connect, publish
 * and subscribe round trips, heartbeats, both ways of disconnecting and the client's return codes,
 * plus one check on LogWriter. Each test builds its own harness in a using block, so client and
 * server are torn down even when an assert fails. Results arrive on other threads and are read
 * back through the harness's blocking waits, which throw on timeout instead of hanging.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using VelneNo;
using Xunit;

namespace BackEnd.Tests
{
    public class MomClientTests
    {
        [Fact]
        public void Connect_GivesConnectSuccessAndUserNo()
        {
            using (var h = new MomHarness())
            {
                Assert.Equal(0, h.Client.Connect("127.0.0.1", h.Server.Port));
                // CONNECT_SUCCESS carries no message, so WaitStatus returns null for it; a missing
                // status would throw a TimeoutException instead.
                Assert.Null(h.WaitStatus(MESSAGE_TYPE.CONNECT_SUCCESS));

                Assert.Equal(CONNECTION_STATUS.CS_CONNECTED, h.Client.Status);
                Assert.NotEqual(0, h.Client.UserNo);
                // Single() also checks that the server holds exactly one session, the one this
                // client opened.
                Assert.Equal(h.Server.Sessions.Single().UserNo, h.Client.UserNo);
            }
        }

        [Fact]
        public void LogWriter_TerminateRightAfterAdd_WritesTheQueuedLine()
        {
            // twenty writers: the writer thread wakes after Terminate in some of them
            string[] files = Enumerable.Range(0, 20).Select(i => Path.GetTempFileName()).ToArray();
            try
            {
                foreach (string file in files)
                {
                    var writer = new LogWriter(file);
                    writer.Add("first");
                    // Terminate comes straight after Add, so the queued line must still be written
                    // even when the writer thread only wakes after termination.
                    writer.Terminate();
                }
                // The write can finish after Terminate returns, so each file is polled for up to
                // two seconds; the line must end with "] first" and a newline, whatever the writer
                // puts before it.
                foreach (string file in files)
                    Assert.True(SpinWait.SpinUntil(() => ReadShared(file).EndsWith("] first" + Environment.NewLine), 2000));
            }
            finally
            {
                foreach (string file in files) File.Delete(file);
            }
        }

        /// <summary>
        /// Opens with FileShare.ReadWrite so the read doesn't fail while a writer still holds the
        /// file open for writing.
        /// </summary>
        private static string ReadShared(string file)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        [Fact]
        public void Publish_ToSubscribedTopic_ComesBackThroughOnRcvData()
        {
            using (var h = new MomHarness())
            {
                h.Connect();
                // Bytes above 0x7F check that the body passes through as raw bytes, not as text.
                byte[] body = { 1, 2, 3, 0xFE, 0xFD };

                Assert.Equal(0, h.Client.Subscribe("Echo.T", true));
                Assert.Equal(0, h.Client.Publish("Echo.T", 777, body));

                // src holds the topic in a 16-byte NUL-padded field, then three bytes the test
                // skips, then the body; "Echo.T" is 6 characters plus 10 NULs.
                var (dataType, src) = h.WaitData();
                Assert.Equal(777, dataType);
                Assert.Equal("Echo.T".PadRight(16, '\0'), Encoding.ASCII.GetString(src, 0, 16));
                Assert.Equal(body, src.Skip(19).ToArray());
            }
        }

        [Fact]
        public void Publish_ToService_HandsBodyToItAndItsReplyComesBack()
        {
            using (var h = new MomHarness())
            {
                string subscribed = null;
                h.Server.Subscribed += (session, topic) => subscribed = topic;
                // The service answers on the caller's own topic, "UN" plus the user number as five
                // digits (user 42 gives "UN00042"), with the data type raised by one.
                h.Server.Register("Echo.Sv", (session, dataType, body) =>
                    session.Send("UN" + session.UserNo.ToString("00000"), (ushort)(dataType + 1), body));
                h.Connect();
                string replyTopic = "UN" + h.Client.UserNo.ToString("00000");

                Assert.Equal(0, h.Client.Subscribe(replyTopic, false));
                Assert.Equal(0, h.Client.Publish("Echo.Sv", 100, new byte[] { 9, 8, 7 }));

                var (dataType, src) = h.WaitData();
                // 100 sent and 101 back shows the reply came from the handler's +1, not from an
                // echo of the publish.
                Assert.Equal(101, dataType);
                Assert.Equal(new byte[] { 9, 8, 7 }, src.Skip(19).ToArray());
                Assert.Equal(replyTopic, subscribed);
            }
        }

        [Fact]
        public void Heartbeat_GivesServerTime()
        {
            // A 50 ms interval makes a heartbeat arrive well inside the harness timeout.
            using (var h = new MomHarness(heartbeatInterval: 50))
            {
                h.Connect();

                byte[] msg = h.WaitStatus(MESSAGE_TYPE.HEARTBEAT);

                // The heartbeat message is one 8-byte unsigned count read with BitConverter; the
                // client's ServerTime must not be behind it.
                Assert.Equal(8, msg.Length);
                Assert.True(h.Client.ServerTime() >= BitConverter.ToUInt64(msg, 0));
                // ServerTime is divided by 100 to give 100-ns ticks, so the test counts it in
                // nanoseconds from unixBaseTime; the result must lie between five seconds before
                // now and one second after.
                DateTime serverTime = h.Client.unixBaseTime.AddTicks((long)(h.Client.ServerTime() / 100));
                Assert.InRange(serverTime, DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow.AddSeconds(1));
            }
        }

        [Fact]
        public void Disconnect_GivesConnectFail()
        {
            using (var h = new MomHarness())
            {
                h.Connect();

                h.Client.Disconnect();

                Assert.NotNull(h.WaitStatus(MESSAGE_TYPE.CONNECT_FAIL));
                Assert.Equal(CONNECTION_STATUS.CS_DISCONNECTED, h.Client.Status);
                // A disconnect the client asked for leaves FroceToDisconnect false, and the server
                // then drops the session.
                Assert.False(h.Client.FroceToDisconnect);
                Assert.True(SpinWait.SpinUntil(() => h.Server.Sessions.Length == 0, MomHarness.Timeout));
            }
        }

        [Fact]
        public void ServerStop_GivesConnectFail()
        {
            using (var h = new MomHarness())
            {
                h.Connect();

                h.Server.Stop();

                Assert.NotNull(h.WaitStatus(MESSAGE_TYPE.CONNECT_FAIL));
                Assert.Equal(CONNECTION_STATUS.CS_DISCONNECTED, h.Client.Status);
                // When the server goes away instead, FroceToDisconnect is set.
                Assert.True(h.Client.FroceToDisconnect);
            }
        }

        [Fact]
        public void PublishAndSubscribe_ReturnCodes()
        {
            using (var h = new MomHarness())
            {
                // Before Connect, both calls return -1.
                Assert.Equal(-1, h.Client.Publish("Echo.T", 777, new byte[1]));
                Assert.Equal(-1, h.Client.Subscribe("Echo.T", true));

                h.Connect();
                // Qnum caps the number of subscriptions: with 2, the third returns -3 and
                // SubscribeCount stays at 2.
                h.Client.Qnum = 2;
                Assert.Equal(0, h.Client.Subscribe("A", true));
                Assert.Equal(0, h.Client.Subscribe("B", true));
                Assert.Equal(-3, h.Client.Subscribe("C", true));
                Assert.Equal(2, h.Client.SubscribeCount);

                // 17 characters, one more than the 16-byte topic field, gives -4 from both
                // Subscribe and Publish.
                string longTopic = new string('T', 17);
                Assert.Equal(-4, h.Client.Subscribe(longTopic, true));
                Assert.Equal(-4, h.Client.Publish(longTopic, 777, new byte[1]));
            }
        }
    }
}
