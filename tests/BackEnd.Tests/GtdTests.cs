/*
 * Places good-till-date and trigger orders on the CME sub account, then checks the list queries
 * and the GTD disable request through TradeAPI. Each order is sent on its own and waits for its
 * acknowledgement before the list query goes out. The list is then read as one message holding
 * every row, while its header shows it came in two packets. The query range runs from yesterday to
 * tomorrow, so orders placed today fall inside it.
 */
using System;
using System.Globalization;
using System.Linq;
using PriraLia;
using TradeServer;
using VelneNo;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The GTD queries (603 -> 604, 605 -> 606) and the cloud trigger query (531 -> 532) through TradeAPI.</summary>
    public class GtdTests
    {
        /// <summary>
        /// Each row is used both to place an order and as the expected list row, so the list must
        /// keep this order.
        /// </summary>
        private static readonly (string Commodity, char BS, decimal Price, int Qty)[] Sent =
            { ("ES", 'S', 6012.25m, 3), ("NQ", 'B', 21000.5m, 1), ("YM", 'B', 44000m, 2) };

        /// <summary>
        /// Yesterday to tomorrow in yyyyMMdd form, so orders placed during the test are in range.
        /// </summary>
        private static readonly string From = DateTime.Today.AddDays(-1).ToString("yyyyMMdd"),
            To = DateTime.Today.AddDays(1).ToString("yyyyMMdd");

        private static void PlaceGtd(TradeHarness h, (string Commodity, char BS, decimal Price, int Qty) o)
        {
            MB500 order = new MB500
            {
                UserNo = h.Api.UserNo, IP = h.Api.IP, Source = "API", ID = TradeHarness.UserId, Fcode = 'O',
                BranchID = "F02", AccountNo = "0000123", Department = "F020", SubAccountNo = "0000777",
                Exchange = "CME", BS = o.BS, Commodity = o.Commodity, CommodityYM = "202612", StrikePrice = "0", CP = ' ',
                Qty = o.Qty.ToString(), Price = o.Price.ToString(CultureInfo.InvariantCulture), StopPrice = "0",
                PriceType = '1', TimeInForce = 'R', OpenClose = 'O', DayTrade = 'N', UserDefine = "gtd"
            };
            // Sent under de-DE, where the decimal separator is a comma; the order must still go
            // through, and its price was already written with the invariant culture. The active
            // dates 20261211 to 20261231 come back in every row.
            Assert.Equal(ORDER_RETURN_CODE.ORDER_SUCCESS, TradeHarness.InCulture("de-DE", () => h.Api.Order_GTD(order, "20261211", "20261231")));
            Assert.Equal(0, h.WaitData<MB602>().Code);
        }

        private static ORDER_RETURN_CODE Query603(TradeHarness h, string account = "0000123")
        {
            // Flag 'A' with the From–To range; the account can be swapped for one not logged in.
            return h.Api.RetrieveMB603("F02", account, "0000777", 'A', From, To);
        }

        [Fact]
        public void GtdQuery_ListsTheGtdOrdersHeld_InTwoPacketsDeliveredOnceWhole()
        {
            using (var h = new TradeHarness())
            {
                h.Login();
                foreach (var o in Sent) PlaceGtd(h, o);

                Assert.Equal(ORDER_RETURN_CODE.ORDER_SUCCESS, Query603(h));

                MB604 list = h.WaitData<MB604>();
                // Three rows arrive in one message; TotalCnt 2 and NowCnt 2 mark the last of two
                // packets, so the rows of both were joined.
                Assert.Equal((3, 2, 2), ((int)list.Rows, (int)list.TotalCnt, (int)list.NowCnt));
                Assert.Equal(Sent, list.DetailCollection.Select(d => (d.Commodity, d.BS, d.Price, d.Qty)));
                Assert.All(list.DetailCollection, d => Assert.Equal(("F02", "0000777", "CME", "202612", "20261211", "20261231", "gtd", 'Y'),
                    (d.BrokerId, d.SubAccount, d.Exchange, d.ComYM, d.StartDate, d.EndDate, d.UserDef, d.WorkAble)));
                // Each order gets its own SeqKey, which the disable request then uses.
                Assert.Equal(3, list.DetailCollection.Select(d => d.SeqKey).Distinct().Count());
            }
        }

        [Fact]
        public void GtdDisable_MakesTheNamedGtdOrderNotWorkable_Again_IsRefused()
        {
            using (var h = new TradeHarness())
            {
                h.Login();
                PlaceGtd(h, Sent[0]);
                Query603(h);
                MB604Detail gtd = h.WaitData<MB604>().DetailCollection.Single();

                // The disable request names the order by the SeqKey, OrderDate and Commodity taken
                // from its list row.
                Assert.Equal(ORDER_RETURN_CODE.ORDER_SUCCESS,
                    h.Api.RetrieveMB605("F02", "0000123", "0000777", gtd.SeqKey, gtd.OrderDate, gtd.Commodity, "off1"));

                MB606 done = h.WaitData<MB606>();
                Assert.Equal((0, "off1", ""), ((int)done.Code, done.UserDef, done.ErrorMessage));
                Query603(h);
                // The same SeqKey now shows WorkAble 'N'.
                Assert.Equal((gtd.SeqKey, 'N'), h.WaitData<MB604>().DetailCollection.Select(d => (d.SeqKey, d.WorkAble)).Single());

                h.Api.RetrieveMB605("F02", "0000123", "0000777", gtd.SeqKey, gtd.OrderDate, gtd.Commodity, "off2");
                MB606 again = h.WaitData<MB606>();
                // A second disable of the same order is refused with 10003 and NothingOpen, unlike
                // an unknown order, which gets 10002.
                Assert.Equal((10003, "off2", OrderService.NothingOpen), ((int)again.Code, again.UserDef, again.ErrorMessage));
            }
        }

        [Fact]
        public void TriggerQuery_ListsTheTriggerOrdersHeld_InTwoPacketsDeliveredOnceWhole()
        {
            using (var h = new TradeHarness())
            {
                h.Login();
                foreach (var o in Sent)
                {
                    MB529 trigger = new MB529
                    {
                        UserNo = h.Api.UserNo, IP = h.Api.IP, Source = "API", ID = TradeHarness.UserId, Fcode = 'O',
                        BranchID = "F02", AccountNo = "0000123", Department = "F020", SubAccountNo = "0000777", Exchange = "CME",
                        BS = o.BS, Commodity = o.Commodity, CommodityYM = "202612", StrikePrice = "0", CP = ' ', Qty = o.Qty.ToString(),
                        StrategyPrice = o.Price.ToString(CultureInfo.InvariantCulture), StrategyPrice2 = "0", PriceType = '1',
                        TimeInForce = 'R', OpenClose = 'O', DayTrade = 'N', TriggerType = '1', UserDefine = "trg",
                        Plaintext = "", Signature = ""
                    };
                    // toBytes also runs under de-DE, with StrategyPrice already in invariant form.
                    Assert.Equal(0, h.Api.Publish(trigger.topic, trigger.dataType, TradeHarness.InCulture("de-DE", trigger.toBytes)));
                    Assert.Equal(0, h.WaitData<MB530>().Code);
                }

                Assert.Equal(ORDER_RETURN_CODE.ORDER_SUCCESS, h.Api.RetrieveMB531("F02", "0000123", "0000777", 'A', From, To));

                MB532 list = h.WaitData<MB532>();
                Assert.Equal((3, 2, 2), ((int)list.Rows, (int)list.TotalCnt, (int)list.NowCnt));
                // StrategyPrice comes back as text scaled by a million, so 6012.25 returns as
                // 6012250000; Qty also comes back as text.
                Assert.Equal(Sent, list.DetailList.Select(d =>
                    (d.Commodity, d.BS, decimal.Parse(d.StrategyPrice, CultureInfo.InvariantCulture) / 1000000m, int.Parse(d.Qty))));
                Assert.All(list.DetailList, d => Assert.Equal(("F02", "0000777", "CME", "202612", '1', 'Y'),
                    (d.BrokerID, d.SubAccount, d.Exchange, d.CommodityYM, d.TriggerType, d.WorkAble)));
            }
        }

        [Fact]
        public void Queries_OfAnUnknownAccountReturnACode_DisableOfAnUnknownGtdOrderIsRefused()
        {
            using (var h = new TradeHarness())
            {
                h.Login();

                // An account outside the login gets its code at once, so no reply is awaited.
                Assert.Equal(ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT, Query603(h, "9999999"));
                Assert.Equal(ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT,
                    h.Api.RetrieveMB605("F02", "9999999", "0000777", "0000000001", From, "ES", "off1"));
                Assert.Equal(ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT, h.Api.RetrieveMB531("F02", "9999999", "0000777", 'A', From, To));

                // A disable for a held account but an unknown SeqKey reaches the server and is
                // refused with 10002 and NoOrder.
                h.Api.RetrieveMB605("F02", "0000123", "0000777", "0000000001", From, "ES", "off2");
                MB606 refused = h.WaitData<MB606>();
                Assert.Equal((10002, "off2", OrderService.NoOrder), ((int)refused.Code, refused.UserDef, refused.ErrorMessage));
            }
        }
    }
}
