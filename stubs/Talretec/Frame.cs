// Stand-in for the suite's frame engine (Talretec.Frame), its theme reader, and its native
// dependency loader (TalretecBaseModule).
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using Talretec.Controls;

namespace Talretec.Frame
{
    public class FrameManager
    {
    }

    public class FrameEngine
    {
        public FrameEngine(bool standalone)
        {
            ControlEngine = new Engine();
            FrameManager = new FrameManager();
        }

        public Engine ControlEngine { get; private set; }
        public FrameManager FrameManager { get; private set; }

        /// <summary>
        /// Nothing to set up here: the control engine has loaded the string table when it was made.
        /// </summary>
        public void Init(string product, string themeId, string appName, object site, object frame, object options, object resources)
        {
        }

        public void Exit()
        {
        }
    }

    /// <summary>
    /// Reads a theme file: &lt;ThemeInfo CultureName="..."&gt;, where an &lt;App Name="..." CultureName="..."/&gt;
    /// child can name another culture for one application.
    /// </summary>
    public class ThemeInfo
    {
        public ThemeInfo(string appName, string path)
        {
            if (!System.IO.File.Exists(path))
                return;

            XElement root = XDocument.Load(path).Root;
            XElement app = root.Elements("App").FirstOrDefault(element => (string)element.Attribute("Name") == appName) ?? root;
            CultureName = (string)app.Attribute("CultureName");
        }

        public string CultureName { get; private set; }
    }
}

namespace TalretecBaseModule
{
    public enum DllLoadCategory : uint
    {
        HoffaceResource = 0,
    }

    /// <summary>
    /// The suite loads its native resource libraries here. This stand-in has none to load, so
    /// every call succeeds and only says so on the trace.
    /// </summary>
    public static class DllDependencyLoader
    {
        public static void InitDependencyLoader()
        {
            Trace.WriteLine("DllDependencyLoader: no native library to load in this stand-in.");
        }

        public static void LoadReservedDll(uint category, int index)
        {
        }

        public static bool LoadAllReservedDll(int count)
        {
            return true;
        }

        public static void ExitDependencyLoader()
        {
        }
    }
}
