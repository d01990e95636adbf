/*
 * Runs a hidden helper window that reads a command line from the shared memory map named
 * "SNSMappedFile", then either opens the SNS account manager or posts through a chosen Twitter or
 * Facebook account, and closes. App is a lazily created singleton whose constructor builds the
 * FrameEngine and installs an SNSFramework, and the convenience properties all reach through that
 * engine. Showing the window triggers Run, which stores the parent window handle and app type from
 * the parsed command, applies the parent's theme culture and makes the parent the owner. Run also
 * starts a one-second watchdog that ends the process once the parent window is gone, and closing
 * the window re-enables the parent.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Forms;

using Talretec.Controls;
using Talretec.Controls.Manager;
using Talretec.Controls.Widgets;
using Talretec.Controls.Views;

using Talretec.Frame;

using TalretecOfficeModule;
using BelnoRaAppModule;
using BelnoRa.Define;
using BelnoRa.Util;
using System.IO.MemoryMappedFiles;
using System.IO;
using System.Text;

using MessageBox = Talretec.Controls.MessageBox;
using Timer = System.Windows.Forms.Timer;

namespace BelnoRa
{
    internal sealed class App : System.Windows.Window
    {

        #region Private Variable
        /// <summary>
        /// Win32 call that disables the parent frame while the no-account prompt is shown and
        /// re-enables it in OnClosed.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool EnableWindow(IntPtr hwnd, bool bEnable);

        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        private static App s_Instance = null;
        /// <summary>
        /// Built on first read of AppProxy, so it wraps whatever Framework returns at that moment,
        /// which is the SNSFramework installed by the constructor.
        /// </summary>
        private SNSEngineProxy m_AppProxy = null;

        /// <summary>
        /// Used by timer_Tick to test whether the parent frame handle still names a live window.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool IsWindow(IntPtr hWnd);
        #endregion

        #region Public Variables
        /// <summary>
        /// The first read runs the private constructor, which builds the FrameEngine that every
        /// other property below depends on.
        /// </summary>
        public static App Instance
        {
            get
            {
                if (s_Instance == null)
                    s_Instance = new App();
                
                return s_Instance;
            }
        }
        public FrameEngine FrameEngine { get; private set; }
        /// <summary>
        /// These properties go through Instance rather than this, which is the same object because
        /// the constructor is private and only Instance calls it.
        /// </summary>
        public FrameManager FrameManager
        {
            get
            {
                return Instance.FrameEngine.FrameManager;
            }
        }
        public Engine ControlEngine
        {
            get
            {
                return Instance.FrameEngine.ControlEngine;
            }
        }
        public SNSFramework Framework
        {
            get
            {
                // The 'as' cast gives null if the installed framework is not an SNSFramework; the
                // constructor installs one.
                return Instance.FrameEngine.ControlEngine.Framework as SNSFramework;
            }
        }
        public StringManager StringManager
        {
            get
            {
                return Instance.FrameEngine.ControlEngine.StringManager;
            }
        }
        public PathManager PathManager
        {
            get
            {
                return Instance.FrameEngine.ControlEngine.PathManager;
            }
        }
        public SNSEngineProxy AppProxy
        {
            get
            {
                if(m_AppProxy == null)
                    m_AppProxy = new SNSEngineProxy(Framework);
                
                return m_AppProxy;
            }
        }

        /// <summary>
        /// Parent frame handle from the command: it owns this window and its dialogs, is disabled
        /// around the no-account prompt, and is polled by timer_Tick.
        /// </summary>
        public IntPtr FrameHandle;
        /// <summary>
        /// App type of the caller; AppNone makes SetCultureName skip all theme handling.
        /// </summary>
        public AppType ParentAppType;
        #endregion

        #region Constructor
        App()
        {
            // Kept minimized, hidden and out of the taskbar, so only the dialogs opened from Run
            // appear to the user.
            this.WindowState = WindowState.Minimized;
            this.Visibility = Visibility.Hidden;
            this.ShowInTaskbar = false;
            // Loaded calls Run, so no work starts until the host shows this window.
            this.Loaded += new RoutedEventHandler(App_Loaded);
            FrameEngine = new FrameEngine(true);
            // The framework must be set before AppProxy is first read, because the proxy is built
            // from it.
            FrameEngine.ControlEngine.Framework = new SNSFramework();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Copies the default theme info to the per-app theme path when that file is missing, then
        /// reads the theme and switches the control engine's culture to the culture it records. If
        /// neither file exists, ThemeInfo is still constructed from the destination path.
        /// </summary>
        void SetCultureName()
        {
            if (ParentAppType == AppType.AppNone)
                return;

            string srcTheme = PathManager.GetDefaultThemeInfoPath();
            string destTheme = PathManager.GetThemeInfoPath("100");

            // An existing destination is never overwritten, so the copy happens at most once per
            // path.
            if (!File.Exists(destTheme))
            {
                if (File.Exists(srcTheme))
                {
                    string dstDir = Path.GetDirectoryName(destTheme);
                    if (!Directory.Exists(dstDir))
                        Directory.CreateDirectory(dstDir);

                    File.Copy(srcTheme, destTheme);
                }
            }

            ThemeInfo themeInfo = new ThemeInfo(SNSUtil.GetAppName(ParentAppType), destTheme);
            // An empty culture name leaves the current culture unchanged.
            if (!string.IsNullOrEmpty(themeInfo.CultureName))
            {
                ControlEngine.FrameSite.ChangeCulture(themeInfo.CultureName);
            }
        }

        void App_Loaded(object sender, RoutedEventArgs e)
        {
            Run(null);
        }

        /// <summary>
        /// Re-enables the parent frame after base processing; since every path through Run ends in
        /// Close, this undoes the disabling done before the no-account prompt and in
        /// NetfficeAccountInfoDlg.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            EnableWindow(this.FrameHandle, true);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The arg parameter is not read; all input comes from the memory map. Every exit path,
        /// including cancel at any dialog, ends in Close.
        /// </summary>
        public void Run(String arg)
        {
            string commandLine = string.Empty;
            try
            {
                // A missing map raises FileNotFoundException and ends the run quietly; other
                // exceptions propagate to the caller.
                using (MemoryMappedFile mmf = MemoryMappedFile.OpenExisting("SNSMappedFile"))
                {
                    using (MemoryMappedViewStream ms = mmf.CreateViewStream())
                    {
                        byte[] commandArr = new byte[2048];
                        ms.Read(commandArr, 0, commandArr.Length);
                        commandLine = Encoding.Unicode.GetString(commandArr).TrimEnd('\uFEFE');
                        ms.Dispose();
                    }
                    mmf.Dispose();
                }
            }
            catch (FileNotFoundException)
            {
                Close();
                return;
            }
            // An empty command line also closes without further work.
            if (string.IsNullOrEmpty(commandLine))
            {
                Close();
                return;
            }

            // The parsed parameter supplies the action, target SNS type, parent handle and app id;
            // ParentAppType must be stored before SetCultureName, which reads it.
            CommandParameter param = new CommandParameter();
            param.setData(commandLine);
            ActionType actType = param.ActionType;
            SNSDef.SNSType snsType = param.SNSType;

            FrameHandle = param.Handle;
            ParentAppType = param.AppId;

            SetCultureName();

            // Making the parent frame the owner ties this hidden window, and dialogs owned by it,
            // to the parent.
            WindowInteropHelper helper = new WindowInteropHelper(this);
            helper.Owner = FrameHandle;

            // Started before the action runs, so the parent check is active for the whole of Run.
            SetTimer();

            // Action types other than manage and post fall through to Close.
            switch (actType)
            {
                case ActionType.ActionManage:
                {
                    BelnoRa.Dlg.SNSAccountManagerDlg dlg =
                        new BelnoRa.Dlg.SNSAccountManagerDlg(this.FrameEngine.ControlEngine);
                    dlg.ShowDialog();
                    dlg.Dispose();
                    dlg = null;
                    break;
                }
                case ActionType.ActionPost:
                {
                    // Takes the first account of the requested SNS type, but a later default
                    // account of that type replaces it and ends the search. For example, with
                    // accounts A (type 1, not default), B (type 2, default), C (type 1, default)
                    // and snsType 1: A is taken, B is skipped, then C replaces A.
                    List<SNSAccountProxy> accountList = AppProxy.GetAccountList();
                    SNSAccountProxy snsAccount = null;
                    if (accountList != null && accountList.Count != 0)
                    {
                        foreach (SNSAccountProxy account in accountList)
                        {
                            if (account.SNSType != (int)snsType)
                                continue;

                            if (snsAccount == null)
                                snsAccount = account;

                            if (account.IsDefault)
                            {
                                snsAccount = account;
                                break;
                            }
                        }
                    }

                    // With no matching account the user is asked to add one; declining the prompt
                    // or cancelling the add dialog closes the run.
                    if (snsAccount == null)
                    {
                        // Show Account Adding Dialog
                        string msg = string.Format(
                                        Instance.StringManager.GetFormatString(
                                            "IDS_SNS_ERROR_NO_ACCOUNT", ContainerType.SingleApp),
                                        SNSUtil.GetSNSTypeString(Instance.StringManager, snsType));
                        string msgTitle = SNSUtil.GetUploadDialogTitle(Instance.StringManager, snsType);
                        // Nothing in Run re-enables the parent, so it stays disabled through the
                        // add and password dialogs until OnClosed.
                        EnableWindow(Instance.FrameHandle, false);
                        if (MessageBox.Show(Instance.ControlEngine,
                                            msg,
                                            msgTitle,
                                            MessageBox.ButtonStyle.OKCancel,
                                            MessageBox.IconStyle.Information,
                                            null,
                                            this.FrameHandle) != MessageBox.Result.OK)
                        {
                            Close();
                            return;
                        }

                        BelnoRa.Dlg.SNSAccountAddDlg dlg =
                            new BelnoRa.Dlg.SNSAccountAddDlg(this.FrameEngine.ControlEngine, snsType,
                                BelnoRa.Dlg.SNSAccountAddDlg.DialogType.Normal);

                        // A newly added account becomes the default and is appended, and the whole
                        // list is written back through the proxy.
                        if (dlg.ShowDialog() == true)
                        {
                            snsAccount = dlg.GetAccount();
                            snsAccount.IsDefault = true;
                            accountList.Add(snsAccount);
                            AppProxy.SetAccountList(accountList);
                        }
                        else
                        {
                            dlg.Dispose();
                            dlg = null;
                            Close();
                            return;
                        }

                        dlg.Dispose();
                        dlg = null;
                    }

                    // Accounts without auto-login must be unlocked by typing the stored password;
                    // the loop shows an error after each mismatch and exits only on a match or on
                    // cancel, which closes the run.
                    if (!snsAccount.AutoLogin)
                    {
                        // show password input
                        BelnoRa.Dlg.SNSAccountPasswordDlg dlg = null;
                        while (true)
                        {
                            dlg = new BelnoRa.Dlg.SNSAccountPasswordDlg(this.FrameEngine.ControlEngine, snsType);

                            // ShowDialog returns a nullable bool; only an explicit false is
                            // treated as cancel here.
                            if (dlg.ShowDialog() == false)
                            {
                                dlg.Dispose();
                                dlg = null;
                                Close();
                                return;
                            }

                            // Culture-sensitive CompareTo. A return of 0 means the passwords match.
                            if (snsAccount.AccountPassword.CompareTo(dlg.GetPassword()) == 0)
                                break;

                            string msg = string.Format(
                                            Instance.StringManager.GetFormatString(
                                                "IDS_SNS_ERROR_WRONG_PASSWORD", ContainerType.SingleApp),
                                            SNSUtil.GetSNSTypeString(Instance.StringManager, snsType));
                            string msgTitle = SNSUtil.GetUploadDialogTitle(Instance.StringManager, snsType);
                            MessageBox.Show(Instance.ControlEngine,
                                            msg,
                                            msgTitle,
                                            MessageBox.ButtonStyle.OK,
                                            MessageBox.IconStyle.Information,
                                            null,
                                            this.FrameHandle);
                        }
                        dlg.Dispose();
                        dlg = null;
                    }

                    // Only Twitter and Facebook accounts are posted, and each uploader's returned
                    // account replaces snsAccount before saving; for any other type the account is
                    // saved unchanged.
                    if (snsAccount.SNSType == (int)SNSDef.SNSType.Twitter)
                    {
                        Twitter twitter = new Twitter(param, snsAccount);
                        twitter.TwitterTweet();
                        snsAccount = twitter.GetAccount();
                    }
                    else if (snsAccount.SNSType == (int)SNSDef.SNSType.Facebook)
                    {
                        Facebook facebook = new Facebook(param, snsAccount);
                        facebook.FacebookUpload();
                        snsAccount = facebook.GetAccount();
                    }

                    Instance.AppProxy.SetAccount(snsAccount);

                    break;
                }
            }
            Close();
        }

        /// <summary>
        /// Ticks every 1000 ms until the process ends; nothing stops the timer.
        /// </summary>
        public void SetTimer()
        {
            Timer firstTimer = new Timer();
            firstTimer.Interval = 1000;
            firstTimer.Tick += new EventHandler(timer_Tick);
            firstTimer.Start();
        }
        #endregion

        #region Event Handler
        /// <summary>
        /// Once the parent handle no longer names a window, exits the WinForms loop and then the
        /// process with code 0, which also ends any dialog still open.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (!IsWindow(this.FrameHandle))
            {
                System.Windows.Forms.Application.Exit();
                Environment.Exit(0);
            }
        }
        #endregion
    }
}
