using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    /// <summary>
    /// Custom Persisted Object
    /// This is a global class (not associated with any specific site) that
    /// is used to save and store the settings and state in the SharePoint
    /// Configuration database.
    /// 
    /// When a value such as SiteDirectoryGuid is saved to this object, 
    /// it will maintain the value despite recycling the Application Pool
    /// or restarting the SPTimerV4 service
    /// </summary>
    public class GlobalSolutionSettings : SPPersistedObject
    {
        /// <summary>
        /// Full Trust code does not store / interact with the Site directory.  It takes the URL of the
        /// site directory, and then obtains the GUID (stored here) to point the site directory.
        /// </summary>    
        [PersistedAttribute]
        public Guid SiteDirectoryGuid;

        /// <summary>
        /// The boolean indicating that is the site directory has been configured, a GUID stored above
        /// and the root web has a pre- configured list.
        /// 
        /// This functionality is similar in approach to the Site User Info list in a web application - albeit
        /// it is a custom web list. 
        /// </summary>
        [PersistedAttribute]
        public bool IsSiteDirectoryConfigured;

        /// <summary>
        /// The URL of the site directory site collection when it was configured, used to check
        /// that it still exists.
        /// </summary>
        [PersistedAttribute]
        public Uri SiteDirectoryURI;

        #region constructors
        /// <summary>
        /// Parameterless constructor is needed so SharePoint can rebuild the persisted object from
        /// the configuration database; persisted fields are restored after construction.
        /// </summary>
        public GlobalSolutionSettings()
        { }

        /// <summary>
        /// Name and id identify this object under its parent; GetOrCreateGlobalSolutionSettings is
        /// expected to pass the same name each time so the existing record is found rather than a
        /// second one created.
        /// </summary>
        public GlobalSolutionSettings(string name, SPPersistedObject parent, Guid id)
            : base(name, parent, id)
        {}
        #endregion
    }
}
