/*
 * Shared helpers for the jobs and the admin page, built around one farm-level settings object that
 * records which site collection holds the site directory. Every helper that touches the directory
 * first gets or creates those settings and does nothing when IsSiteDirectoryConfigured is false.
 * The list itself is found by appending a fixed path to the directory's root web URL. Most helpers
 * catch failures and send them to the trace log through WriteULSEntry, so callers see null, false
 * or no effect instead of an exception.
 */
using System;
using System.Collections;
using System.Threading;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    public class GlobalMethods
    {
        /// <summary>
        /// Removes the feature with force only when it is activated on the web application; an
        /// error is logged, not thrown.
        /// </summary>
        public void DeactivateFeatureInWebApp(SPWebApplication webApplication, Guid featureID)
        {
            try
            {
                if (webApplication.Features[featureID] != null)
                {
                    webApplication.Features.Remove(featureID, true);
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Deletes every job definition whose Name matches exactly, so duplicates created under the
        /// same name all go.
        /// </summary>
        public void DeleteJob(SPWebApplication webApplication, string jobName)
        {
            try
            {
                foreach (SPJobDefinition item in webApplication.JobDefinitions)
                {
                    if (item.Name == jobName)
                    {
                        item.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Either argument may be null: a non-null message and a non-null exception each become one
        /// trace line with event id 100 at the given severity, and with both null nothing is
        /// written.
        /// </summary>
        public void WriteULSEntry(Exception ex, TraceSeverity tSev, string message)
        {
            SPDiagnosticsCategory category = new SPDiagnosticsCategory(GlobalConstants.ULSCategoryName, TraceSeverity.Verbose, EventSeverity.Verbose);

            if (message != null)
            {
                SPDiagnosticsService.Local.WriteTrace(100, category, tSev, message);
            }

            if (ex != null)
            {
                SPDiagnosticsService.Local.WriteTrace(100, category, tSev, ex.ToString() + ex.StackTrace);
            }
        }

        /// <summary>
        /// Settings live under the local farm, named by the farm's Id string, so repeated calls
        /// find the same object; when none exists one is created with a new Guid and saved. If the
        /// save throws, the error is logged and the unsaved new object is still returned.
        /// </summary>
        public GlobalSolutionSettings GetOrCreateGlobalSolutionSettings(SPFarm farm)
        {
            GlobalSolutionSettings globalSettings = SPFarm.Local.GetChild<GlobalSolutionSettings>(farm.Id.ToString());

            try
            {
                if (globalSettings == null)
                {
                    globalSettings = new GlobalSolutionSettings(farm.Id.ToString(), farm, System.Guid.NewGuid());
                    globalSettings.Update();
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }

            return globalSettings;
        }

        /// <summary>
        /// Returns an empty string when no directory is configured; otherwise opens the directory
        /// site collection to build the list's server-relative URL from its root web.
        /// </summary>
        public string GetSiteListingsListURL()
        {
            string listURL = "";
            GlobalSolutionSettings globalSettings = GetOrCreateGlobalSolutionSettings(SPFarm.Local);

            if (globalSettings.IsSiteDirectoryConfigured)
            {
                using (SPSite s = new SPSite(globalSettings.SiteDirectoryGuid))
                {
                    listURL = s.RootWeb.ServerRelativeUrl.TrimEnd('/') + GlobalConstants.SiteRelativeSiteListingsListURL;
                }
            }

            return listURL;
        }

        /// <summary>
        /// Same get-or-create pattern as the farm settings, but the object is a child of the web
        /// application, named by the web application's Id.
        /// </summary>
        public Features.ScanJob.ScanJobSettings GetOrCreateScanJobSettings(SPWebApplication webApplication)
        {
            Features.ScanJob.ScanJobSettings scanJobSettings = webApplication.GetChild<Features.ScanJob.ScanJobSettings>(webApplication.Id.ToString());

            try
            {
                if (scanJobSettings == null)
                {
                    scanJobSettings = new Features.ScanJob.ScanJobSettings(webApplication.Id.ToString(), webApplication, System.Guid.NewGuid());
                    scanJobSettings.Update();
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }

            return scanJobSettings;
        }

        public Features.DeleteBrokenListingJob.DeleteBrokenListingJobSettings GetOrCreateDeleteListingJobSettings(SPWebApplication webApplication)
        {
            Features.DeleteBrokenListingJob.DeleteBrokenListingJobSettings deleteBrokenListingJobSettings = webApplication.GetChild<Features.DeleteBrokenListingJob.DeleteBrokenListingJobSettings>(webApplication.Id.ToString());

            try
            {
                if (deleteBrokenListingJobSettings == null)
                {
                    deleteBrokenListingJobSettings = new Features.DeleteBrokenListingJob.DeleteBrokenListingJobSettings(webApplication.Id.ToString(), webApplication, System.Guid.NewGuid());
                    deleteBrokenListingJobSettings.Update();
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }

            return deleteBrokenListingJobSettings;
        }

        /// <summary>
        /// Returns null when no directory is configured or opening it fails; the web application
        /// object is read before the site collection is disposed.
        /// </summary>
        public SPWebApplication GetSiteDirectoryWebApplication()
        {
            SPWebApplication siteDirectoryWebApplication = null;

            try
            {
                GlobalSolutionSettings globalSettings = GetOrCreateGlobalSolutionSettings(SPFarm.Local);
                if (globalSettings.IsSiteDirectoryConfigured)
                {
                    using (SPSite s = new SPSite(globalSettings.SiteDirectoryGuid))
                    {
                        siteDirectoryWebApplication = s.WebApplication;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }

            return siteDirectoryWebApplication;
        }

        /// <summary>
        /// Recycles rather than deletes, so a removed listing can still be restored from the
        /// recycle bin; an ID with no item throws inside the try and is only logged.
        /// </summary>
        public void DeleteSiteListingItem(int listItemID)
        {
            try
            {
                GlobalSolutionSettings globalSettings = GetOrCreateGlobalSolutionSettings(SPFarm.Local);
                if (globalSettings.IsSiteDirectoryConfigured)
                {
                    using (SPSite s = new SPSite(globalSettings.SiteDirectoryGuid))
                    {
                        SPList siteListingsListInstance = s.RootWeb.GetList(GetSiteListingsListURL());
                        SPListItem listItem = siteListingsListInstance.Items.GetItemById(listItemID);
                        listItem.Recycle();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Writes the given fields to one listing item, retrying up to
        /// SaveConflictAttemptCountThreshold times, and returns whether a save succeeded; false
        /// also covers an unconfigured directory and any failure that is not an SPException.
        /// </summary>
        public bool LockUpdateListItem(int listItemID, Hashtable fieldsToUpdate)
        {
            bool updateSuccess = false;
            try
            {
                int conflictCount = 0;
                GlobalSolutionSettings globalSettings = GetOrCreateGlobalSolutionSettings(SPFarm.Local);
                if (globalSettings.IsSiteDirectoryConfigured)
                {
                    using (SPSite s = new SPSite(globalSettings.SiteDirectoryGuid))
                    {
                        SPList siteListingsListInstance = s.RootWeb.GetList(GetSiteListingsListURL());

                        do
                        {
                            try
                            {
                                // The item is fetched again on every attempt, so a retry works on
                                // its latest stored version instead of the one that conflicted.
                                SPListItem listItem = siteListingsListInstance.Items.GetItemById(listItemID);

                                foreach (DictionaryEntry dictEntry in fieldsToUpdate)
                                {
                                    if (listItem.Fields.ContainsField(dictEntry.Key.ToString()) && dictEntry.Value != null)
                                    {
                                        listItem[dictEntry.Key.ToString()] = dictEntry.Value;
                                    }
                                }

                                // SystemUpdate(false) saves without changing the Modified and
                                // Editor values and without creating a new version.
                                listItem.SystemUpdate(false);
                                updateSuccess = true;
                            }
                            catch (SPException spex)
                            {
                                // Every SPException counts toward the limit, but only one whose
                                // message contains the localized save-conflict text waits first;
                                // others retry at once. For example, two conflicts then a success
                                // give two waits and return true, while five errors of any kind
                                // give false.
                                conflictCount++;
                                if (spex.Message.Contains(SPUtility.GetLocalizedString("$Resources:SaveConflictDetectionText", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode)))
                                {
                                    System.Random generateRandomNumber = new System.Random();
                                    // A random wait of 1000 to 4999 milliseconds spreads out
                                    // competing writers so they are less likely to collide again.
                                    System.Threading.Thread.Sleep(generateRandomNumber.Next(1000, 5000));
                                }
                            }

                        } while (!updateSuccess && conflictCount < GlobalConstants.SaveConflictAttemptCountThreshold);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }

            return updateSuccess;
        }
    }
}
