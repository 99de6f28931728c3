/*
 * Checks what TradeAPI's futures, option and foreign-futures queries return from the harness
 * server after orders have been placed and filled. Each test logs in with Login, which also
 * subscribes the deal-report topics. It then places orders through Place or PlaceForeign, each of
 * which blocks until the fill report gives back the order number, and sends several queries in a
 * row. The replies are read with Next in exactly the order the queries were sent, so the asserts
 * check both the rows and their sequence. One test parses hand-built frames instead, and the last
 * checks refusals and codes that come back without anything being sent.
 */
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
        /// <summary>
        /// Broker and account match the futures account the login gives; the foreign-futures sub
        /// account 0000777 is written literally in each call.
        /// </summary>
        private const string Broker = "F02", Account = "0000123";

        [Fact]
        public void FuturesAccount_MarginVipMarginAndOrders_FollowThePlacedOrders()
        {
            using (var h = new TradeHarness())
            {
                Login(h);
                // Two buys and no sale, so nothing offsets: all three lots stay open and the last
                // price is 18100.
                string first = Place(h, "TXFF6", SIDE.BUY, 2, 18000m);
                Place(h, "TXFF6", SIDE.BUY, 1, 18100m);

                // All three queries are sent before any reply is read. Each call's own success
                // code is checked: NO_ERROR for the orders query, RESULT_CHK_OK for the margin
                // queries.
                Assert.Equal(ORDER_RETURN_CODE.NO_ERROR, h.Api.RetrieveOrders(Broker, Account, "", "Q330", '0', Today, Today));
                Assert.Equal(ORDER_RETURN_CODE.RESULT_CHK_OK, h.Api.RetrieveFMargin(Broker, Account, "", "Q328"));
                Assert.Equal(ORDER_RETURN_CODE.RESULT_CHK_OK, h.Api.RetrieveFVIPMargin(Broker, Account, "", "Q320"));

                // the orders come in one packet per row, and are delivered once, whole, before the next reply
                MB330 orders = Next<MB330>(h);
                Assert.Equal(2, orders.DetailList.Count);
                MB330Detail o = orders.DetailList[0];
                // The first row is the 2-lot order at 18000, with SumDealQty 2 because Place waits
                // for it to be filled.
                Assert.Equal((first, "TXFF6", 'B', 2, 18000m), (o.OrderNo, o.Symbol, o.BS, o.SumDealQty, o.Price));
                Assert.Equal(18100m, orders.DetailList[1].Price);

                // margin: a tenth of the value (200 a point); float profit at the last price; 50 a lot in fees
                FMargin m = Next<MB328>(h).FMargins.Single();
                // IAmt: (2 × 18000 + 18100) = 54100 points × 200 ÷ 10 = 1,082,000, written here as
                // 54100 × 20. FloatProfit: only the 18000 lots move, 100 points × 2 lots × 200 =
                // 40000. Balance: 3 lots × 50 = 150 in fees taken off 1,000,000.
                Assert.Equal((54100m * 20, 100m * 2 * 200, 1000000m - 150), (m.IAmt, m.FloatProfit, m.Balance));
                Assert.Equal(m.Balance + m.FloatProfit, m.Premium);

                // The VIP reply carries the same amounts as text, so 1082000 and 40000 are
                // compared as strings.
                MB320item vip = Next<MB320>(h).item.Single();
                Assert.Equal(("0000123", "1082000", "40000"), (vip.Account, vip.IAMT, vip.FloatProfit));
            }
        }

        [Fact]
        public void FuturesPositions_DetailAndSums_ShowTheOpenLots()
        {
            using (var h = new TradeHarness())
            {
                Login(h);
                // Three lots are bought and then one is sold. The sale offsets one of them, so the
                // futures position is left at 2 lots and the sell order has no row of its own.
                string fut = Place(h, "TXFF6", SIDE.BUY, 3, 18000m);
                Place(h, "TXFF6", SIDE.SELL, 1, 18050m);
                // A 10-character symbol makes Place send an option order; this one sells 2 lots of
                // the 18000 call.
                string opt = Place(h, "TXO18000F6", SIDE.SELL, 2, 120m);

                // Six queries are sent before any reply is read; the Next calls below take the
                // replies in the same order: 303, 312, 334, 310, 316, 322.
                h.Api.RetrievePositionDetail(Broker, Account, "", "Q303");
                h.Api.RetrievePositionDetailEx(Broker, Account, "");
                h.Api.RetrievePositionDetailSingle(Broker, Account, "");
                h.Api.RetrievePositionSumSingle(Broker, Account, "", "Q310");
                h.Api.RetrievePositionSumEx(Broker, Account, "");
                h.Api.RetrieveFVIPPositionSumEx(Broker, Account, "");

                // 303 gives the full symbol and a numeric strike, which is 0 for the futures row.
                var d303 = Next<MB303>(h).position_details;
                Assert.Equal(new[] { (fut, "TXFF6", 'B', 2, 18000m, 0m), (opt, "TXO18000F6", 'S', 2, 120m, 18000m) },
                    d303.Select(p => (p.ord_no, p.com_id, p.bs, p.qty, p.deal_price, p.strike_price)));

                // The array initializer calls Next left to right, so 312 is read before 334. Both
                // split the symbol: TXFF6 becomes TXF and 202606, and the futures strike is an
                // empty string rather than 0.
                foreach (var details in new[] { Next<MB312>(h).position_details, Next<MB334>(h).position_details })
                    Assert.Equal(new[] { (fut, "TXF", "202606", 'B', 2, 18000m, ""), (opt, "TXO", "202606", 'S', 2, 120m, "18000") },
                        details.Select(p => (p.OrdNo, p.ComID, p.ComYM, p.BS, p.Qty, p.DealPrice, p.StrikePrice)));

                // PRTLOS is the float at each commodity's last price. TXF: (18050 − 18000) × 2 ×
                // 200 = 20000. The only TXO deal is the sale at 120, so its float is 0.
                foreach (var sums in new[] { Next<MB310>(h).position_sums, Next<MB316>(h).position_sums })
                    Assert.Equal(new[] { ("TXF", 'B', 2, 18000m, 20000m), ("TXO", 'S', 2, 120m, 0m) },
                        sums.Select(p => (p.Com_id1, p.BS1, p.Qty1, p.DealPrice1, p.PRTLOS1)));

                // 322 keeps the full symbols, as 303 does.
                Assert.Equal(new[] { ("TXFF6", 'B', 2, 18000m), ("TXO18000F6", 'S', 2, 120m) },
                    Next<MB322>(h).item.Select(p => (p.ComID, p.BS, p.Qty, p.DealPrice)));
            }
        }

        [Fact]
        public void PositionRows_BlankFuturesStrikeAndSpreadsIntoNextYear_AreRead()
        {
            // a futures row of 303 may leave its strike blank
            MB303 d303 = new MB303(TradeHarness.Frame(new BodyWriter().U16(0).U16(1).Ascii("Q", 12).Ascii("F02", 4).Ascii(Account, 7).Ascii("", 7)
                .Ascii("00001", 6).Ascii(Today, 8).Ascii("TXFF6", 20).Char('B').Char('0').Char(' ').Ascii("", 13)
                .Ascii("202606", 6).Ascii("2", 5).Ascii("TWD", 3).Ascii("18000", 10).Ascii("", 14 + 13 * 3)));
            // The blank strike reads as 0, and the padded quantity text reads as 2.
            Assert.Equal(("TXFF6", 0m, 2), (d303.position_details.Single().com_id, d303.position_details[0].strike_price, d303.position_details[0].qty));

            // two legs of TXO 18000, December 2026 and January 2027: each leg keeps its own year
            BodyWriter sum = new BodyWriter().U16(0).U16(1).U16(1).U16(1).Ascii("S", 12).Ascii("F02", 7).Ascii(Account, 7).Ascii("", 9).Ascii("TXO", 7);
            // Both leg rows carry TXO, buy, call and the same 13-digit strike; only the year-month
            // differs.
            foreach (string ym in new[] { "202612", "202701" })
                sum.Ascii("TXO", 7).Char('B').Char('2').Char('C').Ascii("0018000000000", 13).Ascii(ym, 6).Ascii("00001", 5).Ascii("TWD", 3).Ascii("", 41);
            // The two legs are read as a single sum named from both months: 202612 becomes L6,
            // 202701 becomes A7, and they are joined with '/'.
            Assert.Equal("TXO18000L6/A7", new MB316(TradeHarness.Frame(sum.Char('1').Ascii("", 29))).position_sums.Single().Com_id);

            // the same spread and a straddle into January, as option application rows
            BodyWriter apply = new BodyWriter().U16(0).Char('O').Char('0').Char('0').Ascii("2", 6).Ascii("1", 4).Ascii("1", 4).Ascii("A", 12);
            // Two rows are built: a call spread marked '1', and a straddle marked '2' whose second
            // leg is a put.
            foreach (var (cp2, type) in new[] { ('C', '1'), ('P', '2') })
            {
                apply.Ascii("F02", 7).Ascii(Account, 7).Ascii("", 9);
                // Each row holds two legs. The first is the December call; the second takes the
                // row's call or put for January.
                foreach (var (cp, ym) in new[] { ('C', "202612"), (cp2, "202701") })
                    apply.Ascii("", 27).Char('B').Char('2').Ascii("TXO", 7).Ascii("", 40).Ascii(ym, 6).Ascii("0018000000000", 13).Char(cp)
                        .Ascii("00001", 5).Ascii("", 83);
                // The row's type character is written after its two legs.
                apply.Char('0').Char(type).Ascii("", 16 + 26 + 28);
            }
            // The spread is named as in 316, with '/'. The straddle joins its legs with ':' and
            // its January put is coded M7 instead of A7.
            Assert.Equal(new[] { "TXO18000L6/A7", "TXO18000L6:M7" }, new MB336(TradeHarness.Frame(apply)).PositionDetails.Select(p => p.ComID));
        }

        [Fact]
        public void FuturesCover_Details_PairTheOffsettingDeals()
        {
            using (var h = new TradeHarness())
            {
                Login(h);
                string open = Place(h, "TXFF6", SIDE.BUY, 2, 18000m);
                string close = Place(h, "TXFF6", SIDE.SELL, 1, 18050m);
                // The date as an int in yyyyMMdd form, for example 20261210, which is the form the
                // history query takes for its range.
                int today = int.Parse(DateTime.Now.ToString("yyyyMMdd"));

                // Four queries go out in a row. The replies come back as 305, then 229 for the Ex
                // call flagged '1', then 314 for each of the other two.
                h.Api.RetrieveCoverDetail(Broker, Account, "", 'T', "", "", "", "Q305");
                h.Api.RetrieveCoverDetailEx(Broker, Account, "", '1');
                h.Api.RetrieveCoverDetailEx(Broker, Account, "");
                h.Api.RetrieveCoverDetailHistoryEx(Broker, Account, "", today, today);

                CoverDetail c = Next<MB305>(h).cover_details.Single();
                // Revenue: (18050 − 18000) × 200 = 10000, the same figure that 229 and 314 report
                // as PRTLOS.
                Assert.Equal((open, close, 1, 18000m, 18050m, 50m * 200), (c.OrderNo_O, c.OrderNo_P, c.OffsetQty_P, c.FilledPrice_O, c.FilledPrice_P, c.Revenue));

                PositionSumEx sum = Next<MB229>(h).position_sums.Single();
                // One of the two lots stays open. Its float at the last price of 18050 is 50 × 200
                // = 10000, and Mprice1 holds that last price.
                Assert.Equal(("TXF", 'B', 1, 18000m, 10000m, 18050m), (sum.Com_id1, sum.BS1, sum.Qty1, sum.DealPrice1, sum.PRTLOS1, sum.Mprice1));

                // The Ex detail and today's history describe the same single cover, so both 314
                // replies are checked alike.
                foreach (MB314 detail in new[] { Next<MB314>(h), Next<MB314>(h) })
                {
                    CoverDetailEx x = detail.cover_details.Single();
                    Assert.Equal((close, 'S', 1, 18050m, 10000m), (x.OrdNo, x.BS, (int)x.Qty, x.Deal_Price, x.PRTLOS));
                    // Each cover lists the opening deal it offset: here one lot of the buy at
                    // 18000.
                    Assert.Equal((open, 1, 18000m), (x.offsetting_details[0].OrdNo, x.offsetting_details[0].PoQty, x.offsetting_details[0].PoPrice));
                }

                // a second cover: the history comes in two packets, joined and still marked 326
                string close2 = Place(h, "TXFF6", SIDE.SELL, 1, 18100m);
                h.Api.RetrieveCoverDetailHistoryEx(Broker, Account, "", today, today);
                MB314 history = Next<MB314>(h);
                Assert.Equal(326, history.dataType);
                // The closes are listed in the order they were placed.
                Assert.Equal(new[] { close, close2 }, history.cover_details.Select(x => x.OrdNo));
            }
        }

        [Fact]
        public void OptionApplications_AreAnsweredFromThePositionsHeld()
        {
            using (var h = new TradeHarness())
            {
                Login(h);
                // The call is bought and the put is sold, 2 lots each, so the positions read below
                // have one row per order.
                string call = Place(h, "TXO18000F6", SIDE.BUY, 2, 120m);
                string put = Place(h, "TXO18000R6", SIDE.SELL, 2, 90m);
                string date = DateTime.Now.ToString("yyyyMMdd");

                // Six requests are sent back to back. They are read below in the same order: 336,
                // then a 222 for each of A1 to A4, then 227 for A5.
                h.Api.OptionSeparate(Broker, Account, "", 'O', '0', '0', "Q336");
                h.Api.OptConstituteAll(Broker, Account, "A1");
                h.Api.OptConstitute(Broker, Account, "TXO", "202606", 'C', 'B', "18000", "TXO", "202606", 'P', 'S', "18000", '1', 1, "A2");
                h.Api.OptSeparate(Broker, Account, '1', date, call, "", "", put, "", "", 1, date, "A3");
                h.Api.RetrieveCoverApply(Broker, Account, date, call, "", "", "", "", "", "", '1', "TXO", "202606", "18000", 'C', 1, "A4");
                h.Api.OptPositionNet(Broker, Account, "TXO", 'B', "202606", "18000", 'C', "TXO", 'S', "202606", "18000", 'P', 1, "A5");

                Assert.Equal(new[] { (call, "TXO", 'B', 'C', 2), (put, "TXO", 'S', 'P', 2) },
                    Next<MB336>(h).PositionDetails.Select(p => (p.OrderNo, p.ComID, p.BS, p.CP, p.OTQty)));
                // Each application is answered by its own 222 in the order sent, carrying the
                // request's UserDef.
                foreach (string userDef in new[] { "A1", "A2", "A3", "A4" })
                {
                    MB222 answer = Next<MB222>(h);
                    Assert.Equal(("F02", Account, '0', userDef), (answer.BrokerId, answer.Account, answer.ErrorCode, answer.UserDef));
                    Assert.EndsWith("已受理", answer.ErrorMsg);
                }
                MB227 net = Next<MB227>(h);
                // The ErrorCode of 227 is numeric, while 222 carries it as a character.
                Assert.Equal((0, "A5"), ((int)net.ErrorCode, net.UserDef));
                // The message names the leg the net request acted on.
                Assert.Contains("TXO 202606 C 18000 B", net.ErrorMsg);
            }

            // the signed plaintext of a cover application holds the quantity as the body does
            var cover = new MB223
            {
                Source = "API", ID = TradeHarness.UserId, Userdef = "A4", Branch_id = Broker, Acno = Account, TradeDate1 = "", OrderNo1 = "1",
                MatchSeq1 = "", OrderNoSeq1 = "", TradeDate2 = "", OrderNo2 = "", MatchSeq2 = "", OrderNoSeq2 = "", ComID = "TXO",
                ComYM = "202606", StrikePrice = "18000", ApplyQty = "1", SignedData = ""
            };
            byte[] plain = Convert.FromBase64String(cover.PlaintextBase64ToString());
            // The plaintext lies in the body after 2 + 4 + 3 + 12 + 50 + 2 + 2 + 12 = 87 bytes of
            // leading fields, so the decoded Base64 form must equal that slice.
            Assert.Equal(plain, cover.toBytes().Skip(2 + 4 + 3 + 12 + 50 + 2 + 2 + 12).Take(plain.Length));
            // PlaintextToString gives the same bytes as ASCII text.
            Assert.Equal(plain, System.Text.Encoding.ASCII.GetBytes(cover.PlaintextToString()));
        }

        [Fact]
        public void ForeignFutures_EquityPositionsCoversAndOrders_FollowThePlacedOrders()
        {
            using (var h = new TradeHarness())
            {
                Login(h);
                // ES on CME: two buys then one sale, each filled at its own price.
                string o1 = PlaceForeign(h, 'B', 2, "6000.25");
                string o2 = PlaceForeign(h, 'B', 1, "6005.25");
                string o3 = PlaceForeign(h, 'S', 1, "6010.25");
                // Today is yyyyMMdd, so int.Parse gives a number such as 20261210 for the cover
                // range.
                int today = int.Parse(Today);

                // Six queries are sent; they are read back as 511, 513, 515, 517, 519, 521.
                h.Api.RetrieveFFMargin(Broker, Account, "0000777", "", "Q511");
                h.Api.RetrieveFFPositionSumEx(Broker, Account, "0000777", "CME");
                h.Api.RetrieveFFPositionDetailEx(Broker, Account, "0000777", "CME");
                h.Api.RetrieveFFCoverDetailEx(Broker, Account, "0000777", "CME", today, today);
                h.Api.RetrieveOutFutureOrderHis(Broker, Account, "0000777", "", 'T', "", "", '0', "Q519");
                h.Api.RetrieveOutFutureDetail(Broker, Account, "0000777", "", Today, o1, "", "Q521");

                // ES: 50 a point; o3 offsets one lot of o1, the other lots float at the last price, 6010.25
                MB511item equity = Next<MB511>(h).item.Single();
                // FloatProfit: one lot of o1 is left, (6010.25 − 6000.25) × 50 = 500, plus o2's
                // (6010.25 − 6005.25) × 50 = 250, giving 750.
                Assert.Equal(("USD", "750.00", "1000300.00"), (equity.CURRENCY, equity.FloatProfit, equity.BALANCE));

                MB513item sum = Next<MB513>(h).item.Single();
                // DealPrice is the average of the two open lots: (6000.25 + 6005.25) ÷ 2 =
                // 6002.75.
                Assert.Equal(("ES", "202612", 'B', 2, 6002.75m, 750m), (sum.ComID, sum.ComYM, sum.BS, sum.Qty, sum.DealPrice, sum.PRTLOS));

                // 515 and 517 hold the last 8 digits of the 10-digit order numbers
                Assert.Equal(new[] { (o1.Substring(2), 1, 6000.25m), (o2.Substring(2), 1, 6005.25m) },
                    Next<MB515>(h).item.Select(i => (i.OrderNo, i.Qty, i.DealPrice)));

                // The cover pairs o3 with o1: (6010.25 − 6000.25) × 1 lot × 50 = 500.
                MB517item cover = Next<MB517>(h).item.Single();
                Assert.Equal((o3.Substring(2), o1.Substring(2), 1, 6010.25m, 6000.25m, 500m),
                    (cover.OrdNo, cover.OSOrderNo, cover.Qty, cover.Price, cover.OSPrice, cover.PRTLOS));

                // 519 keeps the full order numbers and each order's filled quantity, so o1 still
                // shows 2 even though one lot was offset.
                Assert.Equal(new[] { (o1, 'B', 2, 6000.25m), (o2, 'B', 1, 6005.25m), (o3, 'S', 1, 6010.25m) },
                    Next<MB519>(h).DetailList.Select(d => (d.OrderNo, d.BS, d.SumDealQty, d.Price)));

                // 521 was asked for o1 alone: its two lots at 6000.25.
                Mb521Item deal = Next<MB521>(h).Item.Single();
                Assert.Equal((o1, "ES", 2, 6000.25m), (deal.OrderNo, deal.Commodity, deal.Qty, deal.DealPrice));

                // a call of the same commodity and month is summed in its own row
                PlaceForeign(h, 'B', 1, "310.5", 'C', "6000");
                h.Api.RetrieveFFPositionSumEx(Broker, Account, "0000777", "CME");
                // The futures row keeps ComType '0' and a blank CP; the call gets ComType '1' and
                // CP 'C'.
                Assert.Equal(new[] { ('0', ' ', 2, 6002.75m), ('1', 'C', 1, 310.5m) },
                    Next<MB513>(h).item.Select(i => (i.ComType, i.CP, i.Qty, i.DealPrice)));
            }
        }

        [Fact]
        public void Errors_UnknownAccountsAndRefusals()
        {
            using (var h = new TradeHarness())
            {
                // This uses h.Login alone, not the Login helper, so no topics are subscribed and
                // no order is placed.
                h.Login();

                // nothing open: the empty reply comes in one packet, and is delivered
                h.Api.RetrievePositionDetailEx(Broker, Account, "");
                Assert.Equal(0, Next<MB312>(h).Rows);

                // an account the server does not hold: its code and message reach the status event
                var req = new MB327 { User_no = h.Api.UserNo, Branch_code = Broker, Account = "9999999", User_def = "Q" };
                // The request is published raw rather than through a Retrieve call, because those
                // calls return a code at once for an account outside the login, as the checks
                // below show. This way the request reaches the server and its error comes back.
                h.Api.Publish(req.Topic, req.dataType, req.toBytes());
                Assert.Contains("查無帳號:9999999", h.WaitStatus(MESSAGE_TYPE.ERROR));
                // a cover history query with only some fields set is still sent
                var history = new MB325 { UserNo = h.Api.UserNo, BranchCode = Broker, Account = "9999998" };
                h.Api.Publish(history.Topic, history.dataType, history.toBytes());
                Assert.Contains("查無帳號:9999998", h.WaitStatus(MESSAGE_TYPE.ERROR));

                // an account not logged in: the code comes back at once and nothing is sent
                Assert.Equal(ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT, h.Api.RetrieveFMargin("F03", "0000456", ""));
                Assert.Equal(ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT, h.Api.RetrievePositionDetailEx("F03", "0000456", ""));
                Assert.Equal(ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT, h.Api.RetrieveCoverDetailEx("F03", "0000456", ""));
                // The code differs by call: the orders query and the option application both
                // answer TRADE_CLOSED for the same unknown account.
                Assert.Equal(ORDER_RETURN_CODE.TRADE_CLOSED, h.Api.RetrieveOrders("F03", "0000456", "", "Q", '0'));
                Assert.Equal(ORDER_RETURN_CODE.TRADE_CLOSED, h.Api.OptConstituteAll("F03", "0000456", "A"));
                Assert.Equal(ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT, h.Api.RetrieveFFMargin("F03", "0000456", ""));
                // a VIP query for an account that is not VIP
                Assert.Equal(ORDER_RETURN_CODE.RESULT_FAID_TRADE_RESTRICTED, h.Api.RetrieveFVIPMargin(Broker, Account, "0000777"));

                // an application for a position not held is refused
                h.Api.OptSeparate(Broker, Account, '1', "", "99999", "", "", "", "", "", 1, "", "A9");
                // The refusal comes as a 222 with ErrorCode '1' and the request's UserDef.
                MB222 refused = Next<MB222>(h);
                Assert.Equal(('1', "A9"), (refused.ErrorCode, refused.UserDef));
                Assert.Contains("查無部位", refused.ErrorMsg);

                // disconnected: nothing can be sent, and the caller is told so
                h.Api.Disconnect();
                Assert.Equal(ORDER_RETURN_CODE.UNKNOWN_ERROR, h.Api.RetrieveOrders(Broker, Account, "", "Q", '0'));
                Assert.Equal(ORDER_RETURN_CODE.UNKNOWN_ERROR, h.Api.RetrieveFFPositionSumEx(Broker, Account, "0000777", "CME"));
                Assert.Equal(ORDER_RETURN_CODE.UNKNOWN_ERROR, h.Api.OptConstituteAll(Broker, Account, "A"));
            }
        }

        /// <summary>The next message, which must be a T: replies come in the order asked.</summary>
        private static T Next<T>(TradeHarness h) where T : MomBase
        {
            MomBase data;
            do data = h.WaitData<MomBase>();
            while (data is MB9000 || data is MB114);   // NoticeT pushes on connect
            // Assert.IsType fails the test on any type other than T, so a reply arriving out of
            // order shows up here rather than as a wrong value later.
            return Assert.IsType<T>(data);
        }

        /// <summary>
        /// Computed once, when the class is first used, in yyyyMMdd form.
        /// </summary>
        private static readonly string Today = DateTime.Now.ToString("yyyyMMdd");

        /// <summary>Logs in and subscribes the futures and foreign futures topics, for the deal reports.</summary>
        private static void Login(TradeHarness h)
        {
            h.Login();
            // The topics are broker plus account for the futures account, and broker plus sub
            // account 0000777 for foreign futures; these are the Sub_topic values the login gives.
            Assert.Equal(0, h.Api.SubAccount("F020000123"));
            Assert.Equal(0, h.Api.SubAccount("F0200000777"));
        }

        /// <summary>A futures or option order, filled at its price; returns its number from the deal report.</summary>
        private static string Place(TradeHarness h, string symbol, SIDE side, ushort qty, decimal price)
        {
            // Only a 10-character symbol such as TXO18000F6 is sent as an option; TXFF6 has 5
            // characters.
            bool option = symbol.Length == 10;
            Assert.Equal(ORDER_RETURN_CODE.ORDER_SUCCESS, h.Api.Order(FUNCTION.NEW, option ? MARKET.OPTION : MARKET.FUTURES, "q",
                Broker, Account, "", symbol, "", side, PRICEFLAG.LIMIT, price, TIME_IN_FORCE.ROD, qty, POSITION_EFFECT.AUTO, "",
                SysID.API, option ? MarketType.SingleOption : MarketType.Future, "", ""));
            // Waits for the 202 deal report on the subscribed topic and returns its order number.
            return h.WaitData<MB202>().order_no;
        }

        /// <summary>A foreign futures or option order (ES on CME), filled at its price; returns its number.</summary>
        private static string PlaceForeign(TradeHarness h, char side, int qty, string price, char cp = ' ', string strike = "0")
        {
            // Built and published as a raw 500 request; the 502 reply carries the order number.
            var mb = new MB500
            {
                UserNo = h.Api.UserNo, IP = h.Api.IP, Source = "API", ID = TradeHarness.UserId, Fcode = 'O',
                BranchID = Broker, AccountNo = Account, Department = "F020", SubAccountNo = "0000777",
                Exchange = "CME", BS = side, Commodity = "ES", CommodityYM = "202612", StrikePrice = strike, CP = cp,
                Qty = qty.ToString(), Price = price, StopPrice = "0", PriceType = '1', TimeInForce = 'R', OpenClose = 'O',
                DayTrade = 'N', UserDefine = "ff"
            };
            // Publish returns 0 once the request is sent.
            Assert.Equal(0, h.Api.Publish(mb.topic, mb.dataType, mb.toBytes()));
            return h.WaitData<MB502>().OrderNo;
        }
    }
}
