// Stand-in for WP7.Cydemex.Utils: the app's version, read from its WMAppManifest.xml.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace WP7.Cydemex.Utils
{
    public static class Client
    {
        public static string GetVersion()
        {
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml"));
            return (string)manifest.Descendants("App").First().Attribute("Version");
        }
    }
}
