using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.TORVIRIA.SPSiteDirectory2010.Features.ScanJob;
using Microsoft.TORVIRIA.SPSiteDirectory2010.Features.DeleteBrokenListingJob;
using System.Collections;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    /// <summary>
    /// This class contains common methods that are used at different levels of the code
    /// </summary>
    public class GlobalMethods
    {
        /// <summary>
        /// Deactivates the specified feature from the specified web application.
        /// If the web application is null, then it deactivates the feature from all the
        /// current web applications for the farm
        /// </summary>
        /// <param name="webApplication">the web application from which to deactivate the feature</param>
        /// <param name="featureID">the feature to deactivate</param>
        public void DeactivateFeatureInWebApp(SPWebApplication webApplication, Guid featureID)
        {
            // Failures are logged and swallowed, so callers cannot tell whether the feature was
            // removed.
            try
            {
                if (webApplication != null)
                {
                    SPFeature feature = webApplication.Features[featureID];
                    if (feature != null)
                    {
                        // The second argument forces removal, so the deactivating receiver still
                        // runs even if the feature is in a faulted state.
                        webApplication.Features.Remove(featureID, true);
                    }
                }
                else
                {
                    // A null web application means every content web application in the farm is
                    // affected.
                    foreach (SPWebApplication webApp in SPWebService.ContentService.WebApplications)
                    {
                        SPFeature feature = webApp.Features[featureID];
                        if (feature != null)
                        {
                            webApp.Features.Remove(featureID, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Re-activates the specified feature (deactivating it first) on the specified
        /// web application.  Creates a relevant job instance when re-activating.
        /// </summary>
        /// <param name="webApplication">the web application to activate the feature on</param>
        /// <param name="featureID">the feature to activate</param>
        /// <param name="jobName">the job instance to create</param>
        /// <param name="schedule">the schedule for the job that will be created</param>
        /// <returns>the Guid of the job that was created</returns>
        public Guid ReActivateFeatureInWebApp(SPWebApplication webApplication, Guid featureID, string jobName, SPSchedule schedule)
        {
            // Stays Guid.Empty when jobName matches neither known job or when any step throws.
            Guid returnValue = new Guid();
            try
            {
                // Deactivating first both clears any previous job through the feature receiver and
                // prevents Add from failing on an already active feature.
                DeactivateFeatureInWebApp(webApplication, featureID);
                webApplication.Features.Add(featureID, true);
                // Job names are compared by exact string, so only these two constants create a
                // job; any other name activates the feature but schedules nothing.
                if (jobName == GlobalConstants.ScanJobName)
                {
                    ScanJob job = new ScanJob(webApplication);
                    job.Schedule = schedule;
                    job.Update();
                    returnValue = job.Id;
                }
                else if (jobName == GlobalConstants.DeleteBrokenListingJobName)
                {
                    DeleteBrokenListingJob job = new DeleteBrokenListingJob(webApplication);
                    job.Schedule = schedule;
                    job.Update();
                    returnValue = job.Id;
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
            return returnValue;
        }

        /// <summary>
        /// Deletes the specified job from the web application
        /// </summary>
        /// <param name="webApplication">the web application to delete the job from</param>
        /// <param name="jobName">the name of the job to delete - not the title</param>
        public void DeleteJob(SPWebApplication webApplication, string jobName)
        {
            try
            {
                // Matches on Name, not Title. Deleting while enumerating can throw; that exception
                // is logged and any remaining matches are then left in place.
                foreach (SPJobDefinition JobDefinition in webApplication.JobDefinitions)
                {
                    if (JobDefinition.Name == jobName)
                    {
                        JobDefinition.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Writes a ULS log entry
        /// </summary>
        /// <param name="ex">the exception to write</param>
        /// <param name="tSev">the type of trace that should be written</param>
        /// <param name="message">the extended message to write to the ULS if required</param>
        public void WriteULSEntry(Exception ex, TraceSeverity tSev, string message)
        {
            // A new category object is built on every call. Both the message and the exception are
            // written when both are given, each with event id 100.
            SPDiagnosticsCategory category = new SPDiagnosticsCategory(GlobalConstants.ULSCategoryName, TraceSeverity.Verbose, EventSeverity.Verbose);
            if (message != null)
            {
                SPDiagnosticsService.Local.WriteTrace(100, category, tSev, message);
            }
            if (ex != null)
            {
                // ex.ToString() already includes the stack trace, so the trace appears twice in
                // the entry.
                SPDiagnosticsService.Local.WriteTrace(100, category, tSev, ex.ToString() + ex.StackTrace);
            }
        }

        /// <summary>
        /// Retrieves or creates the configuration settings object
        /// </summary>
        /// <param name="farm">the farm configuration settings reside in</param>
        /// <returns>the farm settings for the solution</returns>
        public GlobalSolutionSettings GetOrCreateGlobalSolutionSettings(SPFarm farm)
        {
            // The lookup uses the farm id string as the child name, which keeps at most one
            // settings object per farm. This line sits outside the try, so a failure here reaches
            // the caller unlogged.
            GlobalSolutionSettings setting = 
                SPFarm.Local.GetChild<GlobalSolutionSettings>(farm.Id.ToString());
            try
            {
                if (setting == null)
                {
                    setting = new GlobalSolutionSettings(farm.Id.ToString(), farm, Guid.NewGuid());
                    setting.Update();
                }                
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
            return setting;
        }

        /// <summary>
        /// Retrieves the site-relative server path for the site listings list
        /// </summary>
        /// <param name="siteDirectoryWeb">the SPWeb object for the site directory web</param>
        /// <returns>the site-relative server path for the site listings list</returns>
        public string GetSiteListingsListURL(SPWeb siteDirectoryWeb)
        {
            string returnValue = "";
            try
            {
                // The trailing slash is trimmed so that a root web ("/") gives
                // "/Lists/SiteListingsInstance" rather than a double slash; a web at "/sites/dir/"
                // gives "/sites/dir/Lists/SiteListingsInstance".
                returnValue = siteDirectoryWeb.ServerRelativeUrl.TrimEnd('/') + 
                    GlobalConstants.SiteRelativeSiteListingsListURL;
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
            return returnValue;
        }

        /// <summary>
        /// Retrieves the server path for the site listings list of the configured site directory
        /// </summary>
        /// <returns>the server path, or an empty string when no site directory is configured</returns>
        public string GetSiteListingsListURL()
        {
            string returnValue = "";
            GlobalSolutionSettings setting = GetOrCreateGlobalSolutionSettings(SPFarm.Local);
            if (setting.IsSiteDirectoryConfigured)
            {
                using (SPSite siteDirectory = new SPSite(setting.SiteDirectoryGuid))
                {
                    returnValue = GetSiteListingsListURL(siteDirectory.RootWeb);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Retrieves the web application that holds the configured site directory
        /// </summary>
        /// <returns>the web application, or null when no site directory is configured</returns>
        public SPWebApplication GetSiteDirectoryWebApplication()
        {
            SPWebApplication returnValue = null;
            try
            {
                GlobalSolutionSettings setting = GetOrCreateGlobalSolutionSettings(SPFarm.Local);
                if (setting.IsSiteDirectoryConfigured)
                {
                    using (SPSite siteDirectory = new SPSite(setting.SiteDirectoryGuid))
                    {
                        returnValue = siteDirectory.WebApplication;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
            return returnValue;
        }

        /// <summary>
        /// Retrieves or creates the settings object for the scan job
        /// </summary>
        /// <param name="webApplication">the web application the scan job will be executed on</param>
        /// <returns>the settings for the scan job</returns>
        public ScanJobSettings GetOrCreateScanJobSettings(SPWebApplication webApplication)
        {
            // Keyed by the web application id, so each web application has at most one settings
            // object. Failures on this lookup are not caught here.
            ScanJobSettings setting = webApplication.GetChild<ScanJobSettings>(webApplication.Id.ToString());
            try
            {
                if (setting == null)
                {
                    setting = new ScanJobSettings(webApplication.Id.ToString(), webApplication, Guid.NewGuid());
                    setting.Update();
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
            return setting;
        }

        /// <summary>
        /// Retrieves or creates the settings object for the job to delete broken listings
        /// </summary>
        /// <param name="webApplication">the web application the job will be executed on</param>
        /// <returns>the settings for the job to delete broken listings</returns>
        public DeleteBrokenListingJobSettings GetOrCreateDeleteListingJobSettings(SPWebApplication webApplication)
        {
            DeleteBrokenListingJobSettings setting = 
                webApplication.GetChild<DeleteBrokenListingJobSettings>(webApplication.Id.ToString());
            try
            {
                if (setting == null)
                {
                    setting = new DeleteBrokenListingJobSettings(
                        webApplication.Id.ToString(), webApplication, Guid.NewGuid());
                    setting.Update();
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
            return setting;
        }

        /// <summary>
        /// Deletes the specified site listing item from the page library to the recycle bin
        /// </summary>
        /// <param name="siteListingsList">the site listings that the item belongs to</param>
        /// <param name="listItemID">the ID of the list item to recycle</param>
        public void DeleteSiteListingItem(SPList siteListingsList, int listItemID)
        {
            try
            {
                SPListItem item = siteListingsList.Items.GetItemById(listItemID);
                // Recycle moves the item to the recycle bin instead of deleting it permanently; a
                // missing id throws and is only logged.
                item.Recycle();
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Deletes the specified site listing item of the configured site directory to the recycle bin
        /// </summary>
        /// <param name="listItemID">the ID of the list item to recycle</param>
        public void DeleteSiteListingItem(int listItemID)
        {
            try
            {
                DeleteSiteListingItem(GetSiteListingsList(), listItemID);
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Locks and updates a specified site listing item of the configured site directory
        /// </summary>
        /// <param name="listItemID">the ID of the item to update</param>
        /// <param name="fieldsToUpdate">a hash table of the fields and their values that should be
        /// set on the list item</param>
        public void LockUpdateListItem(int listItemID, Hashtable fieldsToUpdate)
        {
            try
            {
                LockUpdateListItem(GetSiteListingsList(), listItemID, fieldsToUpdate);
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Opens the site listings list of the configured site directory
        /// </summary>
        private SPList GetSiteListingsList()
        {
            GlobalSolutionSettings setting = GetOrCreateGlobalSolutionSettings(SPFarm.Local);
            using (SPSite siteDirectory = new SPSite(setting.SiteDirectoryGuid))
            {
                return siteDirectory.RootWeb.GetList(GetSiteListingsListURL(siteDirectory.RootWeb));
            }
        }

        /// <summary>
        /// Locks and updates a specified list item on a list
        /// </summary>
        /// <param name="siteListingsList">the list/library to find the list item within</param>
        /// <param name="listItemID">the ID of the item to update</param>
        /// <param name="fieldsToUpdate">a hash table of the fields and their values that should be
        /// set on the list item</param>
        public void LockUpdateListItem(SPList siteListingsList, int listItemID, Hashtable fieldsToUpdate)
        {
            try
            {
                // Tries the update at most twice in total, covering a single save conflict from
                // concurrent edits. A second failure is logged and the update is dropped.
                try
                {
                    AttemptUpdateListItem(siteListingsList, listItemID, fieldsToUpdate);
                }
                catch
                {
                    AttemptUpdateListItem(siteListingsList, listItemID, fieldsToUpdate);
                }                
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Actually performs the operation of updating the item
        /// - isolated to allow for retries
        /// </summary>
        /// <param name="siteListingsList">the list/library to find the list item within</param>
        /// <param name="listItemID">the ID of the item to update</param>
        /// <param name="fieldsToUpdate">a hash table of the fields and their values that should be
        /// set on the list item</param>
        private static void AttemptUpdateListItem(SPList siteListingsList, int listItemID, Hashtable fieldsToUpdate)
        {
            SPListItem item = siteListingsList.Items.GetItemById(listItemID);
            foreach (DictionaryEntry field in fieldsToUpdate)
            {
                // Keys that are not fields on the list, and null values, are skipped, so a null
                // can never clear an existing value.
                if (item.Fields.ContainsField(field.Key.ToString()) && field.Value != null)
                {
                    item[field.Key.ToString()] = field.Value;
                }
            }
            // SystemUpdate(false) saves without changing Modified or Editor and without creating a
            // new version.
            item.SystemUpdate(false);
        }
    }
}
