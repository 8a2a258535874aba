/*
 * Stores one web application's scan job options in the farm configuration, as a child of that web
 * application named by its ID string, which GlobalMethods.GetOrCreateScanJobSettings looks up or
 * creates. The scan job manager page writes these fields on OK and reads them back when a web
 * application is selected, and Update saves the [Persisted] fields.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Administration.Claims;
using System.Web;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010.Features.ScanJob
{
    /// <summary>
    /// This class contains properties that are relevant for the configuration
    /// of the scan (schedule) job
    /// </summary>
    public class ScanJobSettings : SPPersistedObject
    {
        // Public properties.
        [Persisted]
        public bool UseSiteOwnersGroup;
        [Persisted]
        public bool UseManageWebPermission;
        [Persisted]
        public bool UserSiteCollectionAdministrators;
        [Persisted]
        public bool IsScanJobConfigured;
        /// <summary>
        /// The ID returned when the scan job was last created, which the manager page uses to read
        /// the job's current schedule.
        /// </summary>
        [Persisted]
        public Guid JobDefinitionGUID;
        [Persisted]
        public string ExclusionURLs;
        [Persisted]
        public bool IncludeSubSites;
        [Persisted]
        public bool UseSiteLogo;
        [Persisted]
        public bool EnsureSiteLogo;
        [Persisted]
        public string DefaultLogoURL;
        

        #region Constructors

        /// <summary>
        /// SPPersistedObject types need a parameterless constructor so stored instances can be
        /// rebuilt.
        /// </summary>
        public ScanJobSettings()
        {
        }

        public ScanJobSettings(string name, SPPersistedObject parent, Guid id)
            : base(name, parent, id)
        {
        }

        #endregion
    }
}
