/*
 * Central Administration page for choosing a web application and enabling, reconfiguring or
 * disabling its scan timer job. The context-change handler fills the form from that web
 * application's stored ScanJobSettings and its live job schedule, but only when the site directory
 * site exists and the scan job feature is active. OK reactivates the feature with the chosen
 * schedule, copies every form control into the settings and saves them. Disable deactivates the
 * feature and deletes the settings. Each handler shows a localized message and writes a ULS entry
 * on failure, and redirects to Central Administration on success.
 */
using System;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.TORVIRIA.SPSiteDirectory2010.Features.ScanJob;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    /// <summary>
    /// The Owner Scan Job Management class
    /// </summary>
    public class ScanJobManager : LayoutsPageBase
    {
        /// <summary>
        /// Server controls filled in by the page framework from matching markup IDs; each checkbox
        /// and text box below JobSchedule maps to one ScanJobSettings property in the load and save
        /// handlers.
        /// </summary>
        protected Literal ErrorMessageLiteral;
        protected WebApplicationSelector WebAppSelector;
        protected SchedulePicker JobSchedule;
        protected CheckBox UseSiteOwnersGroup;
        protected CheckBox UseManageWebPermission;
        protected CheckBox UseSiteCollectionAdministrators;
        protected Button OKButton;
        protected Label WebAppStatus;
        protected Button DisableButton;
        protected TextBox ExclusionURLs;
        protected CheckBox UseSiteLogo;
        protected CheckBox IncludeSubSites;
        protected CheckBox EnsureLogo;
        protected TextBox DefaultLogoURL;
        
        /// <summary>
        /// This methods binds the global settings to the selected Web App
        /// </summary>
        /// <param name="sender">Page</param>
        /// <param name="e">AS Args</param>
        protected void WebAppSelector_OnContextChange(object sender, EventArgs e)
        {
            GlobalMethods GM = new GlobalMethods();
            try
            {
                // With no web application selected the form is left unchanged.
                if (WebAppSelector.CurrentItem != null)
                {
                    GlobalSolutionSettings GSS = GM.GetOrCreateGlobalSolutionSettings(SPFarm.Local);
                    // If the configured site directory URL does not resolve to a site, both
                    // buttons are disabled so nothing can be saved or removed until the directory
                    // is set up.
                    if (GM.DoesSiteExist(GSS.SiteDirectoryURL))
                    {
                        // A null lookup means the feature is not active on this web application,
                        // so only the status label changes and the controls keep their defaults.
                        SPFeature scanJobFeature = WebAppSelector.CurrentItem.Features[GlobalConstants.ScanJobFeatureID];
                        if (scanJobFeature != null)
                        {
                            WebAppStatus.Text = HttpContext.GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", "Code_ScanJob_JobActivated").ToString();
                            // Settings are fetched or created per web application, so each web
                            // application keeps its own options.
                            ScanJobSettings scanJobSettings = GM.GetOrCreateScanJobSettings(WebAppSelector.CurrentItem);

                            // The schedule is read from the timer job definition whose GUID
                            // OKButton_OnClick stored in the settings, not from the settings
                            // themselves.
                            JobSchedule.Schedule = WebAppSelector.CurrentItem.JobDefinitions[scanJobSettings.JobDefinitionGUID].Schedule;
                            UseSiteOwnersGroup.Checked = scanJobSettings.UseSiteOwnersGroup;
                            UseManageWebPermission.Checked = scanJobSettings.UseManageWebPermission;
                            UseSiteCollectionAdministrators.Checked = scanJobSettings.UserSiteCollectionAdministrators;
                            ExclusionURLs.Text = scanJobSettings.ExclusionURLs;
                            UseSiteLogo.Checked = scanJobSettings.UseSiteLogo;
                            IncludeSubSites.Checked = scanJobSettings.IncludeSubSites;
                            EnsureLogo.Checked = scanJobSettings.EnsureSiteLogo;
                            DefaultLogoURL.Text = scanJobSettings.DefaultLogoURL;

                        }
                        else
                        {
                            WebAppStatus.Text = HttpContext.GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", "Code_ScanJob_JobNotActivated").ToString();
                        }
                    }
                    else
                    {
                        OKButton.Enabled = false;
                        DisableButton.Enabled = false;
                        ErrorMessageLiteral.Text = HttpContext.GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", "Code_Generic_SiteDirectoryNotConfigured").ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading shows a generic message and logs the exception as
                // Unexpected.
                ErrorMessageLiteral.Text = HttpContext.GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", "Code_GenericUIErrorText").ToString();
                GM.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }
        
        /// <summary>
        /// Disable the job for this Web Applications
        /// </summary>
        /// <param name="sender">Page</param>
        /// <param name="e">AS</param>
        protected void DisableButton_OnClick(object sender, EventArgs e)
        {
            GlobalMethods GM = new GlobalMethods();
            try
            {
                // This may create settings that were never configured; they are then left in
                // place, nothing is deactivated, and the page still redirects.
                ScanJobSettings scanJobSettings = GM.GetOrCreateScanJobSettings(WebAppSelector.CurrentItem);
                if (scanJobSettings != null)
                {
                    // Only settings marked configured by OKButton_OnClick cause the feature to be
                    // removed.
                    if (scanJobSettings.IsScanJobConfigured)
                    {
                        // The feature is deactivated before its settings are deleted.
                        GM.DeactivateFeatureInWebApp(WebAppSelector.CurrentItem, GlobalConstants.ScanJobFeatureID);
                        scanJobSettings.Delete();
                    }
                }

                // The response is not ended here, so execution returns normally into this method.
                SPUtility.Redirect(GlobalConstants.CentralAdminRedirectURL, SPRedirectFlags.Trusted | SPRedirectFlags.DoNotEncodeUrl | SPRedirectFlags.DoNotEndResponse, Context);
            }
            catch (Exception ex)
            {
                ErrorMessageLiteral.Text = HttpContext.GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", "Code_GenericUIErrorText").ToString();
                GM.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }
        
		/// <summary>
		/// This methods commits the changes to the global settings (activates and modifies the timer job)
		/// </summary>
		/// <param name="sender">Page</param>
		/// <param name="e">AS</param>
        protected void OKButton_OnClick(object sender, EventArgs e)
        {
            GlobalMethods GM = new GlobalMethods();
            try
            {
                // If validation fails, nothing is saved and the page stays open showing the
                // invalid-controls message.
                if (this.Page.IsValid)
                {
                    // Without a selected web application the save is skipped, yet the redirect
                    // below still runs.
                    if (WebAppSelector.CurrentItem != null)
                    {
                        // Reactivating with the picked schedule yields the GUID of the resulting
                        // job definition, which is stored below so the load handler can read the
                        // schedule back later.
                        Guid jobDefinitionGUID = GM.ReActivateFeatureInWebApp(WebAppSelector.CurrentItem, GlobalConstants.ScanJobFeatureID, GlobalConstants.ScanJobName, JobSchedule.Schedule);

                        ScanJobSettings scanJobSettings = GM.GetOrCreateScanJobSettings(WebAppSelector.CurrentItem);
                        scanJobSettings.UseSiteOwnersGroup = UseSiteOwnersGroup.Checked;
                        scanJobSettings.UseManageWebPermission = UseManageWebPermission.Checked;
                        scanJobSettings.UserSiteCollectionAdministrators = UseSiteCollectionAdministrators.Checked;
                        // This flag is what DisableButton_OnClick checks before deactivating the
                        // feature.
                        scanJobSettings.IsScanJobConfigured = true;
                        scanJobSettings.JobDefinitionGUID = jobDefinitionGUID;
                        scanJobSettings.ExclusionURLs = ExclusionURLs.Text;
                        scanJobSettings.UseSiteLogo = UseSiteLogo.Checked;
                        scanJobSettings.IncludeSubSites = IncludeSubSites.Checked;
                        scanJobSettings.EnsureSiteLogo = EnsureLogo.Checked;
                        scanJobSettings.DefaultLogoURL = DefaultLogoURL.Text;
                        // None of the assignments above are persisted until this call.
                        scanJobSettings.Update();
                    }
                    // Redirects back to Central Administration only after validation passed.
                    SPUtility.Redirect(GlobalConstants.CentralAdminRedirectURL, SPRedirectFlags.Trusted | SPRedirectFlags.DoNotEncodeUrl | SPRedirectFlags.DoNotEndResponse, Context);
                }
                else
                {
                    ErrorMessageLiteral.Text = HttpContext.GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", "ADMIN_Generic_InvalidPageControls").ToString();
                }
            }
            catch (Exception ex)
            {
                // Errors from reactivation or saving are shown generically and logged; a failure
                // after reactivation leaves the settings unsaved.
                ErrorMessageLiteral.Text = HttpContext.GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", "Code_GenericUIErrorText").ToString();
                GM.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }
    }
}
