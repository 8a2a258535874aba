/*
 * Removes Site Listings whose sites have disappeared, but only after the site has been missed on
 * several runs in a row. Each run reads the farm-wide settings to find the Site Directory web,
 * opens its Site Listings list, and checks every item's SiteURL with DoesSiteExist. A missing site
 * raises the item's SiteMissingCount by one. Once that count reaches the web application's
 * DeleteBrokenListingNumberScans, the item is deleted through DeleteSiteListingItem. A site that
 * is found again has its count reset to 0 through LockUpdateListItem, and both calls locate the
 * item by its ID.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    public class DeleteBrokenListingJob : SPJobDefinition
    {
        /// <summary>
        /// SPJobDefinition is a persisted object, so it needs a parameterless constructor for the
        /// stored job to be deserialized.
        /// </summary>
        public DeleteBrokenListingJob() : base() { }

        // Constructor
        public DeleteBrokenListingJob(SPWebApplication webApp)
            : base(GlobalConstants.DeleteBrokenListingJobName, webApp, null, SPJobLockType.Job)
        {
            // The job's Title and its name are both set from DeleteBrokenListingJobName.
            this.Title = GlobalConstants.DeleteBrokenListingJobName;
        }

        /// <summary>
        /// SPJobLockType.Job in the constructor means each scheduled pass runs on only one server.
        /// An exception stops the rest of the pass and is only written to ULS, not rethrown.
        /// </summary>
        public override void Execute(Guid targetInstanceId)
        {
            GlobalMethods globalMethods = new GlobalMethods();
            GlobalSolutionSettings globalSolutionSettings = globalMethods.GetOrCreateGlobalSolutionSettings(SPFarm.Local);
            
            try
            {
                // If the Site Directory site itself is gone, no listing is checked, yet the
                // success entry below is still written.
                if (globalMethods.DoesSiteExist(globalSolutionSettings.SiteDirectoryURL))
                {
                    using (SPSite siteDirectorySite = new SPSite(globalSolutionSettings.SiteDirectorySiteGuid))
                    {
                        using (SPWeb siteDirectoryWeb = siteDirectorySite.OpenWeb(globalSolutionSettings.SiteDirectoryWebGuid))
                        {
                            SPList siteListings = siteDirectoryWeb.GetList(globalMethods.GetSiteListingsListURL(siteDirectoryWeb));

                            if (siteListings.Items.Count != 0)
                            {
                                // Items is re-read on every pass. The list is walked from its end,
                                // so a deletion only shifts items that were already checked.
                                for (int SiteListingCounter = siteListings.Items.Count - 1; SiteListingCounter >= 0; SiteListingCounter--)
                                {
                                    SPListItem currentSiteListing = siteListings.Items[SiteListingCounter];
                                    Hashtable updatedProperties = new Hashtable();

                                    // SiteURL holds a URL field value in its stored string form,
                                    // which SPFieldUrlValue parses to get the Url that is tested.
                                    SPFieldUrlValue siteURLField = new SPFieldUrlValue(currentSiteListing["SiteURL"] as string);

                                    if (!globalMethods.DoesSiteExist(siteURLField.Url))
                                    {
                                        // Convert.ToInt32 turns a null count into 0, so a
                                        // listing's first miss stores 1. For example, with
                                        // DeleteBrokenListingNumberScans at 3, the count goes 1,
                                        // then 2, and on the third consecutive miss 3 >= 3 deletes
                                        // the item.
                                        int updatedScanValue = Convert.ToInt32(currentSiteListing["SiteMissingCount"]) + 1;
                                        
                                        // The threshold is read from the web application's
                                        // delete-job settings again for each missing site, not
                                        // once per run.
                                        if (updatedScanValue >= globalMethods.GetOrCreateDeleteListingJobSettings(base.WebApplication).DeleteBrokenListingNumberScans)
                                        {
                                            globalMethods.DeleteSiteListingItem(siteListings, currentSiteListing.ID);
                                        }

                                        else
                                        {
                                            updatedProperties.Add("SiteMissingCount", updatedScanValue);
                                            globalMethods.LockUpdateListItem(siteListings, currentSiteListing.ID, updatedProperties);
                                        }
                                    }

                                    else
                                    {
                                        // A site that is found again clears its misses, so only
                                        // consecutive misses lead to deletion.
                                        updatedProperties.Add("SiteMissingCount", 0);
                                        globalMethods.LockUpdateListItem(siteListings, currentSiteListing.ID, updatedProperties);
                                    }
                                }
                            }
                        }
                    }
                }

                globalMethods.WriteULSEntry(null, TraceSeverity.Medium, "DeleteBrokenListingsJob succeeded on " + base.WebApplication.Name);
            }

            catch (Exception ex)
            {
                globalMethods.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }
    }
}
