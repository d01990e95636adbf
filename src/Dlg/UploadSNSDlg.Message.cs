namespace BelnoRa.Dlg
{
    using Talretec.Controls.Widgets;
    using BelnoRa.SNSUICommon;
    using System;

    public partial class UploadSNSDlg
    {
        public string GetMessage()
        {
            return (Find("IDC_Message", true) as ITextable).Text;
        }

        /// <summary>
        /// Puts the host's message, picture and document into the dialog.
        /// </summary>
        private void SetValueByCommandParameter()
        {
            if (!String.IsNullOrEmpty(commandData.Message))
            {
                (Find("IDC_Message", true) as ITextable).Text = commandData.Message;
            }

            if (!String.IsNullOrEmpty(commandData.Image))
            {
                pictureFilePath = commandData.Image;
            }

            if (!String.IsNullOrEmpty(commandData.Document))
            {
                documentPath = commandData.Document;

                Combo list = Find("IDC_FileList", true) as Combo;
                list.InsertItem(0, new Data(documentPath));
                list.SelectedIndex = 0;
            }

            ChangeInsertPictureButtonState();
        }

        /// <summary>
        /// Shows the message's length against the limit, for example "12/140".
        /// </summary>
        protected void UpdateMessageCount()
        {
            int length = (Find("IDC_Message", true) as ITextable).Text.Length;
            (Find("IDC_MessageCount", true) as ITextable).Text = String.Format(MessageCountFormat, length, MessageMaxLength);
        }

        /// <summary>
        /// There is something to post when there is a message or a picture.
        /// </summary>
        private void ChangeOkButtonState()
        {
            bool hasMessage = (Find("IDC_Message", true) as ITextable).Text.Length > 0;
            (Find("IDC_Ok", true) as Widget).IsEnabled = hasMessage || !String.IsNullOrEmpty(pictureFilePath);
        }

        /// <summary>
        /// Chooses a picture, or drops the one chosen.
        /// </summary>
        private void InsertPicture_Commanding(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(pictureFilePath))
            {
                SNSFileDialogManager.SNSFileDialogInfo info;
                if (SNSFileDialogManager.Instance.OnPopupDialog(SNSFileDialogManager.SNSFileDialogType.Picture, GetHandle(), out info))
                {
                    pictureFilePath = info.FilePath;
                }
            }
            else
            {
                pictureFilePath = String.Empty;
            }

            ChangeInsertPictureButtonState();
        }
    }
}
