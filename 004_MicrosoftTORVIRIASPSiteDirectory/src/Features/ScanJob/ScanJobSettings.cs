/*
 * Scan job settings stored in the farm configuration under a web application. Each field marked
 * PersistedAttribute is saved with the object when Update is called, and
 * GetOrCreateScanJobSettings keeps one instance per web application, named by its Id.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010.Features.ScanJob
{
    public class ScanJobSettings : SPPersistedObject
    {
        [PersistedAttribute()]
        public bool UseSiteOwnersGroup;

        [PersistedAttribute()]
        public bool UseManageWebPermission;

        [PersistedAttribute()]
        public bool UserSiteCollectionAdministrators;

        [PersistedAttribute()]
        public bool IsScanJobConfigured;

        [PersistedAttribute()]
        public Guid JobDefinitionGUID;

        [PersistedAttribute()]
        public string ExclusionURLs;

        /// <summary>
        /// Used when SharePoint loads the stored object.
        /// </summary>
        public ScanJobSettings()
        { }

        public ScanJobSettings(string name, SPPersistedObject parent, Guid id)
            : base(name, parent, id)
        { }
    }
}
