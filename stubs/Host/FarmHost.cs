// Stand-in for what SharePoint's Central Administration and timer service do for the parts:
// deploys one part's build into a fresh web root, runs Mono's ASP.NET on it in-process, loads a
// farm from XML, installs the part's features, and offers pages, timer jobs and the farm's state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace SPSiteDirectory.Host
{
    /// <summary>What a page request gave back.</summary>
    [Serializable]
    public sealed class PageResult
    {
        public int Status;
        public string Location;
        public string Html;

        /// <summary>The text of the element with this id (in any naming container), tags made spaces.</summary>
        public string Text(string id)
        {
            Match element = Regex.Match(Html, "<(\\w+)[^>]*\\bid=\"(?:\\w+_)?" + id + "\"[^>]*>(.*?)</\\1>", RegexOptions.Singleline);
            return element.Success ? HttpUtility.HtmlDecode(Regex.Replace(Regex.Replace(element.Groups[2].Value, "<[^>]+>", " "), "\\s+", " ")).Trim() : null;
        }

        /// <summary>The value of the drop-down option showing this text, as a browser would post it.</summary>
        public string OptionValue(string text)
        {
            Match option = Regex.Match(Html, "<option[^>]*value=\"([^\"]*)\"[^>]*>\\s*" + Regex.Escape(HttpUtility.HtmlEncode(text)) + "\\s*</option>");
            return option.Success ? HttpUtility.HtmlDecode(option.Groups[1].Value) : null;
        }
    }

    /// <summary>
    /// One part's web application, driven from the caller's side: each call goes to the farm in
    /// the web application's domain, which Dispose unloads from here.
    /// </summary>
    public sealed class FarmHost : IDisposable
    {
        private readonly FarmServer server;
        private readonly AppDomain domain;
        private readonly string webRoot;

        private FarmHost(FarmServer server, string webRoot)
        {
            this.server = server;
            this.domain = server.Domain;
            this.webRoot = webRoot;
        }

        /// <summary>Deploys part 1 to 4 (its build in &lt;part&gt;/bin) with the farm in farmXmlPath.</summary>
        public static FarmHost Start(int part, string farmXmlPath)
        {
            string build = Directory.GetDirectories(RepositoryRoot(), part.ToString("000") + "_*").Single() + "/bin";
            string webRoot = Path.Combine(Path.GetTempPath(), "spsitedirectory-" + part.ToString("000") + "-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(build, "*", SearchOption.AllDirectories))
            {
                string relative = file.Substring(build.Length + 1);
                string target = file.EndsWith(".dll") ? Path.Combine(webRoot, "bin", Path.GetFileName(file)) : Path.Combine(webRoot, relative);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }

            File.Copy(typeof(FarmHost).Assembly.Location, Path.Combine(webRoot, "bin", Path.GetFileName(typeof(FarmHost).Assembly.Location)), true);
            File.WriteAllText(Path.Combine(webRoot, "web.config"), "<?xml version=\"1.0\"?>\n<configuration>\n  <system.web>\n    <compilation debug=\"true\" />\n    <customErrors mode=\"Off\" />\n  </system.web>\n</configuration>\n");
            FarmServer server = (FarmServer)ApplicationHost.CreateApplicationHost(typeof(FarmServer), "/", webRoot);
            server.Load(webRoot, Path.GetFullPath(farmXmlPath));
            return new FarmHost(server, webRoot);
        }

        /// <summary>The folder holding the solution file, found upward from the running program.</summary>
        public static string RepositoryRoot()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "SPSiteDirectory2010.sln")))
            {
                folder = Path.GetDirectoryName(folder);
            }

            return folder;
        }

        public PageResult Get(string path)
        {
            return server.Get(path);
        }

        public PageResult Post(string path, Dictionary<string, string> changes)
        {
            return server.Post(path, changes);
        }

        public void LayPage(string path, string content)
        {
            server.LayPage(path, content);
        }

        public string[] RunTimerJobs()
        {
            return server.RunTimerJobs();
        }

        public bool DeleteSite(string url)
        {
            return server.DeleteSite(url);
        }

        public bool RestoreSite(string url)
        {
            return server.RestoreSite(url);
        }

        public List<Dictionary<string, string>> ListItems(string webUrl, string listUrl)
        {
            return server.ListItems(webUrl, listUrl);
        }

        public void AddListItem(string webUrl, string listUrl, Dictionary<string, string> values)
        {
            server.AddListItem(webUrl, listUrl, values);
        }

        public string[] ListFields(string webUrl, string listUrl)
        {
            return server.ListFields(webUrl, listUrl);
        }

        public string[] Uls()
        {
            return server.Uls();
        }

        public string[] Farm()
        {
            return server.Farm();
        }

        /// <summary>
        /// Unloads the web application's domain from this side, so no thread of the caller is in
        /// it and the next host starts only once it is gone; then removes the web root.
        /// </summary>
        public void Dispose()
        {
            AppDomain.Unload(domain);
            Directory.Delete(webRoot, true);
        }
    }

    /// <summary>The farm and the web application of one part, inside that application's domain.</summary>
    public sealed class FarmServer : MarshalByRefObject
    {
        private readonly Dictionary<string, string> lastPages = new Dictionary<string, string>();
        private string root;
        private Uri server;

        public AppDomain Domain
        {
            get { return AppDomain.CurrentDomain; }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Load(string webRoot, string farmXmlPath)
        {
            root = webRoot;
            FarmLoader.Load(farmXmlPath);
            FarmLoader.InstallFeatures(Path.Combine(root, "Features"));
            server = SPFarm.Local.WebApplications.First().Url;
        }

        public PageResult Get(string path)
        {
            return Send(path, "GET", null);
        }

        /// <summary>
        /// Posts the page's form as last seen, with these fields changed: the clicked button's
        /// name with its text, a checkbox's name with "on" to tick it or null to clear it.
        /// </summary>
        public PageResult Post(string path, Dictionary<string, string> changes)
        {
            Dictionary<string, string> form = FormFields(lastPages[path]);
            foreach (KeyValuePair<string, string> change in changes)
            {
                if (change.Value == null)
                {
                    form.Remove(change.Key);
                }
                else
                {
                    form[change.Key] = change.Value;
                }
            }

            return Send(path, "POST", string.Join("&", form.Select(f => HttpUtility.UrlEncode(f.Key) + "=" + HttpUtility.UrlEncode(f.Value))));
        }

        /// <summary>Lays a page at this server-relative path, as a site owner adds a web part page.</summary>
        public void LayPage(string path, string content)
        {
            string file = Path.Combine(root, path.TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
        }

        /// <summary>Runs every registered timer job once, as the timer service would; gives their names.</summary>
        public string[] RunTimerJobs()
        {
            List<string> ran = new List<string>();
            foreach (SPWebApplication webApplication in SPWebService.ContentService.WebApplications)
            {
                foreach (SPJobDefinition job in webApplication.JobDefinitions)
                {
                    job.Execute(Guid.Empty);
                    ran.Add(job.Name);
                }
            }

            return ran.ToArray();
        }

        public bool DeleteSite(string url)
        {
            return FarmLoader.DeleteSite(url);
        }

        public bool RestoreSite(string url)
        {
            return FarmLoader.RestoreSite(url);
        }

        /// <summary>The list's items, each a field name to text map with its ID.</summary>
        public List<Dictionary<string, string>> ListItems(string webUrl, string listUrl)
        {
            SPWeb web = new SPSite(webUrl).OpenWeb();
            SPList list = web.GetList(web.ServerRelativeUrl.TrimEnd('/') + "/" + listUrl);
            List<Dictionary<string, string>> items = new List<Dictionary<string, string>>();
            foreach (SPListItem item in list.Items)
            {
                Dictionary<string, string> values = list.Fields.Where(f => item[f.InternalName] != null)
                    .ToDictionary(f => f.InternalName, f => Convert.ToString(item[f.InternalName], CultureInfo.InvariantCulture));
                values["ID"] = item.ID.ToString();
                items.Add(values);
            }

            return items;
        }

        /// <summary>Adds an item with these field values to the list, as a user would.</summary>
        public void AddListItem(string webUrl, string listUrl, Dictionary<string, string> values)
        {
            SPWeb web = new SPSite(webUrl).OpenWeb();
            SPListItem item = web.GetList(web.ServerRelativeUrl.TrimEnd('/') + "/" + listUrl).Items.Add();
            foreach (KeyValuePair<string, string> value in values)
            {
                item[value.Key] = value.Value;
            }

            item.Update();
        }

        /// <summary>The field names of a list, or null when the web has no such list.</summary>
        public string[] ListFields(string webUrl, string listUrl)
        {
            SPWeb web = new SPSite(webUrl).OpenWeb();
            try
            {
                return web.GetList(web.ServerRelativeUrl.TrimEnd('/') + "/" + listUrl).Fields.Select(f => f.InternalName).ToArray();
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }

        public string[] Uls()
        {
            return SPDiagnosticsService.Local.Lines.ToArray();
        }

        /// <summary>
        /// The farm's stored objects with their persisted fields, jobs with their schedules, and
        /// the active features of each web application, site collection and web.
        /// </summary>
        public string[] Farm()
        {
            List<string> lines = new List<string>();
            Describe(SPFarm.Local, lines);
            foreach (SPWebApplication webApplication in SPFarm.Local.WebApplications)
            {
                Describe(webApplication, lines);
                lines.AddRange(webApplication.Features.ActiveIds.Select(id => "feature " + id + " on " + webApplication.Url));
                foreach (SPSite site in webApplication.Sites)
                {
                    lines.AddRange(site.Features.ActiveIds.Select(id => "feature " + id + " on site " + site.Url));
                    lines.AddRange(site.AllWebs.SelectMany(w => w.Features.ActiveIds.Select(id => "feature " + id + " on web " + w.Url)));
                }
            }

            return lines.ToArray();
        }

        private static void Describe(SPPersistedObject parent, List<string> lines)
        {
            foreach (SPPersistedObject child in parent.Children)
            {
                IEnumerable<string> fields = child.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                    .Where(f => f.IsDefined(typeof(PersistedAttribute), false))
                    .Select(f => f.Name + "=" + f.GetValue(child));
                SPJobDefinition job = child as SPJobDefinition;
                if (job != null)
                {
                    fields = fields.Concat(new[] { "Schedule=" + job.Schedule });
                }

                lines.Add(child.GetType().Name + " " + child.Name + ": " + string.Join("; ", fields));
            }
        }

        private PageResult Send(string path, string verb, string body)
        {
            StringWriter output = new StringWriter();
            string[] pathAndQuery = path.TrimStart('/').Split(new[] { '?' }, 2);
            WorkerRequest request = new WorkerRequest(pathAndQuery[0], pathAndQuery.Length > 1 ? pathAndQuery[1] : "", output, verb, body == null ? null : Encoding.UTF8.GetBytes(body), server);
            HttpRuntime.ProcessRequest(request);
            PageResult result = new PageResult { Status = request.Status, Location = request.Location, Html = output.ToString() };
            lastPages[path] = result.Html;
            return result;
        }

        /// <summary>The fields a browser would post from the page's form, buttons left out.</summary>
        private static Dictionary<string, string> FormFields(string html)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(html, "<input\\b[^>]*>"))
            {
                string type = Attribute(input.Value, "type") ?? "text";
                string name = Attribute(input.Value, "name");
                if (name != null && type != "submit" && (type != "checkbox" || input.Value.Contains("checked")))
                {
                    form[name] = Attribute(input.Value, "value") ?? (type == "checkbox" ? "on" : "");
                }
            }

            foreach (Match select in Regex.Matches(html, "<select\\b[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                MatchCollection options = Regex.Matches(select.Groups[1].Value, "<option\\b[^>]*>");
                Match chosen = options.Cast<Match>().FirstOrDefault(o => o.Value.Contains("selected")) ?? options.Cast<Match>().FirstOrDefault();
                if (chosen != null)
                {
                    form[Attribute(select.Value, "name")] = Attribute(chosen.Value, "value");
                }
            }

            foreach (Match textArea in Regex.Matches(html, "<textarea\\b[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            {
                form[Attribute(textArea.Value, "name")] = HttpUtility.HtmlDecode(textArea.Groups[1].Value.TrimStart('\r', '\n'));
            }

            return form;
        }

        private static string Attribute(string tag, string name)
        {
            Match attribute = Regex.Match(tag, "\\b" + name + "=\"([^\"]*)\"");
            return attribute.Success ? HttpUtility.HtmlDecode(attribute.Groups[1].Value) : null;
        }

        /// <summary>A request as the web server hands it to ASP.NET, at the farm's first web application.</summary>
        private sealed class WorkerRequest : SimpleWorkerRequest
        {
            private readonly string page;
            private readonly string verb;
            private readonly byte[] body;
            private readonly Uri server;

            internal WorkerRequest(string page, string query, TextWriter output, string verb, byte[] body, Uri server)
                : base(page, query, output)
            {
                this.page = page;
                this.verb = verb;
                this.body = body;
                this.server = server;
            }

            internal int Status { get; private set; }

            internal string Location { get; private set; }

            // Mono's SimpleWorkerRequest takes what follows a page's first slash as path info, so
            // the paths of pages below the root are given here whole.
            public override string GetUriPath()
            {
                return "/" + page;
            }

            public override string GetFilePath()
            {
                return "/" + page;
            }

            public override string GetPathInfo()
            {
                return "";
            }

            public override string GetFilePathTranslated()
            {
                return Path.Combine(HttpRuntime.AppDomainAppPath, page);
            }

            public override string GetHttpVerbName()
            {
                return verb;
            }

            public override byte[] GetPreloadedEntityBody()
            {
                return body;
            }

            public override int GetPreloadedEntityBodyLength()
            {
                return body == null ? 0 : body.Length;
            }

            public override bool IsEntireEntityBodyIsPreloaded()
            {
                return true;
            }

            public override string GetServerName()
            {
                return server.Host;
            }

            public override int GetLocalPort()
            {
                return server.Port;
            }

            public override string GetKnownRequestHeader(int index)
            {
                switch (index)
                {
                    case HeaderContentType:
                        return body == null ? null : "application/x-www-form-urlencoded";
                    case HeaderContentLength:
                        return body == null ? null : body.Length.ToString();
                    case HeaderHost:
                        return server.Authority;
                    default:
                        return base.GetKnownRequestHeader(index);
                }
            }

            public override void SendStatus(int statusCode, string statusDescription)
            {
                Status = statusCode;
                base.SendStatus(statusCode, statusDescription);
            }

            public override void SendKnownResponseHeader(int index, string value)
            {
                if (index == HeaderLocation)
                {
                    Location = value;
                }

                base.SendKnownResponseHeader(index, value);
            }
        }
    }
}
