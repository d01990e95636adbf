/*
 * Collects an ID and a password, enables OK only while both are non-empty, and accepts them only
 * if the app proxy's NetfficeAccountCheck succeeds. The constructor makes the parent frame the
 * owner and disables it; App.OnClosed re-enables it.
 */
using System;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Ink;
using System.Runtime.InteropServices;

using Talretec.Controls;
using Talretec.Controls.Widgets;
using Talretec.Controls.Manager;
using Talretec.Controls.Markup;
using Talretec.Controls.Views;

using BelnoRa;

using MessageBox = Talretec.Controls.MessageBox;

namespace BelnoRa.Dlg
{
	public class NetfficeAccountInfoDlg
            : Dialog
    {
        [DllImport("User32.dll")]
        private static extern bool EnableWindow(IntPtr hwnd, bool bEnable);

        public NetfficeAccountInfoDlg(Talretec.Controls.Engine engine)
            : base(engine, "common_netffice_account_info_dlg.xml")
        {
            WindowInteropHelper helper = new WindowInteropHelper(this.GetNativeImpl() as Window);
            helper.Owner = BelnoRa.App.Instance.FrameHandle;

            EnableWindow(App.Instance.FrameHandle, false);
        }

        /// <summary>
        /// OK starts disabled, and every ID edit or password command re-evaluates it; a control
        /// that is not found is simply not wired.
        /// </summary>
        protected override void OnInitDialog()
        {
            base.OnInitDialog();

            Talretec.Controls.Widgets.Edit idEdit = this.Find("IDC_NetfficeId", true) as Talretec.Controls.Widgets.Edit;
            if (idEdit != null)
            {
                idEdit.TextChanged += NetfficeId_TextChanged;
            }

            Talretec.Controls.Widgets.Password pwEdit = this.Find("IDC_NetfficePw", true) as Talretec.Controls.Widgets.Password;
            if (pwEdit != null)
            {
                pwEdit.Commanding += NetfficePw_Commanding;
            }

            Talretec.Controls.Widgets.DialogButton okButton = this.Find("IDC_Ok", true) as Talretec.Controls.Widgets.DialogButton;
            if (okButton != null)
            {
                okButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// A failed check shows an error and returns without calling base.OnOK, so the dialog stays
        /// open for another attempt.
        /// </summary>
        protected override void OnOK()
        {
            if (!BelnoRa.App.Instance.AppProxy.NetfficeAccountCheck(GetId(), GetPassword()))
            {
                string msg = App.Instance.StringManager.GetString("IDS_NETFFICE_ERROR_WRONG_ACCOUNT");
                string msgTitle = App.Instance.StringManager.GetString("IDS_NetfficeAccountInfoDlg");
                MessageBox.Show(this.Engine, msg, msgTitle,
                    MessageBox.ButtonStyle.OK, MessageBox.IconStyle.Information, null, BelnoRa.App.Instance.FrameHandle);
                return;
            }

            base.OnOK();
        }

        private void NetfficeId_TextChanged(object sender, TextChangedEventArgs e)
        {
            ChangeOkButtonState();
        }

        private void NetfficePw_Commanding(object sender, EventArgs e)
        {
            ChangeOkButtonState();
        }

        /// <summary>
        /// Returns an empty string when the control is missing or not ITextable, so the proxy check
        /// receives an empty ID.
        /// </summary>
        public string GetId()
        {
            if ((this.Find("IDC_NetfficeId", true) == null) || !(this.Find("IDC_NetfficeId", true) is Talretec.Controls.Widgets.ITextable))
                return string.Empty;

            return (this.Find("IDC_NetfficeId", true) as Talretec.Controls.Widgets.ITextable).Text;
        }

        /// <summary>
        /// Uses the same empty-string fallback as GetId for the password control.
        /// </summary>
        public string GetPassword()
        {
            if ((this.Find("IDC_NetfficePw", true) == null) || !(this.Find("IDC_NetfficePw", true) is Talretec.Controls.Widgets.ITextable))
                return string.Empty;

            return ((this.Find("IDC_NetfficePw", true) as Talretec.Controls.Widgets.ITextable).Text);
        }

        /// <summary>
        /// Enables OK only when both fields hold at least one character; for example, ID "a" with
        /// an empty password leaves it disabled.
        /// </summary>
        private void ChangeOkButtonState()
        {
            if (((this.Find("IDC_NetfficeId", true) as Talretec.Controls.Widgets.ITextable).Text.Length > 0) &&
                ((this.Find("IDC_NetfficePw", true) as Talretec.Controls.Widgets.ITextable).Text.Length > 0))
            {
                (this.Find("IDC_Ok", true) as Talretec.Controls.Widgets.Widget).IsEnabled = true;
            }
            else
            {
                (this.Find("IDC_Ok", true) as Talretec.Controls.Widgets.Widget).IsEnabled = false;
            }
        }
    }
}
