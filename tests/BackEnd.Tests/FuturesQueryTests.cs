using System;
using System.Linq;
using PriraLia;
using TradeServer;
using VelneNo;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>Futures and foreign-futures queries, option applications, against the stand-in after placing orders.</summary>
    public class FuturesQueryTests
    {
        private const string Broker = "F02", Account = "0000123";

        [Fact]
        public void FuturesAccount_MarginVipMarginAndOrders_FollowThePlacedOrders()
        {
            using (var h = new TradeHarness())
            {
                h.Login();
                string first = Place(h, "TXFF6", 'B', 2, 18000m);
                Place(h, "TXFF6", 'B', 1, 18100m);

                Assert.Equal(ORDER_RETURN_CODE.NO_ERROR, h.Api.RetrieveOrders(Broker, Account, "", "Q330", '0'));
                Assert.Equal(ORDER_RETURN_CODE.RESULT_CHK_OK, h.Api.RetrieveFMargin(Broker, Account, "", "Q328"));
                Assert.Equal(ORDER_RETURN_CODE.RESULT_CHK_OK, h.Api.RetrieveFVIPMargin(Broker, Account, "", "Q320"));

                // the orders come in one packet per row, and are delivered once, whole, before the next reply
                MB330 orders = Next<MB330>(h);
                Assert.Equal(2, orders.DetailList.Count);
                MB330Detail o = orders.DetailList[0];
                Assert.Equal((first, "TXFF6", 'B', 2, 18000m), (o.OrderNo, o.Symbol, o.BS, o.SumDealQty, o.Price));
                Assert.Equal(18100m, orders.DetailList[1].Price);

                // margin: a tenth of the value (200 a point); float profit at the last price; 50 a lot in fees
                FMargin m = Next<MB328>(h).FMargins.Single();
                Assert.Equal((54100m * 20, 100m * 2 * 200, 1000000m - 150), (m.IAmt, m.FloatProfit, m.Balance));
                Assert.Equal(m.Balance + m.FloatProfit, m.Premium);

                MB320item vip = Next<MB320>(h).item.Single();
                Assert.Equal(("0000123", "1082000", "40000"), (vip.Account, vip.IAMT, vip.FloatProfit));
            }
        }

        [Fact]
        public void FuturesPositions_DetailAndSums_ShowTheOpenLots()
        {
            using (var h = new TradeHarness())
            {
                h.Login();
                string fut = Place(h, "TXFF6", 'B', 3, 18000m);
                Place(h, "TXFF6", 'S', 1, 18050m);
                string opt = Place(h, "TXO18000F6", 'S', 2, 120m);

                h.Api.RetrievePositionDetail(Broker, Account, "", "Q303");
                h.Api.RetrievePositionDetailEx(Broker, Account, "");
                h.Api.RetrievePositionDetailSingle(Broker, Account, "");
                h.Api.RetrievePositionSumSingle(Broker, Account, "", "Q310");
                h.Api.RetrievePositionSumEx(Broker, Account, "");
                h.Api.RetrieveFVIPPositionSumEx(Broker, Account, "");

                var d303 = Next<MB303>(h).position_details;
                Assert.Equal(new[] { (fut, "TXFF6", 'B', 2, 18000m, 0m), (opt, "TXO18000F6", 'S', 2, 120m, 18000m) },
                    d303.Select(p => (p.ord_no, p.com_id, p.bs, p.qty, p.deal_price, p.strike_price)));

                foreach (var details in new[] { Next<MB312>(h).position_details, Next<MB334>(h).position_details })
                    Assert.Equal(new[] { (fut, "TXF", "202606", 'B', 2, 18000m, ""), (opt, "TXO", "202606", 'S', 2, 120m, "18000") },
                        details.Select(p => (p.OrdNo, p.ComID, p.ComYM, p.BS, p.Qty, p.DealPrice, p.StrikePrice)));

                foreach (var sums in new[] { Next<MB310>(h).position_sums, Next<MB316>(h).position_sums })
                    Assert.Equal(new[] { ("TXF", 'B', 2, 18000m, 20000m), ("TXO", 'S', 2, 120m, 0m) },
                        sums.Select(p => (p.Com_id1, p.BS1, p.Qty1, p.DealPrice1, p.PRTLOS1)));

                Assert.Equal(new[] { ("TXFF6", 'B', 2, 18000m), ("TXO18000F6", 'S', 2, 120m) },
                    Next<MB322>(h).item.Select(p => (p.ComID, p.BS, p.Qty, p.DealPrice)));
            }
        }

        [Fact]
        public void FuturesCover_Details_PairTheOffsettingDeals()
        {
            using (var h = new TradeHarness())
            {
                h.Login();
                string open = Place(h, "TXFF6", 'B', 2, 18000m);
                string close = Place(h, "TXFF6", 'S', 1, 18050m);
                int today = int.Parse(DateTime.Now.ToString("yyyyMMdd"));

                h.Api.RetrieveCoverDetail(Broker, Account, "", 'T', "", "", "", "Q305");
                h.Api.RetrieveCoverDetailEx(Broker, Account, "", '1');
                h.Api.RetrieveCoverDetailEx(Broker, Account, "");
                h.Api.RetrieveCoverDetailHistoryEx(Broker, Account, "", today, today);

                CoverDetail c = Next<MB305>(h).cover_details.Single();
                Assert.Equal((open, close, 1, 18000m, 18050m, 50m * 200), (c.OrderNo_O, c.OrderNo_P, c.OffsetQty_P, c.FilledPrice_O, c.FilledPrice_P, c.Revenue));

                PositionSumEx sum = Next<MB229>(h).position_sums.Single();
                Assert.Equal(("TXF", 'B', 1, 18000m, 10000m, 18050m), (sum.Com_id1, sum.BS1, sum.Qty1, sum.DealPrice1, sum.PRTLOS1, sum.Mprice1));

                foreach (MB314 detail in new[] { Next<MB314>(h), Next<MB314>(h) })
                {
                    CoverDetailEx x = detail.cover_details.Single();
                    Assert.Equal((close, 'S', 1, 18050m, 10000m), (x.OrdNo, x.BS, (int)x.Qty, x.Deal_Price, x.PRTLOS));
                    Assert.Equal((open, 1, 18000m), (x.offsetting_details[0].OrdNo, x.offsetting_details[0].PoQty, x.offsetting_details[0].PoPrice));
                }
            }
        }

        [Fact]
        public void OptionApplications_AreAnsweredFromThePositionsHeld()
        {
            using (var h = new TradeHarness())
            {
                h.Login();
                string call = Place(h, "TXO18000F6", 'B', 2, 120m);
                string put = Place(h, "TXO18000R6", 'S', 2, 90m);
                string date = DateTime.Now.ToString("yyyyMMdd");

                h.Api.OptionSeparate(Broker, Account, "", 'O', '0', '0', "Q336");
                h.Api.OptConstituteAll(Broker, Account, "A1");
                h.Api.OptConstitute(Broker, Account, "TXO", "202606", 'C', 'B', "18000", "TXO", "202606", 'P', 'S', "18000", '1', 1, "A2");
                h.Api.OptSeparate(Broker, Account, '1', date, call, "", "", put, "", "", 1, date, "A3");
                h.Api.RetrieveCoverApply(Broker, Account, date, call, "", "", "", "", "", "", '1', "TXO", "202606", "18000", 'C', 1, "A4");
                h.Api.OptPositionNet(Broker, Account, "TXO", 'B', "202606", "18000", 'C', "TXO", 'S', "202606", "18000", 'P', 1, "A5");

                Assert.Equal(new[] { (call, "TXO", 'B', 'C', 2), (put, "TXO", 'S', 'P', 2) },
                    Next<MB336>(h).PositionDetails.Select(p => (p.OrderNo, p.ComID, p.BS, p.CP, p.OTQty)));
                foreach (string userDef in new[] { "A1", "A2", "A3", "A4" })
                {
                    MB222 answer = Next<MB222>(h);
                    Assert.Equal(("F02", Account, '0', userDef), (answer.BrokerId, answer.Account, answer.ErrorCode, answer.UserDef));
                    Assert.EndsWith("已受理", answer.ErrorMsg);
                }
                MB227 net = Next<MB227>(h);
                Assert.Equal((0, "A5"), ((int)net.ErrorCode, net.UserDef));
                Assert.Contains("TXO 202606 C 18000 B", net.ErrorMsg);
            }
        }

        [Fact]
        public void Errors_UnknownAccountsAndRefusals()
        {
            using (var h = new TradeHarness())
            {
                h.Login();

                // an account the server does not hold: its code and message reach the status event
                var req = new MB327 { User_no = h.Api.UserNo, Branch_code = Broker, Account = "9999999", User_def = "Q" };
                h.Api.Publish(req.Topic, req.dataType, req.toBytes());
                Assert.Contains("查無帳號:9999999", h.WaitStatus(MESSAGE_TYPE.ERROR));

                // an account not logged in: the code comes back at once and nothing is sent
                Assert.Equal(ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT, h.Api.RetrieveFMargin("F03", "0000456", ""));
                Assert.Equal(ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT, h.Api.RetrievePositionDetailEx("F03", "0000456", ""));
                Assert.Equal(ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT, h.Api.RetrieveCoverDetailEx("F03", "0000456", ""));
                Assert.Equal(ORDER_RETURN_CODE.TRADE_CLOSED, h.Api.RetrieveOrders("F03", "0000456", "", "Q", '0'));
                Assert.Equal(ORDER_RETURN_CODE.TRADE_CLOSED, h.Api.OptConstituteAll("F03", "0000456", "A"));
                Assert.Equal(ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT, h.Api.RetrieveFFMargin("F03", "0000456", ""));
                // a VIP query for an account that is not VIP
                Assert.Equal(ORDER_RETURN_CODE.RESULT_FAID_TRADE_RESTRICTED, h.Api.RetrieveFVIPMargin(Broker, Account, "0000777"));

                // an application for a position not held is refused
                h.Api.OptSeparate(Broker, Account, '1', "", "99999", "", "", "", "", "", 1, "", "A9");
                MB222 refused = Next<MB222>(h);
                Assert.Equal(('1', "A9"), (refused.ErrorCode, refused.UserDef));
                Assert.Contains("查無部位", refused.ErrorMsg);
            }
        }

        /// <summary>The next message, which must be a T: replies come in the order asked.</summary>
        private static T Next<T>(TradeHarness h) where T : MomBase
        {
            return Assert.IsType<T>(h.WaitData<MomBase>());
        }

        private static string Place(TradeHarness h, string symbol, char side, int qty, decimal price)
        {
            var a = h.Store.FindAccount(Broker, Account, "");
            var o = new Store.OrderRec { Account = a, DataType = 200, OrderNo = h.Store.NextNo().ToString("D5"), Symbol = symbol, Side = side, Price = price, FilledQty = qty, PriceFlag = '2', TimeInForce = 'R', Offset = ' ', Time = DateTime.Now };
            lock (h.Store)
            {
                h.Store.Orders.Add(o);
                h.Store.Deals.Add(new Store.DealRec { Order = o, DealNo = h.Store.NextNo().ToString("D8"), Price = price, Qty = qty, Time = DateTime.Now });
            }
            return o.OrderNo;
        }
    }
}
