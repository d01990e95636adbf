/*
 * Runs one Facebook post. It shows the Facebook upload dialog and, if the user accepts, posts the
 * message with the account's access token, as a feed entry or, when a picture was chosen, as a
 * publish call with the picture. Each result code from the application proxy maps to a localized
 * message box. For the app-removed and password-changed codes, the user goes through the Facebook
 * login dialog, the new token is written into the shared account object and the post is retried.
 */
namespace BelnoRa
{
    using Talretec.Controls;
    using BelnoRa.Dlg;
    using BelnoRa.Define;
    using BelnoRa.Util;
    using BelnoRaAppModule;
    using System;
    using System.Collections.Generic;
    using System.Text;

    public class Facebook
    {
        CommandParameter commandParameter;
        SNSAccountProxy account;

        /// <summary>
        /// Hold what the accepted dialog returned; they start empty and Upload reads them,
        /// including on every retry after a new login.
        /// </summary>
        String message;
        String imagePath;

        public Facebook(CommandParameter commandParameter, SNSAccountProxy account)
        {
            this.commandParameter = commandParameter;
            this.account = account;

            message = String.Empty;
            imagePath = String.Empty;
        }
        public SNSAccountProxy GetAccount()
        {
            return account;
        }
        public void FacebookUpload()
        {
            UploadToFacebookDlg dlg = new UploadToFacebookDlg(App.Instance.ControlEngine, commandParameter, account);
            // Only an accepted dialog leads to an upload; the dialog is disposed after either
            // outcome.
            if (dlg.ShowDialog() == true)
            {
                message = dlg.GetMessage();
                imagePath = dlg.GetImagePath();

                // Takes back the account the dialog holds, so a later GetAccount call returns it.
                account = dlg.GetAccount();

                Upload();
            }
            dlg.Dispose();
            dlg = null;
        }
        private void Upload()
        {
            // The failure default is overwritten by whichever call runs; Key is the result code
            // and Value the server's text, which only the default branch shows.
            KeyValuePair<int, string> uploadResult = new KeyValuePair<int, string>(SNSEngineProxy.FacebookResultFailure, String.Empty);

            // Without a picture the message is posted as a plain feed entry; a picture path
            // selects the publish call that sends the file with the message.
            if (String.IsNullOrEmpty(imagePath))
            {
                uploadResult = App.Instance.AppProxy.FacebookFeed(account.AccessToken, message);
            }
            else
            {
                uploadResult = App.Instance.AppProxy.FacebookPublish(account.AccessToken, message, imagePath);
            }

            string caption = SNSUtil.GetUploadDialogTitle(App.Instance.StringManager, SNSDef.SNSType.Facebook);
            string resultMsg = String.Empty;

            switch (uploadResult.Key)
            {
                case SNSEngineProxy.FacebookResultOk:
                    resultMsg = App.Instance.StringManager.GetString("IDS_FACEBOOK_POST_COMPLETE");

                    // Here Cancel, not OK, opens the Facebook page for the token; OK just closes
                    // the box.
                    if ( MessageBox.Show(App.Instance.ControlEngine, resultMsg, caption, MessageBox.ButtonStyle.ButtonOkCancel, MessageBox.IconStyle.IconInformation, null, App.Instance.FrameHandle) == MessageBox.Result.Cancel)
                    {
                        App.Instance.AppProxy.FacebookConnectToHomepage(App.Instance.FrameHandle, account.AccessToken);
                    }

                    break;
                //App이 삭제되었습니다.
                case SNSEngineProxy.FacebookResultAppRemoved:
                    resultMsg = App.Instance.StringManager.GetString("IDS_FACEBOOK_ERROR_APP_DELETED");
                    MessageBox.Show(App.Instance.ControlEngine, resultMsg, caption, MessageBox.ButtonStyle.ButtonOk, MessageBox.IconStyle.IconInformation, null, App.Instance.FrameHandle);

                    // ReloginAndUpload calls Upload again, which can land here once more, so this
                    // repeats as long as these codes recur and the user keeps completing the login
                    // dialog.
                    ReloginAndUpload();

                    break;
                //비밀번호가 변경 되었습니다.
                case SNSEngineProxy.FacebookResultPasswordChanged:
                    resultMsg = App.Instance.StringManager.GetString("IDS_FACEBOOK_ERROR_PASSWORD_CHANGED");
                    MessageBox.Show(App.Instance.ControlEngine, resultMsg, caption, MessageBox.ButtonStyle.ButtonOk, MessageBox.IconStyle.IconInformation, null, App.Instance.FrameHandle);

                    ReloginAndUpload();

                    break;
                //서버에 저장된 세션 값과 일치 하지 않습니다.
                case SNSEngineProxy.FacebookResultSessionInvalid:
                    // Unlike the two cases above, a session mismatch only reports the error and
                    // offers no new login.
                    resultMsg = App.Instance.StringManager.GetString("IDS_FACEBOOK_ERROR_NOT_MATCH_STORED_SESSION");
                    MessageBox.Show(App.Instance.ControlEngine, resultMsg, caption, MessageBox.ButtonStyle.ButtonOk, MessageBox.IconStyle.IconInformation, null, App.Instance.FrameHandle);
                    break;
                //중복된 메세지로, 등록에 실패했습니다.
                case SNSEngineProxy.FacebookResultDuplicate:
                    resultMsg = App.Instance.StringManager.GetString("IDS_FACEBOOK_ERROR_DUPLICATE_MESSAGE");
                    MessageBox.Show(App.Instance.ControlEngine, resultMsg, caption, MessageBox.ButtonStyle.ButtonOk, MessageBox.IconStyle.IconInformation, null, App.Instance.FrameHandle);
                    break;
                //서버로부터의 요청이 제한되었습니다.(짧은 시간동안 포스팅을 여러번 하면 이런 에러가 발생 합니다.)
                case SNSEngineProxy.FacebookResultRequestLimit:
                    resultMsg = App.Instance.StringManager.GetString("IDS_FACEBOOK_ERROR_REQUEST_LIMIT_REACHED");
                    MessageBox.Show(App.Instance.ControlEngine, resultMsg, caption, MessageBox.ButtonStyle.ButtonOk, MessageBox.IconStyle.IconInformation, null, App.Instance.FrameHandle);
                    break;
                //파일이 올바르지 않습니다.
                case SNSEngineProxy.FacebookResultInvalidFile:
                    resultMsg = App.Instance.StringManager.GetString("IDS_SNS_ERROR_INVALID_FILE");
                    MessageBox.Show(App.Instance.ControlEngine, resultMsg, caption, MessageBox.ButtonStyle.ButtonOk, MessageBox.IconStyle.IconInformation, null, App.Instance.FrameHandle);
                    break;
                case SNSEngineProxy.FacebookResultNoConnection:
                    resultMsg = App.Instance.StringManager.GetString("IDS_SNS_ERROR_INTERNET_CONNECTION");
                    MessageBox.Show(App.Instance.ControlEngine, resultMsg, caption, MessageBox.ButtonStyle.ButtonOk, MessageBox.IconStyle.IconInformation, null, App.Instance.FrameHandle);
                    break;
                case SNSEngineProxy.FacebookResultHttpError:
                    resultMsg = App.Instance.StringManager.GetString("IDS_FACEBOOK_ERROR_HTTP_STATUS");
                    MessageBox.Show(App.Instance.ControlEngine, resultMsg, caption, MessageBox.ButtonStyle.ButtonOk, MessageBox.IconStyle.IconInformation, null, App.Instance.FrameHandle);
                    break;
                default:
                    // Any code not listed shows the generic failure text followed directly by
                    // uploadResult.Value, with no separator.
                    StringBuilder strBuilder = new StringBuilder(App.Instance.StringManager.GetString("IDS_FACEBOOK_POST_FAILURE"));
                    strBuilder.Append(uploadResult.Value);
                    MessageBox.Show(App.Instance.ControlEngine, strBuilder.ToString(), caption, MessageBox.ButtonStyle.ButtonOk, MessageBox.IconStyle.IconInformation, null, App.Instance.FrameHandle);
                    break;
            }
            return;
        }

        private void ReloginAndUpload()
        {
            // A new login supplies a fresh access token, written into the shared account object so
            // the caller sees it through GetAccount; cancelling ends the attempt without retrying.
            FacebookLoginDlg dlg = new FacebookLoginDlg(App.Instance.ControlEngine);
            if (dlg.ShowDialog() == true)
            {
                account.AccessToken = dlg.GetAccessToken();

                Upload();
            }
            dlg.Dispose();
            dlg = null;
        }
    }
}
