/*
 * Command-line demo that drives TradeAPI from connect through login, account listing, an optional
 * product query and one futures order, then disconnect. Callbacks on the API signal
 * AutoResetEvents, and Main waits on each with a 5-second timeout, which turns the asynchronous
 * notifications into a linear sequence. It exits with 2 on too few arguments, 1 if connect or
 * login is not confirmed in time, and 0 otherwise.
 */
using System;
using System.Threading;
using PriraLia;
using VelneNo;

namespace Example
{
    /// <summary>
    /// 範例: 連線、登入、列出帳號、(下載商品檔並查詢)、下一筆期貨單並印出回報、斷線
    /// mono Example.exe host port id password [productFileDownloadURL]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: mono Example.exe host port id password [productFileDownloadURL]");
                return 2;
            }

            // Each event starts unsignaled and stays set until a wait consumes it, so a callback
            // that fires before the matching WaitOne is not lost.
            AutoResetEvent connected = new AutoResetEvent(false);
            AutoResetEvent loggedIn = new AutoResetEvent(false);
            AutoResetEvent dealt = new AutoResetEvent(false);
            AutoResetEvent productsLoaded = new AutoResetEvent(false);

            TradeAPI api = new TradeAPI { AutoSubReport = true };
            api.OnTradeAPIStatus += (sender, status, msg) =>
            {
                Console.WriteLine("[status] " + status + " " + msg);
                if (status == MESSAGE_TYPE.CONNECT_SUCCESS) connected.Set();
                if (status == MESSAGE_TYPE.LOGIN_SUCCESS) loggedIn.Set();
                // Only a product-ready message whose text contains this marker releases the
                // products wait.
                if (status == MESSAGE_TYPE.TYPE_PRODUCT_OK && msg.Contains("盤後")) productsLoaded.Set();
            };
            api.OnTradeAPIRcvData += (sender, data) =>
            {
                Console.WriteLine("[data] " + data.GetType().Name + " " + data.toLog());
                // Only a data message with dataType 202 releases the final wait after the order.
                if (data.dataType == 202) dealt.Set();
            };
            api.OnTradeAPIRecoverStatus += (sender, brokerId, account, status) =>
                Console.WriteLine("[recover] " + brokerId + account + " " + status);

            // 給了商品檔下載網址時, 登入後自動下載並載入商品檔 (存於 ProductFolder)
            if (args.Length > 4)
            {
                api.productFileDownloadURL = args[4];
                api.AutoRetrieveProductInfo = true;
            }

            // WaitOne runs only when Connect returned 0, because || short-circuits.
            if (api.Connect(args[0], int.Parse(args[1])) != 0 || !connected.WaitOne(5000))
            {
                api.Disconnect();
                return 1;
            }
            // The last two arguments are passed empty.
            api.LoginTrade(args[2], args[3], "", "");
            if (!loggedIn.WaitOne(5000))
            {
                api.Disconnect();
                return 1;
            }

            Account futures = null;
            // Prints every account and keeps the first one with type 'F' whose is_foreign is not
            // 'Y'.
            foreach (Account acc in api.accounts.Values)
            {
                Console.WriteLine("[account] " + acc.account_type + " " + acc.branch_code + " " + acc.account_id + " " + acc.subaccount_id + " topic:" + acc.Sub_topic);
                if (futures == null && acc.account_type == 'F' && acc.is_foreign != 'Y')
                    futures = acc;
            }

            // Without a URL nothing signals productsLoaded, so the length check avoids a pointless
            // 5-second wait.
            if (args.Length > 4 && productsLoaded.WaitOne(5000))
            {
                Console.WriteLine("[products] futures:" + api.ProductCount(MARKET.FUTURES) + " options:" + api.ProductCount(MARKET.OPTION) + " stocks:" + api.StockProductCount());
                foreach (string hot in api.GetHotProducts(MARKET.FUTURES))
                    Console.WriteLine("[hot] " + hot);
                // A null result means the stock was not found, so nothing is printed.
                PRODUCT_STOCK_DETAIL stock = api.StockProductDetail("2330");
                if (stock != null)
                    Console.WriteLine("[stock] " + stock.prod_id + " " + stock.prod_name + " " + stock.reference_price);
            }

            if (futures != null)
            {
                // A fixed demo order: buy 1 lot at a limit of 23000, ROD, opening a position.
                ORDER_RETURN_CODE rc = api.Order(FUNCTION.NEW, MARKET.FUTURES, "EX001", futures.branch_code, futures.account_id, futures.subaccount_id,
                    "TXFL6", "", SIDE.BUY, PRICEFLAG.LIMIT, 23000m, TIME_IN_FORCE.ROD, 1, POSITION_EFFECT.OPEN, "", SysID.API, MarketType.Future, "", "");
                Console.WriteLine("[order] " + rc);
                // The wait result is ignored; the program disconnects whether or not a deal
                // arrived.
                dealt.WaitOne(5000);
            }

            api.Disconnect();
            return 0;
        }
    }
}
