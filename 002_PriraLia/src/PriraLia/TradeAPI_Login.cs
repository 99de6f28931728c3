/*
 * Handles trade login and certificate work. LoginTrade builds and publishes the MB104 login
 * request. The certificate helpers search the current user's personal store through FindCert,
 * record the matching serial either as certNo or on each account of an MB125 reply, check that
 * serial again after login, and sign plaintext as PKCS#7 for the money requests.
 */
using System;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using VelneNo;

namespace PriraLia
{
    public partial class TradeAPI : MomClient
    {
        /// <summary>
        /// 登入: 送出 MB104 版本檢查, 主機以 125 回覆於 UN{UserNo}
        /// </summary>
        /// <param name="branch">分公司代號; 帳號空白時為登入 ID</param>
        /// <param name="pwd">密碼</param>
        /// <param name="account">帳號</param>
        /// <param name="custGroup">客戶群組</param>
        /// <returns>0:已送出, 負值:送出失敗</returns>
        public int LoginTrade(string branch, string pwd, string account, string custGroup)
        {
            // With an empty account the ID is the trimmed branch alone; otherwise branch and
            // account are joined, e.g. " F001" and "123" give "F001123", and com_type becomes 'A'
            // instead of 'I'.
            string id = string.IsNullOrEmpty(account) ? branch.Trim() : branch.Trim() + account.Trim();
            // Only set before a successful login, so a later call for another account keeps the
            // first login's ID.
            if (!_loginOK)
                _login_id = id;

            MB104 mb = new MB104(VersionRec);
            mb.user_no = UserNo;
            if (mb.domain_name.Length > 15)
                mb.domain_name = mb.domain_name.Substring(0, 15);
            mb.id = id;
            mb.pwd = pwd;
            mb.com_type = string.IsNullOrEmpty(account) ? 'I' : 'A';
            mb.channel = _source_id;
            mb.ip = IP;
            mb.otp = "";
            sbyte res = Publish(mb.topic, mb.dataType, mb.toBytes());
            Log(string.Format("[T]登入送出 res:{0} 客戶群組:{1} log:{2}", res, custGroup, mb.toLog()));
            return res;
        }

        /// <summary>
        /// 於憑證存放區找使用者的有效憑證 (主旨含登入 ID), 找到時設定 certNo
        /// </summary>
        /// <param name="id">登入 ID</param>
        /// <param name="mb125">多帳號登入回覆; 其帳號記下憑證序號</param>
        private bool doCheckCertTwoWay(string id, MB125 mb125)
        {
            // Subject.Contains(id) is a substring match, so the first valid certificate whose
            // subject contains the ID is taken.
            X509Certificate2 cert = FindCert(c => c.Subject.Contains(id));
            string no = cert == null ? "" : cert.SerialNumber;
            // With no MB125 the serial goes to certNo for the main login; otherwise every account
            // in the reply gets it as ca_cert_no, an empty string when nothing was found.
            if (mb125 == null)
                certNo = no;
            else if (mb125.accounts != null)
                foreach (Account acc in mb125.accounts)
                    acc.ca_cert_no = no;
            Log(cert == null ? "[T]查無憑證:" + id : "[T]憑證:" + id + " " + no);
            return cert != null;
        }

        /// <summary>
        /// 登入後憑證檢查: 無憑證時照常登入; 有憑證時須仍在效期內
        /// </summary>
        private bool CABirthdayCheckResult(bool certValid, string id, string userBirthday, string certNumber, string subAccount, string loginDT, bool isExtra)
        {
            Log(string.Format("[T]憑證檢查:{0}|{1}|{2}|{3}|{4}|{5}", certValid, id, certNumber, subAccount, loginDT, isExtra));
            // A login that found no certificate passes; one that did must still find that serial
            // in the store, and FindCert skips certificates outside their validity window.
            if (!certValid)
                return true;
            if (FindCert(c => c.SerialNumber == certNumber) != null)
                return true;
            LogAndPrompt("[T1105]憑證已過期或不存在:" + certNumber, isExtra ? MESSAGE_TYPE.TWOWAY_RUO_LOGIN_ERROR : MESSAGE_TYPE.ERROR);
            return false;
        }

        /// <summary>
        /// 以憑證簽章明文 (PKCS#7), 回傳 Base64; 無憑證時回傳空字串
        /// </summary>
        private string CAWDSigning(string cert_no, string id, string userDef, string plaintext)
        {
            if (string.IsNullOrEmpty(cert_no))
                return "";
            X509Certificate2 cert = FindCert(c => c.SerialNumber == cert_no);
            if (cert == null)
            {
                LogAndPrompt("[T]查無簽章憑證:" + cert_no, MESSAGE_TYPE.ERROR);
                return "";
            }
            try
            {
                // The content is embedded in the signature rather than detached, and Encode
                // returns the encoded message bytes, which are then converted to Base64.
                SignedCms cms = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes(plaintext)));
                cms.ComputeSignature(new CmsSigner(cert));
                return Convert.ToBase64String(cms.Encode());
            }
            catch (Exception ex)
            {
                LogAndPrompt(string.Format("[T]簽章失敗:{0}|{1}|{2}", id, userDef, ex.Message), MESSAGE_TYPE.ERROR);
                return "";
            }
        }

        /// <summary>
        /// Scans the CurrentUser personal store read-only and returns the first certificate that
        /// has a private key, is inside its validity window by local time, and passes match; any
        /// store exception yields null, and the store is closed in every case.
        /// </summary>
        private static X509Certificate2 FindCert(Func<X509Certificate2, bool> match)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                foreach (X509Certificate2 c in store.Certificates)
                    if (c.HasPrivateKey && c.NotBefore <= DateTime.Now && DateTime.Now <= c.NotAfter && match(c))
                        return c;
            }
            catch (Exception) { }
            finally
            {
                store.Close();
            }
            return null;
        }
    }
}
