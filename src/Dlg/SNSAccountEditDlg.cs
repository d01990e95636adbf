/*
 * Lets the user change one account's name, password, auto-login flag and Netffice sign-in, and
 * each part has its own check box. The constructor ties the dialog to the application frame and
 * disables the frame. OnInitDialog hooks up the check boxes, then fills the controls from the
 * account and enables them. Ticking a box re-runs the helper that enables its text boxes, so each
 * box and its inputs stay in step. OnOK checks the typed current password, then the name, the new
 * password and the Netffice sign-in, in that order. It stops at the first failure and writes
 * values back only after all four pass.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using Talretec.Controls;
using Talretec.Controls.Views;
using Talretec.Controls.Widgets;
using Talretec.Controls.Manager;


using BelnoRa;
using BelnoRa.Define;
using BelnoRa.Util;

using BelnoRaAppModule;

namespace BelnoRa.Dlg
{
    /// <summary>
    /// Edits one account in place: the proxy passed in is changed only when every check in OnOK
    /// has passed, and GetAccount returns that same instance.
    /// </summary>
    public class SNSAccountEditDlg : Dialog
    {
        /// <summary>
        /// Native call that turns mouse and keyboard input to a window on or off; here it turns the
        /// application frame off while this dialog is open.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool EnableWindow(IntPtr hwnd, bool bEnable);

        /// <summary>
        /// The account must not be null, and neither may its NetfficeId and NetfficePw, because
        /// FillAccountInfoToControls reads their Length.
        /// </summary>
        public SNSAccountEditDlg(Engine engine, SNSAccountProxy account)
            : base(engine, "common_sns_account_edit_dlg.xml")
        {
            this.account = account;

            // Making the frame the WPF owner keeps this dialog stacked above the frame.
            System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(this.GetNativeImpl() as System.Windows.Window);
            wih.Owner = BelnoRa.App.Instance.FrameHandle;
            EnableWindow(BelnoRa.App.Instance.FrameHandle, false);
        }

        /// <summary>
        /// Each check box is hooked to its Commanding handler before InitControlsEnable sets the
        /// first enabled states, so every later click on a box updates its text boxes.
        /// </summary>
        protected override void OnInitDialog()
        {
            base.OnInitDialog();

            //계정명 체크
            ICheckable accountNameCheck = Find("IDC_CheckAccountName") as ICheckable;
            if (accountNameCheck != null)
            {
                accountNameCheck.Commanding += this.AccountName_Commanding;
            }
            //비밀번호 체크
            ICheckable passwordCheck = Find("IDC_CheckPassword") as ICheckable;
            if (passwordCheck != null)
            {
                passwordCheck.Commanding += this.Password_Commanding;
            }
            //자동 로그인 체크
            ICheckable autoLoginCheck = Find("IDC_CheckAutoLogin") as ICheckable;
            if (autoLoginCheck != null)
            {
                autoLoginCheck.Commanding += this.AutoLogin_Commanding;
            }
            //netffice 사용 안함
            ICheckable NetfficeCanNotUse = Find("IDC_NetfficeDoNotUse") as ICheckable;
            if (NetfficeCanNotUse != null)
            {
                NetfficeCanNotUse.Commanding += this.UseNetffice_Commanding;
            }            

            InitControlsEnable();
        }

        protected override void OnHelp()
        {
            // Help opens only while the framework option DisableDialogHelp is off, and the app
            // name passed is chosen from the parent app type.
            if (Engine.Framework.IsOption("DisableDialogHelp") == false)
            {
                HelpUtil.DoDlgHelp(Engine, Help, SNSUtil.GetAppName(App.Instance.ParentAppType));
            }
        }

        /// <summary>
        /// Each failed check shows its message and returns without reaching base.OnOK, so OK does
        /// not complete and the user can correct the input.
        /// </summary>
        protected override void OnOK()
        {            
            String inputCurrentPassword = (Find("IDC_CurrentPw") as ITextable).Text;
            // The stored password is compared even when no box is ticked, so changing only the
            // auto-login flag or the Netffice sign-in still needs the current password.
            if (inputCurrentPassword.CompareTo(account.AccountPassword) != 0)//현재 비밀번호 일치 check
            {
                string message = Engine.StringManager.GetString("IDS_SNS_ERROR_WRONG_CURRENT_PASSWORD");
                string caption = Engine.StringManager.GetString("IDS_SNSAccountEditDlg");
                MessageBox.Show(Engine, message, caption, MessageBox.ButtonStyle.OK, MessageBox.IconStyle.Exclamation, null, App.Instance.FrameHandle);

                return;
            }


            // The name stays as stored unless its box is ticked. A typed name is trimmed first: "
            // work " becomes "work", and a name made only of spaces becomes empty and is rejected.
            string newAccountName = account.AccountName;
            if ((Find("IDC_CheckAccountName") as ICheckable).IsChecked == true)//계정명 변경
            {
                newAccountName = (Find("IDC_AccountName") as ITextable).Text;
                newAccountName = newAccountName.Trim();

                if (newAccountName.Length == 0)//계정명을 입력하지 않은 경우
                {
                    string message = Engine.StringManager.GetString("IDS_SNS_ERROR_EMPTY_ACCOUNT_NAME");
                    string caption = Engine.StringManager.GetString("IDS_SNSAccountEditDlg");
                    MessageBox.Show(Engine, message, caption, MessageBox.ButtonStyle.OK, MessageBox.IconStyle.Exclamation, null, App.Instance.FrameHandle);

                    return;
                }
            }


            // When the password box is unticked, the stored password is kept. Otherwise
            // SNSUtil.CheckPasswordAvailable receives both typed values with this dialog's caption
            // and the frame handle, and a false result ends OnOK here without another message from
            // this method.
            string newPassword = account.AccountPassword;
            if ((Find("IDC_CheckPassword") as ICheckable).IsChecked == true)//비밀번호 변경
            {
                newPassword = (Find("IDC_NewPw") as ITextable).Text;
                string newPasswordConfirm = (Find("IDC_NewPwConfirm") as ITextable).Text;

                if (SNSUtil.CheckPasswordAvailable(Engine, Engine.StringManager.GetString("IDS_SNSAccountEditDlg"),
                    newPassword, newPasswordConfirm, App.Instance.FrameHandle) == false)
                {
                    return;
                }
            }

            string netfficeId;
            string netfficePw;
            // Ticking "do not use" stores two empty strings, which FillAccountInfoToControls later
            // reads as no Netffice sign-in. Otherwise both boxes must be filled. Because || stops
            // at the first true test, NetfficeAccountCheck is called only when both values are
            // non-empty.
            if ((Find("IDC_NetfficeDoNotUse") as ICheckable).IsChecked == true)
            {
                netfficeId = String.Empty;
                netfficePw = String.Empty;
            }
            else
            {
                netfficeId = (Find("IDC_NetfficeUserID") as ITextable).Text;
                netfficePw = (Find("IDC_NetfficeUserPW") as ITextable).Text;

                if (netfficeId.Length == 0 || netfficePw.Length == 0
                    || (App.Instance.AppProxy.NetfficeAccountCheck(netfficeId, netfficePw) == false))
                {
                    // Nothing is stored on the proxy yet, so its earlier values are all kept.
                    string message = Engine.StringManager.GetString("IDS_NETFFICE_ERROR_WRONG_AUTH");
                    string caption = Engine.StringManager.GetString("IDS_SNSAccountDlg");
                    MessageBox.Show(Engine, message, caption, MessageBox.ButtonStyle.OK, MessageBox.IconStyle.Exclamation, null, App.Instance.FrameHandle);

                    return;
                }
            }            

            // The changes are stored only now, when every check has passed, so a rejected or
            // cancelled edit leaves the account as it was.
            account.AccountName = newAccountName;
            account.AccountPassword = newPassword;
            account.NetfficeId = netfficeId;
            account.NetfficePw = netfficePw;

            // Auto-login follows the check box whatever its former value. Its Commanding handler
            // is empty, so the box is read only here.
            if ((Find("IDC_CheckAutoLogin") as ICheckable).IsChecked == true)
            {
                account.AutoLogin = true;
            }
            else
            {
                account.AutoLogin = false;
            }

            // Reached only after every check above has passed and the proxy holds the new values.
            base.OnOK();
        }

        /// <summary>
        /// Runs on each click of the name check box so the name text box follows it.
        /// </summary>
        private void AccountName_Commanding(object sender, EventArgs e)
        {
            AccountNameControlEnable();
        }

        private void Password_Commanding(object sender, EventArgs e)
        {
            PasswordControlEnable();
        }

        private void AutoLogin_Commanding(object sender, EventArgs e)
        {

        }

        private void UseNetffice_Commanding(object sender, EventArgs e)
        {
            SetUseNetfficeControlEnable();
        }

        public SNSAccountProxy GetAccount()
        {
            return account;
        }
        
        /// <summary>
        /// FillAccountInfoToControls must run first, because it sets the "do not use" box that
        /// SetUseNetfficeControlEnable then reads.
        /// </summary>
        private void InitControlsEnable()
        {
            FillAccountInfoToControls();
            AccountNameControlEnable();
            PasswordControlEnable();
            SetUseNetfficeControlEnable();
        }

        /// <summary>
        /// The name box is enabled only while its check box is ticked; the filled-in name still
        /// shows when it is disabled.
        /// </summary>
        private void AccountNameControlEnable()
        {
            if ((Find("IDC_CheckAccountName") as ICheckable).IsChecked == true)
            {
                (Find("IDC_AccountName") as Widget).IsEnabled = true;
            }
            else
            {
                (Find("IDC_AccountName") as Widget).IsEnabled = false;
            }
        }

        /// <summary>
        /// Both new-password boxes follow the one check box together.
        /// </summary>
        private void PasswordControlEnable()
        {
            if ((Find("IDC_CheckPassword") as ICheckable).IsChecked == true)
            {
                (Find("IDC_NewPw") as Widget).IsEnabled = true;
                (Find("IDC_NewPwConfirm") as Widget).IsEnabled = true;
            }
            else
            {
                (Find("IDC_NewPw") as Widget).IsEnabled = false;
                (Find("IDC_NewPwConfirm") as Widget).IsEnabled = false;
            }
        }

        /// <summary>
        /// This works the opposite way from the other helpers: a ticked "do not use" box disables
        /// the ID and password boxes.
        /// </summary>
        private void SetUseNetfficeControlEnable()
        {
            if ((Find("IDC_NetfficeDoNotUse") as ICheckable).IsChecked == true)
            {
                (Find("IDC_NetfficeUserID") as Widget).IsEnabled = false;
                (Find("IDC_NetfficeUserPW") as Widget).IsEnabled = false;
            }
            else
            {
                (Find("IDC_NetfficeUserID") as Widget).IsEnabled = true;
                (Find("IDC_NetfficeUserPW") as Widget).IsEnabled = true;
            }
        }

        /// <summary>
        /// Netffice values are shown only when both are non-empty. For example, an ID with an empty
        /// password ticks "do not use" and leaves both text boxes as the layout made them. The name
        /// and password check boxes and the password text boxes are not set here.
        /// </summary>
        private void FillAccountInfoToControls()
        {
            if (account.NetfficeId.Length > 0 && account.NetfficePw.Length > 0)
            {
                (Find("IDC_NetfficeDoNotUse") as ICheckable).IsChecked = false;
                (Find("IDC_NetfficeUserID") as ITextable).Text = account.NetfficeId;
                (Find("IDC_NetfficeUserPW") as ITextable).Text = account.NetfficePw;
            }
			else
			{
				(Find("IDC_NetfficeDoNotUse") as ICheckable).IsChecked = true;
			}

            (Find("IDC_AccountName") as ITextable).Text = account.AccountName;

            if (account.AutoLogin)
            {
                (Find("IDC_CheckAutoLogin") as ICheckable).IsChecked = true;
            }
            else
            {
                (Find("IDC_CheckAutoLogin") as ICheckable).IsChecked = false;
            }
        }

        private SNSAccountProxy account;
    }
}
