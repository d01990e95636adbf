/*
 * Holds small shared helpers and two message length limits. The helpers map the host application
 * or the network type to a name or to a localized string. They also check a password against its
 * confirmation, showing a warning when the check fails, and tell whether a line break is needed
 * before text is appended. Each of the three mappings gives an empty string for a value it does
 * not list.
 */
namespace BelnoRa.Util
{
    using System;
    using BelnoRa.Define;
    using Talretec.Controls;
    using Talretec.Controls.Manager;

    public static class SNSUtil
    {
        public const int TwitterMsgLengthLimit = 140;
        public const int FacebookMsgLengthLimit = 63206;

        /// <summary>
        /// The host application's name, under which its help and theme are kept.
        /// </summary>
        public static string GetAppName(AppType appType)
        {
            switch (appType)
            {
                case AppType.AppWordProcessor:
                    return "wordprocessor";
                case AppType.AppSpreadsheet:
                    return "spreadsheet";
                case AppType.AppPresentation:
                    return "presentation";
                default:
                    return string.Empty;
            }
        }

        public static string GetSNSTypeString(StringManager stringManager, SNSDef.SNSType snsType)
        {
            switch (snsType)
            {
                case SNSDef.SNSType.Twitter:
                    return stringManager.GetString("IDS_Twitter");
                case SNSDef.SNSType.Facebook:
                    return stringManager.GetString("IDS_Facebook");
                default:
                    return string.Empty;
            }
        }

        public static string GetUploadDialogTitle(StringManager stringManager, SNSDef.SNSType snsType)
        {
            switch (snsType)
            {
                case SNSDef.SNSType.Twitter:
                    return stringManager.GetString("IDS_UploadTwitterDlg");
                case SNSDef.SNSType.Facebook:
                    return stringManager.GetString("IDS_UploadFacebookDlg");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// An empty password, or one that differs from its confirmation, is refused with a message.
        /// </summary>
        public static bool CheckPasswordAvailable(Engine engine, string caption, string password, string passwordConfirm, IntPtr owner)
        {
            string message = null;
            // The empty check comes first. So an empty password with an equally empty confirmation
            // gets the empty-password message, never a pass.
            if (string.IsNullOrEmpty(password))
                message = engine.StringManager.GetString("IDS_SNS_ERROR_EMPTY_PASSWORD");
            else if (password != passwordConfirm)
                message = engine.StringManager.GetString("IDS_SNS_ERROR_PASSWORD_NOT_MATCH");

            // Null here means both checks passed and no warning is needed.
            if (message == null)
                return true;

            // The warning is shown here before false is returned, so callers need not report the
            // failure themselves.
            MessageBox.Show(engine, message, caption, MessageBox.ButtonStyle.OK, MessageBox.IconStyle.Exclamation, null, owner);
            return false;
        }

        /// <summary>
        /// True when text is added after a text that does not already end with a line break.
        /// </summary>
        public static bool NeedToInsertEndLine(string text)
        {
            // A trailing \n or a lone trailing \r both count as a line end, so "abc\r\n" gives
            // false and "abc" gives true. Null or empty text also gives false, so nothing is
            // inserted before the first addition.
            return !string.IsNullOrEmpty(text) && !text.EndsWith("\n") && !text.EndsWith("\r");
        }
    }
}
