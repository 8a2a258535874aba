/*
 * A timer job that refreshes the Site Directory's listings for every site collection in its web
 * application. Each run reads the scan settings and the farm-wide directory location, then opens
 * the directory web once. Each scanned web is handed to ScanJobHelperMethods.ProcessSiteListing,
 * which creates or updates that web's listing, or deletes the listing when the site is excluded.
 * IncludeSubSites decides whether every web in a site collection is scanned or only its root web.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.TORVIRIA.SPSiteDirectory2010.Features.ScanJob;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    public class ScanJob : SPJobDefinition
    {
        /// <summary>
        /// This parameterless constructor is needed so the stored job can be deserialized.
        /// </summary>
        public ScanJob() : base() { }

        // Constructor
        public ScanJob(SPWebApplication webApp)
            : base(GlobalConstants.ScanJobName, webApp, null, SPJobLockType.Job)
        {
            this.Title = GlobalConstants.ScanJobName;
        }

        /// <summary>
        /// If the Site Directory site is missing, no site is scanned and no success entry is
        /// written.
        /// </summary>
        public override void Execute(Guid targetInstanceId)
        {
            GlobalMethods globalMethods = new GlobalMethods();

            try
            {
                // Settings are read once at the start, so a change to IncludeSubSites takes effect
                // on the next run.
                ScanJobSettings scanJobSettings = globalMethods.GetOrCreateScanJobSettings(base.WebApplication);
                ScanJobHelperMethods scanJobHelperMethods = new ScanJobHelperMethods();
                GlobalSolutionSettings globalSolutionSettings = globalMethods.GetOrCreateGlobalSolutionSettings(SPFarm.Local);

                if (globalMethods.DoesSiteExist(globalSolutionSettings.SiteDirectoryURL))
                {
                    using (SPSite siteDirectorySite = new SPSite(globalSolutionSettings.SiteDirectorySiteGuid))
                    {
                        using (SPWeb siteDirectoryWeb = siteDirectorySite.OpenWeb(globalSolutionSettings.SiteDirectoryWebGuid))
                        {
                            // SPSite objects returned by Sites and webs from AllWebs are
                            // disposed once they are processed.
                            foreach (SPSite selectedSite in base.WebApplication.Sites)
                            {
                                using (selectedSite)
                                {
                                    if (scanJobSettings.IncludeSubSites)
                                    {
                                        foreach (SPWeb selectedWeb in selectedSite.AllWebs)
                                        {
                                            using (selectedWeb)
                                            {
                                                // The directory web stays open for the whole loop,
                                                // and each call writes into its Site Listings list.
                                                scanJobHelperMethods.ProcessSiteListing(siteDirectoryWeb, selectedWeb, base.WebApplication);
                                            }
                                        }
                                    }

                                    else
                                    {
                                        using (SPWeb selectedWeb = selectedSite.RootWeb)
                                        {
                                            scanJobHelperMethods.ProcessSiteListing(siteDirectoryWeb, selectedWeb, base.WebApplication);
                                        }
                                    }
                                }
                            }

                            globalMethods.WriteULSEntry(null, TraceSeverity.Medium, "ScanJob succeeded on " + base.WebApplication.Name);
                        }
                    }
                }          
            }

            catch (Exception ex)
            {
                // ProcessSiteListing logs its own failures. Only an exception raised outside it
                // reaches this catch, which ends the pass for all remaining sites.
                globalMethods.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }
    }
}
