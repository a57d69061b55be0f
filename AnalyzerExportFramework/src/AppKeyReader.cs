using System;
using System.IO;
using System.Xml;

namespace AnalyzerExportFramework
{
    public class AppKeyReader
    {
        /// <summary>
        /// Reads &lt;appSettings&gt;&lt;add key="…" value="…"/&gt; from the config file beside the
        /// program. Null when the file or the key is missing.
        /// </summary>
        public static String getAppSetting(String configFile, String key)
        {
            String path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configFile);
            if (!File.Exists(path))
                return null;
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlElement add in doc.SelectNodes("/configuration/appSettings/add"))
            {
                if (add.GetAttribute("key") == key)
                    return add.GetAttribute("value");
            }
            return null;
        }
    }
}
