/*
 * Runs the central administration page that sets up the scan job for one web application. Choosing
 * a web application shows whether the scan job feature is active and loads its saved schedule and
 * options. OK re-activates that feature, creates a fresh scan job with the chosen schedule and
 * saves the job ID and options in ScanJobSettings, while Disable removes the feature and those
 * settings. Both buttons then redirect to general application settings; each handler shows generic
 * error text and logs the exception to ULS on failure.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.ApplicationPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Administration;
using Microsoft.TORVIRIA.SPSiteDirectory2010.Features.ScanJob;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    /// <summary>
    /// Provides the code behind for the ScanJobManager.aspx page,
    /// which is used to manage the Scan Job in central administration
    /// </summary>
    public class ScanJobManager : GlobalAdminPageBase
    {
        protected System.Web.UI.WebControls.Literal ErrorMessageLiteral;
        protected WebApplicationSelector WebAppSelector;
        protected SchedulePicker JobSchedule;
        protected System.Web.UI.WebControls.CheckBox UseSiteOwnersGroup;
        protected System.Web.UI.WebControls.CheckBox UseManageWebPermission;
        protected System.Web.UI.WebControls.CheckBox UseSiteCollectionAdministrators;
        protected System.Web.UI.WebControls.Button OKButton;
        protected System.Web.UI.WebControls.Label WebAppStatus;
        protected System.Web.UI.WebControls.Button DisableButton;
        protected System.Web.UI.WebControls.TextBox ExclusionURLs;

        /// <summary>
        /// Fills the controls only when a site directory is configured and the scan job feature is
        /// active on the chosen web application; otherwise it shows a status message, or blocks OK
        /// when no directory exists.
        /// </summary>
        protected void WebAppSelector_OnContextChange(object sender, EventArgs e)
        {
            GlobalMethods global = new GlobalMethods();
            try
            {
                if (WebAppSelector.CurrentItem != null)
                {
                    GlobalSolutionSettings setting = global.GetOrCreateGlobalSolutionSettings(SPFarm.Local);
                    if (setting.IsSiteDirectoryConfigured)
                    {
                        // The feature collection returns null when the feature is not activated on
                        // that web application.
                        SPFeature feature = WebAppSelector.CurrentItem.Features[GlobalConstants.ScanJobFeatureID];
                        if (feature != null)
                        {
                            WebAppStatus.Text = SPUtility.GetLocalizedString(
                                "$Resources:ScanJobActivatedOnWebApplication",
                                "Microsoft.MCSUK.SPSiteDirectory2010.MessageText",
                                GlobalConstants.LanguageCode);
                            ScanJobSettings jobSettings = global.GetOrCreateScanJobSettings(WebAppSelector.CurrentItem);
                            // Reads the live schedule from the job definition recorded at the last
                            // OK, so the picker reflects the current job rather than a copy.
                            JobSchedule.Schedule = WebAppSelector.CurrentItem.JobDefinitions[jobSettings.JobDefinitionGUID].Schedule;
                            UseSiteOwnersGroup.Checked = jobSettings.UseSiteOwnersGroup;
                            UseManageWebPermission.Checked = jobSettings.UseManageWebPermission;
                            // The checkbox is saved to, and loaded from, the settings field
                            // UserSiteCollectionAdministrators.
                            UseSiteCollectionAdministrators.Checked = jobSettings.UserSiteCollectionAdministrators;
                            ExclusionURLs.Text = jobSettings.ExclusionURLs;
                        }
                        else
                        {
                            WebAppStatus.Text = SPUtility.GetLocalizedString(
                                "$Resources:ScanJobNotActivatedOnWebApplication",
                                "Microsoft.MCSUK.SPSiteDirectory2010.MessageText",
                                GlobalConstants.LanguageCode);
                        }
                    }
                    else
                    {
                        // OK stays disabled so no scan job can be set up until the farm has a site
                        // directory.
                        OKButton.Enabled = false;
                        ErrorMessageLiteral.Text = SPUtility.GetLocalizedString(
                            "$Resources:SiteDirectoryNotConfigured",
                            "Microsoft.MCSUK.SPSiteDirectory2010.MessageText",
                            GlobalConstants.LanguageCode);
                    }                    
                }
            }
            catch (Exception ex)
            {
                ErrorMessageLiteral.Text = SPUtility.GetLocalizedString(
                    "$Resources:GenericUIErrorText",
                    "Microsoft.MCSUK.SPSiteDirectory2010.MessageText",
                    GlobalConstants.LanguageCode); ;
                global.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Acts only on settings marked configured; deactivating the feature runs
        /// ScanJobEventReceiver.FeatureDeactivating, which deletes jobs named ScanJobName, and then
        /// the settings are deleted so the next selection starts from defaults.
        /// </summary>
        protected void DisableButton_OnClick(object sender, EventArgs e)
        {
            GlobalMethods global = new GlobalMethods();
            try
            {
                // GetOrCreate adds an empty settings object when none exists; its
                // IsScanJobConfigured is false, so nothing below runs for it.
                ScanJobSettings jobSettings = global.GetOrCreateScanJobSettings(WebAppSelector.CurrentItem);
                if (jobSettings != null && jobSettings.IsScanJobConfigured)
                {
                    global.DeactivateFeatureInWebApp(WebAppSelector.CurrentItem, GlobalConstants.ScanJobFeatureID);
                    jobSettings.Delete();
                }
                // DoNotEndResponse keeps the request from being ended by an abort exception, which
                // the catch below would otherwise report as a failure.
                SPUtility.Redirect(GlobalConstants.CentralAdminRedirectURL, SPRedirectFlags.DoNotEncodeUrl | SPRedirectFlags.Trusted | SPRedirectFlags.DoNotEndResponse, Context);
            }
            catch (Exception ex)
            {
                ErrorMessageLiteral.Text = SPUtility.GetLocalizedString(
                   "$Resources:GenericUIErrorText",
                   "Microsoft.MCSUK.SPSiteDirectory2010.MessageText",
                   GlobalConstants.LanguageCode); ;
                global.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }

        protected void OKButton_OnClick(object sender, EventArgs e)
        {
            GlobalMethods global = new GlobalMethods();
            try
            {
                if (Page.IsValid)
                {
                    if (WebAppSelector.CurrentItem != null)
                    {
                        // Removes any existing feature activation, adds it again and creates a new
                        // job with the picked schedule; it logs and swallows its own errors,
                        // returning an empty Guid, which is still saved below.
                        Guid jobDefinitionGUID = global.ReActivateFeatureInWebApp(
                            WebAppSelector.CurrentItem,
                            GlobalConstants.ScanJobFeatureID,
                            GlobalConstants.ScanJobName,
                            JobSchedule.Schedule);
                        // All options are set on one settings object and stored together by the
                        // single Update call.
                        ScanJobSettings jobSettings = global.GetOrCreateScanJobSettings(WebAppSelector.CurrentItem);
                        jobSettings.UseSiteOwnersGroup = UseSiteOwnersGroup.Checked;
                        jobSettings.UseManageWebPermission = UseManageWebPermission.Checked;
                        jobSettings.UserSiteCollectionAdministrators = UseSiteCollectionAdministrators.Checked;
                        // This flag is what later allows Disable to remove the feature and
                        // settings.
                        jobSettings.IsScanJobConfigured = true;
                        jobSettings.JobDefinitionGUID = jobDefinitionGUID;
                        jobSettings.ExclusionURLs = ExclusionURLs.Text;
                        jobSettings.Update();
                    }
                    // Runs whether or not a web application was selected, so an empty selection
                    // just returns without saving anything.
                    SPUtility.Redirect(GlobalConstants.CentralAdminRedirectURL, SPRedirectFlags.DoNotEncodeUrl | SPRedirectFlags.Trusted | SPRedirectFlags.DoNotEndResponse, Context);
                }
                else
                {
                    // Reached when a page validator has failed; nothing is changed and the page
                    // stays open.
                    ErrorMessageLiteral.Text = SPUtility.GetLocalizedString(
                        "$Resources:InvalidPageControls",
                        "Microsoft.MCSUK.SPSiteDirectory2010.MessageText",
                        GlobalConstants.LanguageCode); ;
                }
            }
            catch (Exception ex)
            {
                ErrorMessageLiteral.Text = SPUtility.GetLocalizedString(
                    "$Resources:GenericUIErrorText",
                    "Microsoft.MCSUK.SPSiteDirectory2010.MessageText",
                    GlobalConstants.LanguageCode); ;
                global.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }
    }
}
