using System;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;

    /// <summary>
    /// An implementation of the SPPersistedObject to allow the core properties to be saved to the farm
    /// </summary>
    public class GlobalSolutionSettings : SPPersistedObject
    {
        /// <summary>
        /// Persisted fields are serialized into the farm configuration; only fields with this
        /// attribute survive a reload.
        /// </summary>
        [Persisted]
        public Guid SiteDirectorySiteGuid;
        [Persisted]
        public Guid SiteDirectoryWebGuid;
        [Persisted]
        public string SiteDirectoryURL;
        /// <summary>
        /// Name, parent and id identify the stored object in the farm configuration.
        /// </summary>
        public GlobalSolutionSettings(string name, SPPersistedObject parent, Guid id) : base(name, parent, id)
        {
        }
        /// <summary>
        /// Parameterless constructor is needed so the persisted object can be rebuilt when loaded.
        /// </summary>
        public GlobalSolutionSettings()
        {
            
        }
    }
}
