using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.TORVIRIA.SPSiteDirectory2010.Features.ScanJob;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    /// <summary>
    /// Builds the field values for one site listing entry in the site directory. Every public
    /// method catches its own exceptions, writes them to ULS and returns whatever it had built so
    /// far.
    /// </summary>
    class ScanJobHelperMethods
    {
        /// <summary>
        /// This method is used as part of the ScanJob.
        /// </summary>
        /// <param name="siteDirectoryWeb"></param>
        /// <param name="webBeingScanned"></param>
        public Hashtable GetSiteBeingScannedProperties(SPWeb siteDirectoryWeb, SPWeb webBeingScanned)
        {
            // Keys match the internal field names of the Site Listings list, because the hashtable
            // is handed to LockUpdateListItem as field/value pairs.
            Hashtable SiteProperties = new Hashtable();
            GlobalMethods globalMethods = new GlobalMethods();

            try
            {
                // Disposing this SPSite also closes webBeingScanned's site, so nothing may use the
                // scanned web's Site after this block.
                using (SPSite siteBeingScanned = webBeingScanned.Site)
                {
                    // Settings are stored as a child object of the web application, keyed by the
                    // web application's Id as a string.
                    ScanJobSettings scanJobSettings = siteBeingScanned.WebApplication.GetChild<ScanJobSettings>(siteBeingScanned.WebApplication.Id.ToString());
                    ScanJobHelperMethods scanJobHelperMethods = new ScanJobHelperMethods();

                    SiteProperties.Add("Title", webBeingScanned.Title);
                    // IDs are upper-cased so the text compares consistently with other ID values
                    // stored in the listings.
                    SiteProperties.Add("SiteID", webBeingScanned.ID.ToString().ToUpper());
                    SiteProperties.Add("SiteDescription", webBeingScanned.Description);
                    SiteProperties.Add("SiteTemplate", scanJobHelperMethods.GetWebTemplateTitle(webBeingScanned));

                    SiteProperties.Add("SiteCreationDate", webBeingScanned.Created.ToLongDateString());
                    SiteProperties.Add("SiteURL", scanJobHelperMethods.CreateURLFieldForSite(webBeingScanned, "SITE", scanJobSettings));

                    // Owners and users are resolved against the directory web, because user fields
                    // in its list can only hold users of that site collection.
                    SiteProperties.Add("SiteOwners", scanJobHelperMethods.GetSiteOwners(siteDirectoryWeb, siteBeingScanned.WebApplication, webBeingScanned));

                    
                    SiteProperties.Add("SiteMultiLingual", webBeingScanned.IsMultilingual);
                    SiteProperties.Add("SiteAuthor", scanJobHelperMethods.GetUserValueAgainstSiteDirectory(siteDirectoryWeb, webBeingScanned.Author));
                    SiteProperties.Add("SiteLanguage", scanJobHelperMethods.GetLanguageNameFromLCID(webBeingScanned.Language));
                    SiteProperties.Add("SiteSecondaryContact", scanJobHelperMethods.GetUserValueAgainstSiteDirectory(siteDirectoryWeb, siteBeingScanned.SecondaryContact));
                    SiteProperties.Add("SiteStorage", scanJobHelperMethods.ConvertBytesToMegabytes(webBeingScanned.Site.Usage.Storage));
                    SiteProperties.Add("SiteHits", siteBeingScanned.Usage.Hits);
                    SiteProperties.Add("SiteQuotaUsed", scanJobHelperMethods.GetPercentageOfQuotaUsed(siteBeingScanned));

                    // A subsite records its own child web count plus links to its site collection
                    // and parent web. A root web instead counts every web in the site collection.
                    if (!webBeingScanned.IsRootWeb)
                    {
                        SiteProperties.Add("SiteSubWebs", webBeingScanned.Webs.Count);
                        SiteProperties.Add("ParentSiteID", webBeingScanned.Site.ID.ToString().ToUpper());
                        SiteProperties.Add("ParentWebID", webBeingScanned.ParentWebId.ToString().ToUpper());
                    }
                    else
                    {
                        SiteProperties.Add("SiteSubWebs", siteBeingScanned.AllWebs.Count);
                    }

                    // SiteImage is only set when a logo URL was found. This leaves any existing
                    // image on the listing unchanged.
                    if (scanJobSettings.UseSiteLogo)
                    {
                        SPFieldUrlValue fieldValue = scanJobHelperMethods.CreateURLFieldForSite(webBeingScanned, "LOGO", scanJobSettings);
                        
                        // Both switch branches can produce an empty URL, either from an empty
                        // default logo setting or from a web that has no logo.
                        if (!string.IsNullOrEmpty(fieldValue.Url))
                        {
                            SiteProperties.Add("SiteImage", fieldValue);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                globalMethods.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }

            return SiteProperties;
        }

        /// <summary>
        /// Takes bytes and converts to megabytes as a decimal
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public decimal ConvertBytesToMegabytes(long bytes)
        {
            return Math.Round((decimal)bytes / 1048576);
        }

        /// <summary>
        /// returns the percentage value of quota used for the value
        /// </summary>
        /// <param name="site"></param>
        /// <returns></returns>
        public decimal GetPercentageOfQuotaUsed(SPSite site)
        {
            decimal quotaUsed = 0;
            
            GlobalMethods globalMethods = new GlobalMethods();

            try
            {
                decimal maximumLevel = site.Quota.StorageMaximumLevel;
                decimal usedSpace = site.Usage.Storage;

                // A zero maximum level means the site has no quota, so 0 is returned instead of
                // dividing by zero.
                if (maximumLevel != 0 && usedSpace != 0)
                {   
                    // For example, 300 MB used of a 1000 MB quota gives 30. The value can exceed
                    // 100 if usage passes the quota.
                    quotaUsed = Math.Round(usedSpace / maximumLevel * 100);
                }
            }

            catch (Exception ex)
            {
                globalMethods.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }

            return quotaUsed;
        }

        /// <summary>
        /// Takes the LCID from the current web then returns the language name from the list.
        /// This is needed when the Dropdown list will expect a string value and the LCID is not enough
        /// </summary>
        /// <param name="lcid"></param>
        /// <returns></returns>
        public string GetLanguageNameFromLCID(uint lcid)
        {
            string languageDisplayName = "";
            
            GlobalMethods globalMethods = new GlobalMethods();

            try
            {
                foreach (SPLanguage language in SPRegionalSettings.GlobalInstalledLanguages)
                {
                    if (language.LCID == lcid)
                    {
                        languageDisplayName = language.DisplayName;
                        break;
                    }
                }
            }

            catch (Exception ex)
            {
                globalMethods.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }

            return languageDisplayName;
        }

        /// <summary>
        /// This method gets the user that is in the Member of the Site Directory Site
        /// </summary>
        /// <param name="siteDirectoryWeb"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public SPFieldUserValue GetUserValueAgainstSiteDirectory(SPWeb siteDirectoryWeb, SPUser user)
        {
            SPFieldUserValue siteDirectoryUser = null;
            GlobalMethods globalMethods = new GlobalMethods();
            
            try
            {
                if (user != null)
                {
                    SPUser ensureOutput = siteDirectoryWeb.EnsureUser(user.LoginName);
                    siteDirectoryUser = new SPFieldUserValue(siteDirectoryWeb, ensureOutput.ID, ensureOutput.LoginName);
                }
            }

            catch (Exception ex)
            {
                globalMethods.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }

            return siteDirectoryUser;
        }

        /// <summary>
        /// Query the Site Listings, if one exists then return the site listing. Else create a new one and return it
        /// </summary>
        /// <param name="siteDirectoryWeb"></param>
        /// <param name="webGUID"></param>
        /// <returns></returns>
        public SPListItem GetOrCreateSiteListing(SPWeb siteDirectoryWeb, string webGUID)
        {
            SPListItem item = null;
            GlobalMethods globalMethods = new GlobalMethods();
            
            try
            {
                SPList siteListingsList = siteDirectoryWeb.GetList(globalMethods.GetSiteListingsListURL(siteDirectoryWeb));

                SPQuery query = new SPQuery();
                // webGUID is inserted into the CAML unescaped and compared as text. Callers must
                // pass the same ID format that is stored in SiteID.
                query.Query = @"<Where><Eq><FieldRef Name='SiteID'/><Value Type='Text'>" + webGUID + "</Value></Eq></Where>";

                SPListItemCollection results = siteListingsList.GetItems(query);

                if (results.Count >= 1)
                {
                    item = results[0];
                }

                if (item == null)
                {
                    item = siteListingsList.Items.Add();
                    // The new item is saved at once so that it has an ID for the later locked
                    // update or delete.
                    item.Update();
                }
            }

            catch (Exception ex)
            {
                globalMethods.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }

            return item;
        }

        /// <summary>
        /// Get the web template title
        /// </summary>
        /// <param name="rootWebInSite"></param>
        /// <returns></returns>
        public string GetWebTemplateTitle(SPWeb rootWebInSite)
        {
            SPWebTemplateCollection webTemplates = rootWebInSite.Site.GetWebTemplates((uint)SPRegionalSettings.GlobalServerLanguage.LCID);
            string webTemplateName = rootWebInSite.WebTemplate + "#" + rootWebInSite.Configuration.ToString();
            SPWebTemplate webTemplateToCreateNewWebFrom = webTemplates[webTemplateName];
            
            // A template missing from that collection, such as a custom one, is shown by its name.
            return webTemplateToCreateNewWebFrom != null ? webTemplateToCreateNewWebFrom.Title : webTemplateName;
        }

        /// <summary>
        /// Get the site owners of a given site 
        /// </summary>
        /// <param name="siteDirectoryWeb"></param>
        /// <param name="webApplication"></param>
        /// <param name="rootWebInSite"></param>
        /// <returns></returns>
        public SPFieldUserValueCollection GetSiteOwners(SPWeb siteDirectoryWeb, SPWebApplication webApplication, SPWeb rootWebInSite)
        {
            GlobalMethods globalMethods = new GlobalMethods();
            SPFieldUserValueCollection users = new SPFieldUserValueCollection();
            
            try
            {           
                ScanJobSettings scanJobSettings = webApplication.GetChild<ScanJobSettings>(webApplication.Id.ToString());
                
                IList<string> sortList = new List<string>();

                // Only users listed in AllUsers are checked. Membership is matched by any group
                // whose name contains "Owners".
                if (scanJobSettings.UseManageWebPermission || scanJobSettings.UseSiteOwnersGroup)
                {
                    foreach (SPUser u in rootWebInSite.AllUsers)
                    {
                        if (scanJobSettings.UseManageWebPermission && rootWebInSite.DoesUserHavePermissions(u.LoginName, SPBasePermissions.ManageWeb) && !sortList.Contains(u.LoginName))
                        {
                            sortList.Add(u.LoginName);
                        }

                        if (scanJobSettings.UseSiteOwnersGroup)
                        {
                            foreach (SPGroup g in u.Groups)
                            {
                                if (g.Name.Contains("Owners") && !sortList.Contains(u.LoginName))
                                {
                                    sortList.Add(u.LoginName);
                                }
                            }
                        }
                    }
                }

                if (scanJobSettings.UserSiteCollectionAdministrators)
                {
                    // Administrators get the same duplicate check, so each login appears once.
                    foreach (SPUser siteCollectionAdministrator in rootWebInSite.SiteAdministrators)
                    {
                        if (!sortList.Contains(siteCollectionAdministrator.LoginName))
                        {
                            sortList.Add(siteCollectionAdministrator.LoginName);
                        }
                    }
                }

                // A login that EnsureUser cannot resolve is logged and skipped, so the other
                // owners are still returned.
                foreach (string temporaryLoginName in sortList)
                {
                    try
                    {
                        SPUser ensureOutput = siteDirectoryWeb.EnsureUser(temporaryLoginName);
                        users.Add(new SPFieldUserValue(siteDirectoryWeb, ensureOutput.ID, ensureOutput.LoginName));
                    }

                    catch (Exception ex)
                    {
                        globalMethods.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
                    }
                }
            }

            catch (Exception ex)
            {
                globalMethods.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }

            return users;
        }
        
        /// <summary>
        /// Method to set up a URL Field. If the LOGO param is passed in, then it needs to see
        /// if an image exists to get or set a new value. No image then no return. If the SITE
        /// string is passed in it will just return the Site URL
        /// </summary>
        /// <param name="webInSite"></param>
        /// <param name="SiteOrLogo"></param>
        /// <param name="scanJobSettings"></param>
        /// <returns></returns>
        public SPFieldUrlValue CreateURLFieldForSite(SPWeb webInSite, string SiteOrLogo, ScanJobSettings scanJobSettings)
        {
            GlobalMethods globalMethods = new GlobalMethods();
            SPFieldUrlValue siteImage = new SPFieldUrlValue();
            
            try
            {     
                switch (SiteOrLogo.ToUpper())
                {
                    case "SITE":
                        {
                            siteImage.Description = webInSite.Title;
                            siteImage.Url = webInSite.Url;
                            break;
                        }
                    case "LOGO":
                        {
                            if (scanJobSettings.EnsureSiteLogo)
                            {
                                // The indexers throw if the logo walk left the dictionary empty.
                                // The catch then returns an empty value.
                                Dictionary<string, string> siteLogo = GetNearestSiteLogo(webInSite, new Dictionary<string, string>(), scanJobSettings);
                                siteImage.Description = siteLogo["Description"].ToString();
                                siteImage.Url = siteLogo["Url"].ToString();
                            }
                            else
                            {
                                siteImage.Description = webInSite.SiteLogoDescription;
                                siteImage.Url = webInSite.SiteLogoUrl;
                            }

                            break;
                        }
                }
            }

            catch (Exception ex)
            {
                globalMethods.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }

            return siteImage;
        }

        /// <summary>
        /// Recursive method to get the closest SiteLogo image. This will walk the web structure
        /// to finde the logo, and if not return the DefaultLogo if set else empty string
        /// </summary>
        /// <param name="webInSite"></param>
        /// <param name="kvp"></param>
        /// <param name="scanJobSettings"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetNearestSiteLogo(SPWeb webInSite, Dictionary<string, string> kvp, ScanJobSettings scanJobSettings)
        {
            if (string.IsNullOrEmpty(webInSite.SiteLogoUrl))
            {
                if (!webInSite.IsRootWeb)
                {
                    GetNearestSiteLogo(webInSite.ParentWeb, kvp, scanJobSettings);
                }
                else
                {
                    kvp.Add("Description", "");
                    kvp.Add("Url", scanJobSettings.DefaultLogoURL);
                }
            }

            else
            {
                kvp.Add("Description", webInSite.SiteLogoDescription);
                kvp.Add("Url", webInSite.SiteLogoUrl);
            }

            return kvp;
        }

        /// <summary>
        /// Method to ensure that the sites being scanned are excluded
        /// from the site listings
        /// </summary>
        /// <param name="webApplication"></param>
        /// <param name="siteURL"></param>
        /// <returns></returns>
        public bool IsSiteExcluded(SPWebApplication webApplication, string siteURL)
        {
            GlobalMethods globalMethods = new GlobalMethods();
            bool exclude = false;
            
            try
            {
                ScanJobSettings scanJobSettings = webApplication.GetChild<ScanJobSettings>(webApplication.Id.ToString());

                if (!string.IsNullOrEmpty(scanJobSettings.ExclusionURLs))
                {
                    string[] siteExclusions = Regex.Split(scanJobSettings.ExclusionURLs, "\r\n");

                    foreach (string exclusionURL in siteExclusions)
                    {
                        string decodedExclusionURL = exclusionURL.Replace("%20", " ");
                        
                        if (decodedExclusionURL == siteURL)
                        {
                            exclude = true;
                            break;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                globalMethods.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }

            return exclude;
        }

        /// <summary>
        /// Used to create a Site Listing. If the site is excluded the delete it should it exist
        /// </summary>
        /// <param name="siteDirectoryWeb"></param>
        /// <param name="webBeingScanned"></param>
        /// <param name="siteDirectoryWebApplication"></param>
        public void ProcessSiteListing(SPWeb siteDirectoryWeb, SPWeb webBeingScanned, SPWebApplication siteDirectoryWebApplication)
        {
            GlobalMethods globalMethods = new GlobalMethods();
            
            try
            {
                SPListItem siteListing = GetOrCreateSiteListing(siteDirectoryWeb, webBeingScanned.ID.ToString().ToUpper());
                SPList siteListings = siteDirectoryWeb.GetList(globalMethods.GetSiteListingsListURL(siteDirectoryWeb));

                if (!IsSiteExcluded(siteDirectoryWebApplication, webBeingScanned.Url))
                {
                    globalMethods.LockUpdateListItem(siteListings, siteListing.ID, GetSiteBeingScannedProperties(siteDirectoryWeb, webBeingScanned));
                }

                else
                {
                    globalMethods.DeleteSiteListingItem(siteListings, siteListing.ID);
                }
            }

            catch (Exception ex)
            {
                globalMethods.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }
    }
}
