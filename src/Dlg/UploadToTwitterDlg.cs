    /*
     * Configures the upload dialog for Twitter with its title and message length limit, and wires
     * the link-shortening button so the user can shorten links already in the message.
     */
    using Talretec.Controls;
    using Talretec.Controls.Widgets;
    using BelnoRa.Define;
    using BelnoRa.Util;
    using App = BelnoRa.App;

namespace BelnoRa.Dlg
{
    public class UploadToTwitterDlg : UploadSNSDlg
    {
        public UploadToTwitterDlg(Engine engine, CommandParameter commandData, BelnoRaAppModule.SNSAccountProxy account)
            : base(engine, commandData, account)
        {
            Caption = dialogTitle = SNSUtil.GetUploadDialogTitle(App.Instance.StringManager, SNSDef.SNSType.Twitter);

            // OnOK compares the message length against this value; being this type also makes
            // InsertDoc_Commanding shorten uploaded document links.
            MessageMaxLength = SNSUtil.TwitterMsgLengthLimit;
        }

        protected override void OnInitDialog()
        {
            base.OnInitDialog();
            //Twitter는 URL을 줄이는 기능을 제공해야 하므로 Commanding을 등록한다.
            Button changeUrlButton = Find("IDC_ChangeUrl", true) as Button;
            if (changeUrlButton != null)
            {
                changeUrlButton.Commanding += new System.EventHandler(ChangeUrl_Commanding);
            }
        }

        private void ChangeUrl_Commanding(object sender, System.EventArgs e)
        {
            string message = (Find("IDC_Message", true) as ITextable).Text;
            if (!string.IsNullOrEmpty(message))
            {
                (Find("IDC_Message", true) as ITextable).Text = App.Instance.AppProxy.GetMessageWithShortUrl(message, (int)SNSDef.SNSType.Twitter);
            }
            // Empty text is left alone; the counter is refreshed either way, since shortening
            // changes the message length.
            UpdateMessageCount();
        }
    }
}
