// Stand-in for the suite's embedded-browser module (TalretecOfficeModule): the Windows Forms
// WebBrowser as a child of a dialog's window, posting that window the messages the dialog handles.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace TalretecOfficeModule
{
    public static class WebBrowserUtil
    {
        /// <summary>
        /// Lets the embedded browser render pages as the installed Internet Explorer 11 does.
        /// </summary>
        public static void Init()
        {
            string exe = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION"))
                key.SetValue(exe, 11001, RegistryValueKind.DWord);
        }
    }

    /// <summary>
    /// Posts the parent window 1126 when a page has loaded, 1128 with the load error in wParam,
    /// 1130 when the page closes the browser, and Esc as WM_KEYDOWN when asked to.
    /// </summary>
    public class TalretecWebBrowserProxy : IDisposable
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_APP_LOAD_END = 1126;
        private const int WM_APP_LOAD_ERROR = 1128;
        private const int WM_APP_BROWSER_CLOSED = 1130;
        private const int GWL_STYLE = -16;
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr child, IntPtr parent);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int index, int value);
        [DllImport("user32.dll")]
        private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        private IntPtr parent;
        private Form host;
        private EventBrowser browser;
        private bool handleEscapeKey;

        /// <summary>
        /// The browser sits in a borderless form (its ActiveX container) made a child of parent.
        /// </summary>
        public void CreateBrowser(IntPtr parent, System.Windows.Rect rect, string url)
        {
            this.parent = parent;
            host = new Form { FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false, TopLevel = false };
            browser = new EventBrowser { Dock = DockStyle.Fill, ScriptErrorsSuppressed = true };
            host.Controls.Add(browser);
            SetWindowLong(host.Handle, GWL_STYLE, WS_CHILD | WS_VISIBLE);
            SetParent(host.Handle, parent);
            host.Show();
            ResizeBrowser(rect);

            browser.DocumentCompleted += delegate
            {
                if (browser.Document != null && browser.Document.Body != null)
                {
                    browser.Document.Body.KeyDown -= Document_KeyDown;
                    browser.Document.Body.KeyDown += Document_KeyDown;
                }
                PostMessage(parent, WM_APP_LOAD_END, IntPtr.Zero, IntPtr.Zero);
            };
            browser.NavigateError += delegate(int statusCode) { PostMessage(parent, WM_APP_LOAD_ERROR, (IntPtr)statusCode, IntPtr.Zero); };
            browser.WindowClosing += delegate { PostMessage(parent, WM_APP_BROWSER_CLOSED, IntPtr.Zero, IntPtr.Zero); };
            browser.Navigate(url);
        }

        private void Document_KeyDown(object sender, HtmlElementEventArgs e)
        {
            if (handleEscapeKey && e.KeyPressedCode == (int)Keys.Escape)
                PostMessage(parent, WM_KEYDOWN, (IntPtr)(int)Keys.Escape, IntPtr.Zero);
        }

        public void SetHandleEscapeKey(bool handle)
        {
            handleEscapeKey = handle;
        }

        public void ResizeBrowser(System.Windows.Rect rect)
        {
            MoveWindow(host.Handle, (int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height, true);
        }

        /// <summary>
        /// The current address, with its fragment.
        /// </summary>
        public string GetBrowserUrl()
        {
            return browser.Url == null ? string.Empty : browser.Url.AbsoluteUri;
        }

        public void DestroyBrowser()
        {
            if (host != null)
                host.Dispose();
            host = null;
            browser = null;
        }

        public void Dispose()
        {
            DestroyBrowser();
        }

        /// <summary>
        /// The WebBrowser with the two events of the browser's event interface that it does not
        /// expose itself.
        /// </summary>
        public class EventBrowser : WebBrowser
        {
            private AxHost.ConnectionPointCookie cookie;

            public event Action<int> NavigateError;
            public event Action WindowClosing;

            protected override void CreateSink()
            {
                base.CreateSink();
                cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, new Sink(this), typeof(DWebBrowserEvents2));
            }

            protected override void DetachSink()
            {
                if (cookie != null)
                    cookie.Disconnect();
                cookie = null;
                base.DetachSink();
            }

            [ClassInterface(ClassInterfaceType.None)]
            public class Sink : StandardOleMarshalObject, DWebBrowserEvents2
            {
                private readonly EventBrowser owner;

                public Sink(EventBrowser owner)
                {
                    this.owner = owner;
                }

                public void NavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
                {
                    if (owner.NavigateError != null)
                        owner.NavigateError(Convert.ToInt32(statusCode));
                }

                public void WindowClosing(bool isChildWindow, ref bool cancel)
                {
                    cancel = true;
                    if (owner.WindowClosing != null)
                        owner.WindowClosing();
                }
            }
        }

        [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden)]
        public interface DWebBrowserEvents2
        {
            [DispId(271)]
            void NavigateError([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object url, [In] ref object frame, [In] ref object statusCode, [In, Out] ref bool cancel);

            [DispId(263)]
            void WindowClosing([In] bool isChildWindow, [In, Out] ref bool cancel);
        }
    }
}
