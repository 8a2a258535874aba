using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Data.OleDb;
using Microsoft.SharePoint.Utilities;
using System.Text.RegularExpressions;
using Microsoft.TORVIRIA.SPSiteDirectory2010.Features.ScanJob;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    /// <summary>
    /// This class provides additional helper methods used by the Scan job.
    /// 
    /// Primaryily the Timer Job will call the methods on here to return objects
    /// that can be used to populate fields in the list.
    /// </summary>
    internal class ScanJobHelperMethods
    {
        /// <summary>
        /// Quota helper method 
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public decimal ConvertBytesToMegabytes(long bytes)
        {
            // Divides by 1048576 (1024 × 1024) and rounds to a whole number, e.g. 5,767,168 bytes
            // gives 5.5, which rounds to 6 (Math.Round rounds halves to even).
            return Math.Round((decimal)bytes / 1048576);
        }

        /// <summary>
        /// Obtains the percentage of quota used FROM a site.
        /// 
        /// This method obtains the % of quota used by a site if it exists
        /// 
        /// NOTE: Not protected against much - assumes correct input data, and that
        /// the correct SPSite object has been passed in.
        /// </summary>
        /// <param name="site"></param>
        /// <returns></returns>
        public decimal GetPercentageOfQuotaUsed(SPSite site)
        {
            // Stays 0 when there is no quota, no usage or an error, so callers cannot tell these
            // cases apart.
            decimal PercentQuotaUsed = 0;
            GlobalMethods gm = new GlobalMethods();
            try
            {
                decimal MaxStorageLevel = site.Quota.StorageMaximumLevel;
                decimal StorageUsed = site.Usage.Storage;

                // Skipping a zero maximum avoids division by zero for sites with no quota limit.
                if (MaxStorageLevel != 0 && StorageUsed != 0)
                {
                    // Rounded whole percent, e.g. 75 MB used of 100 MB gives 75; usage above the
                    // quota gives more than 100.
                    PercentQuotaUsed = Math.Round(StorageUsed / MaxStorageLevel * 100);
                }
            }
            catch (Exception ex)
            {
                gm.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
            return PercentQuotaUsed;
        }

        /// <summary>
        /// Enumerates through all of the languages that are provisioned for a given
        /// SharePoint collection.
        /// 
        /// This function will search and return the language name
        /// based on the lcid provided as a parameter
        /// </summary>
        /// <param name="lcid"></param>
        /// <returns></returns>
        public string GetLanguageNameFromLCID(uint lcid)
        {
            // Returns an empty string when no installed language matches the LCID or the lookup
            // fails.
            string LanguageName = "";
            GlobalMethods gm = new GlobalMethods();
            try
            {
                foreach (SPLanguage language in SPRegionalSettings.GlobalInstalledLanguages)
                {
                    if (language.LCID == lcid)
                    {
                        LanguageName = language.DisplayName;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                gm.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
            return LanguageName;
        }

        /// <summary>
        /// Adds a user to a given site directory, the purpose is to return the correct Person object
        /// based on the SPUser supplied as a method param.
        /// 
        /// It allows for the cross referencing of Clams, and ensuring all lookups in the content are valid
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public SPFieldUserValue GetUserValueAgainstSiteDirectory(SPUser user)
        {
            SPFieldUserValue sdirFieldUserValue = null;
            GlobalMethods gm = new GlobalMethods();
            // Read outside the try, so a failure here reaches the caller instead of being logged.
            GlobalSolutionSettings settings = gm.GetOrCreateGlobalSolutionSettings(SPFarm.Local);
            try
            {
                //No longer relies upon the web application holding the value - the site directory URL is just a page in the root web.
                if (user != null && settings.IsSiteDirectoryConfigured)
                {
                    using (SPSite siteDirSite = new SPSite(settings.SiteDirectoryGuid))
                    {
                        // EnsureUser adds the user to the directory's root web if missing, so the
                        // lookup ID is valid in the directory list rather than in the scanned
                        // site.
                        SPUser siteDirUser = siteDirSite.RootWeb.EnsureUser(user.LoginName);
                        sdirFieldUserValue = new SPFieldUserValue(siteDirSite.RootWeb, siteDirUser.ID, siteDirUser.LoginName);
                    }
                }
            }
            catch (Exception ex)
            {
                gm.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
            return sdirFieldUserValue;
        }

        /// <summary>
        /// This gets the site directory listing object - provided a GUID is present, or create
        /// a fresh one
        /// </summary>
        /// <param name="webGUID"></param>
        /// <returns></returns>
        public SPListItem GetOrCreateSiteListing(string webGUID)
        {
            SPListItem listItem = null;
            GlobalMethods gm = new GlobalMethods();

            try
            {
                GlobalSolutionSettings settings = gm.GetOrCreateGlobalSolutionSettings(SPFarm.Local);

                using (SPSite sdir_sitecol = new SPSite(settings.SiteDirectoryGuid))
                {
                    //See http://msdn.microsoft.com/en-us/library/microsoft.sharepoint.spsite.rootweb.aspx
                    SPList sdrList = sdir_sitecol.RootWeb.GetList(gm.GetSiteListingsListURL());

                    SPQuery query = new SPQuery();
                    // Escape stops quotes or angle brackets in the GUID text from breaking the
                    // CAML query.
                    query.Query = "<Where><Eq><FieldRef Name='SiteID'/><Value Type='Text'>" + System.Security.SecurityElement.Escape(webGUID) + "</Value></Eq></Where>";
                    SPListItemCollection webIndexItems = sdrList.GetItems(query);

                    // When more than one listing shares the SiteID the first is reused, so no new
                    // item is added below.
                    if (webIndexItems.Count >= 1)
                    {
                        listItem = webIndexItems[0];
                    }

                    if (listItem == null)
                    {
                        listItem = sdrList.Items.Add();
                        // The empty item is saved at once so it gets an ID; callers fill in its
                        // fields afterwards.
                        listItem.Update();
                    }
                }
            }
            catch (Exception ex)
            {
                gm.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
            // Null is returned if the directory cannot be opened or the list is missing, since the
            // error is only logged.
            return listItem;
        }

        /// <summary>
        /// Obtains the readable title of the web template used by the site
        /// </summary>
        /// <param name="rootWebInSite"></param>
        /// <returns></returns>
        public string GetWebTemplateTitle(SPWeb rootWebInSite)
        {
            // Template titles are looked up in the solution's fixed language, not the site's own
            // language.
            SPWebTemplateCollection webTemplateCollectionFromWeb = rootWebInSite.Site.GetWebTemplates(GlobalConstants.LanguageCode);
            // Templates are keyed as "name#configuration", e.g. STS#0; a missing key gives null,
            // and the template is then shown by that key.
            string webTemplateName = rootWebInSite.WebTemplate + "#" + rootWebInSite.Configuration.ToString();
            SPWebTemplate webTemplateFromSpecific = webTemplateCollectionFromWeb[webTemplateName];
            return webTemplateFromSpecific != null ? webTemplateFromSpecific.Title : webTemplateName;
        }

        /// <summary>
        /// Obtains the owners of a site, and returns them in person obj. format.
        /// 
        /// Selects each of the three options if they exist
        /// 
        /// NOTE: At the moment it will always look at the site directory farm to obtain the values,
        /// and not the sites local site content user information.
        /// 
        /// This means that it is best position to set-up a farm wide single sign-on or federation of users.
        /// </summary>
        /// <param name="webApplication"></param>
        /// <param name="rootWebInSite"></param>
        /// <returns></returns>
        public SPFieldUserValueCollection GetSiteOwners(SPWebApplication webApplication, SPWeb rootWebInSite)
        {
            GlobalMethods gm = new GlobalMethods();
            GlobalSolutionSettings settings = gm.GetOrCreateGlobalSolutionSettings(SPFarm.Local);

            //NOTE TO USERS OF THIS CODE: THERE IS NO VALIDATION DONE ON KEY INFORMATION SUCH
            //AS LOGIN NAMES ETC.  ALWAYS TEST AGAINST YOUR CONTENT AUTHORS SITE
            //DESIGN CHOICES.

            SPFieldUserValueCollection userValueCollection = new SPFieldUserValueCollection();
            try
            {
                // Settings are read by the web application's ID as name; if they were never saved,
                // this is null and the whole owner list comes back empty.
                ScanJobSettings scanJobSettings = webApplication.GetChild<ScanJobSettings>(webApplication.Id.ToString());

                IList<string> userCodeList = new List<string>();
                // AllUsers is only walked when one of the two per-user options is on, since it can
                // be large.
                if (scanJobSettings.UseManageWebPermission || scanJobSettings.UseSiteOwnersGroup)
                {
                    foreach (SPUser user in rootWebInSite.AllUsers)
                    {
                        if (scanJobSettings.UseManageWebPermission)
                        {
                            //This can give false positives if 'anonymous' access is enabled.
                            if (rootWebInSite.DoesUserHavePermissions(user.LoginName, SPBasePermissions.ManageWeb))
                            {
                                // If not already in the list
                                if (!userCodeList.Contains(user.LoginName))
                                    userCodeList.Add(user.LoginName);
                            }

                        }

                        //This uses a naive string match on group names containing 'Owners', which depends on the site's language.
                        if (scanJobSettings.UseSiteOwnersGroup)
                        {
                            // The login is added at most once even if the user is in several
                            // groups whose names contain "Owners".
                            foreach (SPGroup group in user.Groups)
                            {
                                if (group.Name.Contains("Owners"))
                                {
                                    if (!userCodeList.Contains(user.LoginName))
                                        userCodeList.Add(user.LoginName);
                                }
                            }
                        }
                    }
                }
                //These are usually either stored in the
                //site user information list, or are added as part of a direct AD group
                //for example an Admin security group for the farm.
                if (scanJobSettings.UserSiteCollectionAdministrators)
                {
                    // Administrators get the same duplicate check, so a user matched above is
                    // listed once.
                    foreach (SPUser siteAdmin in rootWebInSite.SiteAdministrators)
                    {
                        if (!userCodeList.Contains(siteAdmin.LoginName))
                            userCodeList.Add(siteAdmin.LoginName);
                    }

                }
                // With no directory configured, the collected names are discarded and an empty
                // collection is returned.
                if (settings.IsSiteDirectoryConfigured)
                {
                    using (SPSite siteDirSite = new SPSite(settings.SiteDirectoryGuid))
                    {
                        // The using block disposes RootWeb, which belongs to the SPSite.
                        using (SPWeb siteWeb = siteDirSite.RootWeb)
                        {
                            foreach (string siteUser in userCodeList)
                            {
                                // A single login that cannot be resolved is logged and skipped,
                                // so the owners after it are still in the result.
                                try
                                {
                                    SPUser siteOwner = siteWeb.EnsureUser(siteUser);
                                    userValueCollection.Add(new SPFieldUserValue(siteWeb, siteOwner.ID, siteOwner.LoginName));
                                }
                                catch (Exception ex)
                                {
                                    gm.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                gm.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }

            return userValueCollection;
        }

        /// <summary>
        /// Constructs the URL Field object for website URL from the site provided
        /// as a parameter.  Will get the relevent site's read URL, and its title
        /// for the description
        /// </summary>
        /// <param name="rootWebInSite"></param>
        /// <returns></returns>
        public SPFieldUrlValue CreateURLFieldForSite(SPWeb rootWebInSite)
        {
            GlobalMethods gm = new GlobalMethods();
            SPFieldUrlValue webURLField = new SPFieldUrlValue();
            try
            {
                webURLField.Description = rootWebInSite.Title;
                webURLField.Url = rootWebInSite.Url;
            }
            catch (Exception ex)
            {
                gm.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
            return webURLField;
        }

        /// <summary>
        /// Checks whether the site URL exactly matches one of the exclusion URLs
        /// configured for the web application (one URL per line).
        /// </summary>
        /// <param name="webApplication">Web application to use</param>
        /// <param name="siteURL">Site to check against - provided by the parameter SPSite.URL</param>
        /// <returns></returns>
        public bool IsSiteExcluded(SPWebApplication webApplication, string siteURL)
        {
            GlobalMethods gm = new GlobalMethods();
            bool excluded = false;
            try
            {
                ScanJobSettings settings = webApplication.GetChild<ScanJobSettings>(webApplication.Id.ToString());

                // A null value is not equal to "" and fails in Regex.Split; the catch then logs it
                // and the site counts as not excluded.
                if (settings.ExclusionURLs != "")
                {
                    // Only CRLF separates entries; lines are not trimmed, so trailing spaces or a
                    // trailing slash stop a match.
                    string[] excludeSiteURLs = Regex.Split(settings.ExclusionURLs, "\r\n");

                    foreach (string excludeURL in excludeSiteURLs)
                    {
                        // Ordinal, case-sensitive comparison: the entry must equal the site URL
                        // exactly.
                        if (excludeURL == siteURL)
                        {
                            excluded = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                gm.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
            return excluded;
        }

    }
}
