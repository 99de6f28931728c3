/*
 * Drives stock and futures queries through TradeAPI against a TradeHarness, after placing orders
 * that the harness fills at once at their limit price. PlaceStockOrders logs in, selects the
 * sub-account and leaves 4000 shares of 2330 and a 2000-share margin position in 2317, and most
 * expected figures trace back to those four deals. Each query is sent with a Retrieve or Publish
 * call and its typed reply is taken with WaitData. Several replies are also checked to rebuild to
 * their own bytes, and the last tests cover raw two-record bodies and requests for an unknown
 * account.
 */
using System;
using System.Linq;
using PriraLia;
using TradeServer;
using VelneNo;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>Stock queries, reference lists and notices, money, remittance and VWAP against the stand-in.</summary>
    public class StockQueryTests
    {
        /// <summary>
        /// Branch, account and sub-account used by every stock request; the unknown-account test
        /// swaps in 7654321 for the account.
        /// </summary>
        private const string Br = "9A00", Ac = "0012345", Sub = "0000001";
        /// <summary>
        /// Today as a yyyyMMdd number, read once when the class loads and used both as int dates
        /// and, through ToString, as text dates.
        /// </summary>
        private static readonly int Today = int.Parse(DateTime.Now.ToString("yyyyMMdd"));

        /// <summary>Places a stock order (filled at once at its price), waits for its deal report, gives its number.</summary>
        private static string Stock(TradeHarness h, SIDE side, string symbol, decimal price, int qty,
            STOCK_ORDER_TYPE type = STOCK_ORDER_TYPE.NORMAL)
        {
            // The return code only shows the order was accepted; the order number comes from the
            // MB402 reply.
            Assert.Equal(ORDER_RETURN_CODE.ORDER_SUCCESS, h.Api.Order_Stock(FUNCTION_STOCK.NEW, STOCK_ORDER_GROUP.TSE, "stk1", Br, Ac, Sub,
                symbol, "", side, PRICEFLAG_STOCK.LIMIT, price, STOCK_TRADE_SEGMENT.NORMAL, qty, type, "", "", Today.ToString(), TIME_IN_FORCE.ROD));
            return h.WaitData<MB402>().OrderNo;
        }

        /// <summary>Places a futures order on F02 0000123 (filled at once at its price) and waits for its deal report.</summary>
        private static void Futures(TradeHarness h, SIDE side, decimal price, ushort qty)
        {
            // The money test selects F020000123 with SubAccount before calling this.
            Assert.Equal(ORDER_RETURN_CODE.ORDER_SUCCESS, h.Api.Order(FUNCTION.NEW, MARKET.FUTURES, "fut1", "F02", "0000123", "", "TXFL6", "",
                side, PRICEFLAG.LIMIT, price, TIME_IN_FORCE.ROD, qty, POSITION_EFFECT.OPEN, "", SysID.API, MarketType.Future, "", ""));
            h.WaitData<MB202>();
        }

        private static MB702 Inventory(TradeHarness h, string account)
        {
            // With an empty symbol the MB703 reply lists every holding of the account.
            return new MB702 { UserNo = h.Api.UserNo, Branch = Br, Account = account, Symbol = "", StpCode = '1', UserDef = "r1" };
        }

        private static MB700 TransferOut(decimal shares)
        {
            // A transfer-out request for 2330 from the test account; whether it succeeds depends
            // on whether the quantity fits the inventory.
            return new MB700 { Channel = "API", StpCode = '3', SourceIp = "127.0.0.1", CertNo = "", Market = 'T', Branch = Br,
                OutAccount = Ac, InAccount = "", Symbol = "2330", Quantity = shares, UserDef = "t1" };
        }

        /// <summary>Buys 3000 shares of 2330 at 500 and 2000 at 510, sells 1000 at 520, buys 2000 of 2317 at 100 on margin.</summary>
        private static string PlaceStockOrders(TradeHarness h)
        {
            h.Login();
            // SubAccount must return 0 before the orders; the four fills then leave 2330 at 3000 +
            // 2000 - 1000 = 4000 shares.
            Assert.Equal(0, h.Api.SubAccount(Sub));
            string first = Stock(h, SIDE.BUY, "2330", 500m, 3000);
            Stock(h, SIDE.BUY, "2330", 510m, 2000);
            Stock(h, SIDE.SELL, "2330", 520m, 1000);
            Stock(h, SIDE.BUY, "2317", 100m, 2000, STOCK_ORDER_TYPE.MARGIN_PURCHASE);
            return first;
        }


        [Fact]
        public void StockInventoryBalanceAndCredit_MatchTheDeals()
        {
            using (var h = new TradeHarness())
            {
                string orderNo = PlaceStockOrders(h);

                Assert.Equal(ORDER_RETURN_CODE.ORDER_SUCCESS, h.Api.RetrievePositionStock(Br, Ac, Sub, "q411"));
                MB411 inv = h.WaitData<MB411>();
                Assert.Equal("q411", inv.UserDef);
                var tsmc = inv.Items.Single(i => i.Symbol == "2330");
                // Ordered and matched buys are both 5000 and sells both 1000, leaving 4000; every
                // order fills completely, so ordered equals matched.
                Assert.Equal(new[] { "5000", "5000", "1000", "1000", "4000" }, new[] { tsmc.ORDQtyDEB, tsmc.MatchQtyDEB, tsmc.ORDQtyDES, tsmc.MatchQtyDES, tsmc.LaveDeposit });
                // The margin purchase of 2317 shows in the credit balance, not the normal deposit.
                Assert.Equal("2000", inv.Items.Single(i => i.Symbol == "2317").LaveCredit);
                // SameAfterToBytes checks that the reply rebuilds to the same bytes through its
                // parsing constructor.
                TradeHarness.SameAfterToBytes(inv, b => new MB411(b));

                h.Api.RetrieveBalanceStock(Br, Ac, Sub);
                MB413 bal = h.WaitData<MB413>();
                // One row per deal, in placing order: row 0 is the 3000 bought at 500 and row 2
                // the 1000 sold at 520.
                Assert.Equal(4, bal.Rows);
                // 1500000 = 3000 × 500, and the fee 2137 = 1500000 × 0.1425% with the .5 dropped;
                // the sale's 520000 = 1000 × 520 carries tax 1560 = 520000 × 0.3%.
                Assert.Equal(new[] { "1500000", "2137", "520000", "1560" }, new[] { bal.Items[0].DealAmt, bal.Items[0].Fee, bal.Items[2].DealAmt, bal.Items[2].TAX });
                TradeHarness.SameAfterToBytes(bal, b => new MB413(b));

                h.Api.RetrieveMB416(Br, Ac, Sub);
                MB417 pos = h.WaitData<MB417>();
                // NorBalQty holds the cash position and CrBalQty the margin one.
                Assert.Equal(4000, pos.Items.Single(i => i.Symbol == "2330").NorBalQty);
                Assert.Equal(2000, pos.Items.Single(i => i.Symbol == "2317").CrBalQty);

                h.Api.RetrieveMB426(Br, Ac, Sub, "2330", 'A');
                MB427 lots = h.WaitData<MB427>();
                // The sale took 1000 from the first lot, leaving lots of 2000 at 500 and 2000 at
                // 510.
                Assert.Equal(new[] { "2000", "2000" }, lots.Items.Select(i => i.AQTY));
                Assert.Equal(new[] { "500", "510" }, lots.Items.Select(i => i.DealPrice));
                // 2080000 is the 4000 shares held times 520, the last deal price of 2330, not
                // their cost of 2020000.
                Assert.Equal("2080000", lots.AllValue);

                h.Api.RetrieveMB428(Br, Ac, Sub, "", 'A');
                MB429 sum = h.WaitData<MB429>();
                // With an empty symbol every held stock is summed, in the order first bought.
                Assert.Equal(new[] { "2330:4000", "2317:2000" }, sum.Items.Select(i => i.Symbol + ":" + i.AQTY));

                // Refers back to the first order by its number, with a price of 495.
                h.Api.RetrieveMB430(Br, Ac, Sub, Today.ToString(), orderNo, "2330", 495m, "q430");
                Assert.Equal(0, h.WaitData<MB431>().Code);

                h.Api.RetrieveMB432(Br, Ac, Sub, "2317");
                Assert.Equal("2000", h.WaitData<MB433>().CrQty);

                h.Api.RetrieveMB434(Br, Ac, Sub, "", "A", "D");
                MB435 keep = h.WaitData<MB435>();
                Assert.Equal("2317", keep.Items.Single().Symbol);
                // 120000 is 60% of the 200000 bought on margin (2000 × 100).
                Assert.Equal("120000", keep.AllUseCrAmt);
                TradeHarness.SameAfterToBytes(keep, b => new MB435(b));

                h.Api.RetrieveMB438(Br, Ac, Sub);
                MB439 settle = h.WaitData<MB439>();
                Assert.Equal(Today.ToString(), settle.StockDate);
                Assert.Equal("P", settle.StockType);
            }
        }

        [Fact]
        public void StockHistoryStatementsAndPnL_MatchTheDeals()
        {
            using (var h = new TradeHarness())
            {
                PlaceStockOrders(h);

                h.Api.RetrieveMB420(Br, Ac, Sub, Today, Today);
                MB421 net = h.WaitData<MB421>();
                Assert.Equal(Today.ToString(), net.Items.Single().Date);
                // The net total must equal money in minus money out.
                Assert.Equal(net.Items[0].NetAmtIn - net.Items[0].NetAmtOut, net.Items[0].NetAmtToT);

                h.Api.RetrieveMB422(Br, Ac, Sub, Today, Today, "2330", '2');
                MB423 st = h.WaitData<MB423>();
                // With '2' only the 1000-share sale of 2330 is returned.
                Assert.Equal(1000, st.Items.Single().DealQty);
                // 517699 = 520000 minus the fee 741 (0.1425% with the fraction dropped) minus the
                // tax 1560.
                Assert.Equal("517699", st.NetAmtToT);

                h.Api.RetrieveMB424(Br, Ac, Sub, Today, Today, "", 'A');
                MB425 pnl = h.WaitData<MB425>();
                // The sale is matched against the first buy price, so the profit is 1000 × (520 -
                // 500) = 20000.
                Assert.Equal(new[] { "2330", "500", "520", "20000" },
                    new[] { pnl.Items.Single().Symbol, pnl.Items[0].BuyPrice, pnl.Items[0].SellPrice, pnl.Items[0].PRTLOS });

                h.Api.RetrieveMB450(Br, Ac, Sub, Today, Today, "2330", ' ', ' ', ' ', ' ', ' ');
                MB451 orders = h.WaitData<MB451>();
                // The orders for 2330 come in placing order, each fully dealt.
                Assert.Equal(new[] { 3000, 2000, 1000 }, orders.Item.Select(i => i.DealQty));

                h.Api.RetrieveMB452(Br, Ac, Sub, Today, Today, "", ' ', ' ', ' ');
                MB453 deals = h.WaitData<MB453>();
                Assert.Equal(new[] { "2330", "2330", "2330", "2317" }, deals.Item.Select(i => i.Symbol));
                // Deals are listed across symbols in placing order, and index 2 is the sale at
                // 520.
                Assert.Equal(520m, deals.Item[2].Oprc);
            }
        }

        [Fact]
        public void ReferenceListsNoticesAndPushes_ReachTheCaller()
        {
            using (var h = new TradeHarness())
            {
                // The market status and the host notice are pushed right after connecting, before
                // any login.
                h.Connect();
                MB9000 status = h.WaitData<MB9000>();
                Assert.Equal('S', status.MarketType);
                // The expected status follows local time: 'O' from 9:00 up to 13:30 and 'C'
                // otherwise, so the result depends on the clock of the machine running the test.
                Assert.Equal(DateTime.Now.TimeOfDay >= TimeSpan.FromHours(9) && DateTime.Now.TimeOfDay < new TimeSpan(13, 30, 0) ? 'O' : 'C', status.Status);
                MB114 hostNotice = h.WaitData<MB114>();
                Assert.Equal("主機將於今日15:00重新啟動", hostNotice.content);
                // toBytes keeps the content's 35 bytes: type, length, content
                Assert.Equal(1 + 2 + 35, hostNotice.toBytes().Length);
                // Login goes through LoginTrade on the open connection and is confirmed by
                // LOGIN_SUCCESS.
                h.Api.LoginTrade(TradeHarness.UserId, TradeHarness.Password, "", "");
                h.WaitStatus(MESSAGE_TYPE.LOGIN_SUCCESS);

                h.Api.RetrieveMB418(Br, Ac, Sub, "q418");
                Assert.Equal(new[] { "1258", "2740" }, h.WaitData<MB419>().Items.Select(i => i.Symbol));

                h.Api.RetrieveMB436("q436");
                MB437 warn = h.WaitData<MB437>();
                // An empty SingleWarn comes back as an empty string for 3008.
                Assert.Equal(new[] { "2330:A1", "3008:" }, warn.Items.Select(i => i.Symbol + ":" + i.SingleWarn));
                Assert.Equal("台積電", warn.Items[0].SymbolName);
                TradeHarness.SameAfterToBytes(warn, b => new MB437(b));

                // A return of 0 means the request went out; the notices arrive separately as
                // MB103.
                Assert.Equal(0, h.Api.RetrieveNotice("20240101", "20240228"));
                MB103 notices = h.WaitData<MB103>();
                Assert.Equal("系統將於週六進行例行維護", notices.notices.Single().content);
                // code, rows, then type, kind, time, length and the content's 36 bytes
                Assert.Equal(2 + 2 + 1 + 1 + 14 + 2 + 36, notices.toBytes().Length);
            }
        }

        [Fact]
        public void MoneyRemitAndVWap_AnswerFromLedgerInventoryAndDeals()
        {
            using (var h = new TradeHarness())
            {
                PlaceStockOrders(h);
                // The futures account is selected as F02 joined with 0000123 before the futures
                // orders and money requests.
                Assert.Equal(0, h.Api.SubAccount("F020000123"));
                // Two contracts bought at 19000 and one sold at 19100 leave one contract open.
                Futures(h, SIDE.BUY, 19000m, 2);
                Futures(h, SIDE.SELL, 19100m, 1);

                Assert.Equal(ORDER_RETURN_CODE.NO_ERROR,
                    h.Api.RetrieveMB267("F02", "0000123", "TWD", 1500.5m, "BANK1", "12345678901234", Today.ToString(), '1', '1', "", "w1"));
                MB268 withdraw = h.WaitData<MB268>();
                Assert.Equal(1500.5m, withdraw.withdrawlist.Single().WithdrawAmt);
                h.Api.RetrieveMB269("F02", "0000123", 300m, '0', "c1");
                Assert.Equal("0000", h.WaitData<MB270>().currencyconvertlist.Single().RtnStatus);
                h.Api.RetrieveMB261("F02", "0000123", '1');
                MB262 banks = h.WaitData<MB262>();
                Assert.Equal("12345678901234", banks.DetailCollection.Single().BankAccount);
                // The free margin of -18900 after the futures deals is lowered by the 1500.5
                // withdrawal.
                Assert.Equal(-18900m - 1500.5m, banks.DetailCollection[0].FreeMargin);
                h.Api.RetrieveMB263("F02", "0000123");
                Assert.Equal(1500.5m, h.WaitData<MB264>().DetailCollection.Single().Amount_Origin);
                h.Api.RetrieveMB267("F02", "0000123", "TWD", 1500.5m, "BANK1", "12345678901234", Today.ToString(), '1', '2',
                    withdraw.withdrawlist[0].WithdrawApplySeq);
                // Code 0 means the '2' request naming the applied sequence was accepted.
                Assert.Equal(0, h.WaitData<MB268>().Code);
                h.Api.RetrieveMB265("F02", "0000123", Today.ToString(), Today.ToString());
                Assert.Equal(2, h.WaitData<MB266>().Rows);
                h.Api.RetrieveMB271("F02", "0000123");
                Assert.Equal(new[] { "99", "00" }, h.WaitData<MB272>().DetailCollection.Select(d => d.Status));

                // Publish sends the raw MB702 bytes to Remit.Sv with function 702, without going
                // through a typed Retrieve call.
                h.Api.Publish("Remit.Sv", 702, Inventory(h, Ac).toBytes());
                Assert.Equal(new[] { "2330:4000", "2317:2000" }, h.WaitData<MB703>().Items.Select(i => i.Symbol + ":" + i.AvailableInventory));
                h.Api.Publish("Remit.Sv", 700, TransferOut(5000).toBytes());
                MB701 refused = h.WaitData<MB701>();
                // 5000 exceeds the 4000 held, so code 1 comes back with a message and the trade
                // date.
                Assert.Equal(new object[] { (ushort)1, "庫存不足", Today.ToString() }, new object[] { refused.Code, refused.Message, refused.TradeDate });
                h.Api.Publish("Remit.Sv", 700, TransferOut(1000).toBytes());
                // 1000 fits, so the next inventory query shows 4000 - 1000 = 3000 available for
                // 2330.
                Assert.Equal(0, h.WaitData<MB701>().Code);
                h.Api.Publish("Remit.Sv", 702, Inventory(h, Ac).toBytes());
                Assert.Equal("3000", h.WaitData<MB703>().Items.First().AvailableInventory);

                h.Api.RetrieveMB340(new MB340 { BrokerID = "F02", Account = "0000123", Dep = "", SubAccount = "", Sales = "",
                    Limit = "5", Contract = "TXFL6", user_def = "v1" });
                // The TXFL6 query returns a single row dated today.
                Assert.Equal(Today.ToString(), h.WaitData<MB341>().DetailList.Single().WorkDay);
                h.Api.RetrieveMB342(new MB342 { BrokerID = "F02", Account = "0000123", Dep = "", SubAccount = "", Sales = "",
                    StartDate = Today.ToString(), EndDate = Today.ToString(), StartDate2 = "", EndDate2 = "", StartMatchTime = "",
                    EndMatchTime = "", Contract = "TXFL6", Contract2 = "", User_def = "v2", Qtype = "1" });
                // The detail quantities follow the two futures orders, 2 then 1.
                Assert.Equal(new[] { "2", "1" }, h.WaitData<MB343>().DetailList.Select(d => d.Qty));
            }
        }

        [Fact]
        public void MoneyReports_OfTwoRecords_KeepBoth()
        {
            // Head writes the fields shared by both reply bodies, each padded to a fixed width,
            // with 2 in the field just before the records.
            BodyWriter Head() => new BodyWriter().U16(0).Ascii(Today.ToString(), 8).Ascii("090000", 6).Ascii("F02", 7).Ascii("0000123", 7)
                .Ascii("2", 7).Ascii("r", 12);
            BodyWriter withdrawals = Head(), conversions = Head();
            // Each pass appends one fixed-width record that differs only in its sequence text, so
            // a parser that stops after the first record fails the asserts.
            foreach (string seq in new[] { "001", "002" })
            {
                // Utf8 pads the remark to 98 bytes with NUL, and the Ascii fields pad to their
                // given widths.
                withdrawals.Ascii(seq, 3).Ascii("090000", 6).Ascii("0000", 4).Ascii("150050", 14).Char('Y').Ascii("", 25)
                    .Utf8("出金申請已受理", 98, '\0').Ascii(seq, 6).Ascii("", 6).Char('1');
                conversions.Ascii("090000", 6).Ascii("0000", 4).Char('Y').Ascii("", 25).Utf8("換匯" + seq, 98, '\0');
            }
            // Frame wraps each body the way the parsing constructors read it, and both records
            // must come back in order.
            Assert.Equal(new[] { "001", "002" }, new MB268(TradeHarness.Frame(withdrawals)).withdrawlist.Select(w => w.WithdrawApplySeq));
            Assert.Equal(new[] { "換匯001", "換匯002" }, new MB270(TradeHarness.Frame(conversions)).currencyconvertlist.Select(c => c.Remark));
        }

        [Fact]
        public void UnknownAccount_ClientSendsNothing_StandInAnswersWithCode()
        {
            using (var h = new TradeHarness())
            {
                h.Login();

                // These calls fail on the client with a return code, and no request reaches the
                // harness.
                Assert.Equal(ORDER_RETURN_CODE.ORDER_ERR_NO_SUBACCT, h.Api.RetrievePositionStock(Br, "7654321", Sub, "bad"));
                Assert.Equal(ORDER_RETURN_CODE.TRADE_CLOSED, h.Api.RetrieveMB426(Br, "7654321", Sub, "", 'A', "bad"));
                Assert.Equal(ORDER_RETURN_CODE.TRADE_UNSUPPORTED, h.Api.RetrieveMB450(Br, "7654321", Sub, Today, Today, "", ' ', ' ', ' ', ' ', ' '));
                Assert.Equal(ORDER_RETURN_CODE.TRADE_CLOSED, h.Api.RetrieveMB261("F03", "0000456", '1'));
                // Because the failed calls sent nothing, the first MB411 to arrive answers this
                // "good" request.
                h.Api.RetrievePositionStock(Br, Ac, Sub, "good");
                Assert.Equal("good", h.WaitData<MB411>().UserDef);

                // Publishing directly skips the client checks, so the server side sees the unknown
                // account and answers with an ERROR status.
                h.Api.Publish("SFinancial.Sv", 410, new MB410 { UserNo = h.Api.UserNo, BranchCode = Br, Account = "7654321",
                    SubAccount = Sub, UserDef = "x" }.toBytes());
                Assert.Contains("查無此帳號", h.WaitStatus(MESSAGE_TYPE.ERROR));
                h.Api.Publish("Remit.Sv", 702, Inventory(h, "7654321").toBytes());
                // The inventory query for the same unknown account is answered in MB703 with code
                // 1.
                Assert.Equal(1, h.WaitData<MB703>().Code);
            }
        }
    }
}
