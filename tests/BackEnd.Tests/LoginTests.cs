using System;
using System.IO;
using System.Linq;
using PriraLia;
using VelneNo;
using Xunit;

namespace BackEnd.Tests
{
    public class LoginTests
    {
        [Fact]
        public void Login_RightPassword_GivesAccountsWithTopics()
        {
            using (var h = new TradeHarness())
            {
                h.Login();

                Assert.True(h.Api.LoginOK);
                Assert.Equal(new[] { "F020000123", "F0200001230000777", "9A0000123450000001" }, h.Api.accounts.Keys.ToArray());
                Assert.Equal("F020000123", h.Api.accounts["F020000123"].Sub_topic);
                Assert.Equal("F0200000777", h.Api.accounts["F0200001230000777"].Sub_topic);
                Assert.Equal("0000001", h.Api.accounts["9A0000123450000001"].Sub_topic);
                Assert.Equal("19800101", h.Api.accounts["F020000123"].Birthday);
            }
        }

        [Fact]
        public void Login_WrongPassword_GivesErrorTextAndNoLogin()
        {
            using (var h = new TradeHarness())
            {
                h.Connect();
                h.Api.LoginTrade(TradeHarness.UserId, "9999", "", "");

                Assert.Contains("密碼錯誤", h.WaitStatus(MESSAGE_TYPE.WARNING));
                Assert.False(h.Api.LoginOK);
            }
        }
    }
}
