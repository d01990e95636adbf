/*
 * Shows a modal Windows Forms open-file dialog over a window known only by its native handle, and
 * returns the chosen path. Callers use the Instance, which is created on first use, and call
 * OnPopupDialog; the dialog type picks the file filter.
 */
namespace BelnoRa.SNSUICommon
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// The open-file dialogs of the upload dialog, owned by the calling window.
    /// </summary>
    public class SNSFileDialogManager
    {
        public enum SNSFileDialogType
        {
            Picture = 0,
            Document = 1,
        }

        public struct SNSFileDialogInfo
        {
            public string FilePath;
        }

        private static SNSFileDialogManager s_Instance = null;

        public static SNSFileDialogManager Instance
        {
            get
            {
                if (s_Instance == null)
                    s_Instance = new SNSFileDialogManager();

                return s_Instance;
            }
        }

        /// <summary>
        /// Returns false, with an empty path, when the user cancels.
        /// </summary>
        public bool OnPopupDialog(SNSFileDialogType type, IntPtr owner, out SNSFileDialogInfo info)
        {
            info = new SNSFileDialogInfo { FilePath = string.Empty };

            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                // Picture limits the list to five image extensions. Document, or any other value,
                // lists every file.
                dialog.Filter = type == SNSFileDialogType.Picture
                    ? "Pictures (*.jpg;*.jpeg;*.png;*.gif;*.bmp)|*.jpg;*.jpeg;*.png;*.gif;*.bmp"
                    : "Documents (*.*)|*.*";

                // The raw handle is wrapped in a NativeWindow so that ShowDialog has an owner to
                // stay modal to.
                NativeWindow ownerWindow = new NativeWindow();
                ownerWindow.AssignHandle(owner);
                try
                {
                    if (dialog.ShowDialog(ownerWindow) != DialogResult.OK)
                        return false;
                }
                finally
                {
                    // This detaches the wrapper without destroying the host window, and it runs
                    // even when ShowDialog throws.
                    ownerWindow.ReleaseHandle();
                }

                info.FilePath = dialog.FileName;
                return true;
            }
        }
    }
}
