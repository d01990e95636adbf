/*
 * Shows a password prompt for a Twitter or Facebook upload, built from an XML layout. The
 * constructor makes the application frame the dialog's owner and disables input to that frame. On
 * init, the OK button starts disabled and is enabled only while the password box holds text. Help
 * path, caption and, for Korean, the description are chosen by the SNS type. Callers read the
 * entered text through GetPassword.
 */
using System;
using System.Text;
using System.Windows.Interop;
using System.Windows.Controls;
using Talretec.Controls;
using Talretec.Controls.Views;
using Talretec.Controls.Widgets;
using Talretec.Frame;
using BelnoRa.Util;
using BelnoRa.Define;
using BelnoRa.Core;
using System.Runtime.InteropServices;
namespace BelnoRa.Dlg
{
    public class SNSAccountPasswordDlg : Talretec.Controls.Views.Dialog
    {
        /// <summary>
        /// Chooses the help page, caption and description wording in SetDescription.
        /// </summary>
        BelnoRa.Define.SNSDef.SNSType SNSType;

        [DllImport("User32.dll")]
        static extern bool EnableWindow(IntPtr hwnd, bool bEnable );

        public SNSAccountPasswordDlg(Talretec.Controls.Engine engine, BelnoRa.Define.SNSDef.SNSType SNSType)
            : base(engine, "common_sns_account_password_dlg.xml")
        {
            this.SNSType = SNSType;

            // Setting the native owner keeps the dialog tied to the application frame window.
            WindowInteropHelper wih = new WindowInteropHelper(this.GetNativeImpl() as System.Windows.Window);
            wih.Owner = BelnoRa.App.Instance.FrameHandle;

            // Disabling the frame through Win32 blocks input to it while this dialog is open.
            EnableWindow(BelnoRa.App.Instance.FrameHandle, false);
        }

        protected override void OnInitDialog()
        {
            base.OnInitDialog();

            Password password = Find("IDC_Password", true) as Password;
            if (password != null)
            {
                password.Commanding += new EventHandler(password_Commanding);
            }

            // OK stays disabled until password_Commanding sees at least one character.
            DialogButton btnOk = Find("IDC_Ok", true) as DialogButton;
            if (btnOk != null)
            {
                (Find("IDC_Ok", true) as Widget).IsEnabled = false;
            }

            SetDescription();
        }

        protected override void OnHelp()
        {
            // When the DisableDialogHelp option is set, the help request is ignored.
            if (Engine.Framework.IsOption("DisableDialogHelp") == false)
            {
                HelpUtil.DoDlgHelp(Engine, Help, BelnoRa.Util.SNSUtil.GetAppName(BelnoRa.App.Instance.ParentAppType), null);
            }
        }

        void password_Commanding(object sender, EventArgs e)
        {
            // An empty box, length 0, turns OK off; any typed character turns it back on.
            if ((sender as ITextable).Text.Length > 0)
            {
                (Find("IDC_Ok", true) as Widget).IsEnabled = true;
            }
            else
                (Find("IDC_Ok", true) as Widget).IsEnabled = false;
        }

        public string GetPassword()
        {
            return (Find("IDC_Password", true) as ITextable).Text;
        }

        private void SetDescription()
        {
            // The layout's description is read first because it serves as the format template.
            string str = (Find("IDC_PasswordDesc", true) as ITextable).Text;

            // SNS types other than Twitter and Facebook keep the layout's help, caption and
            // description.
            if (SNSType == SNSDef.SNSType.Twitter)
            {
                this.Help = "/tools/twitter/twitter(up).htm";

                this.Caption = this.Engine.StringManager.GetString("IDS_UploadTwitterDlg", false);

                // Only the Korean locale fills the template with the SNS type name; other locales
                // keep the text as loaded.
                if (Engine.PathManager.IsKoKR())
                {
                    (Find("IDC_PasswordDesc", true) as ITextable).Text = string.Format(StringFormatConverter.ToCSharpFormat(str), SNSUtil.GetSNSTypeString(Engine.StringManager, SNSType));                
                }
            }
            else if (SNSType == SNSDef.SNSType.Facebook)
            {
                this.Help = "/tools/facebook/facebook(up).htm";

                this.Caption = this.Engine.StringManager.GetString("IDS_UploadFacebookDlg", false);

                if (Engine.PathManager.IsKoKR())
                {
                    (Find("IDC_PasswordDesc", true) as ITextable).Text = string.Format(StringFormatConverter.ToCSharpFormat(str), SNSUtil.GetSNSTypeString(Engine.StringManager, SNSType));            
                }
            }
        }
    }
}
