/*
 * Timer job that walks every site collection in its web application and mirrors each root web's
 * details into one item of the central site-listings list. Per site, a listing item is fetched or
 * created by upper-case root web ID. If the root web URL is excluded, the item is recycled.
 * Otherwise a table of field names and values is built and handed to the retrying update in
 * GlobalMethods. The first exception stops the whole scan and is logged, and the success trace is
 * written only when every site was handled.
 */
using System;
using System.Collections;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010.Features.ScanJob
{
    public class ScanJob : SPJobDefinition
    {
        /// <summary>
        /// Parameterless constructor that SharePoint needs to rebuild the persisted job before it
        /// runs.
        /// </summary>
        public ScanJob()
        { }

        /// <summary>
        /// The job lock type lets only one server run this job at a time; name and title both come
        /// from ScanJobName, which DeleteJob matches on when the feature is deactivated.
        /// </summary>
        public ScanJob(SPWebApplication webApp)
            : base(GlobalConstants.ScanJobName, webApp, null, SPJobLockType.Job)
        {
            this.Title = GlobalConstants.ScanJobName;
        }

        public override void Execute(Guid targetInstanceId)
        {
            GlobalMethods globalMethodsInstance = new GlobalMethods();

            try
            {
                // Creates this web application's scan settings object if it is missing, so later
                // helper calls can read it; the returned object is not kept.
                globalMethodsInstance.GetOrCreateScanJobSettings(this.WebApplication);
                ScanJobHelperMethods helperMethodsInstance = new ScanJobHelperMethods();

                foreach (SPSite s in this.WebApplication.Sites)
                {
                    // Each SPSite handed out by the Sites enumeration is disposed once its listing
                    // is handled.
                    using (s)
                    {
                        using (SPWeb rootWeb = s.RootWeb)
                        {
                            SPListItem listItem = helperMethodsInstance.GetOrCreateSiteListing(s.RootWeb.ID.ToString().ToUpper());

                            if (!helperMethodsInstance.IsSiteExcluded(this.WebApplication, rootWeb.Url))
                            {
                                // Keys must be list field names; LockUpdateListItem skips keys
                                // that are not fields of the item and entries whose value is null.
                                Hashtable fieldsToUpdate = new Hashtable();
                                fieldsToUpdate.Add("Title", rootWeb.Title);
                                fieldsToUpdate.Add("SiteID", rootWeb.ID.ToString().ToUpper());
                                fieldsToUpdate.Add("SiteDescription", rootWeb.Description);
                                fieldsToUpdate.Add("SiteTemplate", helperMethodsInstance.GetWebTemplateTitle(rootWeb));
                                fieldsToUpdate.Add("SiteCreationDate", rootWeb.Created.ToLongDateString());
                                fieldsToUpdate.Add("SiteURL", helperMethodsInstance.CreateURLFieldForSite(rootWeb));
                                fieldsToUpdate.Add("SiteOwners", helperMethodsInstance.GetSiteOwners(this.WebApplication, rootWeb));
                                fieldsToUpdate.Add("SiteSubWebs", s.AllWebs.Count);
                                fieldsToUpdate.Add("SiteMultiLingual", rootWeb.IsMultilingual);
                                fieldsToUpdate.Add("SiteAuthor", helperMethodsInstance.GetUserValueAgainstSiteDirectory(rootWeb.Author));
                                fieldsToUpdate.Add("SiteLanguage", helperMethodsInstance.GetLanguageNameFromLCID(rootWeb.Language));
                                fieldsToUpdate.Add("SiteSecondaryContact", helperMethodsInstance.GetUserValueAgainstSiteDirectory(s.SecondaryContact));
                                fieldsToUpdate.Add("SiteStorage", helperMethodsInstance.ConvertBytesToMegabytes(s.Usage.Storage));
                                fieldsToUpdate.Add("SiteHits", s.Usage.Hits);
                                fieldsToUpdate.Add("SiteQuotaUsed", helperMethodsInstance.GetPercentageOfQuotaUsed(s));
                                helperMethodsInstance.GetPercentageOfQuotaUsed(s);
                                globalMethodsInstance.LockUpdateListItem(listItem.ID, fieldsToUpdate);
                            }
                            else
                            {
                                globalMethodsInstance.DeleteSiteListingItem(listItem.ID);
                            }
                        }
                    }
                }

                globalMethodsInstance.WriteULSEntry(null, TraceSeverity.Medium, SPUtility.GetLocalizedString("$Resources:ScanJobSuccess", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode) + this.WebApplication.Name);
            }
            catch (Exception ex)
            {
                globalMethodsInstance.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }
    }
}
