/*
 * Configures the upload dialog for Facebook: it sets the Facebook title and message length limit,
 * points help at the Facebook upload topic and hides the link-shortening button.
 */
namespace BelnoRa.Dlg
{
    using Talretec.Controls;
    using Talretec.Controls.Widgets;
    using BelnoRa.Define;
    using BelnoRa.Util;
    using App = BelnoRa.App;

    public class UploadToFacebookDlg : UploadSNSDlg
    {
        public UploadToFacebookDlg(Engine engine, CommandParameter commandData, BelnoRaAppModule.SNSAccountProxy account)
            : base(engine, commandData, account)
        {
            // One title serves both as the window caption and as the caption of the
            // too-long-message box in OnOK.
            Caption = dialogTitle = SNSUtil.GetUploadDialogTitle(App.Instance.StringManager, SNSDef.SNSType.Facebook);

            MessageMaxLength = SNSUtil.FacebookMsgLengthLimit;
        }

        protected override void OnInitDialog()
        {
            base.OnInitDialog();

            Help = "/tools/facebook/facebook(up).htm";

            //Facebook에는 메세지를 줄이지 않고 올리므로 해당 버튼은 숨긴다.
            Button changeUrlButton = Find("IDC_ChangeUrl", true) as Button;
            if (changeUrlButton != null)
            {
                changeUrlButton.Visibility = AttrType.Visibility.Hidden;
            }
        }
    }
}
