using System;
using System.Collections;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System.Runtime.InteropServices;


namespace Microsoft.TORVIRIA.SPSiteDirectory2010.Features.DeleteBrokenListingJob
{
    /// <summary>
    /// Fixed GUID ties this receiver class to the feature definition; changing it breaks the link
    /// between the feature and its receiver.
    /// </summary>
    [Guid("8272e668-a0c5-48fd-8b75-5ba8a87eadd4")]
    public class DeleteBrokenListingJobEventReceiver : SPFeatureReceiver
    {

        /// <summary>
        /// Feature Activated - Does nothing 
        /// </summary>
        /// <param name="properties"></param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>
        /// Feature Deactivating - ensures that we delete the job
        /// 
        /// NOTE: Our Job and Application Page use two different methods of deleting
        /// </summary>
        /// <param name="properties"></param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            // Deleting by job name removes the definition registered under the web application, so
            // no orphan job keeps running after the feature is gone.
            GlobalMethods gm = new GlobalMethods();
            gm.DeleteJob(properties.Feature.Parent as SPWebApplication, GlobalConstants.DeleteBrokenListingJobName);
        }
    }

    /// <summary>
    /// This class defines the additional settings that are persisted in the Job Folder
    /// GUID once configured via the Administration Page
    /// </summary>
    public class DeleteBrokenListingJobSettings : SPPersistedObject
    {
        /// <summary>
        /// Is the job configured - set to true via the Administration Page provider
        /// </summary>
        [PersistedAttribute]
        public bool IsDeleteBrokenListingJobConfigured;

        /// <summary>
        /// The GUID of the Job Definition Object created associated with this job
        /// </summary>
        [PersistedAttribute]
        public Guid JobDefinitionGUID;

        /// <summary>
        /// Once it fails this number of times, it will delete the broken site
        /// </summary>
        [PersistedAttribute]
        public int DeleteBrokenListingNumberScans;

        /// <summary>
        /// Parameterless constructor required for deserialisation from the configuration database.
        /// </summary>
        public DeleteBrokenListingJobSettings()
        { }
        /// <summary>
        /// Created under the web application, so each web application holds its own scan threshold
        /// and job GUID.
        /// </summary>
        public DeleteBrokenListingJobSettings(string name, SPPersistedObject parent, Guid id) : base(name, parent, id) { }

    }

    /// <summary>
    /// SharePoint Timer Job - that is responsible for ensuring that any sites that no longer resolve
    /// are actively recorded.
    /// </summary>
    public class DeleteBrokenListingJob : SPJobDefinition
    {
        /// <summary>
        /// Parameterless constructor is required by the timer service to rehydrate the job
        /// definition; do not remove it.
        /// </summary>
        public DeleteBrokenListingJob()
        { }

        /// <summary>
        /// This organises a new Timer Job under the supplied web application and is offered 
        /// SPJobLockType.Job to ensure that two active Job Definitions do not run.
        /// 
        /// Standard Constructor
        /// </summary>
        /// <param name="webApp"></param>
        public DeleteBrokenListingJob(SPWebApplication webApp) : base(GlobalConstants.DeleteBrokenListingJobName, webApp, null, SPJobLockType.Job)
        {
            // Title is what administrators see in the timer job list; it matches the name used by
            // FeatureDeactivating to find and delete the job.
            base.Title = GlobalConstants.DeleteBrokenListingJobName;
        }


        /// <summary>
        /// The codebase is within the Logic Layer, and runs as application pool identity 
        /// running this code.  This has implications for things such as OpenWeb(), and
        /// SPContext
        /// </summary>
        /// <param name="targetInstanceId"></param>
        public override void Execute(Guid targetInstanceId)
        {
            // Created outside the try so the catch block can still log through it.
            GlobalMethods gm = new GlobalMethods();
            try
            {
                // Read per run so a threshold changed on the administration page takes effect on
                // the next scan without recreating the job.
                DeleteBrokenListingJobSettings jobSettings = gm.GetOrCreateDeleteListingJobSettings(base.WebApplication);
                //Key Helper Class - proivides additional functions such as up to date formula's and obtaining Owners, etc
                DeleteBrokenListingJobHelperMethods hm = new DeleteBrokenListingJobHelperMethods();
                //Site Directory URL - typically the root web of the webapp hosting the 'Site Directory Portal'
                GlobalSolutionSettings settings = gm.GetOrCreateGlobalSolutionSettings(SPFarm.Local);

                // When the directory is not configured nothing is scanned, but the success entry
                // below is still written.
                if (settings.IsSiteDirectoryConfigured)
                {
                    // Opening by GUID rather than URL keeps working if the directory site
                    // collection's URL changes.
                    using (SPSite sdir_sitecol = new SPSite(settings.SiteDirectoryGuid))
                    {
                        //See http://msdn.microsoft.com/en-us/library/microsoft.sharepoint.spsite.rootweb.aspx
                        SPList listingsList = sdir_sitecol.RootWeb.GetList(gm.GetSiteListingsListURL());

                        // Items is re-queried on each access, so Count and the indexer each hit
                        // the database; the list is walked from its end, so items deleted during
                        // the loop only shift the indexes already checked.
                        if (listingsList.Items.Count != 0)
                        {
                            for (int i = listingsList.Items.Count - 1; i >= 0; i--)
                            {
                                SPListItem siteListingItem = listingsList.Items[i];

                                Hashtable fieldHashTable = new Hashtable();

                                // SPFieldUrlValue parses the stored "url, description" text; only
                                // the URL part is checked for reachability.
                                SPFieldUrlValue siteListingItemURLField = new SPFieldUrlValue(siteListingItem["SiteURL"] as string);

                                // Each unreachable scan adds one to SiteMissingCount; an empty
                                // count converts to 0, so the first failure gives 1. With a
                                // threshold of 3, the third consecutive failure deletes the
                                // listing.
                                if (!hm.DoesSiteExist(siteListingItemURLField.Url))
                                {
                                    //Missing count - we will only delete the site
                                    int iMissingCount = Convert.ToInt32(siteListingItem["SiteMissingCount"]) + 1;

                                    //after this many iterations we will assume the content authors have decommission the site - and will remove from the site directory
                                    if (iMissingCount >= jobSettings.DeleteBrokenListingNumberScans)
                                    {
                                        // Deletion goes through GlobalMethods by item ID rather
                                        // than through this item object.
                                        gm.DeleteSiteListingItem(siteListingItem.ID);
                                    }
                                    else
                                    {
                                        // A fresh hashtable per item, so only SiteMissingCount is
                                        // written for this listing.
                                        fieldHashTable.Add("SiteMissingCount", iMissingCount);
                                        gm.LockUpdateListItem(siteListingItem.ID, fieldHashTable);
                                    }
                                }
                                else
                                {
                                    //resets the count back to zero - if the site does actually come back online
                                    fieldHashTable.Add("SiteMissingCount", 0);
                                    // Any successful check resets the counter, so only consecutive
                                    // failures lead to deletion.
                                    gm.LockUpdateListItem(siteListingItem.ID, fieldHashTable);
                                }
                            }
                        }
                    }
                }
                // The web application name is appended after the localised text to show which job
                // instance finished.
                gm.WriteULSEntry(null,
                                 TraceSeverity.Medium,
                                 SPUtility.GetLocalizedString("$Resources:DeleteJobSuccess", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode) + base.WebApplication.Name);
            }
            catch (Exception ex)
            {
                // Any failure ends the whole run for this web application; remaining listings are
                // checked on the next schedule.
                gm.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }
    }
}
