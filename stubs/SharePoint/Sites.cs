// Stand-in for SharePoint 2010 (Microsoft.SharePoint): site collections, webs, users and groups of
// the in-memory farm, found by URL or ID the way SharePoint finds them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Web;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Keeps each site collection as one SPSiteData in the farm's list, with SPSite objects as
    /// handles onto it and an SPWeb tree under its root web. Site collections, webs and lists are
    /// matched by normalized server-relative path without regard to case, and a site gains users
    /// only through EnsureUser from the farm's accounts.
    /// </summary>
    public class SPException : Exception
    {
        public SPException(string message) : base(message)
        {
        }
    }

    [Flags]
    public enum SPBasePermissions : ulong
    {
        EmptyMask = 0,
        ViewListItems = 0x1,
        AddListItems = 0x2,
        EditListItems = 0x4,
        DeleteListItems = 0x8,
        ManageLists = 0x800,
        ViewPages = 0x20000,
        ManagePermissions = 0x2000000,
        ManageWeb = 0x40000000,
        FullMask = ulong.MaxValue
    }

    /// <summary>A site collection as the farm holds it; SPSite objects are handles onto one.</summary>
    internal sealed class SPSiteData
    {
        internal Guid Id = Guid.NewGuid();
        internal SPWebApplication WebApplication;
        internal string Path;
        internal SPWeb RootWeb;
        internal readonly List<SPUser> Users = new List<SPUser>();
        internal readonly List<SPGroup> Groups = new List<SPGroup>();
        internal SPUser SecondaryContact;
        internal long Storage;
        internal long Hits;
        internal long QuotaMaximum;
        internal bool AllowUnsafeUpdates;
        internal SPFeatureCollection Features;

        internal string Url
        {
            get { return SPWeb.JoinUrl(WebApplication, Path); }
        }

        internal IEnumerable<SPWeb> AllWebs
        {
            get { return RootWeb.SelfAndDescendants(); }
        }

        internal SPUser EnsureUser(string login)
        {
            SPUser user = Users.FirstOrDefault(u => string.Equals(u.LoginName, login, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                FarmUser known = SPFarm.Local.Users.FirstOrDefault(u => string.Equals(u.Login, login, StringComparison.OrdinalIgnoreCase));
                if (known == null)
                {
                    throw new SPException("The user does not exist or is not unique: " + login);
                }

                user = new SPUser(this, Users.Count == 0 ? 1 : Users.Max(u => u.ID) + 1, known);
                Users.Add(user);
            }

            return user;
        }
    }

    public sealed class SPSite : IDisposable
    {
        internal readonly SPSiteData Data;
        private readonly string openedPath;

        /// <summary>
        /// Opens the site collection whose URL is the longest prefix of the given URL. A URL under a
        /// wildcard managed path ("/sites/name/...") belongs to the site collection at
        /// "/sites/name" only, never to the root site collection.
        /// </summary>
        public SPSite(string requestUrl)
        {
            Uri uri = new Uri(requestUrl);
            openedPath = SPWeb.NormalizePath(uri.AbsolutePath);
            Data = SPFarm.Local.Sites
                .Where(s => SameServer(s.WebApplication.Url, uri) && SPWeb.IsUnder(openedPath, s.Path) && s.Path.Length >= ManagedPath(s.WebApplication, openedPath).Length)
                .OrderByDescending(s => s.Path.Length)
                .FirstOrDefault();
            if (Data == null)
            {
                throw new FileNotFoundException("The site " + requestUrl + " could not be found in the Web application.");
            }
        }

        public SPSite(Guid id)
        {
            Data = SPFarm.Local.Sites.FirstOrDefault(s => s.Id == id);
            if (Data == null)
            {
                throw new FileNotFoundException("The site with the id " + id + " could not be found.");
            }

            openedPath = Data.Path;
        }

        internal SPSite(SPSiteData data, string path)
        {
            Data = data;
            openedPath = path;
        }

        public Guid ID
        {
            get { return Data.Id; }
        }

        public string Url
        {
            get { return Data.Url; }
        }

        public string ServerRelativeUrl
        {
            get { return Data.Path; }
        }

        public SPWeb RootWeb
        {
            get { return Data.RootWeb; }
        }

        public SPWebCollection AllWebs
        {
            get { return new SPWebCollection(Data.AllWebs.ToList()); }
        }

        public SPWebApplication WebApplication
        {
            get { return Data.WebApplication; }
        }

        public SPFeatureCollection Features
        {
            get { return Data.Features; }
        }

        public bool AllowUnsafeUpdates
        {
            get { return Data.AllowUnsafeUpdates; }
            set { Data.AllowUnsafeUpdates = value; }
        }

        public SPUser SecondaryContact
        {
            get { return Data.SecondaryContact; }
        }

        public UsageInfo Usage
        {
            get { return new UsageInfo { Storage = Data.Storage, Hits = Data.Hits }; }
        }

        public SPQuota Quota
        {
            get { return new SPQuota { StorageMaximumLevel = Data.QuotaMaximum }; }
        }

        /// <summary>True only when a site collection has exactly this URL.</summary>
        public static bool Exists(Uri url)
        {
            string path = SPWeb.NormalizePath(url.AbsolutePath);
            return SPFarm.Local.Sites.Any(s => SameServer(s.WebApplication.Url, url) && string.Equals(s.Path, path, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The deepest web on the path this site collection was opened with.</summary>
        public SPWeb OpenWeb()
        {
            return Data.AllWebs.Where(w => SPWeb.IsUnder(openedPath, w.ServerRelativeUrl)).OrderByDescending(w => w.ServerRelativeUrl.Length).First();
        }

        public SPWeb OpenWeb(Guid gWebId)
        {
            SPWeb web = Data.AllWebs.FirstOrDefault(w => w.ID == gWebId);
            if (web == null)
            {
                throw new FileNotFoundException("There is no web with the id " + gWebId + " in " + Url);
            }

            return web;
        }

        public SPWebTemplateCollection GetWebTemplates(uint LCID)
        {
            // The LCID argument is ignored in this stub: every farm template is returned whatever
            // the language, while SharePoint returns the templates for that locale.
            return new SPWebTemplateCollection(SPFarm.Local.Templates.Select(t => new SPWebTemplate(t.Key, t.Value)).ToList());
        }

        /// <summary>A handle holds nothing that needs releasing here.</summary>
        public void Dispose()
        {
        }

        /// <summary>The site collection path that the web application's managed paths give this path.</summary>
        private static string ManagedPath(SPWebApplication webApplication, string path)
        {
            string[] segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return segments.Length > 1 && webApplication.WildcardPaths.Contains(segments[0], StringComparer.OrdinalIgnoreCase) ? "/" + segments[0] + "/" + segments[1] : "/";
        }

        private static bool SameServer(Uri a, Uri b)
        {
            return string.Equals(a.Host, b.Host, StringComparison.OrdinalIgnoreCase) && a.Port == b.Port && a.Scheme == b.Scheme;
        }

        public struct UsageInfo
        {
            public long Storage;
            public long Hits;
        }
    }

    public sealed class SPQuota
    {
        public long StorageMaximumLevel { get; internal set; }
    }

    public sealed class SPWeb : IDisposable
    {
        internal readonly SPSiteData SiteData;
        internal readonly SPWeb Parent;
        internal readonly List<SPWeb> Children = new List<SPWeb>();
        internal readonly List<SPList> Lists = new List<SPList>();
        internal readonly List<SPField> AvailableFields = new List<SPField>();
        internal readonly Dictionary<string, List<string>> ContentTypes = new Dictionary<string, List<string>>();
        private readonly string path;

        internal SPWeb(SPSiteData site, SPWeb parent, string path)
        {
            SiteData = site;
            Parent = parent;
            this.path = path;
            ID = Guid.NewGuid();
            Features = new SPFeatureCollection(this, "Web");
        }

        public Guid ID { get; internal set; }

        public string Title { get; internal set; }

        public string Description { get; internal set; }

        public DateTime Created { get; internal set; }

        public bool IsMultilingual { get; internal set; }

        public SPUser Author { get; internal set; }

        public uint Language { get; internal set; }

        public string SiteLogoUrl { get; internal set; }

        public string SiteLogoDescription { get; internal set; }

        public string WebTemplate { get; internal set; }

        public short Configuration { get; internal set; }

        public bool AllowUnsafeUpdates { get; set; }

        public SPFeatureCollection Features { get; private set; }

        public string Url
        {
            get { return JoinUrl(SiteData.WebApplication, path); }
        }

        public string ServerRelativeUrl
        {
            get { return path; }
        }

        public SPSite Site
        {
            get { return new SPSite(SiteData, path); }
        }

        public bool IsRootWeb
        {
            get { return Parent == null; }
        }

        public SPWeb ParentWeb
        {
            get { return Parent; }
        }

        public Guid ParentWebId
        {
            get { return Parent == null ? Guid.Empty : Parent.ID; }
        }

        public SPWebCollection Webs
        {
            get { return new SPWebCollection(Children.ToList()); }
        }

        public SPUserCollection AllUsers
        {
            get { return new SPUserCollection(SiteData.Users.ToList()); }
        }

        public SPUserCollection SiteAdministrators
        {
            get { return new SPUserCollection(SiteData.Users.Where(u => u.IsSiteAdmin).ToList()); }
        }

        /// <summary>The site's user information list: one item per user, its ID the user's ID.</summary>
        public SPList SiteUserInfoList
        {
            get
            {
                SPList list = new SPList(this, "User Information List", path.TrimEnd('/') + "/_catalogs/users");
                list.AddField(new SPField("Name", "Account", "Text"));
                list.AddField(new SPField("SipAddress", "SIP Address", "Text"));
                foreach (SPUser user in SiteData.Users)
                {
                    list.Rows[user.ID] = new Dictionary<string, object> { { "Title", user.Name }, { "Name", user.LoginName }, { "SipAddress", user.Sip } };
                }

                return list;
            }
        }

        /// <summary>Site collection administrators hold every permission; others hold what their groups grant.</summary>
        public bool DoesUserHavePermissions(string login, SPBasePermissions permissionMask)
        {
            SPUser user = SiteData.Users.FirstOrDefault(u => string.Equals(u.LoginName, login, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                return false;
            }

            // Rights come only from the site collection's groups and are the same for every web,
            // unlike SharePoint, which checks the web's own role assignments.
            SPBasePermissions granted = user.IsSiteAdmin ? SPBasePermissions.FullMask : user.Groups.Aggregate(SPBasePermissions.EmptyMask, (all, g) => all | g.Permissions);
            return (granted & permissionMask) == permissionMask;
        }

        public SPUser EnsureUser(string logonName)
        {
            return SiteData.EnsureUser(logonName);
        }

        public SPList GetList(string strUrl)
        {
            string listPath = NormalizePath(strUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? new Uri(strUrl).AbsolutePath : strUrl);
            SPList list = SiteData.AllWebs.SelectMany(w => w.Lists).FirstOrDefault(l => string.Equals(l.ServerRelativeUrl, listPath, StringComparison.OrdinalIgnoreCase));
            if (list == null)
            {
                throw new FileNotFoundException("There is no list at " + strUrl);
            }

            return list;
        }

        /// <summary>A web holds nothing that needs releasing here.</summary>
        public void Dispose()
        {
        }

        internal IEnumerable<SPWeb> SelfAndDescendants()
        {
            return new[] { this }.Concat(Children.SelectMany(c => c.SelfAndDescendants()));
        }

        internal static string JoinUrl(SPWebApplication webApplication, string serverRelativePath)
        {
            return webApplication.Url.GetLeftPart(UriPartial.Authority) + (serverRelativePath == "/" ? "" : serverRelativePath);
        }

        internal static string NormalizePath(string path)
        {
            string trimmed = "/" + HttpUtility.UrlDecode(path ?? "").Trim('/');
            return trimmed;
        }

        internal static bool IsUnder(string path, string parentPath)
        {
            return parentPath == "/" || string.Equals(path, parentPath, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(parentPath + "/", StringComparison.OrdinalIgnoreCase);
        }
    }

    public sealed class SPWebCollection : ReadOnlyCollection<SPWeb>
    {
        internal SPWebCollection(IList<SPWeb> webs) : base(webs)
        {
        }
    }

    public sealed class SPUser
    {
        private readonly SPSiteData site;

        internal SPUser(SPSiteData site, int id, FarmUser account)
        {
            this.site = site;
            ID = id;
            LoginName = account.Login;
            Name = account.Name;
            Sip = account.Sip;
        }

        public int ID { get; private set; }

        public string LoginName { get; private set; }

        public string Name { get; private set; }

        internal string Sip { get; private set; }

        internal bool IsSiteAdmin { get; set; }

        public SPGroupCollection Groups
        {
            get { return new SPGroupCollection(site.Groups.Where(g => g.Members.Contains(this)).ToList()); }
        }
    }

    public sealed class SPUserCollection : ReadOnlyCollection<SPUser>
    {
        internal SPUserCollection(IList<SPUser> users) : base(users)
        {
        }
    }

    public sealed class SPGroup
    {
        internal readonly List<SPUser> Members = new List<SPUser>();

        internal SPGroup(string name, SPBasePermissions permissions)
        {
            Name = name;
            Permissions = permissions;
        }

        public string Name { get; private set; }

        internal SPBasePermissions Permissions { get; private set; }
    }

    public sealed class SPGroupCollection : ReadOnlyCollection<SPGroup>
    {
        internal SPGroupCollection(IList<SPGroup> groups) : base(groups)
        {
        }
    }

    public sealed class SPWebTemplate
    {
        internal SPWebTemplate(string name, string title)
        {
            Name = name;
            Title = title;
        }

        internal string Name { get; private set; }

        public string Title { get; private set; }
    }

    public sealed class SPWebTemplateCollection : ReadOnlyCollection<SPWebTemplate>
    {
        internal SPWebTemplateCollection(IList<SPWebTemplate> templates) : base(templates)
        {
        }

        /// <summary>The template named "NAME#configuration", or null.</summary>
        public SPWebTemplate this[string strName]
        {
            get { return this.FirstOrDefault(t => string.Equals(t.Name, strName, StringComparison.OrdinalIgnoreCase)); }
        }
    }

    public sealed class SPLanguage
    {
        internal SPLanguage(int lcid, string displayName)
        {
            LCID = lcid;
            DisplayName = displayName;
        }

        public int LCID { get; private set; }

        public string DisplayName { get; private set; }
    }

    public sealed class SPLanguageCollection : ReadOnlyCollection<SPLanguage>
    {
        internal SPLanguageCollection(IList<SPLanguage> languages) : base(languages)
        {
        }
    }

    public sealed class SPRegionalSettings
    {
        public static SPLanguageCollection GlobalInstalledLanguages
        {
            get { return new SPLanguageCollection(SPFarm.Local.Languages.ToList()); }
        }

        /// <summary>The first installed language is the server's own.</summary>
        public static SPLanguage GlobalServerLanguage
        {
            get { return SPFarm.Local.Languages.First(); }
        }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>Every caller here already runs with the farm account's rights.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            // In this stub the delegate runs under the caller's identity, unlike SharePoint, which
            // runs it as the application pool account.
            secureCode();
        }
    }

    /// <summary>The web that the current request's URL falls in; null outside a request.</summary>
    public sealed class SPContext
    {
        private SPContext(SPWeb web)
        {
            Web = web;
        }

        public SPWeb Web { get; private set; }

        public static SPContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                if (http == null)
                {
                    return null;
                }

                if (!http.Items.Contains(typeof(SPContext)))
                {
                    SPContext context = null;
                    try
                    {
                        context = new SPContext(new SPSite(http.Request.Url.ToString()).OpenWeb());
                    }
                    catch (FileNotFoundException)
                    {
                    }

                    http.Items[typeof(SPContext)] = context;
                }

                return (SPContext)http.Items[typeof(SPContext)];
            }
        }
    }
}
