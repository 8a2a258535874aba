using System;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Net;
using System.Collections;
using System.Web.UI.WebControls;
using System.Text;
using Microsoft.TORVIRIA.SPSiteDirectory2010.Features.ScanJob;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    /// <summary>
    /// Methods that are called from elsewhere in the
    /// project to perform common actions
    /// </summary>
    public class GlobalMethods
    {
        #region SharePoint Timer Job & Feature methods
        /// <summary>
        /// Method to deactivate a feature based on the specified webapp... mainly used when an
        /// updated SSP timer is installed then we need to deactivate the webapp one
        /// </summary>
        /// <param name="webApplication">SPWebApplication object</param>
        /// <param name="featureID">Guid of the feature</param>
        public void DeactivateFeatureInWebApp(SPWebApplication webApplication, Guid featureID)
        {
            // Errors are logged, not rethrown, so callers cannot tell whether the feature was
            // removed.
            try
            {
                SPFeature sourceSiteFeature = null;
                // A null web application means the feature is removed from every content web
                // application in the farm.
                if (webApplication != null)
                {
                    sourceSiteFeature = webApplication.Features[featureID];
                    if (sourceSiteFeature != null)
                        webApplication.Features.Remove(featureID, true);
                }
                else
                {
                    // Remove with force true also removes the feature when its definition cannot
                    // be found.
                    foreach (SPWebApplication webApp in SPWebService.ContentService.WebApplications)
                    {
                        sourceSiteFeature = webApp.Features[featureID];
                        if (sourceSiteFeature != null)
                            webApp.Features.Remove(featureID, true);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, Microsoft.SharePoint.Administration.TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Reactivate the specified feature in the specified webapp
        /// </summary>
        /// <param name="webApplication">SPWebApplication object</param>
        /// <param name="featureID">Guid of the feature</param>
        /// <param name="jobName">Job name, we can delete the job here before recreating it under the webapp with the passed schedule</param>
        /// <param name="schedule">SPSchedule object</param>
        /// <returns>Scheduled Guid</returns>
        public Guid ReActivateFeatureInWebApp(SPWebApplication webApplication, Guid featureID, string jobName, SPSchedule schedule)
        {
            // Stays Guid.Empty when any step fails or when jobName matches neither known job.
            Guid retGuid = new Guid();

            try
            {
                //deactivate and delete the job and the feature, hopefully no waiting timer job after the update so the
                //new one can just kick in, the delete though is useful as if a job is running it stops this from happening
                DeactivateFeatureInWebApp(webApplication, featureID);
                // The old job is deleted before the feature is added back, so at most one job of
                // that name remains scheduled afterwards.
                DeleteJob(webApplication, jobName);
                
                // Unlike DeactivateFeatureInWebApp, a null web application is not handled here and
                // ends in the catch.
                webApplication.Features.Add(featureID, true);

                // Only the two known job names get a job created; any other name just reactivates
                // the feature.
                if (jobName == GlobalConstants.ScanJobName)
                {
                    ScanJob job = new ScanJob(webApplication);
                    job.Schedule = schedule;
                    // Update persists the job definition in the configuration store; without it
                    // the schedule is never registered.
                    job.Update();
                    retGuid = job.Id;
                }
                else if (jobName == GlobalConstants.DeleteBrokenListingJobName)
                {
                    DeleteBrokenListingJob job = new DeleteBrokenListingJob(webApplication);
                    job.Schedule = schedule;
                    job.Update();
                    retGuid = job.Id;
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, Microsoft.SharePoint.Administration.TraceSeverity.Unexpected, null);
            }

            return retGuid;
        }        
        
        /// <summary>
        /// Deletes the specified timer job from the job definition collection
        /// </summary>
        /// <param name="webApplication">SPWebApplication web application where the job lives</param>
        /// <param name="jobName">string name of the job to delete</param>
        public void DeleteJob(SPWebApplication webApplication, string jobName)
        {
            // Every job of that name is deleted, not only the first; on failure the loop stops and
            // the rest remain.
            try
            {
                foreach (SPJobDefinition currentjob in webApplication.JobDefinitions)
                {
                    if (currentjob.Name == jobName)
                        currentjob.Delete();
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, Microsoft.SharePoint.Administration.TraceSeverity.Unexpected, null);
            }
        }        
        #endregion

        #region SharePoint ULS
        /// <summary>
        /// Writes a SharePoint uls error message
        /// </summary>
        /// <param name="ex">Exception object, can be null if message is provided</param>
        /// <param name="tSev">SPTraceSeverity i.e. TraceSeverity.Unexpected</param>
        /// <param name="message">An optional custom message to be written instead of exception details</param>
        public void WriteULSEntry(Exception ex, Microsoft.SharePoint.Administration.TraceSeverity tSev, string message = null)
        {
            // The category is built on each call; the trace id 100 is shared by every entry this
            // class writes.
            SPDiagnosticsCategory cat = new SPDiagnosticsCategory(GlobalConstants.ULSCategoryName, Microsoft.SharePoint.Administration.TraceSeverity.Verbose, Microsoft.SharePoint.Administration.EventSeverity.Verbose);
            
            // The exception text is written only when no message is given; a message always wins
            // over the exception.
            if (String.IsNullOrEmpty(message) && ex != null)
                SPDiagnosticsService.Local.WriteTrace(100, cat, tSev, ex.ToString() + ex.StackTrace);

            if (!String.IsNullOrEmpty(message))
                SPDiagnosticsService.Local.WriteTrace(100, cat, tSev, message);
        }
        #endregion

        #region Global/Setting/Site Listing Methods
        /// <summary>
        /// Gets or creates the global solution settings object that is stored
        /// in the farm key/value store, contains properties such as
        /// Site guid and Web guid for the destination site/web where the
        /// site listing list is
        /// </summary>
        /// <param name="farm">SPFarm object that gets passed for configuration</param>
        /// <returns>GlobalSolutionSettings object</returns>
        public GlobalSolutionSettings GetOrCreateGlobalSolutionSettings(SPFarm farm)
        {
            // The lookup uses SPFarm.Local whatever farm is passed, while creation below parents
            // to the passed farm.
            GlobalSolutionSettings settings = SPFarm.Local.GetChild<GlobalSolutionSettings>(farm.Id.ToString());

            try
            {
                // Unsafe updates are needed for a persisted object write during a web request;
                // timer jobs have no SPContext and skip this.
                if (SPContext.Current != null)
                {
                    SPContext.Current.Web.AllowUnsafeUpdates = true;
                }

                if (settings == null)
                {
                    settings = new GlobalSolutionSettings(farm.Id.ToString(), farm, Guid.NewGuid());
                    settings.Update();
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, Microsoft.SharePoint.Administration.TraceSeverity.Unexpected, null);
            }
            finally
            {
                // Reset even when Update throws, so unsafe updates do not stay allowed for the
                // rest of the request.
                if (SPContext.Current != null)
                {
                    SPContext.Current.Web.AllowUnsafeUpdates = false;
                }
            }

            // Can be null when the create step failed, since the error is only logged.
            return settings;
        }

        /// <summary>
        /// Removes the site directory guids that are stored in the SPFarm property bag
        /// we often use this when the guid is no longer valid somehow, i.e. the Site Collection
        /// has been deleted etc
        /// </summary>
        /// <param name="farm">SPFarm object that gets passed for configuration</param>
        public void ResetGlobalSolutionSettings(SPFarm farm)
        {
            // Creates the settings object first if absent, which is then deleted straight away.
            GlobalSolutionSettings settings = GetOrCreateGlobalSolutionSettings(farm);

            try
            {
                // The named properties are removed before the object itself is deleted from the
                // farm.
                settings.Properties.Remove("SiteDirectorySiteGuid");
                settings.Properties.Remove("SiteDirectoryWebGuid");
                settings.Delete();
            }
            catch(Exception ex)
            {
                WriteULSEntry(ex, Microsoft.SharePoint.Administration.TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Returns the server relative URL for the site listings list
        /// if the webs URL is empty '' then just return the default constant
        /// </summary>
        /// <param name="siteDirectoryWeb">The SPWeb object for the site directory site</param>
        /// <returns>Returns the server relative URL</returns>
        public string GetSiteListingsListURL(SPWeb siteDirectoryWeb)
        {
            string retItem = "";

            try
            {
               // A root web has ServerRelativeUrl "/", so joining gives a leading "//"; one slash
               // is removed, e.g. "/" + "/Lists/X" becomes "/Lists/X".
               retItem = siteDirectoryWeb.ServerRelativeUrl + GlobalConstants.SiteRelativeSiteListingsListURL;
               if(retItem.StartsWith("//"))
               {
                   retItem = retItem.Remove(0, 1);
               }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, Microsoft.SharePoint.Administration.TraceSeverity.Unexpected, null);
            }

            // Returns an empty string when building the URL fails, so GetList at the caller then
            // fails.
            return retItem;
        }

        /// <summary>
        /// Gets or creates the scan job settings specific per web app... methods are broken down so
        /// if a timer job fails they can still do their operations without relying on one another...
        /// this is the scan job settings object stored in property bag hash table
        /// </summary>
        /// <param name="webApplication">SPWebApplication webapp being scanned</param>
        /// <returns>ScanJobSettings object relevant to the webapp</returns>
        public ScanJobSettings GetOrCreateScanJobSettings(SPWebApplication webApplication)
        {
            // Looked up and created under the web application by its id, so each web application
            // has a separate settings object.
            ScanJobSettings settings = webApplication.GetChild<ScanJobSettings>(webApplication.Id.ToString());
            try
            {
                if (settings == null)
                {
                    settings = new ScanJobSettings(webApplication.Id.ToString(), webApplication, Guid.NewGuid());
                    settings.Update();
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, Microsoft.SharePoint.Administration.TraceSeverity.Unexpected, null);
            }

            // Null when creation failed; callers then fail on first member access.
            return settings;
        }

        /// <summary>
        /// Gets or creates the delete listing job settings specific per web app... methods are broken down so
        /// if a timer job fails they can still do their operations without relying on one another...
        /// this is the delete job settings object stored in property bag hash table
        /// </summary>
        /// <param name="webApplication">SPWebApplication webapp being scanned</param>
        /// <returns>DeleteBrokenListingJobSettings object relevant to the webapp</returns>
        public DeleteBrokenListingJobSettings GetOrCreateDeleteListingJobSettings(SPWebApplication webApplication)
        {
            // Same keying as the scan settings, but a different type, so the two children coexist
            // under one name.
            DeleteBrokenListingJobSettings settings = webApplication.GetChild<DeleteBrokenListingJobSettings>(webApplication.Id.ToString());
            try
            {
                if (settings == null)
                {
                    settings = new DeleteBrokenListingJobSettings(webApplication.Id.ToString(), webApplication, Guid.NewGuid());
                    settings.Update();
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, Microsoft.SharePoint.Administration.TraceSeverity.Unexpected, null);
            }

            // Null when creation failed; the timer job then fails when reading the threshold and
            // logs it.
            return settings;
        }

        /// <summary>
        /// Deletes a site listing item out of the Site Listing list
        /// </summary>
        /// <param name="siteListingsList">SPList object of the site listing list</param>
        /// <param name="listItemID">List item ID to update</param>
        public void DeleteSiteListingItem(SPList siteListingsList, int listItemID)
        {
            try
            {
                //call this to delete the list item
                SPListItem currItem = siteListingsList.Items.GetItemById(listItemID);
                // Recycle sends the item to the recycle bin rather than deleting it outright, so
                // it can be restored.
                currItem.Recycle();
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, Microsoft.SharePoint.Administration.TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Lock, updates the list item, to counter any availability issues this atttempts to update 2 times
        /// should the first attempt fail. It only throws out on the 2nd attempt, so hopefully this will resolve any
        /// errors related to lists being temporarily unavailable
        /// </summary>
        /// <param name="siteListingsList">SPList object of the site listing list</param>
        /// <param name="listItemID">List item ID to update</param>
        /// <param name="fieldsToUpdate">Hashtable object with string field as key, and object value</param>
        public void LockUpdateListItem(SPList siteListingsList, int listItemID, Hashtable fieldsToUpdate)
        {
            // Exactly two attempts are made; an error on the second is logged and swallowed, so
            // callers never see a failure.
            try
            {
                try
                {
                    AttemptUpdateListItem(siteListingsList, listItemID, fieldsToUpdate);
                }
                catch
                {
                    //only one catch, should the method attempt update throw out
                    AttemptUpdateListItem(siteListingsList, listItemID, fieldsToUpdate);
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, Microsoft.SharePoint.Administration.TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Private method to actually attempt the update, this is done as it's called twice by the above method
        /// </summary>
        /// <param name="siteListingsList">SPList object of the site listing list</param>
        /// <param name="listItemID">List item ID to update</param>
        /// <param name="fieldsToUpdate">Hashtable object with string field as key, and object value</param>
        private static void AttemptUpdateListItem(SPList siteListingsList, int listItemID, Hashtable fieldsToUpdate)
        {
            // The item is fetched fresh on each attempt, so a retry does not reuse a stale copy
            // from the failed one.
            SPListItem current = siteListingsList.Items.GetItemById(listItemID);

            foreach (DictionaryEntry entry in fieldsToUpdate)
            {
                // Keys naming no field in the list, and null values, are skipped silently; a null
                // can never clear a field.
                if (current.Fields.ContainsField(entry.Key.ToString()) && entry.Value != null)
                {
                    current[entry.Key.ToString()] = entry.Value;
                }
            }

            // SystemUpdate(false) leaves Modified, Editor and the version unchanged, so counter
            // writes do not appear as user edits.
            current.SystemUpdate(false);
        }

        /// <summary>
        /// Gets the site list item based on the unique site guid
        /// </summary>
        /// <param name="siteGUID">Site guid of the listing item</param>
        /// <returns>SPListItem object, can be null</returns>
        public SPListItem GetSiteListing(Guid siteGUID)
        {
            SPListItem retItem = null;

            try
            {
                //get the settings
                GlobalSolutionSettings settings = GetOrCreateGlobalSolutionSettings(SPFarm.Local);

                if (DoesSiteExist(settings.SiteDirectoryURL))
                {
                    using (SPSite siteDirectorySite = new SPSite(settings.SiteDirectorySiteGuid))
                    {
                        using (SPWeb siteDirectoryWeb = siteDirectorySite.OpenWeb(settings.SiteDirectoryWebGuid))
                        {
                            SPList siteListingsList = siteDirectoryWeb.GetList(GetSiteListingsListURL(siteDirectoryWeb));

                            SPQuery query = new SPQuery();
                            // The site guid is upper cased to match how SiteID is compared as
                            // text; a differently cased stored value would not match.
                            query.Query = "<Where><Eq><FieldRef Name='SiteID'/><Value Type='Text'>" + siteGUID.ToString().ToUpper() + "</Value></Eq></Where>";

                            SPListItemCollection sites = siteListingsList.GetItems(query);
                            // With no match, indexing 0 throws; the catch logs it and the method
                            // returns null.
                            retItem = sites[0];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, Microsoft.SharePoint.Administration.TraceSeverity.Unexpected, null);
            }

            return retItem;
        }

        /// <summary>
        /// Method that performs a query based on a SPFieldUserValueCollection and
        /// updates the presence string holder
        /// </summary>
        /// <param name="thisSite">SPSite object, usually the sitelistings site</param>
        /// <param name="uvc">SPFieldUserValueCollection object</param>
        /// <returns>Presence string</returns>
        public string GetPresenceHTMLFromUVC(SPSite thisSite,SPFieldUserValueCollection uvc)
        {
            StringBuilder retVal = new StringBuilder("");
            
            try
            {
                // RootWeb belongs to the caller's SPSite, which disposes it, so it is not
                // disposed here.
                SPWeb rootWeb = thisSite.RootWeb;
                {
                    foreach (SPFieldUserValue spUser in uvc)
                    {
                        string sipAddress = "";
                        SPListItem spuserInfo = rootWeb.SiteUserInfoList.GetItemById(spUser.LookupId);
                        if (spuserInfo["SipAddress"] != null)
                        {
                            sipAddress = spuserInfo["SipAddress"].ToString();
                        }

                        // The same value is HTML encoded for attributes, and script encoded then
                        // HTML encoded for the inline onload handler.
                        string htmlSip = SPHttpUtility.HtmlEncode(sipAddress);
                        string scriptSip = SPHttpUtility.HtmlEncode(SPHttpUtility.EcmaScriptStringLiteralEncode(sipAddress));

                        retVal.Append("<div id=\"PresenceLink" + htmlSip + "\">" +
                                            "<img border=\"0\" height=\"12\" src=\"/_layouts/images/imnhdr.gif\" onload=\"IMNRC('" + scriptSip + "')\" ShowOfflinePawn=\"1\" style=\"padding-right: 3px;\" id=\"PresencePawn" + htmlSip + "\" alt=\"presence pawn for " + htmlSip + "\"/>" +
                                            "<a href=\"" + SPHttpUtility.HtmlEncode(rootWeb.Url) + "/_layouts/userdisp.aspx?ID=" + spUser.LookupId + "\" id=\"ProfileLink" + htmlSip + "\">" + SPHttpUtility.HtmlEncode(spUser.User.Name) + "</a></div>");
                    }
                }
            }
            catch (Exception ex)
            {
                WriteULSEntry(ex, Microsoft.SharePoint.Administration.TraceSeverity.Unexpected, null);
            }
            return retVal.ToString();
        }

        /// <summary>
        /// Method to check if a site exists
        /// </summary>
        /// <param name="siteURL">SiteURL, absolute web relative with http:// or
        /// a server relative URL using "/" to start it</param>
        /// <returns>Boolean, yes for site exists and false for site doesn't exist</returns>
        public bool DoesSiteExist(string siteURL)
        {
            //site exists
            bool retVal = false;

            if (!String.IsNullOrEmpty(siteURL))
            {
                try
                {
                    // A trailing slash is added so a bare site address resolves to that site
                    // rather than a parent path.
                    using (SPSite site = new SPSite(siteURL + "/"))
                    {
                        using (SPWeb web = site.OpenWeb())
                        {
                            //try getting the title, strip off trailing slash from URL
                            //as often the /Site.onet or /Pages/Home.aspx can not be appended
                            //because we are getting a site exists for "site/" which doesn't work
                            //normally if you do "stie.onet/" to access a site all fine
                            //but we need to strip off "/" so it just does "site"
                            if (web.Url.TrimEnd('/') == siteURL.TrimEnd('/'))
                            {
                                // Reading Title forces a real access to the web, so a web that
                                // opens but cannot be read throws here.
                                string t = web.Title;
                                retVal = true;
                            }
                            else
                                retVal = false;
                        }
                    }
                }
                catch (System.IO.FileNotFoundException)
                {
                    // When SharePoint cannot resolve the URL locally, an HTTP request is tried;
                    // any response counts as existing.
                    try
                    {
                        WebRequest request = WebRequest.Create(siteURL);
                        // Waits at most 15000 ms, 15 seconds, per listing, which can lengthen a
                        // job run over many missing sites.
                        request.Timeout = 15000;
                        WebResponse wresponse = request.GetResponse();
                        wresponse.Close();
                        //if it can verify its a site
                        retVal = true;
                    }
                    catch (System.Net.WebException)
                    {
                        // Only web errors mean absent; other exceptions from SPSite are not caught
                        // and reach the caller.
                        retVal = false;
                    }
                }
            }

            return retVal;
        }
        #endregion
    }
}
