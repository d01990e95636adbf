// Stand-in for the suite framework's control engine (Talretec.Controls): the engine that the dialogs
// share, the program's settings base class, the message box, help and skin values.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Talretec.Controls.Manager;

namespace Talretec.Controls
{
    /// <summary>
    /// The application's settings. Options are read from the program's config file (appSettings).
    /// </summary>
    public class Framework
    {
        public bool IsOption(string name)
        {
            return string.Equals(ConfigurationManager.AppSettings[name], "true", StringComparison.OrdinalIgnoreCase);
        }
    }

    public class Engine
    {
        public Engine()
        {
            PathManager = new PathManager();
            StringManager = new StringManager(PathManager);
            SkinManager = new SkinManager();
            FrameSite = new FrameSite(this);
        }

        public Framework Framework { get; set; }
        public StringManager StringManager { get; private set; }
        public PathManager PathManager { get; private set; }
        public SkinManager SkinManager { get; private set; }
        public FrameSite FrameSite { get; private set; }
    }

    public class FrameSite
    {
        private readonly Engine engine;

        public FrameSite(Engine engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// Switches the UI culture: the thread's culture, the paths and the string table follow it.
        /// </summary>
        public void ChangeCulture(string cultureName)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureName);
            engine.PathManager.CultureName = cultureName;
            engine.StringManager.Load();
        }
    }

    /// <summary>
    /// The skin's sizes: a one-pixel dialog border and a title bar drawn inside the window.
    /// </summary>
    public class SkinManager
    {
        public SkinManager()
        {
            Dic = new Dictionary<string, object>();
            Dic["_Dialog.Thickness"] = new System.Windows.Thickness(1);
            Dic["_Dialog.TitleBar.Thickness"] = new System.Windows.Thickness(0, 0, 0, 1);
            Dic["_Dialog.TitleBar.Height"] = 28.0;
        }

        public Dictionary<string, object> Dic { get; private set; }
    }

    public static class HelpUtil
    {
        /// <summary>
        /// Opens the help topic, a file under Help\appName beside the program, when it is there.
        /// </summary>
        public static void DoDlgHelp(Engine engine, string help, string appName, string anchor = null)
        {
            if (string.IsNullOrEmpty(help))
                return;

            string topic = Path.Combine(engine.PathManager.HelpPath, appName ?? string.Empty, help.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
            if (File.Exists(topic))
                Process.Start(topic);
        }
    }

    public static class CoordinateUtil
    {
        public static System.Windows.Rect DipRectToPixelRect(System.Windows.Rect rect)
        {
            double scaleX, scaleY;
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                scaleX = graphics.DpiX / 96.0;
                scaleY = graphics.DpiY / 96.0;
            }
            return new System.Windows.Rect(rect.X * scaleX, rect.Y * scaleY, rect.Width * scaleX, rect.Height * scaleY);
        }
    }

    /// <summary>
    /// The suite's message box, shown as WPF's. Each value has the two spellings that callers use.
    /// </summary>
    public static class MessageBox
    {
        public enum ButtonStyle
        {
            OK = 0, ButtonOk = OK,
            OKCancel = 1, ButtonOkCancel = OKCancel,
        }

        public enum IconStyle
        {
            Information = 0, IconInformation = Information,
            Exclamation = 1, IconExclamation = Exclamation,
        }

        public enum Result
        {
            None = 0,
            OK = 1, Ok = OK,
            Cancel = 2,
            Yes = 6,
            No = 7,
        }

        public static Result Show(Engine engine, string message, string caption, ButtonStyle buttons, IconStyle icon, string help, IntPtr owner)
        {
            System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(message, caption,
                buttons == ButtonStyle.OKCancel ? System.Windows.MessageBoxButton.OKCancel : System.Windows.MessageBoxButton.OK,
                icon == IconStyle.Exclamation ? System.Windows.MessageBoxImage.Exclamation : System.Windows.MessageBoxImage.Information);
            return (Result)(int)result;
        }
    }
}
