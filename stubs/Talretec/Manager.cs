// Stand-in for the suite framework's managers (Talretec.Controls.Manager): the paths beside the
// program and the string table of the current culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace Talretec.Controls.Manager
{
    public enum ContainerType
    {
        SingleApp = 0,
    }

    /// <summary>
    /// Everything is rooted at the folder of the program; the theme copy goes under the user's
    /// application-data folder.
    /// </summary>
    public class PathManager
    {
        public PathManager()
        {
            BasePath = AppDomain.CurrentDomain.BaseDirectory;
            CultureName = CultureInfo.CurrentUICulture.Name;
        }

        public string BasePath { get; private set; }
        public string CultureName { get; set; }
        public string LayoutPath { get { return Path.Combine(BasePath, "Layouts"); } }
        public string StringPath { get { return Path.Combine(BasePath, "Strings"); } }
        public string HelpPath { get { return Path.Combine(BasePath, "Help"); } }
        public string SkinImagePath { get { return Path.Combine(BasePath, "Skin"); } }

        public bool IsKoKR()
        {
            return CultureName == "ko-KR";
        }

        public string GetDefaultThemeInfoPath()
        {
            return Path.Combine(BasePath, "Theme", "ThemeInfo.xml");
        }

        public string GetThemeInfoPath(string themeId)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Talretec", themeId, "ThemeInfo.xml");
        }
    }

    /// <summary>
    /// Reads Strings\{culture}.xml (elements String with an Id), with en-US behind it for the ids
    /// that a culture lacks. Format strings are stored in .NET {0} form.
    /// </summary>
    public class StringManager
    {
        private const string DefaultCulture = "en-US";
        private readonly PathManager pathManager;
        private Dictionary<string, string> strings = new Dictionary<string, string>();

        public StringManager(PathManager pathManager)
        {
            this.pathManager = pathManager;
            Load();
        }

        public void Load()
        {
            Dictionary<string, string> table = new Dictionary<string, string>();
            foreach (string culture in new[] { DefaultCulture, pathManager.CultureName })
            {
                string file = Path.Combine(pathManager.StringPath, culture + ".xml");
                if (!File.Exists(file))
                    continue;

                foreach (XElement element in XDocument.Load(file).Root.Elements("String"))
                    table[(string)element.Attribute("Id")] = element.Value;
            }
            strings = table;
        }

        /// <summary>
        /// An id that the table lacks comes back as itself.
        /// </summary>
        public string GetString(string id, bool withMnemonic = true)
        {
            string value;
            return strings.TryGetValue(id, out value) ? value : id;
        }

        public string GetFormatString(string id, ContainerType containerType = ContainerType.SingleApp)
        {
            return GetString(id);
        }
    }
}
