using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010.Features.ScanJob
{
    /// <summary>
    /// Implements the Scan Job for this solution
    /// </summary>
    public class ScanJob : SPJobDefinition
    {
        /// <summary>
        /// Parameterless constructor required for job deserialization by the timer service.
        /// </summary>
        public ScanJob()
           : base()
        {
        }

        public ScanJob(SPWebApplication webApp)
           : base(GlobalConstants.ScanJobName, webApp, null, SPJobLockType.Job)
        {
            Title = GlobalConstants.ScanJobName;
        }

        /// <summary>
        /// Performs the job
        /// - adds a site listing entry (excluding the site directory itself), or updates an existing one
        /// with the required info for each site. Verifies each site to see if it is accessible, etc
        /// - checks to see if a site has been exceluded - if so, removes an existing site listing
        /// </summary>
        /// <param name="targetInstanceId"></param>
        public override void Execute(Guid targetInstanceId)
        {
            GlobalMethods global = new GlobalMethods();
            try
            {                                
                ScanJobSettings jobSettings = global.GetOrCreateScanJobSettings(WebApplication);
                ScanJobHelperMethods helper = new ScanJobHelperMethods();
                GlobalSolutionSettings farmSettings = global.GetOrCreateGlobalSolutionSettings(SPFarm.Local);
                if (farmSettings.IsSiteDirectoryConfigured)
                {      
                    using (SPSite siteDirectory = new SPSite(farmSettings.SiteDirectoryGuid))
                    {
                        using (SPWeb siteDirectoryWeb = siteDirectory.RootWeb)
                        {
                            SPList siteListings = siteDirectoryWeb.GetList(
                                global.GetSiteListingsListURL(siteDirectoryWeb));
                            // Site collections in the web application and their root webs are
                            // disposed once they are processed.
                            foreach (SPSite siteCollection in WebApplication.Sites)
                            {
                                using (siteCollection)
                                using (SPWeb siteCollectionWeb = siteCollection.RootWeb)
                                {
                                    // An entry is created or fetched before the exclusion check,
                                    // so excluded sites are briefly listed before being recycled.
                                    SPListItem siteListing = helper.GetOrCreateSiteListing(
                                        siteDirectoryWeb, siteCollectionWeb.ID.ToString().ToUpper());
                                    if (!helper.IsSiteExcluded(WebApplication, siteCollectionWeb.Url))
                                    {
                                        global.LockUpdateListItem(siteListings, siteListing.ID,
                                        helper.GetSiteBeingScannedProperties(siteDirectoryWeb, siteCollectionWeb));
                                    }
                                    else
                                    {
                                        // An excluded site has its entry recycled on every run,
                                        // including one that was only just created above.
                                        global.DeleteSiteListingItem(siteListings, siteListing.ID);
                                    }
                                }
                            }
                            global.WriteULSEntry(null, TraceSeverity.Medium, SPUtility.GetLocalizedString(
                                "$Resources:ScanJobSuccess",
                                "Microsoft.MCSUK.SPSiteDirectory2010.MessageText",
                                GlobalConstants.LanguageCode) + WebApplication.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                global.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }          
        }
    }
}
