/*
 * Provides the upload dialog that the Facebook and Twitter dialogs build on. It loads a common
 * layout, makes the application frame the owner of its window and disables that frame. It then
 * wires the message box and the picture, document-browse and document-insert buttons. Each message
 * edit refreshes the character counter and re-evaluates the OK button, and OnOK refuses a message
 * longer than MessageMaxLength, which each subclass constructor sets. Inserting a document uploads
 * the file last chosen with the browse button and appends the returned link to the message,
 * shortening it first in the Twitter dialog. After acceptance, callers read the account and
 * picture path back through the getters.
 */
namespace BelnoRa.Dlg
{
    using Talretec.Controls;
    using Talretec.Controls.Views;
    using Talretec.Controls.Widgets;
    using BelnoRa;
    using BelnoRa.Define;
    using BelnoRa.SNSUICommon;
    using BelnoRa.Util;
    using BelnoRaAppModule;
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using App = BelnoRa.App;
    using Button = Talretec.Controls.Widgets.Button;
    using MessageBox = Talretec.Controls.MessageBox;

    public partial class UploadSNSDlg : Dialog
    {
        /// <summary>
        /// Message의 최대길이를 Upload SNS Dialog에서 각각 상속받아 정의한다.
        /// </summary>
        protected int MessageMaxLength = 0;
        /// <summary>
        /// Set by each subclass constructor; OnOK uses it as the caption of the too-long-message
        /// box.
        /// </summary>
        protected string dialogTitle;
        private CommandParameter commandData;
        private SNSAccountProxy account;
        /// <summary>
        /// Format text read once from the string resources in the constructor.
        /// </summary>
        private string MessageCountFormat;
        /// <summary>
        /// Path of the picture to attach; OnInitDialog resets it to empty, and an empty value makes
        /// the picture button offer insertion instead of cancellation.
        /// </summary>
        private string pictureFilePath;
        /// <summary>
        /// Most recent file picked with the document browse button; InsertDoc_Commanding uploads
        /// this path regardless of what the file list currently shows.
        /// </summary>
        private string documentPath;
        /// <summary>
        /// Credentials typed into the account prompt, cached so later insert clicks in the same
        /// dialog reuse them instead of prompting again; consulted only when the account has
        /// neither an ID nor a password stored.
        /// </summary>
        private string tempNetfficeId = string.Empty;
        private string tempNetfficePw = string.Empty;
        private NetfficeAccountInfoDlg netfficeAccountInfoDlg;

        /// <summary>
        /// Win32 EnableWindow, used in the constructor to stop the application frame accepting
        /// mouse and keyboard input.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "EnableWindow")]
        private static extern bool EnableWindow(IntPtr hwnd, bool bEnable);

        public UploadSNSDlg(Engine engine, CommandParameter commandData, SNSAccountProxy account) : base(engine, "common_sns_upload_dlg.xml")
        {
            this.commandData = commandData;
            this.account = account;

            this.MessageCountFormat = App.Instance.StringManager.GetString("IDS_MessageCount");

            // Making the frame handle the owner of the underlying WPF window keeps this dialog
            // above the frame and minimizes or closes it along with the frame.
            WindowInteropHelper helper = new WindowInteropHelper(GetNativeImpl() as Window);
            helper.Owner = App.Instance.FrameHandle;

            // With the frame disabled, clicks on it are ignored, so the dialog acts modally toward
            // a frame known only by its native handle.
            EnableWindow(App.Instance.FrameHandle, false);
        }

        
        protected override void OnInitDialog()
        {
            base.OnInitDialog();

            this.pictureFilePath = String.Empty;

            Edit message = Find("IDC_Message", true) as Edit;
            // Each control is looked up by ID and wired only if the layout contains it, so a
            // missing control is skipped without error.
            if (message != null)
            {
                message.TextChanged += new TextChangedEventHandler(Message_TextChanged);
            }

            Button insertPicture = Find("IDC_InsertPicture", true) as Button;
            if (insertPicture != null)
            {
                insertPicture.Commanding += new EventHandler(InsertPicture_Commanding);
            }

            Button docBrowser = Find("IDC_DocBrowser", true) as Button;
            if (docBrowser != null)
            {
                docBrowser.Commanding += new EventHandler(DocBrowser_Commanding);
            }

            Button insertDoc = Find("IDC_InsertDoc", true) as Button;
            if(insertDoc != null)
            {
                insertDoc.Commanding += new EventHandler(InsertDoc_Commanding);
            }

            DialogButton ok = Find("IDC_Ok", true) as DialogButton;
            if (ok != null)
            {
                // OK starts disabled; ChangeOkButtonState re-evaluates it after each text change
                // and each picture state change.
                ok.IsEnabled = false;
            }

            // Runs after the handlers above are attached; the explicit UpdateMessageCount
            // afterward refreshes the counter whether or not a text change event fired.
            SetValueByCommandParameter();
            UpdateMessageCount();
        }

        protected override void OnOK()
        {
            //Message Box의 길이를 검사
            int length = (Find("IDC_Message", true) as ITextable).Text.Length;
            // MessageMaxLength is 0 until a subclass constructor sets it, so with the base value
            // any non-empty message is refused. Length counts UTF-16 code units, so a character
            // outside the Basic Multilingual Plane counts as 2.
            if (length > MessageMaxLength)
            {
                // The limit is formatted into the resource text and shown under the subclass
                // title; returning here skips base.OnOK, so the base OK handling does not run and
                // the user can shorten the text.
                string message = String.Format(App.Instance.StringManager.GetString("IDS_SNS_ERROR_TOO_LONG_MESSAGE"), MessageMaxLength);
                string caption = dialogTitle;
                MessageBox.Show(Engine, message, caption, MessageBox.ButtonStyle.ButtonOk, MessageBox.IconStyle.IconInformation, null, App.Instance.FrameHandle);
                return;
            }

            base.OnOK();
        }

