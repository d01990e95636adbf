/*
 * Runs one tweet: it shows the Twitter upload dialog and, if the user accepts, posts the message
 * with or without a picture using the account's token key and secret. A successful post offers to
 * open the Twitter page. An authentication failure offers a new login through the account dialog,
 * copies the new tokens into the existing account object and retries once. A duplicate message or
 * any other result shows its own error box.
 */
namespace BelnoRa
{
    using Talretec.Controls;
    using BelnoRa.Dlg;
    using BelnoRa.Define;
    using BelnoRa.Util;
    using BelnoRaAppModule;

    public class Twitter
    {
        CommandParameter commandParameter;
        SNSAccountProxy account;

        public Twitter(CommandParameter commandParameter, SNSAccountProxy account)
        {
            this.commandParameter = commandParameter;
            this.account = account;
        }
        public SNSAccountProxy GetAccount()
        {
            return account;
        }

        public void TwitterTweet()
        {
            // The dialog's message and picture path are read only when it was accepted; it is
            // disposed either way.
            UploadToTwitterDlg dlg = new UploadToTwitterDlg(App.Instance.ControlEngine, commandParameter, account);
            if (dlg.ShowDialog() == true)
            {
                Tweet(dlg.GetMessage(), dlg.GetImagePath());
            }

            dlg.Dispose();
            dlg = null;
        }

        private void Tweet(string message, string imagePath)
        {
            SNSDef.TwitterResult uploadResult = Upload(message, imagePath);
            string caption = SNSUtil.GetUploadDialogTitle(App.Instance.StringManager, SNSDef.SNSType.Twitter);
            string msgString = string.Empty;

            switch (uploadResult)
            {
                case SNSDef.TwitterResult.TWITTER_OK:
                    ConnectToTwitter();
                    break;
                case SNSDef.TwitterResult.TWITTER_AUTHENTICATION_FAIL:
                    msgString = App.Instance.StringManager.GetString("IDS_TWITTER_ERROR_APP_DENIED");
                    // Cancel, not OK, starts the new login; OK just closes the box and nothing is
                    // retried.
                    if (MessageBox.Show(App.Instance.ControlEngine, msgString, caption, MessageBox.ButtonStyle.ButtonOkCancel, MessageBox.IconStyle.IconInformation, null, App.Instance.FrameHandle) == MessageBox.Result.Cancel)
                    {
                        SNSAccountAddDlg dlg = new SNSAccountAddDlg(App.Instance.ControlEngine, SNSDef.SNSType.Twitter, SNSAccountAddDlg.DialogType.TwitterRelogin);
                        if (dlg.ShowDialog() == true)
                        {
                            SNSAccountProxy newAccount = dlg.GetAccount();

                            // Only the PIN and token fields are copied, into the same account
                            // object the caller passed in, so GetAccount returns the refreshed
                            // tokens.
                            account.PinNumber = newAccount.PinNumber;
                            account.TokenKey = newAccount.TokenKey;
                            account.TokenSecret = newAccount.TokenSecret;

                           
                            // Single retry: any result other than OK here, even another
                            // authentication failure or a duplicate, gets the generic failure
                            // message.
                            uploadResult = Upload(message, imagePath);
                            if (uploadResult == SNSDef.TwitterResult.TWITTER_OK)
                            {
                                ConnectToTwitter();
                            }
                            else
                            {
                                msgString = App.Instance.StringManager.GetString("IDS_TWITTER_ERROR_UPLOAD_FAILURE");
                                MessageBox.Show(App.Instance.ControlEngine, msgString, caption, MessageBox.ButtonStyle.ButtonOk, MessageBox.IconStyle.IconInformation, null, App.Instance.FrameHandle);
                            }
                        }
                    }
                    break;
                case SNSDef.TwitterResult.TWITTER_DUPLICATE_STATUS:
                    msgString = App.Instance.StringManager.GetString("IDS_TWITTER_ERROR_DUPLICATE_MESSAGE");
                    MessageBox.Show(App.Instance.ControlEngine, msgString, caption, MessageBox.ButtonStyle.ButtonOk, MessageBox.IconStyle.IconInformation, null, App.Instance.FrameHandle);
                    break;
                default:
                    msgString = App.Instance.StringManager.GetString("IDS_TWITTER_ERROR_UPLOAD_FAILURE");
                    MessageBox.Show(App.Instance.ControlEngine, msgString, caption, MessageBox.ButtonStyle.ButtonOk, MessageBox.IconStyle.IconInformation, null, App.Instance.FrameHandle);
                    break;
            }
        }

        private SNSDef.TwitterResult Upload(string message, string imagePath)
        {
            // The authentication-failure default is replaced by whichever call runs; the proxy's
            // integer result is cast straight to the enum, so a value with no named case reaches
            // the default branch in Tweet.
            SNSDef.TwitterResult result = SNSDef.TwitterResult.TWITTER_AUTHENTICATION_FAIL;

            if (string.IsNullOrEmpty(imagePath))
            {
                result = (SNSDef.TwitterResult)App.Instance.AppProxy.TwitterTweet(account.TokenKey, account.TokenSecret, message);
            }
            else
            {
                result = (SNSDef.TwitterResult)App.Instance.AppProxy.TwitterTweetWithImage(account.TokenKey, account.TokenSecret, message, imagePath);
            }

            return result;
        }
        private void ConnectToTwitter()
        {
            string caption = SNSUtil.GetUploadDialogTitle(App.Instance.StringManager, SNSDef.SNSType.Twitter);
            string msgString = App.Instance.StringManager.GetString("IDS_TWITTER_COMPLETE");

            // Here OK opens the Twitter page; Cancel just closes the box.
            if (MessageBox.Show(App.Instance.ControlEngine, msgString, caption, MessageBox.ButtonStyle.ButtonOkCancel, MessageBox.IconStyle.IconInformation, null, App.Instance.FrameHandle) == MessageBox.Result.Ok)
            {
                App.Instance.AppProxy.TwitterOpenWebPage(account.TokenKey, account.TokenSecret);
            }
        }
    }
}
