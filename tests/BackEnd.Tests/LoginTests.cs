using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PriraLia;
using VelneNo;
using Xunit;

namespace BackEnd.Tests
{
    public class LoginTests
    {
        /// <summary>The login dialog confirmed (OK) without showing it.</summary>
        private sealed class ConfirmedLoginForm : CSAPILoginForm
        {
            public void Confirm()
            {
                DialogResult = DialogResult.OK;
                OnFormClosed(new FormClosedEventArgs(CloseReason.UserClosing));
            }
        }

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

        [Fact]
        public void ExtraLogin_AddsAccounts_AndRepeatOfSameIdIsRefused()
        {
            using (var h = new TradeHarness())
            {
                h.Login();
                h.Api.LoginTrade("B234567890", "9999", "", "");
                Assert.Contains("密碼錯誤", h.WaitStatus(MESSAGE_TYPE.TWOWAY_RUO_LOGIN_ERROR));
                Assert.True(h.Api.LoginOK);

                h.Api.LoginTrade("B234567890", "5678", "", "");
                h.WaitStatus(MESSAGE_TYPE.TWOWAY_RUO_LOGIN_SUCCESS);
                Assert.Equal("F030000456", h.Api.accounts["F030000456"].Sub_topic);
                Assert.Equal("B234567890", h.Api.accounts["F030000456"].login_id);

                h.Api.LoginTrade("B234567890", "5678", "", "");
                Assert.Contains("登入帳號重複", h.WaitStatus(MESSAGE_TYPE.TWOWAY_RUO_LOGIN_ERROR));
            }
        }

        [Fact]
        public void SecondLoginElsewhere_ForcesTheFirstOut()
        {
            using (var h = new TradeHarness())
            {
                h.Login();
                var other = new TradeAPI { LogFile = "" };
                Assert.Equal(0, other.Connect("127.0.0.1", h.Server.Port));
                try
                {
                    SpinWait.SpinUntil(() => other.Status == CONNECTION_STATUS.CS_CONNECTED, 5000);
                    other.LoginTrade(TradeHarness.UserId, TradeHarness.Password, "", "");

                    h.WaitData<MB113>();
                    h.WaitStatus(MESSAGE_TYPE.CONNECT_FAIL);
                    Assert.False(h.Api.LoginOK);
                    Assert.Equal(CONNECTION_STATUS.CS_DISCONNECTED, h.Api.Status);
                }
                finally
                {
                    other.Disconnect();
                }
            }
        }

        [Fact]
        public void ShowLoginAuto_UsesRememberedLogin_AndRefusesWithoutOne()
        {
            string file = Path.GetTempFileName();
            CSAPILoginForm.RememberFile = file;
            try
            {
                using (var h = new TradeHarness())
                {
                    h.Connect();
                    File.Delete(file);
                    Assert.Equal(-2, h.Api.ShowLogin(true));

                    File.WriteAllLines(file, new[] { TradeHarness.UserId, TradeHarness.Password });
                    Assert.Equal(-2, h.Api.ShowLogin(true));     // a password kept in plain text is not taken

                    using (var dlg = new ConfirmedLoginForm())
                    {
                        dlg.pMTBoxLoginID.Text = TradeHarness.UserId;
                        dlg.pMTBoxPassword.Text = TradeHarness.Password;
                        dlg.pCBoxRemember.Checked = true;
                        dlg.Confirm();
                    }
                    string[] saved = File.ReadAllLines(file);
                    Assert.Equal(TradeHarness.UserId, saved[0]);
                    Assert.NotEqual(TradeHarness.Password, saved[1]);
                    Assert.Equal(0, h.Api.ShowLogin(true));
                    h.WaitStatus(MESSAGE_TYPE.LOGIN_SUCCESS);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TwoWayCheckRecord_GivesItsRecord()
        {
            using (var h = new TradeHarness())
            {
                h.Login();
                h.Api.SendTwoWayCheckRec('A', TradeHarness.UserId, "0000001_D01", "factor", "20261210090000", "00000");

                MB121 mb121 = h.WaitData<MB121>();
                Assert.Equal(TradeHarness.UserId, mb121.ID);
                Assert.Equal("0000001", mb121.SubAccount);
                Assert.Equal("D01", mb121.SubDept);
                Assert.Equal("factor", mb121.FactorData);
            }
        }
    }
}
