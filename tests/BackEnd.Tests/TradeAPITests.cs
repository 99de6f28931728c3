/*
 * Connects a TradeAPI to the in-process server, then checks that it reports success and that the
 * server session gets subscribed to the notice topic and the user topic.
 */
using System;
using System.Threading;
using PriraLia;
using TradeServer;
using VelneNo;
using Xunit;

namespace BackEnd.Tests
{
    public class TradeAPITests
    {
        [Fact]
        public void Connect_ReportsConnection_AndSubscribesUserAndNoticeTopics()
        {
            using (var h = new TradeHarness())
            {
                Assert.Equal(0, h.Api.Connect("127.0.0.1", h.Server.Port));
                Assert.Contains("連線成功", h.WaitStatus(MESSAGE_TYPE.CONNECT_SUCCESS));
                Session session = h.Server.Sessions[0];
                // The subscription can arrive after the connect status, so this polls for up to 5
                // seconds.
                Assert.True(SpinWait.SpinUntil(() => session.IsSubscribed("NoticeT"), 5000));
                Assert.True(session.IsSubscribed(LoginService.UserTopic(h.Api.UserNo)));
            }
        }
    }
}
