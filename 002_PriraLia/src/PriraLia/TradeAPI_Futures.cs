/*
 * Builds request messages for a trading back end and publishes them. It covers stock order
 * validation, futures margin, position and combination queries, report recovery, topic
 * subscription for futures accounts, a foreign option whitelist query and a two-factor login
 * record. Most public methods trim branch, account and subaccount and join them into a key for the
 * shared accounts dictionary, and return RESULT_FAID_NO_ACCOUNT when the key is absent. Otherwise
 * they fill an MB message object, serialize it with toBytes, send it with Publish and log it.
 * Queries answered in several packets first register a MultiPacketQueryResult in
 * MultiPacketContents under the request's user-defined key, then publish, and remove that entry if
 * Publish returns nonzero. Recovery and subscription pick accounts by kind, preferring 'M', then
 * 'D', then 'S'.
 */
namespace PriraLia
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using VelneNo;


    public partial class TradeAPI : VelneNo.MomClient
    {
        /// <summary>
        /// 下單函式－股票證、期貨、選擇權
        /// </summary>
        /// <param name="orderFunc">委託功能別 :discCSAPI.cs-FUNCTION_STOCK</param>
        /// <param name="marketFlag">市場別        :see #BRANCH_FUNUT</param>
        /// <param name="userDefineId">自訂內碼,空白為系統自動撈取  </param>
        /// <param name="brokerId">[分公司代碼]</param>
        /// <param name="account">[帳號]			</param>
        /// <param name="subAccount">[子帳號]		</param>
        /// <param name="symbol">[標的物]商品碼		</param>
        /// <param name="salesId">[營業員]			</param>
        /// <param name="side">[買賣別]				</param>
        /// <param name="priceFlag">[市價],[限價] </param>
        /// <param name="price">[價格-限價]		</param>
        /// <param name="qty">[數量]				</param>
        /// <param name="ot">[交易類別]			</param>
        /// <param name="orderNo">[委託書號]	  </param>
        /// <param name="SequenceNo">原委託編號，當功能別別為新刪改不須輸入</param>
        /// <returns>VelneNo.ORDER_RETURN_CODE.RESULT_CHK_OK = delegate ok
        /// 			<para>
        /// 			  VelneNo.ORDER_RETURN_CODE.RESULT_FAID_OTHER_ERROR = 委託錯誤
        /// 			</para>
        /// 			</returns>
        public ORDER_RETURN_CODE Order_Stock(FUNCTION_STOCK orderFunc
                         , STOCK_ORDER_GROUP marketFlag
                         , string userDefineId
                         , string brokerId
                         , string account
                         , string subAccount
                         , string symbol
                         , string salesId
                         , SIDE side
                         , PRICEFLAG_STOCK priceFlag
                         , decimal price
                         , STOCK_TRADE_SEGMENT segMkt
                         , int qty
                         , STOCK_ORDER_TYPE ot
                         , string orderNo
                         , string SequenceNo
                         , string orderDate
                 , TIME_IN_FORCE timeinfoce)
        {
            // The order object is created up front but only filled and forwarded once every check
            // below has passed.
            OrderObject_Stock newOrder = new OrderObject_Stock();
            // The key is the trimmed parts joined with no separator, e.g. brokerId "A1 ", account
            // "0012", subAccount "" gives "A10012". A null argument throws NullReferenceException
            // from Trim before any check runs.
            string actNumber = brokerId.Trim() + account.Trim() + subAccount.Trim();
            if (accounts.ContainsKey(actNumber))
            {
                // is_stock_account
                Account acInfo = accounts[actNumber];
                // The checks run as one chain, and the first failure returns. An account passes
                // the restriction check if it is marked is_speed_act 'Y' or has account_type 'S'.
                // Next, department-kind accounts are refused. Then the symbol must be non-null and
                // 4 to 6 characters long inclusive ("AB12" passes, "AB1" fails), and the price
                // must not be negative.
                if ((acInfo.is_speed_act != 'Y') && (acInfo.account_type != 'S'))
                    return ORDER_RETURN_CODE.RESULT_FAID_TRADE_RESTRICTED;
                else
                if (acInfo.actKind == 'D')
                {
                    // A department-kind ('D') account gets RESULT_FAID_NO_ACCOUNT here, not the
                    // trade-restricted code, and the user is also prompted.
                    LogAndPrompt("[T]部門帳號不可下單", MESSAGE_TYPE.LOG_PROMPT_ERROR);
                    return ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT;
                }
                else
                if ((symbol == null) || (symbol.Length < 4 || symbol.Length > 6))
                    return ORDER_RETURN_CODE.RESULT_FAID_INVALID_SYMBOL;
                else if (price < 0)
                {
                    // A zero price is not rejected at this point; whether zero is allowed depends
                    // on priceFlag below.
                    return ORDER_RETURN_CODE.RESULT_FAID_PRICE_ERROR;
                }
                else
                {
                    // Only a limit order keeps the caller's price, and it must be nonzero. Market,
                    // own-price, stage and hold flags all force the price to 0, so any price the
                    // caller passes with them is discarded. Flags not listed keep the price
                    // unchanged.
                    switch (priceFlag)
                    {
                        case PRICEFLAG_STOCK.STOCK_PRICE_TYP_LMT:    //限價
                            // Negative prices were already rejected, so this catches exactly price
                            // == 0 on a limit order.
                            if (price == 0)
                            {
                                return ORDER_RETURN_CODE.RESULT_FAID_PRICE_ERROR;
                            }
                            break;
                        case PRICEFLAG_STOCK.STOCK_PRICE_TYP_MKT:    //市價
                            price = 0;
                            break;
                        case PRICEFLAG_STOCK.STOCK_PRICE_TYP_OWN:  //委託價
                            price = 0;
                            break;
                        case PRICEFLAG_STOCK.STOCK_PRICE_TYP_STAGE:  //暫不送出
                            price = 0;
                            break;
                        case PRICEFLAG_STOCK.STOCK_PRICE_TYP_HOLD:  //暫不送出
                            price = 0;
                            break;
                        default:
                            break;
                    }
                    // Any function other than F_NEW (an amendment or cancel) needs a non-blank
                    // SequenceNo and an orderNo of exactly 5 or 3 characters. A new order instead
                    // needs an empty orderNo and a quantity in range. Quantity is not checked on
                    // non-new functions, so 0 reaches them unchanged.
                    if (orderFunc != FUNCTION_STOCK.F_NEW)
                    {
                        if (string.IsNullOrWhiteSpace(SequenceNo))
                        {
                            // SequenceNo is blank on this path, so the formatted message shows
                            // nothing after the text.
                            LogAndPrompt(string.Format("[T]請輸入原委託書號{0}", SequenceNo), MESSAGE_TYPE.LOG_PROMPT_ERROR);
                            return ORDER_RETURN_CODE.RESULT_FAID_SEQUENCE_ERROR;
                        }
                        if (string.IsNullOrWhiteSpace(orderNo))
                            return ORDER_RETURN_CODE.RESULT_FAID_ORDERNO_ERROR;
                        // Only the length is tested, e.g. "AB123" and "A12" pass while "AB12"
                        // fails; the characters themselves are not checked.
                        if ((orderNo.Length != 5) && (orderNo.Length != 3))
                            return ORDER_RETURN_CODE.RESULT_FAID_ORDERNO_ERROR;
                    }
                    else
                    {
                        // This test uses IsNullOrEmpty, so a whitespace-only orderNo such as " "
                        // also counts as supplied and a new order is refused.
                        if (!string.IsNullOrEmpty(orderNo))
                        {
                            LogAndPrompt(string.Format("[T]新單，請勿輸入委託書號{0}", orderNo), MESSAGE_TYPE.LOG_PROMPT_ERROR);
                            return ORDER_RETURN_CODE.RESULT_FAID_ORDERNO_NOT_ALLOWED;
                        }
                        // The valid range for a new order is 1 to 499000 inclusive: 499000 passes
                        // and 499001 is rejected below.
                        if (qty <= 0)
                        {
                            LogAndPrompt(string.Format("[T]新單，委託數量錯誤{0}", qty), MESSAGE_TYPE.LOG_PROMPT_ERROR);
                            return ORDER_RETURN_CODE.RESULT_FAID_QTY_INVALID;
                        }
                        else if (qty > 499000)
                        {
                            LogAndPrompt(string.Format("[T]新單，委託數量錯誤{0}, 超過499張", qty), MESSAGE_TYPE.LOG_PROMPT_ERROR);
                            return ORDER_RETURN_CODE.RESULT_FAID_QTY_INVALID;
                        }
                    }
                    // This applies to every function. The date must be non-blank and exactly 8
                    // characters; its content is not validated, so "ABCDEFGH" passes.
                    if (string.IsNullOrWhiteSpace(orderDate) || (orderDate.Length != 8))
                    {
                        LogAndPrompt(string.Format("[T]委託日期錯誤{0}", orderDate), MESSAGE_TYPE.LOG_PROMPT_ERROR);
                        return ORDER_RETURN_CODE.RESULT_FAID_DATE_ERR;
                    }
                    else
                    {
                        // Looks the dictionary up again by the same key. The order holds a
                        // reference to the same Account instance as the dictionary.
                        newOrder.account = accounts[actNumber];
                        newOrder.funCode = orderFunc;
                        newOrder.orderNo = orderNo;
                        newOrder.market = marketFlag;
                        newOrder.symbol = symbol;
                        newOrder.salesNo = salesId;
                        newOrder.side = side;
                        newOrder.qty = qty;
                        newOrder.price = price;
                        newOrder.orderType = ot;
                        newOrder.priceFlag = priceFlag;
                        newOrder.mktSegment = segMkt;
                        newOrder.userDef = userDefineId;
                        newOrder.SequenceNo = SequenceNo;
                        newOrder.OrderDate = orderDate;
                        newOrder.timeInFoce = timeinfoce;

                        // Hands off to the Order_Stock overload that takes OrderObject_Stock and
                        // returns its code unchanged.
                        return Order_Stock(newOrder);
                    }
                }
            }
            else
            {
                // An unknown account is only logged, with the key in brackets; the user is not
                // prompted.
                Log("[T](Order)查無帳號:[" + actNumber + "]");
                return ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT;
            }
        }

        /// <summary>
        /// 業務使用。查詢國外選擇權商品白名單查詢
        /// </summary>
        /// <param name="id">當[營業員身分]為營業員，則填入該營業員的 id_no<br>當[營業員身分]為管理者，則填入該管理者的 id_no</param>
        /// <param name="queryType">查詢類別</param>
        /// <returns><see cref="TradeAPI.Order_Stock"/></returns>
        public ORDER_RETURN_CODE OutOptionProductQuery(string id, string queryType)
        {
            // Overwrites the shared _login_id field. The new value persists after return,
            // including when publishing throws.
            _login_id = id;

            MB106 mb = new MB106(VersionRec);
            // Any exception while filling, serializing or publishing becomes
            // RESULT_FAID_OTHER_ERROR. Publish's return value is not checked, so RESULT_CHK_OK
            // only means nothing threw.
            try
            {
                mb.user_no = UserNo;
                mb.id = _login_id;
                mb.channel = SourceId;
                mb.queryType = queryType;
                Publish(mb.topic, mb.dataType, mb.toBytes());
                Log("[T]查詢國外選擇權商品白名單:" + mb.toLog());
            }
            catch (System.Exception ex)
            {
                Log("無法預期的錯誤:{0}" + ex.ToString());
                return ORDER_RETURN_CODE.RESULT_FAID_OTHER_ERROR;
            }

            return ORDER_RETURN_CODE.RESULT_CHK_OK;
        }

        /// <summary>
        /// Splits subaccount at its first underscore into subaccount and sub-department, e.g.
        /// "AB12_X9 " gives "AB12" and "X9"; without an underscore the sub-department is empty. A
        /// null subaccount throws before the try block and is not converted to a return code.
        /// </summary>
        public ORDER_RETURN_CODE SendTwoWayCheckRec(char loginType, string loginidno, string subaccount, string factorData, string logindt, string resultcode)
        {

            string subdept = "";
            if (subaccount.IndexOf('_') >= 0)
            {
                subdept = subaccount.Substring(subaccount.IndexOf('_') + 1).Trim();
                subaccount = subaccount.Substring(0, subaccount.IndexOf('_')).Trim();
            }

            MB120 mb = new MB120(VersionRec);
            try
            {
                mb.UserNo = UserNo;
                mb.ID = loginidno;
                // Local time as a 14-digit yyyyMMddHHmmss string.
                mb.SendDateTime = DateTime.Now.ToString("yyyyMMddHHmmss");
                mb.LoginType = loginType;
                mb.Channel = SourceId;
                mb.ip = IP;
                mb.SubAccount = subaccount;
                mb.SubDept = subdept;
                // Keeps at most the first 127 characters, e.g. a 200-character value is cut to
                // 127. A null factorData throws inside the try and returns
                // RESULT_FAID_OTHER_ERROR.
                mb.FactorData = factorData.Length > 127 ? factorData.Substring(0, 127) : factorData;
                mb.LoginDT = logindt;
                mb.ResultCode = resultcode;
                // As in the query above, Publish's result is ignored, and success is reported
                // whenever no exception occurs.
                Publish(mb.Topic, mb.dataType, mb.toBytes());
                Log("[T]雙因子記錄傳送:" + mb.toLog());
            }
            catch (System.Exception ex)
            {
                Log("雙因子記錄傳送 無法預期的錯誤:{0}" + ex.Message);
                return ORDER_RETURN_CODE.RESULT_FAID_OTHER_ERROR;
            }

            return ORDER_RETURN_CODE.RESULT_CHK_OK;
        }
        #region FUTURE



        /// <summary>
        /// Chooses futures accounts (account_type 'F') in tiers: all of kind 'M'; if there are
        /// none, all of kind 'D'; if still none, all of kind 'S'. Other kinds are never chosen. The
        /// parameter named accounts hides the class's accounts dictionary inside this method.
        /// </summary>
        private int autoSubReportF(Account[] accounts)
        {
            List<Account> selectedAccounts = new List<Account>();
            foreach (Account account in accounts)
            {
                if (account.account_type == 'F')
                {
                    if (account.actKind == 'M')
                    {
                        selectedAccounts.Add(account);
                    }
                }
            }

            // A later tier runs only when every earlier tier found nothing, e.g. input [F/D, F/S]
            // selects only the F/D account.
            if (!(selectedAccounts.Count > 0))
            {
                foreach (Account account in accounts)
                {
                    if (account.account_type == 'F')
                    {
                        if (account.actKind == 'D')
                        {
                            selectedAccounts.Add(account);
                        }
                    }
                }
            }

            if (!(selectedAccounts.Count > 0))
            {
                foreach (Account account in accounts)
                {
                    if (account.account_type == 'F' && account.actKind == 'S')
                    {
                        selectedAccounts.Add(account);
                    }
                }
            }

            // An account with a null Sub_topic is skipped entirely, and its inbound topic is only
            // subscribed when Sub_topic is non-null and the inbound topic is non-blank.
            foreach (Account acc in selectedAccounts)
            {
                if (acc.Sub_topic != null)
                {
                    this.Subscribe(acc.Sub_topic, false);
                    if (!string.IsNullOrWhiteSpace(acc.Sub_topic_inbound)) this.Subscribe(acc.Sub_topic_inbound, false);
                }
            }

            // Returns 0 whether or not any account was selected or subscribed.
            return 0;

        }

        /// <summary>
        /// Uses the same 'M', 'D', 'S' tiering but only for futures accounts with is_foreign 'Y'.
        /// Unlike autoSubReportF, it subscribes Sub_topic without a null check and never subscribes
        /// an inbound topic.
        /// </summary>
        private int autoSubReportFF(Account[] accounts)
        {
            List<Account> selectedAccounts = new List<Account>();
            foreach (Account account in accounts)
            {
                if (account.account_type == 'F' && account.is_foreign == 'Y')
                {
                    if (account.actKind == 'M')
                    {
                        selectedAccounts.Add(account);
                    }
                }
            }

            if (!(selectedAccounts.Count > 0))
            {
                foreach (Account account in accounts)
                {
                    if (account.account_type == 'F' && account.is_foreign == 'Y')
                    {
                        if (account.actKind == 'D')
                        {
                            selectedAccounts.Add(account);
                        }
                    }
                }
            }

            if (!(selectedAccounts.Count > 0))
            {
                foreach (Account account in accounts)
                {
                    if (account.account_type == 'F' && account.is_foreign == 'Y')
                    {
                        if (account.actKind == 'S')
                        {
                            selectedAccounts.Add(account);
                        }
                    }
                }
            }

            foreach (Account acc in selectedAccounts)
            {
                this.Subscribe(acc.Sub_topic, false);
            }
            return 0;
        }

        /// <summary>
        /// Returns -2 before selecting anything when login has not completed, or when neither the
        /// future-account flag nor the stock-account flag is set. It then uses the same futures
        /// tiering as autoSubReportF and sends one MB283 per selected account.
        /// </summary>
        private int recoverReport(RECOVER_TYPE recoverType, Account[] accounts)
        {

            if (!LoginOK) return -2; //來連線中?
            if (!_hasFutureAccount && !_hasStockAccount) return -2;

            List<Account> selectedAccounts = new List<Account>();
            foreach (Account account in accounts)
            {
                if (account.account_type == 'F')
                {
                    if (account.actKind == 'M')
                    {
                        selectedAccounts.Add(account);
                    }
                }
            }

            if (!(selectedAccounts.Count > 0))
            {
                foreach (Account account in accounts)
                {
                    if (account.account_type == 'F')
                    {
                        if (account.actKind == 'D')
                        {
                            selectedAccounts.Add(account);
                        }
                    }
                }
            }

            if (!(selectedAccounts.Count > 0))
            {
                foreach (Account account in accounts)
                {
                    if (account.account_type == 'F')
                    {
                        if (account.actKind == 'S')
                        {
                            selectedAccounts.Add(account);
                        }
                    }
                }
            }

            foreach (Account acc in selectedAccounts)
            {
                // A blank subaccount_id falls back to account_id, e.g. "  " sends the account id.
                // A non-blank subaccount_id is sent untrimmed. A null subaccount_id throws at
                // Trim.
                string subaccount = acc.subaccount_id.Trim() == "" ? acc.account_id : acc.subaccount_id;

                MB283 mb = new MB283();
                mb.User_no = this.UserNo;
                // RECOVER_TYPE.Recover maps to '0', and every other value maps to '1'.
                mb.Recover_type = recoverType == RECOVER_TYPE.Recover ? '0' : '1';

                mb.Broker_id = acc.branch_code.Trim();
                mb.Account = subaccount;
                var data = mb.toBytes();

                this.Publish(mb.Topic, mb.dataType, data);
                // The counters are reset after each publish. Recover resets both the order and
                // report counts; any other type resets only the report count. With several
                // accounts the resets repeat, ending in the same state.
                if (recoverType == RECOVER_TYPE.Recover)
                    recoverOrdDataCount = 0;
                recoverRptDataCount = 0;
                Log("[T]中菲內期回補回報:" + mb.toLog());
            }

            // Returns 0 even when no account matched; Publish results are not inspected.
            return 0;
        }

        /// <summary>
        /// 回補(訂閱)回報:[入信轉發]寄回已委託的回報
        /// </summary>
        /// <param name="recoverType">recover type.</param>
        /// <returns></returns>

        public int RecoverReport(RECOVER_TYPE recoverType)
        {
            // Recovers for every account in user_accounts.accounts, subject to the tiered
            // selection.
            return recoverReport(recoverType, user_accounts.accounts);
        }

        public int RecoverReport(RECOVER_TYPE recoverType, Account[] accounts)
        {
            return recoverReport(recoverType, accounts);
        }

        /// <summary>
        /// The foreign-futures variant. It applies the same login guard and the 'M', 'D', 'S'
        /// tiering, restricted to is_foreign 'Y', and sends MB503 per account.
        /// </summary>
        private int recoverReportForFF(RECOVER_TYPE recoverType, Account[] accounts)
        {
            if (!LoginOK) return -2; //來連線中?
            if (!_hasFutureAccount && !_hasStockAccount) return -2;

            List<Account> selectedAccounts = new List<Account>();
            foreach (Account account in accounts)
            {
                if (account.account_type == 'F' && account.is_foreign == 'Y')
                {
                    if (account.actKind == 'M')
                    {
                        selectedAccounts.Add(account);
                    }
                }
            }

            if (!(selectedAccounts.Count > 0))
            {
                foreach (Account account in accounts)
                {
                    if (account.account_type == 'F' && account.is_foreign == 'Y')
                    {
                        if (account.actKind == 'D')
                        {
                            selectedAccounts.Add(account);
                        }
                    }

                }
            }

            if (!(selectedAccounts.Count > 0))
            {
                foreach (Account account in accounts)
                {
                    if (account.account_type == 'F' && account.is_foreign == 'Y')
                    {
                        if (account.actKind == 'S')
                        {
                            selectedAccounts.Add(account);
                        }
                    }

                }
            }

            foreach (Account acc in selectedAccounts)
            {
                MB503 mb = new MB503();
                mb.user_no = this.UserNo;
                mb.recover_type = recoverType == RECOVER_TYPE.Recover ? '0' : '1';

                mb.broker_id = acc.branch_code.Trim();
                // Always sends account_id here; there is no fallback to subaccount_id as in
                // recoverReport.
                mb.account = acc.account_id;

                // The department is the first 4 characters of comp_code, set only when
                // subaccount_id is non-blank. A comp_code shorter than 4 characters makes
                // Substring throw ArgumentOutOfRangeException.
                if (!string.IsNullOrWhiteSpace(acc.subaccount_id))
                {
                    mb.Department = acc.comp_code.Substring(0, 4);
                }

                // Department-kind accounts send an empty SubAcc; all others send subaccount_id as
                // stored, untrimmed.
                if (acc.actKind == 'D')
                    mb.SubAcc = string.Empty;
                else
                    mb.SubAcc = acc.subaccount_id;


                var data = mb.toBytes();

                this.Publish(mb.topic, mb.dataType, data);
                Log("[T]回補回報:" + mb.toLog());
            }

            return 0;
        }

        public int RecoverReportForFF(RECOVER_TYPE recoverType)
        {
            return recoverReportForFF(recoverType, user_accounts.accounts);
        }

        public int RecoverReportForFF(RECOVER_TYPE recoverType, Account[] accounts)
        {
            return recoverReportForFF(recoverType, accounts);
        }

        /// <summary>
        /// Sends MB403 for a single account, and only when account_type is 'S'; any other type does
        /// nothing and still returns 0. The subaccount fallback is computed before the type test,
        /// so a null subaccount_id throws even for non-stock accounts.
        /// </summary>
        public int RecoverReportForS(RECOVER_TYPE recoverType, Account acc)
        {
            if (!LoginOK) return -2; //來連線中?
            if (!_hasFutureAccount && !_hasStockAccount) return -2;

            string subaccount = acc.subaccount_id.Trim() == "" ? acc.account_id : acc.subaccount_id;

            if (acc.account_type == 'S')
            {
                MB403 mb = new MB403();
                mb.user_no = UserNo;
                mb.recover_type = recoverType == RECOVER_TYPE.Recover ? '0' : '1';

                mb.broker_id = acc.branch_code.Trim();
                mb.account = subaccount;
                var data = mb.toBytes();

                this.Publish(mb.topic, mb.dataType, data);
                Log("[T]回補回報:" + mb.toLog());

            }

            return 0;

        }

        /// <summary>
        /// 查詢客戶期貨組合清單
        /// </summary>
        /// <param name="brokerId">分公司編號</param>
        /// <param name="account">帳號</param>
        /// <param name="subaccount">子帳號</param>
        /// <param name="queryType">查詢類別 2:一般 3:部位合計(訂閱子帳號)</param>
        /// <param name="sortingType">排序類別 0:成交日  1:組合編號 2:商品   </param>
        /// <param name="footType">十口合併選項 0:不拆解 1:拆解</param>
        /// <returns>VelneNo.ORDER_RETURN_CODE==0成功</returns>
        public ORDER_RETURN_CODE OptionSeparate(string brokerId, string account, string subaccount, char queryType, char sortingType, char footType, string user_def)
        {
            // Requests the customer's futures combination list, with the reply gathered as a
            // multi-packet result keyed by the caller's user_def.
            string actNumber = brokerId.Trim() + account.Trim() + subaccount.Trim();
            if (accounts.ContainsKey(actNumber))
            {
                Account acInfo = accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                string Department = "";

                // When the trimmed subaccount is longer than 6 characters, TraderNo takes
                // characters 2 to 7 of the untrimmed string and CustGroup takes the trimmed
                // comp_code. For example, "X123456" gives "123456". Shorter subaccounts are sent
                // as passed, with an empty CustGroup.
                if (!string.IsNullOrWhiteSpace(subaccount) && subaccount.Trim().Length > 6)
                {
                    subaccount = subaccount.Substring(1, 6);
                    Department = acInfo.comp_code.Trim();

                }

                MB335 subRequest = new MB335();
                subRequest.User_no = UserNo;
                // The branch sent is _branch prefixed to the trimmed brokerId.
                subRequest.Branch_code = _branch + brokerId.Trim();
                subRequest.Account = account.Trim();
                subRequest.CustGroup = Department;
                subRequest.TraderNo = subaccount;
                subRequest.QueryType = queryType;
                subRequest.SortingType = sortingType;
                subRequest.FootType = footType;

                subRequest.User_def = user_def;

                var data = subRequest.toBytes();

                // rc is fixed at 0, so the registration below runs on every call. Registering
                // before Publish lets a reply that arrives immediately find its entry.
                sbyte rc = 0; // 先登記多包查詢再送出: 回覆可能早於登記


                if (rc == 0)
                {
                    MultiPacketQueryResult mpr = new MultiPacketQueryResult();
                    mpr.CurrentNo = 0;
                    // DataType is the reply type stored with this entry. In each registration in
                    // this file it is the request's message number plus one (335 and 336 here).
                    mpr.DataType = 336;
                    mpr.MBdata = null;
                    mpr.TotalNo = 0;
                    mpr.UpdateTick = QueueUpdateTick;
                    // The key is the caller-supplied user_def, not one from GetRetrieveQueueIdx.
                    // Two pending OptionSeparate calls with the same user_def therefore share one
                    // key.
                    mpr.UserDef = subRequest.User_def;

                    lock (MultiPacketContents)
                    {
                        MultiPacketContents.Add(mpr.UserDef, mpr);
                    }
                }
                // A nonzero Publish result counts as failure, and the entry is removed under the
                // same lock. The method still logs and returns RESULT_CHK_OK.
                if (Publish(subRequest.Topic, subRequest.dataType, data) != 0)
                    lock (MultiPacketContents) MultiPacketContents.Remove(subRequest.User_def);

                Log("[T]客戶拆解組合查詢:" + subRequest.toLog());
            }
            else
            {
                Log("[T](OptionSeparate)查無帳號:" + actNumber);
                return ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT;
            }

            return ORDER_RETURN_CODE.RESULT_CHK_OK;

        }

        /// <summary>
        /// 權益數查詢
        /// </summary>
        /// <param name="brokerId">分公司</param>
        /// <param name="account">帳號</param>
        /// <param name="subaccount">子帳號</param>
        /// <returns>VelneNo.ORDER_RETURN_CODE==0成功</returns>
        public ORDER_RETURN_CODE RetrieveFMargin(string brokerId, string account, string subaccount, string user_def = "")
        {
            // A single-reply margin query: nothing is registered in MultiPacketContents and the
            // Publish result is ignored. Subaccount and department handling matches
            // OptionSeparate.
            string actNumber = brokerId.Trim() + account.Trim() + subaccount.Trim();
            if (accounts.ContainsKey(actNumber))
            {
                Account acInfo = accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                string Department = "";

                if (!string.IsNullOrWhiteSpace(subaccount) && subaccount.Trim().Length > 6)
                {
                    subaccount = subaccount.Substring(1, 6);
                    Department = acInfo.comp_code.Trim();

                }

                MB327 mreq = new MB327();
                mreq.User_no = UserNo;
                mreq.Branch_code = _branch + brokerId.Trim();
                mreq.Account = account.Trim();
                mreq.CustGroup = Department;
                mreq.TraderNo = subaccount;
                mreq.User_def = user_def;

                var data = mreq.toBytes();
                Publish(mreq.Topic, mreq.dataType, data);
                Log("[T]權益數查詢:" + mreq.toLog());
            }
            else
            {
                Log("[T](RetrieveFMargin)查無帳號:" + actNumber);
                return ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT;
            }

            return ORDER_RETURN_CODE.RESULT_CHK_OK;

        }

        /// <summary>
        /// VIP期貨權益數查詢
        /// </summary>
        /// <param name="brokerId">分公司</param>
        /// <param name="account">帳號</param>
        /// <param name="subaccount">子帳號</param>
        /// <returns>VelneNo.ORDER_RETURN_CODE==0成功</returns>
        public ORDER_RETURN_CODE RetrieveFVIPMargin(string brokerId, string account, string subaccount, string user_def = "")
        {
            // Requires is_WLT 'Y' on the account, otherwise it prompts and returns
            // RESULT_FAID_TRADE_RESTRICTED.
            string actNumber = brokerId.Trim() + account.Trim() + subaccount.Trim();
            if (accounts.ContainsKey(actNumber))
            {
                Account acInfo = accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                if (acInfo.is_WLT != 'Y')
                {
                    LogAndPrompt("[T](RetrieveFVIPMargin)查無權限:" + actNumber, MESSAGE_TYPE.LOG_PROMPT_ERROR);
                    return ORDER_RETURN_CODE.RESULT_FAID_TRADE_RESTRICTED;
                }

                MB319 mreq = new MB319();
                mreq.user_no = UserNo;
                // Unlike the MB3xx queries that use Branch_code, no _branch prefix is added here.
                // The whole trimmed subaccount is sent, with no 6-character cut, alongside the
                // trimmed comp_code.
                mreq.branch_code = brokerId.Trim();

                mreq.comp_code = acInfo.comp_code.Trim();
                mreq.account = account.Trim();
                mreq.subaccount = subaccount.Trim();
                mreq.user_def = user_def;

                var data = mreq.toBytes();
                Publish(mreq.topic, mreq.dataType, data);
                LogAndPrompt("[T]VIP權益數查詢:" + mreq.toLog(), MESSAGE_TYPE.LOG_OK);
            }
            else
            {
                LogAndPrompt("[T](RetrieveFVIPMargin)查無帳號:" + actNumber, MESSAGE_TYPE.LOG_PROMPT_ERROR);
                return ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT;
            }

            return ORDER_RETURN_CODE.RESULT_CHK_OK;

        }

        /// <summary>
        /// 查詢FF權益數
        /// </summary>
        public ORDER_RETURN_CODE RetrieveFFMargin(string brokerId, string account, string subaccount, string department = "", string user_def = "")
        {
            // Foreign futures margin. An account without is_foreign 'Y' is prompted and returned
            // as RESULT_FAID_NO_ACCOUNT, not as a restriction.
            string actNumber = brokerId.Trim() + account.Trim() + subaccount.Trim();
            if (accounts.ContainsKey(actNumber))
            {
                Account acInfo = accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                if (acInfo.is_foreign != 'Y')
                {
                    LogAndPrompt("[T](Order)查無權限:[" + actNumber + "]", MESSAGE_TYPE.LOG_PROMPT_ERROR);
                    return ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT;
                }

                MB510 mb = new MB510();
                mb.user_no = UserNo;
                mb.BranchCode = brokerId.Trim();

                mb.account = account.Trim();
                if (!string.IsNullOrWhiteSpace(acInfo.subaccount_id))
                {
                    // A non-blank department argument overrides the first 4 characters of
                    // comp_code. Either way, Department is set only when the account has a
                    // non-blank subaccount_id.
                    mb.Department = string.IsNullOrWhiteSpace(department) ? acInfo.comp_code.Substring(0, 4) : department;
                }

                mb.SubAcc = subaccount.Trim();
                mb.UserDef = user_def;

                var data = mb.toBytes();

                Publish(mb.topic, mb.dataType, data);

                Log("[T]外期權益數查詢:" + mb.toLog());


            }
            else
            {
                Log("[T](RetrieveFMargin)查無帳號:" + actNumber);
                return ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT;
            }

            return ORDER_RETURN_CODE.RESULT_CHK_OK;
        }

        /// <summary>
        /// 部位彙總單式查詢
        /// </summary>
        /// <param name="brokerId">分公司</param>
        /// <param name="account">帳號</param>
        /// <param name="subaccount">子帳號</param>
        /// <returns>VelneNo.ORDER_RETURN_CODE==0成功</returns>
        public ORDER_RETURN_CODE RetrievePositionSumSingle(string brokerId, string account, string subaccount, string user_def = "")
        {
            // A single-reply position summary query with the same subaccount and department rule
            // as OptionSeparate; it registers nothing for multi-packet collection.
            string actNumber = brokerId.Trim() + account.Trim() + subaccount.Trim();
            if (accounts.ContainsKey(actNumber))
            {
                Account acInfo = accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                string Department = "";

                if (!string.IsNullOrWhiteSpace(subaccount) && subaccount.Trim().Length > 6)
                {
                    subaccount = subaccount.Substring(1, 6);
                    Department = acInfo.comp_code.Trim();

                }

                MB309 req = new MB309();
                req.User_no = UserNo;
                req.Branch_code = _branch + brokerId.Trim();
                req.Account = account.Trim();
                req.CustGroup = Department;
                req.TraderNo = subaccount;
                req.User_def = user_def;

                var data = req.toBytes();

                Publish(req.Topic, req.dataType, data);
                Log("[T]客戶部位彙總查詢(單式):" + req.toLog());

            }
            else
            {
                Log("[T]客戶部位彙總查詢(單式)查無帳號:" + actNumber);
                return ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT;
            }

            return ORDER_RETURN_CODE.RESULT_CHK_OK;

        }

        /// <summary>
        /// Each call increments the shared MultiQueryCnt and appends its last five digits,
        /// zero-padded, to the prefix. A count of 7 gives "MB31100007" and 123456 gives
        /// "MB31123456". Keys repeat once the counter passes another 100000.
        /// </summary>
        private string GetRetrieveQueueIdx(string prefix)
        {
            MultiQueryCnt++;
            return prefix + (MultiQueryCnt % 100000).ToString().PadLeft(5, '0');
        }

        /// <summary>
        /// 客戶部位明細查詢
        /// </summary>
        /// <param name="brokerId">分公司</param>
        /// <param name="account">帳號</param>
        /// <param name="subaccount">子帳號</param>
        /// <returns>VelneNo.ORDER_RETURN_CODE==0成功</returns>
        public ORDER_RETURN_CODE RetrievePositionDetail(string brokerId, string account, string subaccount, string user_def = "")
        {
            // Sends comp_code untrimmed and the full trimmed subaccount, with no _branch prefix
            // and no 6-character cut, unlike RetrievePositionDetailEx.
            string actNumber = brokerId.Trim() + account.Trim() + subaccount.Trim();
            if (accounts.ContainsKey(actNumber))
            {
                Account acInfo = accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                MB302 mb = new MB302();
                mb.user_no = UserNo;
                mb.branch_code = brokerId.Trim();
                mb.comp_code = acInfo.comp_code;
                mb.account = account.Trim();
                mb.subaccount = subaccount.Trim();
                mb.user_def = user_def;

                var data = mb.toBytes();

                Publish(mb.topic, mb.dataType, data);
                Log("[T]客戶部位明細查詢:" + mb.toLog());
            }
            else
            {
                Log("[T](RetrievePositionDetail)查無帳號:" + actNumber);
                return ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT;
            }

            return ORDER_RETURN_CODE.RESULT_CHK_OK;

        }



        /// <summary>
        /// 客戶部位明細查詢
        /// </summary>
        /// <param name="brokerId">分公司</param>
        /// <param name="account">帳號</param>
        /// <param name="subaccount">子帳號</param>
        /// <returns>VelneNo.ORDER_RETURN_CODE==0成功</returns>
        public ORDER_RETURN_CODE RetrievePositionDetailEx(string brokerId, string account, string subaccount, char querytype = '2')
        {
            // Multi-packet position detail. The same trimmed key finds the account, and the
            // 6-character subaccount rule applies.
            string actNumber = brokerId.Trim() + account.Trim() + subaccount.Trim();
            if (accounts.ContainsKey(actNumber))
            {
                Account acInfo = accounts[actNumber];

                string Department = "";

                if (!string.IsNullOrWhiteSpace(subaccount) && subaccount.Trim().Length > 6)
                {
                    subaccount = subaccount.Substring(1, 6);
                    Department = acInfo.comp_code.Trim();

                }

                MB311 req = new MB311();
                req.User_no = UserNo;
                req.Branch_code = _branch + brokerId.Trim();
                req.Account = account.Trim();
                req.CustGroup = Department;
                req.TraderNo = subaccount;
                // The key is generated, so concurrent detail queries get distinct keys until the
                // counter wraps.
                req.User_def = GetRetrieveQueueIdx("MB311");

                var data = req.toBytes();

                sbyte rc = 0; // 先登記多包查詢再送出: 回覆可能早於登記

                if (rc == 0)
                {
                    MultiPacketQueryResult mpr = new MultiPacketQueryResult();
                    mpr.CurrentNo = 0;
                    // The reply type for MB311 is registered as 312. Failure removal and the
                    // RESULT_CHK_OK return follow the same pattern as OptionSeparate.
                    mpr.DataType = 312;
                    mpr.MBdata = null;
                    mpr.TotalNo = 0;
                    mpr.UpdateTick = QueueUpdateTick;
                    mpr.UserDef = req.User_def;

                    lock (MultiPacketContents)
                    {
                        MultiPacketContents.Add(mpr.UserDef, mpr);
                    }
                }
                if (Publish(req.Topic, req.dataType, data) != 0)
                    lock (MultiPacketContents) MultiPacketContents.Remove(req.User_def);

                Log("[T]客戶部位明細查詢(多包回覆)(M):" + req.toLog());
            }
            else
            {
                Log("[T](RetrievePositionDetailEx)查無帳號:" + actNumber);
                return ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT;
            }

            return ORDER_RETURN_CODE.RESULT_CHK_OK;

        }

        /// <summary>
        /// 客戶部位明細查詢單式
        /// </summary>
        /// <param name="brokerId">分公司.</param>
        /// <param name="account">帳號.</param>
        /// <param name="subaccount">子帳號.</param>
        public ORDER_RETURN_CODE RetrievePositionDetailSingle(string brokerId, string account, string subaccount)
        {
            // Single-style position detail in multiple packets. It uses MB333, registers reply
            // type 334 under a generated "MB333" key, and otherwise follows
            // RetrievePositionDetailEx.
            string actNumber = brokerId.Trim() + account.Trim() + subaccount.Trim();
            if (accounts.ContainsKey(actNumber))
            {
                Account acInfo = accounts[actNumber];

                string Department = "";

                if (!string.IsNullOrWhiteSpace(subaccount) && subaccount.Trim().Length > 6)
                {
                    subaccount = subaccount.Substring(1, 6);
                    Department = acInfo.comp_code.Trim();

                }

                MB333 req = new MB333();
                req.User_no = UserNo;
                req.Branch_code = _branch + brokerId.Trim();
                req.Account = account.Trim();
                req.CustGroup = Department;
                req.TraderNo = subaccount;
                req.User_def = GetRetrieveQueueIdx("MB333");

                var data = req.toBytes();

                sbyte rc = 0; // 先登記多包查詢再送出: 回覆可能早於登記

                if (rc == 0)
                {
                    MultiPacketQueryResult mpr = new MultiPacketQueryResult();
                    mpr.CurrentNo = 0;
                    mpr.DataType = 334;
                    mpr.MBdata = null;
                    mpr.TotalNo = 0;
                    mpr.UpdateTick = QueueUpdateTick;
                    mpr.UserDef = req.User_def;

                    lock (MultiPacketContents)
                    {
                        MultiPacketContents.Add(mpr.UserDef, mpr);
                    }
                }
                if (Publish(req.Topic, req.dataType, data) != 0)
                    lock (MultiPacketContents) MultiPacketContents.Remove(req.User_def);

                Log("[T]客戶部位明細查詢-單式分包(M):" + req.toLog());
            }
            else
            {
                Log("[T](RetrievePositionDetailSingle)查無帳號:" + actNumber);
                return ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT;
            }

            return ORDER_RETURN_CODE.RESULT_CHK_OK;

        }

        /// <summary>
        /// 呼叫API後, 訂閱FF部位明細查詢回報(多防), <see cref="api_MultiPacketQueryReport"/>
        /// </summary>
        /// <param name="brokerId">分公司</param>
        /// <param name="account">帳號</param>
        /// <param name="subaccount">子帳號</param>
        /// <param name="exchange">交易所代碼 Spot-IFF, Bullion-SFEG, OTC-其他（含店頭）</param>
        /// <param name="department">部門號</param>
        /// <returns>VelneNo.ORDER_RETURN_CODE==0成功</returns>
        public ORDER_RETURN_CODE RetrieveFFPositionDetailEx(string brokerId, string account, string subaccount, string exchange, string department = "")
        {
            // Foreign futures position detail. It requires is_foreign 'Y', fills Department the
            // same way as RetrieveFFMargin, and adds the trimmed exchange; a null exchange throws
            // at Trim.
            string actNumber = brokerId.Trim() + account.Trim() + subaccount.Trim();
            if (accounts.ContainsKey(actNumber))
            {
                Account acInfo = accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];

                if (acInfo.is_foreign != 'Y')
                {
                    LogAndPrompt("[T](Order)查無權限:[" + brokerId.Trim() + account.Trim() + subaccount.Trim() + "]", MESSAGE_TYPE.LOG_PROMPT_ERROR);
                    return ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT;
                }

                MB514 req = new MB514();
                req.UserNo = UserNo;
                req.BranchCode = brokerId.Trim();
                req.Account = account.Trim();
                if (!string.IsNullOrWhiteSpace(acInfo.subaccount_id))
                {
                    req.Department = string.IsNullOrWhiteSpace(department) ? acInfo.comp_code.Substring(0, 4) : department;
                }

                req.SubAccount = subaccount.Trim();
                req.Exchange = exchange.Trim();
                // A generated key is used, so the reply is registered under "MB514" plus the
                // counter, with reply type 515.
                req.UserDef = GetRetrieveQueueIdx("MB514");

                var data = req.toBytes();

                sbyte rc = 0; // 先登記多包查詢再送出: 回覆可能早於登記

                if (rc == 0)
                {
                    MultiPacketQueryResult mpr = new MultiPacketQueryResult();
                    mpr.CurrentNo = 0;
                    mpr.DataType = 515;
                    mpr.MBdata = null;
                    mpr.TotalNo = 0;
                    mpr.UpdateTick = QueueUpdateTick;
                    mpr.UserDef = req.UserDef;

                    lock (MultiPacketContents)
                    {
                        MultiPacketContents.Add(mpr.UserDef, mpr);
                    }
                }
                if (Publish(req.topic, req.dataType, data) != 0)
                    lock (MultiPacketContents) MultiPacketContents.Remove(req.UserDef);

                Log("[T]外期部位明細查詢(M):" + req.toLog());
            }
            else
            {
                Log("[T](RetrievePositionDetailEx)查無帳號:" + actNumber);
                return ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT;
            }

            return ORDER_RETURN_CODE.RESULT_CHK_OK;
        }

        /// <summary>
        /// 客戶未平倉彙總查詢, 完成後可呼叫 <see cref="api_MultiPacketQueryReport"/>
        /// </summary>
        /// <param name="brokerId">分公司</param>
        /// <param name="account">帳號</param>
        /// <param name="subaccount">子帳號</param>
        /// <returns>VelneNo.ORDER_RETURN_CODE==0成功</returns>
        public ORDER_RETURN_CODE RetrievePositionSumEx(string brokerId, string account, string subaccount)
        {
            // Multi-packet open-position summary. It uses MB315 with reply type 316 and a
            // generated key, and applies the subaccount and department rule from OptionSeparate.
            string actNumber = brokerId.Trim() + account.Trim() + subaccount.Trim();
            if (accounts.ContainsKey(actNumber))
            {
                Account acInfo = accounts[brokerId.Trim() + account.Trim() + subaccount.Trim()];
                string Department = "";

                if (!string.IsNullOrWhiteSpace(subaccount) && subaccount.Trim().Length > 6)
                {
                    subaccount = subaccount.Substring(1, 6);
                    Department = acInfo.comp_code.Trim();

                }

                MB315 subRequest = new MB315();
                subRequest.User_no = UserNo;
                subRequest.Branch_code = _branch + brokerId.Trim();
                subRequest.Account = account.Trim();
                subRequest.CustGroup = Department;
                subRequest.TraderNo = subaccount;
                subRequest.User_def = GetRetrieveQueueIdx("MB315");

                var data = subRequest.toBytes();

                sbyte rc = 0; // 先登記多包查詢再送出: 回覆可能早於登記

                if (rc == 0)
                {
                    MultiPacketQueryResult mpr = new MultiPacketQueryResult();
                    mpr.CurrentNo = 0;
                    mpr.DataType = 316;
                    mpr.MBdata = null;
                    mpr.TotalNo = 0;
                    mpr.UpdateTick = QueueUpdateTick;
                    mpr.UserDef = subRequest.User_def;

                    lock (MultiPacketContents)
                    {
                        MultiPacketContents.Add(mpr.UserDef, mpr);
                    }
                }
                // A failed Publish removes the pending entry, but the method still returns
                // RESULT_CHK_OK. Only an unknown account returns RESULT_FAID_NO_ACCOUNT, and in
                // that case nothing is logged.
                if (Publish(subRequest.Topic, subRequest.dataType, data) != 0)
                    lock (MultiPacketContents) MultiPacketContents.Remove(subRequest.User_def);

                Log("[T]未平倉彙總查詢(M):" + subRequest.toLog());
            }
            else
                return ORDER_RETURN_CODE.RESULT_FAID_NO_ACCOUNT;


            return ORDER_RETURN_CODE.RESULT_CHK_OK;
        }

        #endregion

    }
}
