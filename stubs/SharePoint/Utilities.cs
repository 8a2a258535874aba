// Stand-in for SharePoint 2010 (Microsoft.SharePoint.Utilities): redirects, encoding, and
// $Resources: strings read from the deployed Resources/<file>.resx.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Utilities
{
    /// <summary>
    /// Parses each resource file once and caches it under a lock; a missing file is cached as
    /// empty.
    /// </summary>
    [Flags]
    public enum SPRedirectFlags
    {
        Default = 0,
        CheckUrl = 1,
        Trusted = 2,
        RelativeToLayoutsPage = 4,
        UseSource = 8,
        DoNotEncodeUrl = 16,
        DoNotEndResponse = 32
    }

    public static class SPUtility
    {
        private static readonly Dictionary<string, Dictionary<string, string>> resourceFiles = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>Redirects the response, ending it unless DoNotEndResponse is given.</summary>
        public static bool Redirect(string url, SPRedirectFlags flags, HttpContext context)
        {
            // Only DoNotEndResponse is read; unlike SharePoint, RelativeToLayoutsPage, UseSource
            // and CheckUrl change nothing here.
            context.Response.Redirect(url, (flags & SPRedirectFlags.DoNotEndResponse) == 0);
            return true;
        }

        /// <summary>
        /// Resolves "$Resources:Key" (or "$Resources:File,Key") from the deployed resource file;
        /// returns the source unchanged when the key is not there.
        /// </summary>
        public static string GetLocalizedString(string source, string defaultResourceFile, uint language)
        {
            if (source == null || !source.StartsWith("$Resources:", StringComparison.Ordinal))
            {
                return source;
            }

            string[] parts = source.Substring("$Resources:".Length).Split(',');
            string file = parts.Length > 1 ? parts[0] : defaultResourceFile;
            string value;
            // The language is ignored here, unlike SharePoint, which picks the resource culture by
            // it.
            return Strings(file).TryGetValue(parts[parts.Length - 1], out value) ? value : source;
        }

        private static Dictionary<string, string> Strings(string file)
        {
            lock (resourceFiles)
            {
                if (!resourceFiles.ContainsKey(file))
                {
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", file + ".resx");
                    resourceFiles[file] = !File.Exists(path) ? new Dictionary<string, string>()
                        : XDocument.Load(path).Root.Elements("data").ToDictionary(d => (string)d.Attribute("name"), d => (string)d.Element("value"));
                }

                return resourceFiles[file];
            }
        }
    }

    public static class SPHttpUtility
    {
        public static string HtmlEncode(string html)
        {
            return HttpUtility.HtmlEncode(html);
        }

        public static string EcmaScriptStringLiteralEncode(string scriptLiteralToEncode)
        {
            return HttpUtility.JavaScriptStringEncode(scriptLiteralToEncode);
        }
    }
}
