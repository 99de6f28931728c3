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
        public void Connect_ReportsConnection_SubscribesUserAndNoticeTopics_AndPushArrivesAsMessage()
        {
            using (var h = new TradeHarness())
            {
                Assert.Equal(0, h.Api.Connect("127.0.0.1", h.Server.Port));
                Assert.Contains("連線成功", h.WaitStatus(MESSAGE_TYPE.CONNECT_SUCCESS));
                Session session = h.Server.Sessions[0];
                Assert.True(SpinWait.SpinUntil(() => session.IsSubscribed("NoticeT"), 5000));
                Assert.True(session.IsSubscribed(LoginService.UserTopic(h.Api.UserNo)));

                h.Server.Publish("NoticeT", 9000, new BodyWriter().Char('F').U16(1).U16(2).Char('O').ToArray());

                MB9000 mb9000 = h.WaitData<MB9000>();
                Assert.Equal('F', mb9000.MarketType);
                Assert.Equal(2, mb9000.Group);
                Assert.Equal('O', mb9000.Status);
            }
        }
    }
}
