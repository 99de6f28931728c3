/*
 * Exercises login through TradeAPI against the harness server. It covers the accounts and topics a
 * good login gives, wrong and repeated passwords, extra logins under another ID, being forced out
 * by a second login elsewhere, and the remembered auto-login. One test checks that the login reply
 * messages write back, through toBytes, the same layout their constructors parse. The
 * remembered-login test drives the login dialog without showing it, through a subclass that
 * confirms it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PriraLia;
using TradeServer;
using VelneNo;
using Xunit;

namespace BackEnd.Tests
{
    public class LoginTests
    {
        /// <summary>The login dialog confirmed (OK) without showing it.</summary>
        private sealed class ConfirmedLoginForm : CSAPILoginForm
        {
            /// <summary>
            /// Sets DialogResult and runs the closed handling directly; the remembered-login test
            /// finds the file written after this call.
            /// </summary>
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
                // The futures account, then its sub account 0000777 appended to it, then one more
                // account.
                Assert.Equal(new[] { "F020000123", "F0200001230000777", "9A0000123450000001" }, h.Api.accounts.Keys.ToArray());
                // The topics are broker plus account, then broker plus sub account, and for the
                // last account the sub account alone.
                Assert.Equal("F020000123", h.Api.accounts["F020000123"].Sub_topic);
                Assert.Equal("F0200000777", h.Api.accounts["F0200001230000777"].Sub_topic);
                Assert.Equal("0000001", h.Api.accounts["9A0000123450000001"].Sub_topic);
                Assert.Equal("19800101", h.Api.accounts["F020000123"].Birthday);
            }
        }

        [Fact]
        public void LoginReplies_ToBytes_WriteTheLayoutTheyParse()
        {
            byte[] src = null;
            using (var h = new TradeHarness())
            {
                // Keeps the body of the 125 reply as received; SpinUntil below waits up to 5000 ms
                // for it.
                h.Api.OnRcvData += (sender, dataType, body) => { if (dataType == 125) src = body; };
                h.Login();
                Assert.True(SpinWait.SpinUntil(() => src != null, 5000));
            }

            // The stand-in's 125 (the name 王小明 takes 9 of its 21 bytes); 123 has the same layout.
            MB125 mb125 = new MB125(src), again = new MB125(TradeHarness.Src(mb125.toBytes()));
            // toBytes is 4 bytes longer than the received form. Since the length field sits at 20
            // in the frame but at 17 here, the received form lacks the frame's first 3 bytes and,
            // by the lengths, one more byte.
            Assert.Equal(src.Length + 4, mb125.toBytes().Length);
            Assert.Equal(src.Length + 4, new MB123(src).toBytes().Length);
            // the length field counts the body alone, as in the frame received
            Assert.Equal(BitConverter.ToUInt16(src, 17), BitConverter.ToUInt16(mb125.toBytes(), 20));
            // Parsing the written bytes again gives back the same fields, with the name trimmed of
            // its padding.
            Assert.Equal(new object[] { "王小明", '1', 'Y', mb125.LoginDT, "19800101" },
                new object[] { again.name.Trim(), again.server_flag, again.accessVWAP, again.LoginDT.Trim(), again.accounts.Last().Birthday });

            // Frame.Build makes a full 101 frame with the name zero-padded to 21 bytes and one
            // account row; the round trip must keep both its length and its length field.
            byte[] frame101 = Frame.Build(101, "Login.Sv", new BodyWriter().U16(0).Ascii("A123456789", 12, '\0').Utf8("王小明", 21, '\0')
                .U16(255).Char('A').Char('1').Char('Y').Char('Y').Raw(new byte[17]).U16(1)
                .Char('F').Ascii("F02", 4).Ascii("F0201", 5).Ascii("0000123", 7).Ascii("", 7).Ascii("", 5)
                .Ascii("N1YNYNNN", 8).Char('M').Char('N').Raw(new byte[11]).ToArray());
            MB101 mb101 = new MB101(TradeHarness.Src(frame101));
            MB101 again101 = new MB101(TradeHarness.Src(mb101.toBytes()));
            Assert.Equal(frame101.Length, mb101.toBytes().Length);
            Assert.Equal(BitConverter.ToUInt16(frame101, 20), BitConverter.ToUInt16(mb101.toBytes(), 20));
            Assert.Equal(new object[] { "王小明", 'Y', 'M', 'N' },
                new object[] { again101.name.Trim(), again101.accessDDE, again101.accounts[0].actKind, again101.accounts[0].is_ST });

            // The same round trip for 105, whose OrderNo 07 must survive it.
            byte[] frame105 = Frame.Build(105, "Login.Sv", new BodyWriter().U16(0).Ascii("A123456789", 12, '\0').Utf8("王小明", 21, '\0')
                .Char('1').Char('A').Ascii("07", 2).Raw(new byte[5]).ToArray());
            MB105 mb105 = new MB105(TradeHarness.Src(frame105));
            Assert.Equal(frame105.Length, mb105.toBytes().Length);
            Assert.Equal(BitConverter.ToUInt16(frame105, 20), BitConverter.ToUInt16(mb105.toBytes(), 20));
            Assert.Equal("07", new MB105(TradeHarness.Src(mb105.toBytes())).OrderNo);
        }

        [Fact]
        public void Login_WrongPassword_GivesErrorTextAndNoLogin()
        {
            using (var h = new TradeHarness())
            {
                h.Connect();
                // A wrong password for the main ID.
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
                // A second ID after a good login: the wrong password is reported as a two-way
                // error, and the first login stays.
                h.Api.LoginTrade("B234567890", "9999", "", "");
                Assert.Contains("密碼錯誤", h.WaitStatus(MESSAGE_TYPE.TWOWAY_RUO_LOGIN_ERROR));
                Assert.True(h.Api.LoginOK);

                h.Api.LoginTrade("B234567890", "5678", "", "");
                h.WaitStatus(MESSAGE_TYPE.TWOWAY_RUO_LOGIN_SUCCESS);
                // The added account gets its own topic and keeps the ID it was logged in under.
                Assert.Equal("F030000456", h.Api.accounts["F030000456"].Sub_topic);
                Assert.Equal("B234567890", h.Api.accounts["F030000456"].login_id);

                // The same ID again is refused as a duplicate.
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
                // A second client on the same server port.
                var other = new TradeAPI { LogFile = "" };
                Assert.Equal(0, other.Connect("127.0.0.1", h.Server.Port));
                try
                {
                    SpinWait.SpinUntil(() => other.Status == CONNECTION_STATUS.CS_CONNECTED, 5000);
                    other.LoginTrade(TradeHarness.UserId, TradeHarness.Password, "", "");

                    // The first client is told by a 113 and then loses its connection.
                    MB113 mb113 = h.WaitData<MB113>();
                    // its text 帳號於他處登入 is 21 bytes: toBytes keeps that width
                    Assert.Equal(3 + 19 + 5 + 2 + 21 + 1, mb113.toBytes().Length);
                    // The frame is 3 + 19 header bytes, 5 + 2 + 21 of body and 1 more byte; the
                    // length field at 20 counts the body alone, 28.
                    Assert.Equal(5 + 2 + 21, BitConverter.ToUInt16(mb113.toBytes(), 20));
                    Assert.Equal("帳號於他處登入", new MB113(TradeHarness.Src(mb113.toBytes())).err_msg);
                    h.WaitStatus(MESSAGE_TYPE.CONNECT_FAIL);
                    Assert.False(h.Api.LoginOK);
                    Assert.Equal(CONNECTION_STATUS.CS_DISCONNECTED, h.Api.Status);
                }
                finally
                {
                    // The second client is disconnected even when an assert fails.
                    other.Disconnect();
                }
            }
        }

        [Fact]
        public void ShowLoginAuto_UsesRememberedLogin_AndRefusesWithoutOne()
        {
            string file = Path.GetTempFileName();
            // Points the remembered-login file at a temp file for this test; finally deletes it.
            CSAPILoginForm.RememberFile = file;
            try
            {
                using (var h = new TradeHarness())
                {
                    h.Connect();
                    File.Delete(file);
                    // With no file, ShowLogin(true) returns -2.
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
                    // The first line keeps the ID; the second holds something other than the plain
                    // password, which ShowLogin(true) then accepts.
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
                // Sub account and department are sent joined by '_' and come back apart in 121.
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