        protected override void OnHelp()
        {
            // Help is suppressed entirely when the framework option DisableDialogHelp is set;
            // otherwise the Help topic is opened for the parent application's name, which the
            // Facebook dialog sets in its OnInitDialog.
            if (Engine.Framework.IsOption("DisableDialogHelp") == false)
            {
                HelpUtil.DoDlgHelp(Engine, Help, SNSUtil.GetAppName(App.Instance.ParentAppType));
            }
        }
        
        private void Message_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Counter first, then OK state, on every change of the message text.
            UpdateMessageCount();
            
            ChangeOkButtonState();
        }

        private void DocBrowser_Commanding(object sender, EventArgs e)
        {
            SNSFileDialogManager.SNSFileDialogInfo info;
            // GetHandle supplies the owner window for the file picker; on cancel nothing changes
            // and the previous documentPath is kept.
            if (SNSFileDialogManager.Instance.OnPopupDialog(SNSFileDialogManager.SNSFileDialogType.Document, GetHandle(), out info))
            {
                documentPath = info.FilePath;

                Combo list = Find("IDC_FileList", true) as Combo;
                // Each successful browse inserts a new entry at the top and selects it, so earlier
                // picks stay in the list below it.
                list.InsertItem(0, new Data(documentPath));
                list.SelectedIndex = 0;
            }
        }
        private void InsertDoc_Commanding(object sender, EventArgs e)
        {
            string netfficeId = account.NetfficeId;
            string netfficePw = account.NetfficePw;

            // Credential fallback runs in this order: stored account values, then values cached
            // from an earlier prompt, then a new prompt. Only both ID and password being empty
            // triggers it; if just one is empty, the account values are used as they are.
            if(netfficeId.Length == 0 && netfficePw.Length == 0)
            {
                netfficeId = tempNetfficeId;
                netfficePw = tempNetfficePw;

                if(netfficeId.Length == 0 && netfficePw.Length == 0)
                {
                    netfficeAccountInfoDlg = new NetfficeAccountInfoDlg(Engine);
                    // Accepting caches the entered credentials in the temp fields for later
                    // clicks; cancelling disposes the prompt and returns without uploading or
                    // touching the message.
                    if (netfficeAccountInfoDlg.ShowDialog() == true)
                    {
                        netfficeId = tempNetfficeId = netfficeAccountInfoDlg.GetId();
                        netfficePw = tempNetfficePw = netfficeAccountInfoDlg.GetPassword();

                        netfficeAccountInfoDlg.Dispose();
                        netfficeAccountInfoDlg = null;
                    }
                    else
                    {
                        netfficeAccountInfoDlg.Dispose();
                        netfficeAccountInfoDlg = null;
                        return;
                    }
                }
            }

            String url = App.Instance.AppProxy.GetNetfficeUploadedDocumentUrl(netfficeId, netfficePw, documentPath);
            // A null or empty link leaves the message unchanged.
            if (String.IsNullOrEmpty(url))
            {
                return;
            }

            //Twitter는 메세지가 최대 140자이므로 url이 너무 길어질 수 있다.
            if (this is UploadToTwitterDlg)
            {
                // Only the Twitter dialog passes the link through the shortener; other dialogs
                // append the full link.
                url = App.Instance.AppProxy.GetShortUrl(url);
            }

            // The existing text is kept and the link appended, with a line break first only when
            // SNSUtil.NeedToInsertEndLine says the current text needs one.
            System.Text.StringBuilder messageBuilder = new System.Text.StringBuilder((Find("IDC_Message", true) as ITextable).Text);
            if(SNSUtil.NeedToInsertEndLine(messageBuilder.ToString()))
            {
                messageBuilder.AppendLine();
            }
            messageBuilder.Append(url);

            (Find("IDC_Message", true) as ITextable).Text = messageBuilder.ToString();
            return;
        }

        public SNSAccountProxy GetAccount()
        {
            // Returns the account field, which the constructor sets from its argument.
            return account;
        }

        public String GetImagePath()
        {
            // Empty rather than null when no picture is chosen, since OnInitDialog resets it to
            // String.Empty; the upload classes test it with IsNullOrEmpty.
            return pictureFilePath;
        }
        /// <summary>
        /// 사진 삽입 버튼의 내용을 "사진 삽입" 혹은 "사진 삽입 취소" 등 현 상태에 맞게 변경한다.
        /// </summary>
        private void ChangeInsertPictureButtonState()
        {
            Button pictureButton = Find("IDC_InsertPicture", true) as Button;

            if (String.IsNullOrEmpty(pictureFilePath))
            {
                pictureButton.Caption = Engine.StringManager.GetString("IDS_SNSInsertPicture");
            }
            else
            {
                pictureButton.Caption = Engine.StringManager.GetString("IDS_SNSInsertPictureCancel");
            }
            // The OK state is re-evaluated after each picture change, just as it is after each
            // text change.
            ChangeOkButtonState();
        }
    }
}
