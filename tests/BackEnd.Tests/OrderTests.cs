/*
 * Exercises TradeAPI order entry against an in-process server through TradeHarness: futures, stock
 * and foreign futures orders, their order and deal reports, cancels, report recovery, subscription
 * bookkeeping, and the client-side checks that refuse an order before it is sent. Tests that use
 * the server log in, subscribe the account's topic and then read reports in arrival order with
 * WaitData. Other tests build messages directly and check that toBytes gives frames or plaintext
 * that read back the same. The Futures and Stock helpers fix every argument except the few each
 * test varies.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using PriraLia;
using TradeServer;
using VelneNo;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>Orders, their reports, subscriptions and report recovery, through TradeAPI against the stand-in.</summary>
    public class OrderTests
    {
        /// <summary>
        /// These are the topics SubAccount subscribes for the futures, foreign futures and stock
        /// accounts; FutTopic also keys h.Api.accounts.
        /// </summary>
        private const string FutTopic = "F020000123", FFTopic = "F0200000777", StkTopic = "0000001";

        /// <summary>
        /// Sends a futures buy, time in force ROD, with user data "fut1" on branch F02. Only the
        /// function, price flag, price, quantity and, optionally, order number, position effect,
        /// symbol and account vary. Returns the client's check result.
        /// </summary>
        private static ORDER_RETURN_CODE Futures(TradeHarness h, FUNCTION fn, PRICEFLAG flag, decimal price, ushort qty,
            string orderNo = "", POSITION_EFFECT pf = POSITION_EFFECT.OPEN, string symbol = "TXFL6", string account = "0000123")
        {
            return h.Api.Order(fn, MARKET.FUTURES, "fut1", "F02", account, "", symbol, "", SIDE.BUY, flag, price,
                TIME_IN_FORCE.ROD, qty, pf, orderNo, SysID.API, MarketType.Future, "", "");
        }

        /// <summary>
        /// Sends a limit stock sell on branch 9A00 with user data "stk1"; the order and sequence
        /// numbers default to empty, which a new order needs.
        /// </summary>
        private static ORDER_RETURN_CODE Stock(TradeHarness h, FUNCTION_STOCK fn, decimal price, int qty,
            string orderNo = "", string seqNo = "", string symbol = "2330", string account = "0012345")
        {
            return h.Api.Order_Stock(fn, STOCK_ORDER_GROUP.TSE, "stk1", "9A00", account, "0000001", symbol, "",
                SIDE.SELL, PRICEFLAG_STOCK.LIMIT, price, STOCK_TRADE_SEGMENT.NORMAL, qty, STOCK_ORDER_TYPE.NORMAL,
                orderNo, seqNo, "20261210", TIME_IN_FORCE.ROD);
        }

        /// <summary>
        /// Builds a foreign futures sell of 3 at 6012.25 on account 0000123 with user data "ff1",
        /// carrying the logged-in client's user number and IP; it is used both for Publish and for
        /// Order_GTD.
        /// </summary>
        private static MB500 ForeignOrder(TradeHarness h)
        {
            return new MB500
            {
                UserNo = h.Api.UserNo, IP = h.Api.IP, Source = "API", ID = TradeHarness.UserId, Fcode = 'O',
                BranchID = "F02", AccountNo = "0000123", Department = "F020", SubAccountNo = "0000777",
                Exchange = "CME", BS = 'S', Commodity = "ES", CommodityYM = "202612", StrikePrice = "0", CP = ' ',
                Qty = "3", Price = "6012.25", StopPrice = "0", PriceType = '1', TimeInForce = 'R', OpenClose = 'O',
                DayTrade = 'N', UserDefine = "ff1"
            };
        }

        [Fact]
        public void FuturesOrder_GivesOrderAndDealReportOnAccountTopic()
        {
            using (var h = new TradeHarness())
            {
                h.Login();
                Assert.Equal(0, h.Api.SubAccount(FutTopic));

                // A limit buy at 19050 is both acknowledged and filled: an MB201 order report,
                // then an MB202 deal with 0 left.
                Assert.Equal(ORDER_RETURN_CODE.ORDER_SUCCESS, Futures(h, FUNCTION.NEW, PRICEFLAG.LIMIT, 19050m, 2));

                MB201 order = h.WaitData<MB201>();
                Assert.Equal(("TXFL6", 'B', "19050", "2", "", "fut1"), (order.symbol, order.bscode, order.price, order.qty_after, order.err_code, order.user_def));
                // Order numbers handed out by the server are five characters long.
                Assert.Equal(5, order.order_no.Length);
                MB202 deal = h.WaitData<MB202>();
                Assert.Equal((order.order_no, "TXFL6", 'B', "19050", "2", "0"), (deal.order_no, deal.symbol, deal.bscode, deal.deal_price, deal.qty_deal, deal.qty_leave));
            }
        }

        [Fact]
        public void FuturesReports_ToBytes_GiveFramesThatReadBackAsSent()
        {
            // The store records are built directly, with no server, and Reports formats them as
            // the server would.
            var o = new Store.OrderRec { Account = new Store.AccountInfo { Branch = "F02", Account = "0000123", SubAccount = "" },
                OrderNo = "00001", Symbol = "TXFL6", Side = 'B', Price = 19050m, Qty = 1, FilledQty = 1, PriceFlag = 'L',
                TimeInForce = 'R', Offset = '0', Market = 'F', UserDef = "fut1", Time = DateTime.Now };
            var d = new Store.DealRec { Order = o, DealNo = "00000001", Price = 19050m, Qty = 1, Time = o.Time };
            byte[] order = Reports.FuturesOrder(o, 'I', 1, 0, false, "E0001", "委託失敗");
            // FuturesDeal is called with false and with true to give two bodies; the true one is
            // read as MB208 and MB212.
            byte[] deal = Reports.FuturesDeal(d, false), deal2 = Reports.FuturesDeal(d, true);

            // Each body is wrapped in a received frame and parsed as two message types that share
            // its layout. toBytes must then give a whole frame whose data type is the message's
            // own, whose topic is FReport.Sv and whose body is the original bytes.
            foreach (var (body, msg) in new (byte[], MomBase)[] { (order, new MB201(TradeHarness.Frame(order))), (order, new MB205(TradeHarness.Frame(order))),
                (deal, new MB202(TradeHarness.Frame(deal))), (deal, new MB206(TradeHarness.Frame(deal))), (deal2, new MB208(TradeHarness.Frame(deal2))), (deal2, new MB212(TradeHarness.Frame(deal2))) })
            {
                byte[] frame = msg.toBytes();
                Assert.True(Frame.Read(new System.IO.MemoryStream(frame), out ushort dataType, out string topic, out byte[] read), msg.GetType().Name);
                Assert.Equal((msg.dataType, "FReport.Sv"), (dataType, topic));
                Assert.Equal(body, read);
            }
        }

        [Fact]
        public void FuturesOrderObject_WithWebId_IsALimitOrder_ItsMessagesReadBackAsWritten()
        {
            using (var h = new TradeHarness())
            {
                h.Login();
                Assert.Equal(0, h.Api.SubAccount(FutTopic));
                // Built from the subscribed account; with OrgWebID set, the reports read back are
                // MB241 and MB242.
                var o = new OrderObject(h.Api.accounts[FutTopic])
                {
                    orderMode = "", funCode = FUNCTION.NEW, market = MARKET.FUTURES, symbol = "TXFL6", side = SIDE.BUY,
                    qty = 2, price = 19050m, userDef = "web1", sysID = SysID.API, markeyType = MarketType.Future, OrgWebID = "W01"
                };

                Assert.Equal(ORDER_RETURN_CODE.ORDER_SUCCESS, h.Api.Order(o));
                MB241 order = h.WaitData<MB241>();
                // No price flag was set on the object, yet the report shows 'L', so it went as a
                // limit order.
                Assert.Equal(('L', "19050", "web1"), (order.PriceFlag, order.Price, order.UserDef));
                MB242 deal = h.WaitData<MB242>();
                byte[] frame = deal.toBytes();
                // Bytes 1 + 2 + 16 + 1 put the 2-byte body length at offset 20; a 140-byte body
                // plus one more byte makes 163 in all. Src turns that frame back into received
                // form so it can be parsed again.
                Assert.Equal((1 + 2 + 16 + 1 + 2 + 140 + 1, 140), (frame.Length, (int)BitConverter.ToUInt16(frame, 20)));
                MB242 again = new MB242(TradeHarness.Src(frame));
                Assert.Equal((deal.OrderNo, "TXFL6", "19050", "2", "0"), (again.OrderNo, again.Symbol, again.DealPrice, again.DealQty, again.LeaveQty));

                // o.mb230 is the request the API built; SysID.API is written into it as 'S'.
                MB230 sent = new MB230(TradeHarness.Frame(o.mb230.toBytes()));
                Assert.Equal(("W01", 'S', "web1"), (sent.OrgWebID, sent.SysID, sent.UserDef));
            }

            // plaintext of an order whose order number, sequence number and web id were never set
            var mb230 = new MB230 { OrderMod = "", BranchID = "F02", AcNo = "0000123", SubAcNo = "", Symbol = "TXFL6", Qty = "1", Price = "19050", UserDef = "" };
            // The plaintext keeps its declared length even with the numbers and web id unset, both
            // as base64-decoded bytes and as a string.
            Assert.Equal(mb230.plaintextLen, Convert.FromBase64String(mb230.PlaintextBase64ToString()).Length);
            Assert.Equal(mb230.plaintextLen, mb230.PlaintextToString().Length);
            var mb200 = new MB200 { order_mod = "", branch_id = "F02", acno = "0000123", sub_acno = "", symbol = "TXFL6", qty = "1", price = "19050", user_def = "" };
            Assert.Equal(mb200.plaintext_len, mb200.PlaintextToString().Length);

            // the signing request reads back as written
            var mb253 = (MB253)Activator.CreateInstance(typeof(MB253), true);
            mb253.Source = "API"; mb253.ID = TradeHarness.UserId; mb253.Branch_id = "F02"; mb253.Account = "0000123"; mb253.ApplySource = '1';
            mb253.SendDT = 230; mb253.SendTopic = "FOrder.Sv"; mb253.Plantxt = "text"; mb253.SignedData = "signed";
            MB253 read = new MB253(TradeHarness.Frame(mb253.toBytes()));
            Assert.Equal(((ushort)230, "FOrder.Sv", "F02", "0000123", "text", "signed"), (read.SendDT, read.SendTopic, read.Branch_id, read.Account, read.Plantxt, read.SignedData));
        }

        [Fact]
        public void StockOrder_GivesOrderAndDealReportOnAccountTopic()
        {
            using (var h = new TradeHarness())
            {
                h.Login();
                Assert.Equal(0, h.Api.SubAccount(StkTopic));

                Assert.Equal(ORDER_RETURN_CODE.ORDER_SUCCESS, Stock(h, FUNCTION_STOCK.NEW, 612.5m, 2000));

                MB401 order = h.WaitData<MB401>();
                Assert.Equal(("2330", 'S', "612.5", "2000", "", "stk1"), (order.Symbol, order.BS, order.Price, order.QtyAfter, order.ErrorCode, order.UserDef));
                MB402 deal = h.WaitData<MB402>();
                // The deal price is parsed with the invariant culture, so the comparison doesn't
                // depend on the machine's decimal separator.
                Assert.Equal((order.OrderNo, "2330", 'S', 612.5m, "2000"), (deal.OrderNo, deal.Symbol, deal.BS, decimal.Parse(deal.DealPrice, CultureInfo.InvariantCulture), deal.DealQty));
            }
        }

        [Fact]
        public void StockOrderBytes_WithoutSubAccount_PlaintextLengthCountsThePlaintext()
        {
            MB400 mb = new MB400 { Source = "API", ID = TradeHarness.UserId, FunctionCode = 'N', BranchID = "9A00", AccountNo = "0012345",
                SubAccountNo = "", OrderMarket = 'T', Section = '0', OrderType = '0', Symbol = "2330", BS = 'S', Price = "612.5",
                PriceType = '2', Qty = "2000", SalesNo = "", UserDef = "stk1", OrderDate = "20261210", TimeInForce = 'R' };

            byte[] body = mb.toBytes();
            // Offset 55 holds the plaintext length as a 16-bit value, and the plaintext fills the
            // body from offset 57 to the end; a 300-byte body, for example, must store 243.
            Assert.Equal(body.Length - 57, BitConverter.ToUInt16(body, 55));
            Assert.Equal(mb.PlaintextToString(), System.Text.Encoding.ASCII.GetString(body, 57, body.Length - 57));
            // The signed form must not change the body's length here.
            Assert.Equal(body.Length, mb.ToBytesWithSignature().Length);
        }

        [Fact]
        public void ForeignFuturesOrder_SentWithPublish_GivesOrderAndDealReportOnAccountTopic()
        {
            using (var h = new TradeHarness())
            {
                h.Login();
                Assert.Equal(0, h.Api.SubAccount(FFTopic));
                MB500 mb500 = ForeignOrder(h);

                // toBytes runs under de-DE, where the decimal separator is a comma, so getting
                // 6012.25 back shows that the price was written without regard to culture.
                Assert.Equal(0, h.Api.Publish(mb500.topic, mb500.dataType, TradeHarness.InCulture("de-DE", mb500.toBytes)));

                MB501 order = h.WaitData<MB501>();
                Assert.Equal(("ES", "202612", 'S', 6012.25m, 3, "", "ff1"), (order.Commodity, order.ComYM, order.BS, order.Price, order.Qty, order.ErrCode, order.UserDef));
                MB502 deal = h.WaitData<MB502>();
                Assert.Equal((order.OrderNo, "ES", 'S', 6012.25m, 3), (deal.OrderNo, deal.Commodity, deal.BS, deal.DealPrice, deal.DealQty));

                // Publish does no account check; the server answers the unknown account with an
                // MB501 carrying NoAccount.
                mb500.AccountNo = "9999999";
                h.Api.Publish(mb500.topic, mb500.dataType, mb500.toBytes());
                MB501 refused = h.WaitData<MB501>();
                Assert.Equal(OrderService.NoAccount, refused.Msg);

                // the reports' toBytes give whole frames that parse back the same
                foreach ((MomBase report, Func<byte[], MomBase> parse) in new (MomBase, Func<byte[], MomBase>)[] {
                    (order, b => new MB501(b)), (refused, b => new MB501(b)), (deal, b => new MB502(b)) })
                    TradeHarness.SameAfterToBytes(report, parse);
            }
        }

        [Fact]
        public void GtdOrder_AndCloudTriggerSentWithPublish_AreAcknowledged()
        {
            using (var h = new TradeHarness())
            {
                h.Login();

                // Order_GTD takes the foreign futures order plus two date strings and is answered
                // by an MB602 with code 0 and the order's branch and account.
                Assert.Equal(ORDER_RETURN_CODE.ORDER_SUCCESS, h.Api.Order_GTD(ForeignOrder(h), "20261211", "20261231"));
                MB602 gtd = h.WaitData<MB602>();
                Assert.Equal((0, "ff1", "F02", "0000123"), ((int)gtd.Code, gtd.UserDef, gtd.BrokerId, gtd.Account));

                MB529 trigger = new MB529
                {
                    UserNo = h.Api.UserNo, IP = h.Api.IP, Source = "API", ID = TradeHarness.UserId, Fcode = 'O',
                    BranchID = "F02", AccountNo = "0000123", Department = "F020", SubAccountNo = "0000777", Exchange = "CME",
                    BS = 'B', Commodity = "NQ", CommodityYM = "202612", StrikePrice = "0", CP = ' ', Qty = "1",
                    StrategyPrice = "21000", StrategyPrice2 = "0", PriceType = '1', TimeInForce = 'R', OpenClose = 'O',
                    DayTrade = 'N', TriggerType = '1', UserDefine = "trg1", Plaintext = "", Signature = ""
                };
                // The trigger is acknowledged by an MB530 with code 0 and its user data, branch
                // and account.
                Assert.Equal(0, h.Api.Publish(trigger.topic, trigger.dataType, trigger.toBytes()));
                MB530 taken = h.WaitData<MB530>();
                Assert.Equal((0, "trg1", "F02", "0000123"), ((int)taken.Code, taken.UserDef, taken.BranchID, taken.Account));

                // a signed trigger is sent with the date and time of its plaintext
                string plaintext = trigger.PlaintextToString();
                // The pause lets the clock move on, so a toBytes that stamped a new time would not
                // match the plaintext taken before it; the bytes from offset 57 must still match.
                Thread.Sleep(20);
                Assert.Equal(plaintext, Encoding.ASCII.GetString(trigger.toBytes(), 57, plaintext.Length));
            }
        }

        [Fact]
        public void Cancel_OfOpenOrderIsReported_OfFilledCancelledOrUnknownOrderIsRefused()
        {
            using (var h = new TradeHarness())
            {
                h.Login();
                Assert.Equal(0, h.Api.SubAccount(FutTopic));
                // Filled at once: limit 19050, quantity 1, so an MB201 and then an MB202.
                Futures(h, FUNCTION.NEW, PRICEFLAG.LIMIT, 19050m, 1);
                string filled = h.WaitData<MB201>().order_no;
                h.WaitData<MB202>();
                // A market order at price 0 for 2 gets only an MB201 and stays open, so it can be
                // cancelled.
                Futures(h, FUNCTION.NEW, PRICEFLAG.MARKET, 0m, 2);
                string open = h.WaitData<MB201>().order_no;

                Futures(h, FUNCTION.CANCEL, PRICEFLAG.MARKET, 0m, 0, open);
                MB201 cancelled = h.WaitData<MB201>();
                // fcode 'C' with 2 before and 0 after means the whole open quantity was cancelled.
                Assert.Equal(('C', open, "2", "0", ""), (cancelled.fcode, cancelled.order_no, cancelled.qty_before, cancelled.qty_after, cancelled.err_code));

                // Cancelling an order already filled or already cancelled gives 10003 with
                // NothingOpen; an unknown number gives 10002 with NoOrder.
                foreach (var (orderNo, code, msg) in new[] { (filled, "10003", OrderService.NothingOpen),
                    (open, "10003", OrderService.NothingOpen), ("99999", "10002", OrderService.NoOrder) })
                {
                    // The client still returns ORDER_SUCCESS; the refusal comes from the server,
                    // in an MB201.
                    Assert.Equal(ORDER_RETURN_CODE.ORDER_SUCCESS, Futures(h, FUNCTION.CANCEL, PRICEFLAG.MARKET, 0m, 0, orderNo));
                    MB201 refused = h.WaitData<MB201>();
                    Assert.Equal((orderNo, code, msg), (refused.order_no, refused.err_code, refused.err_msg));
                }
            }
        }

        [Fact]
        public void Recovery_GivesStart_ReplayedOrdersAndDeals_Complete()
        {
            using (var h = new TradeHarness())
            {
                h.Login();
                Futures(h, FUNCTION.NEW, PRICEFLAG.LIMIT, 19050m, 2);
                Stock(h, FUNCTION_STOCK.NEW, 612.5m, 2000);
                MB500 mb500 = ForeignOrder(h);
                h.Api.Publish(mb500.topic, mb500.dataType, mb500.toBytes());
                // Waits, under the store's lock, until all three deals are stored, so recovery has
                // one to replay for each market.
                Assert.True(SpinWait.SpinUntil(() => { lock (h.Store) return h.Store.Deals.Count == 3; }, 5000));

                // Futures recovery answers for each futures account: the one with the order gives
                // START, MB285, MB212 and COMPLETE, and the foreign futures account gives START
                // and COMPLETE only.
                Assert.Equal(0, h.Api.RecoverReport(RECOVER_TYPE.Recover));
                Assert.Equal(RECOVER_STATUS.START, h.WaitRecover());
                MB285 order = h.WaitData<MB285>();
                // Replayed orders come as MB285 and deals as MB212, not as the live MB201 and
                // MB202.
                Assert.Equal(("TXFL6", 'B', "19050", "2", "2"), (order.Symbol, order.BSCode, order.Price, order.BeforeQty, order.AfterQty));
                MB212 deal = h.WaitData<MB212>();
                Assert.Equal((order.OrderNo, "19050", "2"), (deal.OrderNo, deal.DealPrice, deal.DealQty));
                Assert.Equal(RECOVER_STATUS.COMPLETE, h.WaitRecover());
                Assert.Equal(RECOVER_STATUS.START, h.WaitRecover());     // the foreign futures account: no futures orders
                Assert.Equal(RECOVER_STATUS.COMPLETE, h.WaitRecover());

                Assert.Equal(0, h.Api.RecoverReportForFF(RECOVER_TYPE.Recover));
                Assert.Equal(RECOVER_STATUS.START, h.WaitRecover());
                MB501 ff = h.WaitData<MB501>();
                // OrgQty and SumDealQty of 3 show that the foreign order was dealt in full.
                Assert.Equal(("ES", 3, 3), (ff.Commodity, ff.OrgQty, ff.SumDealQty));
                Assert.Equal(6012.25m, h.WaitData<MB502>().DealPrice);
                Assert.Equal(RECOVER_STATUS.COMPLETE, h.WaitRecover());

                // Stock accounts are keyed by branch, account and sub-account run together: "9A00"
                // + "0012345" + "0000001".
                Assert.Equal(0, h.Api.RecoverReportForS(RECOVER_TYPE.Recover, h.Api.accounts["9A0000123450000001"]));
                Assert.Equal(RECOVER_STATUS.START, h.WaitRecover());
                MB405 stock = h.WaitData<MB405>();
                Assert.Equal(("2330", "2000"), (stock.Symbol, stock.QtyAfter));
                Assert.Equal("2000", h.WaitData<MB406>().DealQty);
                Assert.Equal(RECOVER_STATUS.COMPLETE, h.WaitRecover());
            }
        }

        [Fact]
        public void SubAccountAndUnsubscribe_ChangeSubscribeItems_AutoSubReportSubscribesAccountTopics()
        {
            using (var h = new TradeHarness())
            {
                // Set before Login, so logging in subscribes the account topics on the server.
                h.Api.AutoSubReport = true;
                h.Login();
                Session session = h.Server.Sessions.Single();
                // The session ends up subscribed to the futures, foreign futures, stock and
                // 0000777 topics, yet GetSubscribeItem(0) is empty: automatic subscriptions aren't
                // listed as items.
                Assert.True(SpinWait.SpinUntil(() => new[] { FutTopic, FFTopic, "0000777", StkTopic }.All(session.IsSubscribed), 5000));
                Assert.Equal("", h.Api.GetSubscribeItem(0));

                Assert.Equal(0, h.Api.SubAccount(FutTopic));
                Assert.Equal(0, h.Api.SubAccount(StkTopic));
                // Items are listed in the order added, with "" past the end.
                Assert.Equal(new[] { FutTopic, StkTopic, "" }, new[] { 0, 1, 2 }.Select(h.Api.GetSubscribeItem));

                Assert.Equal(0, h.Api.Unsubscribe(FutTopic));
                // Unsubscribe removes the item and moves the next one up to index 0; the server
                // drops only that topic.
                Assert.Equal(new[] { StkTopic, "" }, new[] { 0, 1 }.Select(h.Api.GetSubscribeItem));
                Assert.True(SpinWait.SpinUntil(() => !session.IsSubscribed(FutTopic), 5000));
                Assert.True(session.IsSubscribed(StkTopic));
            }
        }

        [Fact]
        public void FuturesOrderChecks_ReturnTheirCodesWithoutSending()
        {
            using (var h = new TradeHarness())
            {
                h.Login();
                Assert.Equal(0, h.Api.SubAccount(FutTopic));
                // Position effect '3' is cast from the character value.
                Futures(h, FUNCTION.NEW, PRICEFLAG.LIMIT, 19050m, 1, pf: (POSITION_EFFECT)'3');
                string toOffset = h.WaitData<MB201>().order_no;
                h.WaitData<MB202>();     // the 201 has been handled: its order number waits to be offset

                // Each check returns its own code: unknown account gives CK004, a short symbol
                // CK002, a zero limit price CK003, an order number on a new order CK009, zero
                // quantity CK010, a change with no order number CK007, and a cancel of the order
                // waiting to be offset CK012.
                Assert.Equal(ORDER_RETURN_CODE.CK004, Futures(h, FUNCTION.NEW, PRICEFLAG.LIMIT, 19050m, 1, account: "9999999"));
                Assert.Equal(ORDER_RETURN_CODE.CK002, Futures(h, FUNCTION.NEW, PRICEFLAG.LIMIT, 19050m, 1, symbol: "TXF"));
                Assert.Equal(ORDER_RETURN_CODE.CK003, Futures(h, FUNCTION.NEW, PRICEFLAG.LIMIT, 0m, 1));
                Assert.Equal(ORDER_RETURN_CODE.CK009, Futures(h, FUNCTION.NEW, PRICEFLAG.LIMIT, 19050m, 1, "00001"));
                Assert.Equal(ORDER_RETURN_CODE.CK010, Futures(h, FUNCTION.NEW, PRICEFLAG.LIMIT, 19050m, 0));
                Assert.Equal(ORDER_RETURN_CODE.CK007, Futures(h, FUNCTION.CH_QTY, PRICEFLAG.LIMIT, 19050m, 1, ""));
                Assert.Equal(ORDER_RETURN_CODE.CK012, Futures(h, FUNCTION.CANCEL, PRICEFLAG.LIMIT, 19050m, 1, toOffset));

                // The one valid order afterwards is the next report, and the store holds just two
                // orders, so none of the refused orders reached the server.
                Futures(h, FUNCTION.NEW, PRICEFLAG.LIMIT, 19000m, 1);
                Assert.Equal("19000", h.WaitData<MB201>().price);
                lock (h.Store) Assert.Equal(2, h.Store.Orders.Count);
            }
        }

        [Fact]
        public void StockOrderChecks_ReturnTheirCodesWithoutSending()
        {
            using (var h = new TradeHarness())
            {
                h.Login();
                Assert.Equal(0, h.Api.SubAccount(StkTopic));

                // The stock checks follow the futures ones with their own codes; on a change, an
                // order number without a sequence number gives SEQUENCE_ERROR, and a sequence
                // number without an order number gives ORDERNO_ERROR.
                Assert.Equal(ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT, Stock(h, FUNCTION_STOCK.NEW, 600m, 1000, account: "9999999"));
                Assert.Equal(ORDER_RETURN_CODE.RESULT_FAID_INVALID_SYMBOL, Stock(h, FUNCTION_STOCK.NEW, 600m, 1000, symbol: "23"));
                Assert.Equal(ORDER_RETURN_CODE.RESULT_FAID_PRICE_ERROR, Stock(h, FUNCTION_STOCK.NEW, 0m, 1000));
                Assert.Equal(ORDER_RETURN_CODE.RESULT_FAID_ORDERNO_NOT_ALLOWED, Stock(h, FUNCTION_STOCK.NEW, 600m, 1000, "00001"));
                Assert.Equal(ORDER_RETURN_CODE.RESULT_FAID_QTY_INVALID, Stock(h, FUNCTION_STOCK.NEW, 600m, 0));
                Assert.Equal(ORDER_RETURN_CODE.RESULT_FAID_SEQUENCE_ERROR, Stock(h, FUNCTION_STOCK.CH_QTY, 600m, 1000, "00001"));
                Assert.Equal(ORDER_RETURN_CODE.RESULT_FAID_ORDERNO_ERROR, Stock(h, FUNCTION_STOCK.CH_QTY, 600m, 1000, "", "0000000001"));

                // Only this order reaches the server, so its report is the next MB401 and the
                // store holds a single order.
                Stock(h, FUNCTION_STOCK.NEW, 600m, 1000);
                Assert.Equal("600", h.WaitData<MB401>().Price);
                lock (h.Store) Assert.Single(h.Store.Orders);
            }
        }
    }
}
