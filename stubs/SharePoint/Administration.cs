// Stand-in for SharePoint 2010 (Microsoft.SharePoint.Administration): the farm's configuration
// store, web applications, timer job definitions, schedules and the ULS log, all in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>Marks a field that is kept with its object in the configuration store.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PersistedAttribute : Attribute
    {
    }

    /// <summary>
    /// An object of the configuration store. Children of one parent are unique by type and name;
    /// an object is stored by its first Update and removed by Delete.
    /// </summary>
    public class SPPersistedObject
    {
        internal readonly List<SPPersistedObject> Children = new List<SPPersistedObject>();
        private bool stored;

        protected SPPersistedObject()
        {
        }

        protected SPPersistedObject(string name, SPPersistedObject parent, Guid id)
        {
            Name = name;
            Parent = parent;
            Id = id;
        }

        public string Name { get; set; }

        public Guid Id { get; set; }

        public SPPersistedObject Parent { get; private set; }

        public Hashtable Properties { get; } = new Hashtable();

        public T GetChild<T>(string name) where T : SPPersistedObject
        {
            return Children.OfType<T>().FirstOrDefault(c => c.GetType() == typeof(T) && c.Name == name);
        }

        /// <summary>
        /// Once an object is stored, a later Update here returns at once, since the stored object
        /// is this same instance; SharePoint writes the object's changes to the configuration
        /// database on each Update.
        /// </summary>
        public virtual void Update()
        {
            if (stored)
            {
                return;
            }

            if (Parent.Children.Any(c => c.GetType() == GetType() && c.Name == Name))
            {
                throw new SPDuplicateObjectException(string.Format("An object of the type {0} named \"{1}\" already exists under the parent {2}.", GetType().FullName, Name, Parent.Name));
            }

            Parent.Children.Add(this);
            stored = true;
        }

        public virtual void Delete()
        {
            Parent.Children.Remove(this);
            stored = false;
        }

        /// <summary>Nothing is provisioned outside the store in this stand-in, so Delete has done it all.</summary>
        public virtual void Unprovision()
        {
        }

        /// <summary>Objects are read from the store itself, which keeps no separate cache.</summary>
        public virtual void Uncache()
        {
        }
    }

    /// <summary>Thrown when a second object of one type and name is stored under one parent.</summary>
    public class SPDuplicateObjectException : SPException
    {
        public SPDuplicateObjectException(string message) : base(message)
        {
        }
    }

    /// <summary>The farm: root of the configuration store, its web applications and definitions.</summary>
    public sealed class SPFarm : SPPersistedObject
    {
        private static SPFarm local;

        internal readonly List<SPWebApplication> WebApplications = new List<SPWebApplication>();
        internal readonly Dictionary<Guid, FeatureDefinition> FeatureDefinitions = new Dictionary<Guid, FeatureDefinition>();
        internal readonly Dictionary<string, string> Templates = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<SPLanguage> Languages = new List<SPLanguage>();
        internal readonly List<FarmUser> Users = new List<FarmUser>();
        internal readonly List<SPSiteData> DeletedSites = new List<SPSiteData>();

        private SPFarm() : base("Farm", null, Guid.NewGuid())
        {
        }

        public static SPFarm Local
        {
            get { return local ?? (local = new SPFarm()); }
        }

        internal IEnumerable<SPSiteData> Sites
        {
            get { return WebApplications.SelectMany(w => w.SiteData); }
        }
    }

    /// <summary>A known account of the farm's directory, which EnsureUser can add to a site.</summary>
    internal sealed class FarmUser
    {
        internal string Login;
        internal string Name;
        internal string Sip;
    }

    public enum SPUrlZone
    {
        Default,
        Intranet,
        Internet,
        Custom,
        Extranet
    }

    public sealed class SPWebApplication : SPPersistedObject
    {
        internal readonly List<SPSiteData> SiteData = new List<SPSiteData>();
        internal Uri Url;
        internal string[] WildcardPaths = { "sites" };

        internal SPWebApplication(string name, Uri url) : base(name, SPFarm.Local, Guid.NewGuid())
        {
            Url = url;
            Features = new SPFeatureCollection(this, "WebApplication");
        }

        public SPFeatureCollection Features { get; private set; }

        public SPSiteCollection Sites
        {
            get { return new SPSiteCollection(SiteData.Select(s => new SPSite(s, s.Path)).ToList()); }
        }

        public SPJobDefinitionCollection JobDefinitions
        {
            get { return new SPJobDefinitionCollection(Children.OfType<SPJobDefinition>().ToList()); }
        }

        /// <summary>
        /// The zone is ignored and the web application's one URL is returned; SharePoint gives the
        /// public URL mapped to that zone.
        /// </summary>
        public Uri GetResponseUri(SPUrlZone zone)
        {
            return Url;
        }
    }

    public sealed class SPSiteCollection : ReadOnlyCollection<SPSite>
    {
        internal SPSiteCollection(IList<SPSite> sites) : base(sites)
        {
        }
    }

    public sealed class SPWebApplicationCollection : ReadOnlyCollection<SPWebApplication>
    {
        internal SPWebApplicationCollection(IList<SPWebApplication> webApplications) : base(webApplications)
        {
        }
    }

    public sealed class SPWebService
    {
        public static SPWebService ContentService { get; } = new SPWebService();

        public SPWebApplicationCollection WebApplications
        {
            get { return new SPWebApplicationCollection(SPFarm.Local.WebApplications.ToList()); }
        }
    }

    /// <summary>A server of the farm; this stand-in has none, so jobs run wherever the host runs them.</summary>
    public sealed class SPServer
    {
    }

    public enum SPJobLockType
    {
        None,
        ContentDatabase,
        Job
    }

    /// <summary>A timer job, stored as a child of its web application.</summary>
    public class SPJobDefinition : SPPersistedObject
    {
        protected SPJobDefinition()
        {
        }

        /// <summary>
        /// The server and lock type are dropped here, unlike SharePoint, which keeps them on the
        /// job as its Server and LockType.
        /// </summary>
        protected SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
            : base(name, webApplication, Guid.NewGuid())
        {
        }

        public string Title { get; set; }

        public SPSchedule Schedule { get; set; }

        public SPWebApplication WebApplication
        {
            get { return Parent as SPWebApplication; }
        }

        public virtual void Execute(Guid targetInstanceId)
        {
        }
    }

    public sealed class SPJobDefinitionCollection : ReadOnlyCollection<SPJobDefinition>
    {
        internal SPJobDefinitionCollection(IList<SPJobDefinition> jobs) : base(jobs)
        {
        }

        public SPJobDefinition this[Guid id]
        {
            get { return this.FirstOrDefault(j => j.Id == id); }
        }
    }

    /// <summary>
    /// A job schedule in its text form: "every 5 minutes between 0 and 59",
    /// "hourly between 0 and 59" or "daily at 03:00:00".
    /// </summary>
    public class SPSchedule
    {
        private readonly string text;

        private SPSchedule(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Only these three forms are read here, and anything else throws; SharePoint also reads
        /// weekly, monthly and yearly schedules.
        /// </summary>
        public static SPSchedule FromString(string recurrenceValue)
        {
            string value = (recurrenceValue ?? "").Trim().ToLowerInvariant();
            Match match = Regex.Match(value, @"^every (\d+) minutes between (\d+) and (\d+)$");
            if (match.Success && InRange(match, 1, 1, 59) && InRange(match, 2, 0, 59) && InRange(match, 3, Number(match, 2), 59))
            {
                return new SPSchedule(string.Format("every {0} minutes between {1} and {2}", Number(match, 1), Number(match, 2), Number(match, 3)));
            }

            match = Regex.Match(value, @"^hourly between (\d+) and (\d+)$");
            if (match.Success && InRange(match, 1, 0, 59) && InRange(match, 2, Number(match, 1), 59))
            {
                return new SPSchedule(string.Format("hourly between {0} and {1}", Number(match, 1), Number(match, 2)));
            }

            match = Regex.Match(value, @"^daily at (\d+):(\d+):(\d+)$");
            if (match.Success && InRange(match, 1, 0, 23) && InRange(match, 2, 0, 59) && InRange(match, 3, 0, 59))
            {
                return new SPSchedule(new TimeSpan(Number(match, 1), Number(match, 2), Number(match, 3)).ToString(@"'daily at 'hh\:mm\:ss"));
            }

            throw new FormatException("Not a schedule: " + recurrenceValue);
        }

        private static int Number(Match match, int group)
        {
            return int.Parse(match.Groups[group].Value);
        }

        private static bool InRange(Match match, int group, int low, int high)
        {
            return match.Groups[group].Value.Length < 4 && Number(match, group) >= low && Number(match, group) <= high;
        }

        public override string ToString()
        {
            return text;
        }
    }

    public enum TraceSeverity
    {
        None = 0,
        Unexpected = 10,
        Monitorable = 15,
        High = 20,
        Medium = 50,
        Verbose = 100,
        VerboseEx = 200
    }

    public enum EventSeverity
    {
        None = 0,
        ErrorCritical = 1,
        Error = 10,
        Warning = 50,
        Information = 80,
        Verbose = 100
    }

    public class SPDiagnosticsCategory
    {
        /// <summary>
        /// The default trace and event severities are ignored here, unlike SharePoint, which keeps
        /// them on the category.
        /// </summary>
        public SPDiagnosticsCategory(string name, TraceSeverity traceDefault, EventSeverity eventDefault)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>The ULS log: trace lines kept in order for the host to read back.</summary>
    public sealed class SPDiagnosticsService
    {
        internal readonly List<string> Lines = new List<string>();

        public static SPDiagnosticsService Local { get; } = new SPDiagnosticsService();

        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output, params object[] data)
        {
            string text = data != null && data.Length > 0 ? string.Format(output, data) : output;
            Lines.Add(string.Format("{0:HH:mm:ss.ff}\t{1}\t{2}\t{3}\t{4}", DateTime.Now, category.Name, severity, id, text));
        }
    }
}
