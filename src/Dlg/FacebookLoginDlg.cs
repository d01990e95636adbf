/*
 * Hosts an embedded web browser in a dialog for Facebook login and reports the outcome as an
 * access token, a LoginError and a success flag. Once the dialog has been measured, it reads
 * border and title-bar sizes from the skin, hooks the window procedure and starts the browser at
 * the login URL with the current locale appended. The browser reports progress through window
 * messages: after each finished load the current URL goes to the app proxy, which decides whether
 * the dialog closes as OK, closes as cancel or stays open, and a load error closes it as cancel.
 * Callers read GetAccessToken, GetResult and GetShowDialogResult after the dialog ends.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using TextBox = System.Windows.Controls.TextBox;
using CheckBox = Talretec.Controls.Widgets.CheckBox;

using Talretec.Controls;
using Talretec.Controls.Widgets;
using Talretec.Controls.Manager;
using Talretec.Controls.Markup;
using Talretec.Controls.Views;

using BelnoRa;
using BelnoRa.Define;
using BelnoRa.Util;

using TalretecOfficeModule;

namespace BelnoRa.Dlg
{
    public class FacebookLoginDlg
            : Dialog
    {
        #region Definitions

        /// <summary>
        /// Integer codes from the app proxy are cast directly to this enum, so these values line up
        /// with the codes it reports.
        /// </summary>
        public enum LoginError
        {
            LOGINDLG_CANCEL = 0,
            LOGINDLG_UNKNOWN_ERROR = 1,
            LOGINDLG_NEET_TO_CONFIRM_EMAIL = 2,
            LOGINDLG_INTERNET_TIMED_OUT = 3,
        }

        #endregion

        #region Private Variables

        private const int WM_KEYDOWN            = 0x0100;
        private const int VK_ESCAPE             = 27;

        private const int WM_APP_LOAD_END       = 1126;
        private const int WM_JSCALLCPP          = 1127;
        private const int WM_APP_LOAD_ERROR     = 1128;
        private const int WM_CONSOLELOG         = 1129;
        private const int WM_APP_BROWSER_CLOSED = 1130;

        /// <summary>
        /// Values of the close code returned by GetFacebookLoginResult; any other value keeps the
        /// dialog open.
        /// </summary>
        private const int RESULT_CANCEL         = 0;
        private const int RESULT_OK             = 1;

        private Talretec.Controls.Native.DialogImpl      dlgImpl;

        private string                              accessToken;
        private LoginError                          loginErrorType;

        private System.Windows.Thickness            dlgBorder;
        private double                              titleBarHeight;
        private double                              titleBarBorderSumH;
        private double                              dialogBorderSumW;
        private double                              dialogBorderSumH;

        /// <summary>
        /// Set only after the browser exists; OnSizeChanged and OnClosing check it so they never
        /// touch a browser that was not created.
        /// </summary>
        private bool                                dialogLoaded = false;
        /// <summary>
        /// Filled by GetFacebookLoginResult; OnBrowserClosed reads it to decide whether to reset
        /// the result to cancel.
        /// </summary>
        private bool                                isSucceedAccess = false;
        private bool                                showDialogResult = false;

        TalretecWebBrowserProxy                          browserProxy;

        #endregion

        #region Constructor

        /// <summary>
        /// Sets the parent frame as owner and initializes the browser utility before creating the
        /// proxy; the browser window itself is created later in OnDefaultMeasured, once the dialog
        /// has a size.
        /// </summary>
        public FacebookLoginDlg(Talretec.Controls.Engine engine)
            : base(engine, "common_sns_facebook_login_dlg.xml")
        {
            accessToken = string.Empty;
            loginErrorType = LoginError.LOGINDLG_CANCEL;

            WindowInteropHelper helper = new WindowInteropHelper(this.GetNativeImpl() as Window);
            helper.Owner = BelnoRa.App.Instance.FrameHandle;
            
            WebBrowserUtil.Init();
            browserProxy = new TalretecWebBrowserProxy();
        }
        
        #endregion
        
        #region Public Methods

        protected override void OnInitDialog()
        {
            base.OnInitDialog();
        }

        /// <summary>
        /// Runs once the default size is known, because GetWebViewSize needs ActualWidth,
        /// ActualHeight and the skin metrics. The hook is added before the browser is created, so
        /// messages from the first load reach WindowProc.
        /// </summary>
        protected override void OnDefaultMeasured()
        {
            dlgImpl = this.GetNativeImpl() as Talretec.Controls.Native.DialogImpl;
            dlgBorder = (System.Windows.Thickness)BelnoRa.App.Instance.ControlEngine.SkinManager.Dic["_Dialog.Thickness"];
            System.Windows.Thickness titleBarBorder = (System.Windows.Thickness)BelnoRa.App.Instance.ControlEngine.SkinManager.Dic["_Dialog.TitleBar.Thickness"];
            titleBarHeight = (Double)BelnoRa.App.Instance.ControlEngine.SkinManager.Dic["_Dialog.TitleBar.Height"];
            titleBarBorderSumH = titleBarBorder.Top + titleBarBorder.Bottom;
            dialogBorderSumW = dlgBorder.Left + dlgBorder.Right;
            dialogBorderSumH = dlgBorder.Top + dlgBorder.Bottom;

            // Appending with '&' relies on LoginUrl already carrying a query string.
            StringBuilder urlString = new StringBuilder(FacebookDef.LoginUrl);
            urlString.Append("&locale=");
            urlString.Append(GetLocaleString());

            HwndSource.FromHwnd(this.GetHandle()).AddHook(WindowProc);

            browserProxy.CreateBrowser(this.GetHandle(), GetWebViewSize(), urlString.ToString());
            browserProxy.SetHandleEscapeKey(true);

            dialogLoaded = true;
        }

        protected override void OnSizeChanged()
        {
            if (dialogLoaded)
            {
                browserProxy.ResizeBrowser(GetWebViewSize());
            }
        }

        /// <summary>
        /// Destroys and disposes the browser, then nulls the proxy so a second close does nothing.
        /// </summary>
        protected override void OnClosing()
        {
            if ((browserProxy != null) && dialogLoaded)
            {
                browserProxy.DestroyBrowser();
                browserProxy.Dispose();
                browserProxy = null;
            }
        }

        protected override void OnClosed()
        {
            base.OnClosed();
        }

        public string GetAccessToken()
        {
            return accessToken;
        }

        public LoginError GetResult()
        {
            return loginErrorType;
        }

        public bool GetShowDialogResult()
        {
            return showDialogResult;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Culture names without a hyphen pass through unchanged.
        /// </summary>
        private string GetLocaleString()
        {
            string locale = BelnoRa.App.Instance.ControlEngine.PathManager.CultureName;
            locale = locale.Replace('-', '_');          // ex) ko_KR, en_US

            return locale;
        }

        /// <summary>
        /// Returns the area inside the dialog border and below the title bar, converted to pixels.
        /// For example, a 500×400 dialog with 1-unit borders on every side, a 30-unit title bar and
        /// a title-bar border of 1 top and 1 bottom gives width 498, height 400 - 2 - 30 - 2 = 366
        /// and origin (1, 31).
        /// </summary>
        private System.Windows.Rect GetWebViewSize()
        {
            double width = dlgImpl.ActualWidth - dialogBorderSumW;
            double height = dlgImpl.ActualHeight - dialogBorderSumH - titleBarHeight - titleBarBorderSumH;
            System.Windows.Point startingPoint = new System.Windows.Point(0, 0);
            startingPoint.X = dlgBorder.Left;
            startingPoint.Y = dlgBorder.Top + titleBarHeight;

            System.Windows.Rect webViewRect = new System.Windows.Rect(startingPoint.X, startingPoint.Y, width, height);
            return CoordinateUtil.DipRectToPixelRect(webViewRect);
        }

        /// <summary>
        /// Ignores every message while the dialog is not visible. It never sets handled and always
        /// returns zero, so each message still goes on to normal processing; WM_JSCALLCPP and
        /// WM_CONSOLELOG are accepted but do nothing.
        /// </summary>
        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (Visibility != AttrType.Visibility.Visible)
                return IntPtr.Zero; 

            switch (msg)
            {
                case WM_APP_LOAD_END:
                    OnLoadEnd();
                    break;
                case WM_APP_LOAD_ERROR:
                    OnLoadError(wParam);
                    break;
                case WM_APP_BROWSER_CLOSED:
                    OnBrowserClosed();
                    break;
                case WM_KEYDOWN:
                    if ((int)wParam == VK_ESCAPE)
                        OnCancel();
                    break;
                case WM_JSCALLCPP:
                    break;
                case WM_CONSOLELOG:
                    break;
            }
            
            return IntPtr.Zero;
        }

        /// <summary>
        /// Called after each page load; the proxy inspects the browser's current URL and fills the
        /// success flag, error code, close code and access token.
        /// </summary>
        private void OnLoadEnd()
        {
            int loginDlgError = -1;
            int showDialogResult = -1;

            BelnoRa.App.Instance.AppProxy.GetFacebookLoginResult(
                                browserProxy.GetBrowserUrl(), out isSucceedAccess,
                                out loginDlgError, out showDialogResult, out accessToken);

            // The error code is stored even when the dialog stays open.
            loginErrorType = (LoginError)loginDlgError;
           
            if (showDialogResult == RESULT_CANCEL)
            {
                this.showDialogResult = false;
                OnCancel();
            }
            else if (showDialogResult == RESULT_OK)
            {
                this.showDialogResult = true;
                OnOK();
            }
        }

        /// <summary>
        /// The error detail arrives in wParam and the proxy translates it into a LoginError code;
        /// WindowProc ignores the return value.
        /// </summary>
        private IntPtr OnLoadError(IntPtr wParam)
        {
            int loginDlgError = -1;
            BelnoRa.App.Instance.AppProxy.GetFacebookLoginLoadError(wParam, out loginDlgError);

            loginErrorType = (LoginError)loginDlgError;
            this.showDialogResult = false;
            OnCancel();

            return (IntPtr)1;
        }

        /// <summary>
        /// Only adjusts the reported result and does not close the dialog; a login that already
        /// succeeded keeps its result.
        /// </summary>
        private IntPtr OnBrowserClosed()
        {
            if (!isSucceedAccess)
            {
                loginErrorType = LoginError.LOGINDLG_CANCEL;
                this.showDialogResult = false;
            }

            return (IntPtr)1;
        }
        
        #endregion
    }
}
