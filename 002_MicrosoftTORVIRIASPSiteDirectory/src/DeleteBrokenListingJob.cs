using System;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using System.Collections;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    /// <summary>
    /// SharePoint Timer Job definition for deleting sites that no longer exist but were not removed
    /// from the Site Listings list
    /// </summary>
    public class DeleteBrokenListingJob: SPJobDefinition
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DeleteBrokenListingJob()
            : base()
        {
            
        }
    
        /// <summary>
        /// Constructor overload for the Timer job definition
        /// </summary>
        /// <param name="webApp">SPWebApplication object</param>
        public DeleteBrokenListingJob(SPWebApplication webApp)
            : base(GlobalConstants.DeleteBrokenListingJobName, webApp, null, SPJobLockType.Job)
        {
            // Title is set to the same constant as Name so DeleteJob, which matches on Name, and
            // the job list in Central Administration agree.
            this.Title = GlobalConstants.DeleteBrokenListingJobName;
        }

        /// <summary>
        /// Execute method that contains what the job does
        /// </summary>
        /// <param name="targetInstanceId">Guid as this job should run under the webapp, it is a Guid.Empty</param>
        public override void Execute(Guid targetInstanceId)
        {
            // One helper instance serves the whole run, including the logging in the catch below.
            GlobalMethods g = new GlobalMethods();

            try
            {
                // Settings are keyed by the web application id, so each web application keeps its
                // own scan threshold.
                DeleteBrokenListingJobSettings settings = g.GetOrCreateDeleteListingJobSettings(this.WebApplication);
                GlobalSolutionSettings gSettings = g.GetOrCreateGlobalSolutionSettings(SPFarm.Local);

                // Nothing is checked when the directory site itself is missing; the run still logs
                // success below.
                if (g.DoesSiteExist(gSettings.SiteDirectoryURL))
                {
                    using (SPSite siteDirectorySite = new SPSite(gSettings.SiteDirectorySiteGuid))
                    {
                        using (SPWeb siteDirectoryWeb = siteDirectorySite.OpenWeb(gSettings.SiteDirectoryWebGuid))
                        {
                            // The Items collection is read on every loop pass; the list is walked
                            // from its end, so recycling an item only shifts items already checked.
                            SPList siteListingsList = siteDirectoryWeb.GetList(g.GetSiteListingsListURL(siteDirectoryWeb));

                            if (siteListingsList.Items.Count != 0)
                            {
                                //get all items in the list and loop through them checking if the site still exists
                                //if it doesn't increment the count then check if the site has been checked enough
                                //for it to be certain the site is not there, if so delete the list item, if not
                                //then we need to update the item with the incremented check count
                                for (int i = siteListingsList.Items.Count - 1; i >= 0; i--)
                                {
                                    SPListItem li = siteListingsList.Items[i];
                                    Hashtable ht = new Hashtable();
                                    // A null SiteURL gives an empty Url, which DoesSiteExist
                                    // reports as missing, so such rows count towards deletion too.
                                    SPFieldUrlValue currentURL = new SPFieldUrlValue(li["SiteURL"] as string);

                                    if (!g.DoesSiteExist(currentURL.Url))
                                    {
                                        // A null SiteMissingCount converts to 0, so the first miss
                                        // stores 1.
                                        int missingCount = Convert.ToInt32(li["SiteMissingCount"]) + 1;

                                        // With DeleteBrokenListingNumberScans at 3, a listing is
                                        // recycled on the third consecutive miss; at 0 or 1 it is
                                        // recycled on the first miss.
                                        if (missingCount >= settings.DeleteBrokenListingNumberScans)
                                        {
                                            g.DeleteSiteListingItem(siteListingsList, li.ID);
                                        }
                                        else
                                        {
                                            ht.Add("SiteMissingCount", missingCount);
                                            g.LockUpdateListItem(siteListingsList, li.ID, ht);                                            
                                        }
                                    }
                                    else
                                    {
                                        // Any successful check resets the counter, so only
                                        // consecutive misses lead to deletion.
                                        ht.Add("SiteMissingCount", 0);
                                        g.LockUpdateListItem(siteListingsList, li.ID, ht);  
                                    }
                                }
                            }
                        }
                    }
                }

                // Written after the loop even when the directory was absent; per item failures are
                // logged inside the helpers and do not reach the catch.
                g.WriteULSEntry(null, Microsoft.SharePoint.Administration.TraceSeverity.Medium, "DeleteBrokenListingsJob succeeded on " + this.WebApplication.Name);
            }
            catch (Exception ex)
            {
                g.WriteULSEntry(ex, Microsoft.SharePoint.Administration.TraceSeverity.Unexpected, null);
            }
        }
    }
}
