/*
 * Implements a modal dialog that collects a new Twitter or Facebook account into an
 * SNSAccountProxy, which callers read through GetAccount after the dialog closes. OnInitDialog
 * wires the control events, creates the proxy and calls Init, which selects the service and sets
 * the enabled states. The service selector's index (0 Twitter, 1 Facebook) decides which panel is
 * visible and which password fields are read. Twitter authorization runs as Get PIN, type PIN,
 * then Register, while Facebook runs through a separate login dialog; either success enables OK,
 * which starts disabled. OnOK checks the password and the Netffice credentials before filling in
 * the rest of the proxy, OnCancel discards the proxy, and TwitterRelogin mode hides most fields
 * and skips those checks.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Talretec.Controls;
using Talretec.Controls.AttrType;
using Talretec.Controls.Views;
using Talretec.Controls.Widgets;
using BelnoRa.Util;
using BelnoRa.Define;

namespace BelnoRa.Dlg
{
    public class SNSAccountAddDlg : Talretec.Controls.Views.Dialog
    {
        /// <summary>
        /// Mode of the dialog: Normal gathers a full new account, while TwitterRelogin shows only
        /// the Twitter PIN controls, and OnOK then leaves the password, type, auto-login and
        /// Netffice fields of the proxy untouched.
        /// </summary>
        public enum DialogType
        {
            Normal = 0,
            TwitterRelogin = 1,
        }
        /// <summary>
        /// Item indices of the service selector; GetAccountType translates them into SNSDef.SNSType
        /// values instead of using the index directly.
        /// </summary>
        private enum Type
        {
            Twitter = 0,
            Facebook = 1,
        }
        /// <summary>
        /// Last seen selector index; it starts at 0 (Twitter), so the first switch to Facebook
        /// counts as a change and clears the proxy.
        /// </summary>
        private int oldSnsType;
        private DialogType dialogType;
        /// <summary>
        /// Created in OnInitDialog, filled by the Twitter and Facebook handlers and by OnOK, and
        /// set to null by OnCancel; GetAccount returns it as is, so a cancelled dialog yields null.
        /// </summary>
        private BelnoRaAppModule.SNSAccountProxy account;
        /// <summary>
        /// Service requested by the caller; None leaves the selector at the index the layout gives
        /// it, and only Twitter lets SetDialogForTwitterRelogin change anything.
        /// </summary>
        private SNSDef.SNSType snsType;
        
        #region // external method
        /// <summary>
        /// Used in the constructor to disable input to the application's frame window while this
        /// dialog is up.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        private static extern bool EnableWindow(IntPtr hwnd, bool bEnable);

        /// <summary>
        /// Backs IsConnectedToInternet, which reports whether a connection to the given URL can be
        /// made.
        /// </summary>
        [DllImport("wininet.dll")]
        private static extern bool InternetCheckConnection(string lpszUrl, int dwFlags, int dwReserved);
        #endregion

        #region // constructor
        /// <summary>
        /// Both optional arguments are stored for Init to read, so a caller can open the dialog
        /// preset to one service and mode.
        /// </summary>
        public SNSAccountAddDlg(Engine engine, SNSDef.SNSType snsType = SNSDef.SNSType.None, DialogType dialogType = DialogType.Normal)
            : base(engine, "common_sns_account_add_dlg.xml")
        {
            this.snsType = snsType;
            this.dialogType = dialogType;

            // Makes the application frame the owner of this dialog's native WPF window.
            System.Windows.Interop.WindowInteropHelper owner = new System.Windows.Interop.WindowInteropHelper(this.GetNativeImpl() as System.Windows.Window);
            owner.Owner = BelnoRa.App.Instance.FrameHandle;

            // Blocks user input to the frame window so the user cannot work in it while this
            // dialog is open.
            EnableWindow(BelnoRa.App.Instance.FrameHandle, false);
        }
        #endregion


        #region // override methods
        /// <summary>
        /// Each control lookup is null-checked, so a layout that lacks a control only skips that
        /// control's wiring.
        /// </summary>
        protected override void OnInitDialog()
        {
            base.OnInitDialog();

            ISelectEditable SNSService = this.Find("IDC_SNSService", true) as ISelectEditable;
            if (SNSService != null)
            {
                SNSService.Commanding += new EventHandler(SNSService_Commanding);
            }

            Edit pinNumber = this.Find("IDC_PinNumber", true) as Edit;
            if (pinNumber != null)
            {
                // Restricts the PIN to digits; PinNumber_TextChanged then enables Register once
                // seven or more characters are entered.
                pinNumber.IsNumeric = true;
                pinNumber.TextChanged += new System.Windows.Controls.TextChangedEventHandler(PinNumber_TextChanged);
            }

            Button getPin = this.Find("IDC_GetPin", true) as Button;
            if (getPin != null)
            {
                getPin.Commanding += new EventHandler(GetPin_Commanding);
            }

            Button twitterRegister = this.Find("IDC_TwitterRegister", true) as Button;
            if ( twitterRegister != null)
            {
                twitterRegister.Commanding += new EventHandler(RegisterTwitter_Commanding);
            }

            Button fbLoginButton = this.Find("IDC_FacebookLogin", true) as Button;
            if (fbLoginButton != null)
            {
                fbLoginButton.Commanding += new EventHandler(FacebookLogin_Commanding);
            }

            ICheckable netfficeDoNotUse = this.Find("IDC_NetfficeDoNotUse", true) as ICheckable;
            if (netfficeDoNotUse != null)
            {
                netfficeDoNotUse.Commanding += new EventHandler(UseNetffice_Commanding);
            }

            DialogButton okButton = this.Find("IDC_Ok", true) as DialogButton;
            if (okButton != null)
            {
                // OK stays disabled until a Twitter registration or a Facebook login succeeds.
                okButton.IsEnabled = false;
            }

            // The proxy must exist before any handler fires, because each handler writes into it.
            account = new BelnoRaAppModule.SNSAccountProxy();
            
            Init();
        }

        /// <summary>
        /// The DisableDialogHelp framework option turns help off; otherwise help is shown under the
        /// name of the parent application type.
        /// </summary>
        protected override void OnHelp()
        {
            if (Engine.Framework.IsOption("DisableDialogHelp"))
                return;

            string appName = SNSUtil.GetAppName(BelnoRa.App.Instance.ParentAppType);
            Talretec.Controls.HelpUtil.DoDlgHelp(Engine, Help, appName);
        }

        /// <summary>
        /// In Normal mode the steps run in order: password check, then Netffice, then type,
        /// password and auto-login are filled in. Any failure returns before base.OnOK, so the
        /// dialog stays open.
        /// </summary>
        protected override void OnOK()
        {
            if (dialogType == DialogType.Normal)
            {
                // The password and its confirmation are read from the fields of the selected
                // service's panel.
                string password = GetPassword();
                if (!SNSUtil.CheckPasswordAvailable(Engine, Engine.StringManager.GetString("IDS_SNSAccountDlg"), GetPassword(), GetPasswordConfirm(), BelnoRa.App.Instance.FrameHandle))
                {
                    return;
                }

                // Checked means Netffice is not used, so empty credentials are stored and no check
                // is run.
                bool? netfficeIsChecked = (this.Find("IDC_NetfficeDoNotUse", true) as ICheckable).IsChecked;
                if (netfficeIsChecked == true)
                {
                    account.NetfficeId = string.Empty;
                    account.NetfficePw = string.Empty;
                }
                else
                {
                    account.NetfficeId = (this.Find("IDC_NetfficeUserID", true) as ITextable).Text;
                    account.NetfficePw = (this.Find("IDC_NetfficeUserPW", true) as ITextable).Text;

                    // Both fields must be non-empty and NetfficeAccountCheck must accept them; the
                    // length tests come first, so an empty field never reaches that check.
                    if (account.NetfficeId.Length == 0 || account.NetfficePw.Length == 0 || BelnoRa.App.Instance.AppProxy.NetfficeAccountCheck(account.NetfficeId, account.NetfficePw) == false)
                    {
                        // Credentials are wiped on failure, so a rejected pair is not left in the
                        // proxy.
                        account.NetfficeId = string.Empty;
                        account.NetfficePw = string.Empty;

                        string message = Engine.StringManager.GetString("IDS_NETFFICE_ERROR_WRONG_AUTH");
                        string title = Engine.StringManager.GetString("IDS_SNSAccountDlg");
                        MessageBox.Show(Engine, message, title, MessageBox.ButtonStyle.OK, MessageBox.IconStyle.Exclamation, null, BelnoRa.App.Instance.FrameHandle);
                        return;
                    }
                }

                // GetAccountType maps the selector index to an SNSDef.SNSType; for Facebook this
                // repeats the value FacebookLogin_Commanding already set.
                account.SNSType = GetAccountType();
                account.AccountPassword = password;
                account.AutoLogin = IsAutoLogin();
            }
            base.OnOK();
        }

        /// <summary>
        /// Dropping the proxy is how callers of GetAccount learn that no account was added.
        /// </summary>
        protected override void OnCancel()
        {
            account = null;

            base.OnCancel();
        }
        #endregion

        #region // events
        /// <summary>
        /// Only a real change of index clears the other service's password pair and the proxy, so a
        /// token or PIN from one service cannot stay behind for the other. For example, moving from
        /// index 0 to 1 blanks both Twitter password fields and calls account.Clear. The panels are
        /// refreshed on every command.
        /// </summary>
        private void SNSService_Commanding(object sender, EventArgs e)
        {
            int currentSNSType = (sender as ISelectEditable).SelectedIndex;
            if (currentSNSType != oldSnsType)
            {
                if (currentSNSType == (int)Type.Twitter)
                {
                    (this.Find("IDC_FacebookPw", true) as ITextable).Text = string.Empty;
                    (this.Find("IDC_FacebookPwConfirm", true) as ITextable).Text = string.Empty;
                }
                else if (currentSNSType == (int)Type.Facebook)
                {
                    (this.Find("IDC_TwitterPw", true) as ITextable).Text = string.Empty;
                    (this.Find("IDC_TwitterPwConfirm", true) as ITextable).Text = string.Empty;
                }

                account.Clear();
            }

            ShowControlsBySNSType();

            // Remembered so that the next command can tell a real change from a repeated
            // selection.
            oldSnsType = currentSNSType;
        }

        /// <summary>
        /// Register is enabled only for a PIN of seven or more characters: '123456' keeps it
        /// disabled and '1234567' enables it. The length counts the raw text, before the Trim
        /// applied on registration.
        /// </summary>
        private void PinNumber_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if ((sender as Talretec.Controls.Widgets.ITextable).Text.Length < 7)
            {   (this.Find("IDC_TwitterRegister", true) as Widget).IsEnabled = false;    }
            else
            {   (this.Find("IDC_TwitterRegister", true) as Widget).IsEnabled = true;   }
        }

        /// <summary>
        /// Connectivity is checked against TwitterDef.HomepageUrl first; if that check fails, it
        /// shows its own message and the controls stay unchanged.
        /// </summary>
        private void GetPin_Commanding(object sender, EventArgs e)
        {
            if (!CheckInternetConnection(TwitterDef.HomepageUrl))
            {
                return;
            }
            
            // A null or empty URL counts as failure; otherwise the URL goes to OpenWebPage and the
            // PIN field is unlocked for typing.
            string pinUrl = BelnoRa.App.Instance.AppProxy.TwitterOpenWebPageToGetPin(account);
            if (string.IsNullOrEmpty(pinUrl))
            {
                string title = Engine.StringManager.GetString("IDS_SNSAccountDlg");
                string message = Engine.StringManager.GetString("IDS_TWITTER_ERROR_GET_PIN_FAILURE");
                MessageBox.Show(Engine, message, title, MessageBox.ButtonStyle.OK, MessageBox.IconStyle.Exclamation, null, BelnoRa.App.Instance.FrameHandle);
            }
            else
            {
                BelnoRa.App.Instance.AppProxy.OpenWebPage(pinUrl);

                (this.Find("IDC_PinNumber", true) as Widget).IsEnabled = true;
            }
        }

        /// <summary>
        /// Success disables the whole PIN sequence and enables OK. Failure clears the PIN and,
        /// through SetControlsEnableForPin, returns to the state where only Get PIN is enabled, so
        /// the user must fetch a new PIN.
        /// </summary>
        private void RegisterTwitter_Commanding(object sender, EventArgs e)
        {
            account.PinNumber = (this.Find("IDC_PinNumber", true) as ITextable).Text;
            // Trimmed so that spaces around a pasted PIN do not reach TwitterOAuthor.
            account.PinNumber = account.PinNumber.Trim();

            if (BelnoRa.App.Instance.AppProxy.TwitterOAuthor(account))
            {
                (this.Find("IDC_PinNumber", true) as Widget).IsEnabled = false;
                (this.Find("IDC_GetPin", true) as Widget).IsEnabled = false;
                (this.Find("IDC_TwitterRegister", true) as Widget).IsEnabled = false;
                (this.Find("IDC_Ok", true) as Widget).IsEnabled = true;
            }
            else
            {
                string title = Engine.StringManager.GetString("IDS_SNSAccountDlg");
                string message = Engine.StringManager.GetString("IDS_TWITTER_ERROR_WRONG_AUTH");
                MessageBox.Show(Engine, message, title, MessageBox.ButtonStyle.OK, MessageBox.IconStyle.Exclamation, null, BelnoRa.App.Instance.FrameHandle);

                account.PinNumber = string.Empty;
                (this.Find("IDC_PinNumber", true) as ITextable).Text = string.Empty;
                SetControlsEnableForPin();
            }
        }

        /// <summary>
        /// Facebook counterpart of the PIN flow: it checks connectivity against
        /// FacebookDef.LoginUrl, runs FacebookLoginDlg, and on success stores the access token and
        /// uses it to look up the account name.
        /// </summary>
        private void FacebookLogin_Commanding(object sender, EventArgs e)
        {
            if (!CheckInternetConnection(FacebookDef.LoginUrl))
            {   return;    }

            Widget fbLogin = sender as Widget;
            if (fbLogin == null)
            {   return; }
            // The login button is disabled while the browser login runs so that it cannot be
            // started twice. It is re-enabled only on the failure paths.
            fbLogin.IsEnabled = false;

            FacebookLoginDlg fbLoginDlg = new FacebookLoginDlg(BelnoRa.App.Instance.ControlEngine);
            fbLoginDlg.ShowDialog();

            if (fbLoginDlg.GetShowDialogResult())
            {
                account.AccessToken = fbLoginDlg.GetAccessToken();

                string accountName = BelnoRa.App.Instance.AppProxy.GetFacebookAccountName(account.AccessToken);
                // If no account name can be read for the token, the method returns without
                // enabling OK, and the login button is enabled again so the login can be retried.
                if (string.IsNullOrEmpty(accountName))
                {   fbLogin.IsEnabled = true; return; }

                // Type and name are written only after the name lookup succeeds, so a failed
                // lookup leaves only the token in the proxy.
                account.SNSType = (int)SNSDef.SNSType.Facebook;
                account.AccountName = accountName;

                (this.Find("IDC_Ok", true) as Widget).IsEnabled = true;
                (this.Find("IDC_FacebookPw", true) as Widget).Focus();
            }
            else
            {
                string title = Engine.StringManager.GetString("IDS_SNSAccountDlg");
                string message = string.Empty;
                // Each listed error shows a matching message, and any other result shows none; on
                // every failure path the login button is then enabled and focused again.
                switch (fbLoginDlg.GetResult())
                {
                    case FacebookLoginDlg.LoginError.LOGINDLG_INTERNET_TIMED_OUT:
                        message = Engine.StringManager.GetString("IDS_SNS_ERROR_INTERNET_CONNECTION");                        
                        MessageBox.Show(Engine, message, title, MessageBox.ButtonStyle.OK, MessageBox.IconStyle.Exclamation, null, BelnoRa.App.Instance.FrameHandle);
                        break;
                    case FacebookLoginDlg.LoginError.LOGINDLG_NEET_TO_CONFIRM_EMAIL:
                        message = Engine.StringManager.GetString("IDS_FACEBOOK_CONFIRM_EMAIL");
                        MessageBox.Show(Engine, message, title, MessageBox.ButtonStyle.OK, MessageBox.IconStyle.Exclamation, null, BelnoRa.App.Instance.FrameHandle);
                        break;
                    case FacebookLoginDlg.LoginError.LOGINDLG_UNKNOWN_ERROR:
                        message = Engine.StringManager.GetString("IDS_FACEBOOK_ERROR_LOGIN_FAILURE");
                        MessageBox.Show(Engine, message, title, MessageBox.ButtonStyle.OK, MessageBox.IconStyle.Exclamation, null, BelnoRa.App.Instance.FrameHandle);                        
                        break;
                    default:
                        break;
                }

                fbLogin.IsEnabled = true;
                fbLogin.Focus();
            }
        }

        /// <summary>
        /// Reapplies the enabled state of the Netffice ID and password fields each time the check
        /// box is toggled.
        /// </summary>
        private void UseNetffice_Commanding(object sender, EventArgs e)
        {
            SetUseNetfficeControlEnable();
        }
        #endregion


        #region // Get methods
        /// <summary>
        /// Returns the filled proxy after OK and null after Cancel; in Normal mode its type,
        /// password and auto-login are set only once OnOK passes its checks.
        /// </summary>
        public BelnoRaAppModule.SNSAccountProxy GetAccount()
        {
            return account;
        }
        #endregion


        #region // private methods
        // Twitter 탭 / Facebook 탭 설정
        private void Init()
        {
            // The service preset must be applied before the panels are shown, because
            // ShowControlsBySNSType reads the selector's index.
            SetSNSType();
            if (dialogType == DialogType.TwitterRelogin)
            {
                // Relogin mode shows only the Twitter PIN controls and skips the Netffice setup,
                // since that group is collapsed.
                SetDialogForTwitterRelogin();
                SetControlsEnableForPin();
            }
            else
            {
                ShowControlsBySNSType();
                SetControlsEnableForPin();
                SetUseNetfficeControlEnable();
            }
        }

        /// <summary>
        /// With None, the selector keeps whatever index the layout gives it.
        /// </summary>
        private void SetSNSType()
        {
            if (snsType == SNSDef.SNSType.Twitter)
            {
                (this.Find("IDC_SNSService", true) as ISelectEditable).SelectedIndex = (int)Type.Twitter;
            }
            else if (snsType == SNSDef.SNSType.Facebook)
            {
                (this.Find("IDC_SNSService", true) as ISelectEditable).SelectedIndex = (int)Type.Facebook;
            }
        }

        /// <summary>
        /// Index 0 shows only the Twitter panel and 1 shows only the Facebook panel; any other
        /// index, such as -1 for no selection, leaves visibility as it was.
        /// </summary>
        private void ShowControlsBySNSType()
        {
            int SNSType = (this.Find("IDC_SNSService", true) as ISelectEditable).SelectedIndex;

            if (SNSType == (int)Type.Twitter)
            {
                Widget twitter = this.Find("IDC_Twitter", true) as Widget;
                twitter.Visibility = Talretec.Controls.AttrType.Visibility.Visible;
                Widget facebook = this.Find("IDC_Facebook", true) as Widget;
                facebook.Visibility = Talretec.Controls.AttrType.Visibility.Collapsed;
            }
            else if (SNSType == (int)Type.Facebook)
            {
                Widget twitter = this.Find("IDC_Twitter", true) as Widget;
                twitter.Visibility = Talretec.Controls.AttrType.Visibility.Collapsed;
                Widget facebook = this.Find("IDC_Facebook", true) as Widget;
                facebook.Visibility = Talretec.Controls.AttrType.Visibility.Visible;
            }
        }

        /// <summary>
        /// The guards make this do nothing unless the dialog is in TwitterRelogin mode and was
        /// opened for Twitter. In that case the caption changes and the selector group, the
        /// Facebook panel, the Netffice group and the Twitter password and auto-login controls are
        /// collapsed.
        /// </summary>
        private void SetDialogForTwitterRelogin()
        {
            if (dialogType != DialogType.TwitterRelogin)
            {   return;  }

            if (snsType != SNSDef.SNSType.Twitter)
            {    return;    }

            Caption = BelnoRa.App.Instance.StringManager.GetString("IDS_TWITTER_TITLE_RELOGIN");

            (this.Find("IDC_Twitter", true) as Widget).Visibility = Talretec.Controls.AttrType.Visibility.Visible;

            string[] collapseWidgets = new string[] {   "IDC_SNSServiceGroup", 
                                                        "IDC_Facebook", 
                                                        "IDC_NetfficeAccountInfo", 
                                                        "IDC_TwitterPwLabel",
                                                        "IDC_TwitterPw",
                                                        "IDC_TwitterPwConfirmLabel",
                                                        "IDC_TwitterPwConfirm",
                                                        "IDC_TwitterAutoLogin"
                                                    };
            for (int collapseWIdx = 0; collapseWIdx < collapseWidgets.Length; collapseWIdx++)
            {
                (this.Find(collapseWidgets[collapseWIdx], true) as Widget).Visibility = Talretec.Controls.AttrType.Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Starting state of the PIN sequence, with only Get PIN enabled; GetPin_Commanding then
        /// enables the PIN field, and PinNumber_TextChanged enables the Register button.
        /// </summary>
        private void SetControlsEnableForPin()
        {
            (this.Find("IDC_GetPin", true) as Widget).IsEnabled = true;
            (this.Find("IDC_PinNumber", true) as Widget).IsEnabled = false;
            (this.Find("IDC_TwitterRegister", true) as Widget).IsEnabled = false;
        }

        /// <summary>
        /// Checked means Netffice is not used, so its fields are disabled; unchecked or null
        /// (indeterminate) enables them.
        /// </summary>
        private void SetUseNetfficeControlEnable()
        {
            bool? netfficeIsChecked = (this.Find("IDC_NetfficeDoNotUse", true) as ICheckable).IsChecked;
            if (netfficeIsChecked == true)
            {
                (this.Find("IDC_NetfficeUserID", true) as Widget).IsEnabled = false;
                (this.Find("IDC_NetfficeUserPW", true) as Widget).IsEnabled = false;
            }
            else
            {
                (this.Find("IDC_NetfficeUserID", true) as Widget).IsEnabled = true;
                (this.Find("IDC_NetfficeUserPW", true) as Widget).IsEnabled = true;
            }
        }

        /// <summary>
        /// Shows the connection error itself before returning false, so callers only need to
        /// return.
        /// </summary>
        private bool CheckInternetConnection(string url)
        {
            if (!IsConnectedToInternet(url))
            {
                string title = Engine.StringManager.GetString("IDS_SNSAccountDlg");
                string message = Engine.StringManager.GetString("IDS_SNS_ERROR_INTERNET_CONNECTION");
                MessageBox.Show(Engine, message, title, MessageBox.ButtonStyle.OK, MessageBox.IconStyle.Exclamation, null, BelnoRa.App.Instance.FrameHandle);
                return false;
            }
            else
            {   return true;    }
        }

        private bool IsConnectedToInternet(string url)
        {
            return InternetCheckConnection(url, 1, 0);
        }
        #endregion


        #region // Get methods by controls
        /// <summary>
        /// For example, index 1 returns (int)SNSDef.SNSType.Facebook, and any index other than 0 or
        /// 1 returns None.
        /// </summary>
        private int GetAccountType()
        {
            int selectedIndex = (this.Find("IDC_SNSService", true) as ISelectEditable).SelectedIndex;
            if (selectedIndex == (int)Type.Twitter)
            {   return (int)SNSDef.SNSType.Twitter;   }
            else if (selectedIndex == (int)Type.Facebook)
            {   return (int)SNSDef.SNSType.Facebook;   }
            else
            {   return (int)SNSDef.SNSType.None;    }
        }

        /// <summary>
        /// No selection gives an empty string, which OnOK then passes on to CheckPasswordAvailable.
        /// </summary>
        private string GetPassword()
        {
            int selectedIndex = (this.Find("IDC_SNSService", true) as ISelectEditable).SelectedIndex;
            if (selectedIndex == (int)Type.Twitter)
            {   return (this.Find("IDC_TwitterPw", true) as ITextable).Text;  }
            else if (selectedIndex == (int)Type.Facebook)
            {   return (this.Find("IDC_FacebookPw", true) as ITextable).Text;  }
            else
            {   return string.Empty;    }                
        }

        /// <summary>
        /// Mirrors GetPassword for the confirmation fields, so OnOK compares two fields from the
        /// same panel.
        /// </summary>
        private string GetPasswordConfirm()
        {
            int selectedIndex = (this.Find("IDC_SNSService", true) as ISelectEditable).SelectedIndex;
            if (selectedIndex == (int)Type.Twitter)
            {   return (this.Find("IDC_TwitterPwConfirm", true) as ITextable).Text; }
            else if (selectedIndex == (int)Type.Facebook)
            {   return (this.Find("IDC_FacebookPwConfirm", true) as ITextable).Text; }
            else
            {   return string.Empty;    }
        }

        /// <summary>
        /// Only a definite check counts: a null IsChecked returns false, and so does an index other
        /// than 0 or 1.
        /// </summary>
        private bool IsAutoLogin()
        {
            int selectedIndex = (this.Find("IDC_SNSService", true) as ISelectEditable).SelectedIndex;
            if (selectedIndex == (int)Type.Twitter)
            {   
                bool? isChecked = (this.Find("IDC_TwitterAutoLogin", true) as ICheckable).IsChecked;
                return isChecked == true;
            }
            else if (selectedIndex == (int)Type.Facebook)
            {
                bool? isChecked = (this.Find("IDC_FacebookAutoLogin", true) as ICheckable).IsChecked;
                return isChecked == true;
            }
            else
            {   return false;  }
        }
        #endregion
    }
}
