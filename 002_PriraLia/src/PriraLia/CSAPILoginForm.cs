/*
 * Builds a fixed-size login dialog with an account box, a masked password box and a remember
 * checkbox. Values are preloaded from RememberFile when it has at least two lines. The password is
 * encrypted with Windows DPAPI for the current user and stored as Base64. When the dialog closes
 * with OK, the file is rewritten or deleted according to the checkbox; any other close leaves it
 * as it was.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace PriraLia
{
    /// <summary>
    /// 登入視窗: 登入帳號 (帳號[_客戶群組]@分公司 或 ID)、密碼、記憶登入
    /// </summary>
    public class CSAPILoginForm : Form
    {
        /// <summary>記憶登入的存檔路徑 (第一行帳號, 第二行以目前使用者 DPAPI 加密的密碼, Base64)</summary>
        public static string RememberFile { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CSAPILogin.dat");

        /// <summary>
        /// Public fields, so the caller reads the entered values after ShowDialog returns.
        /// </summary>
        public TextBox pMTBoxLoginID = new TextBox();
        public TextBox pMTBoxPassword = new TextBox();
        public CheckBox pCBoxRemember = new CheckBox();

        public CSAPILoginForm()
        {
            Text = "登入";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(280, 150);
            MaximizeBox = false;
            MinimizeBox = false;

            Controls.Add(new Label { Text = "帳號", Left = 12, Top = 15, Width = 60 });
            pMTBoxLoginID.SetBounds(80, 12, 185, 20);
            Controls.Add(pMTBoxLoginID);
            Controls.Add(new Label { Text = "密碼", Left = 12, Top = 45, Width = 60 });
            pMTBoxPassword.SetBounds(80, 42, 185, 20);
            pMTBoxPassword.UseSystemPasswordChar = true;
            Controls.Add(pMTBoxPassword);
            pCBoxRemember.Text = "記憶登入";
            pCBoxRemember.SetBounds(80, 72, 185, 20);
            Controls.Add(pCBoxRemember);

            // A button with a DialogResult closes the modal dialog with that result. AcceptButton
            // and CancelButton bind Enter and Esc to these buttons.
            Button ok = new Button { Text = "確定", DialogResult = DialogResult.OK };
            ok.SetBounds(80, 110, 85, 25);
            Button cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel };
            cancel.SetBounds(180, 110, 85, 25);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;

            if (File.Exists(RememberFile))
            {
                string[] lines = File.ReadAllLines(RememberFile);
                // A file with fewer than two lines is ignored, and lines after the second are
                // never read.
                if (lines.Length >= 2)
                {
                    pMTBoxLoginID.Text = lines[0];
                    // If the password cannot be decrypted, the box is left empty but the checkbox
                    // is still ticked.
                    pMTBoxPassword.Text = Unprotect(lines[1]);
                    pCBoxRemember.Checked = true;
                }
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The base call raises FormClosed to subscribers before the file is written.
            base.OnFormClosed(e);
            if (DialogResult != DialogResult.OK)
                return;
            if (pCBoxRemember.Checked)
                File.WriteAllLines(RememberFile, new[] { pMTBoxLoginID.Text.Trim(), Protect(pMTBoxPassword.Text) });
            else if (File.Exists(RememberFile))
                File.Delete(RememberFile);
        }

        private static string Protect(string password)
        {
            // With no extra entropy and CurrentUser scope, only the same Windows user can decrypt
            // the data. ProtectedData is available only on Windows.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>無法解密 (舊的明文存檔或他人的存檔) 時視為未記憶密碼</summary>
        private static string Unprotect(string saved)
        {
            try
            {
                // Non-Base64 text throws FormatException, and data that will not decrypt throws
                // CryptographicException. Both give an empty string; any other exception
                // propagates.
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(saved), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return "";
            }
        }
    }
}
