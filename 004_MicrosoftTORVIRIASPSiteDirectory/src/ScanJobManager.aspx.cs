/*
 * Central Administration page that configures the site scan job for the web application chosen in
 * the selector. Changing the selection shows whether the scan feature is active there and, if so,
 * loads the schedule and the stored options. These options are which owner sources to collect and
 * which URLs to exclude. OK resets the feature on the selected web application, creates a ScanJob
 * with the chosen schedule, saves the options with the job's Id and redirects. Disable deactivates
 * the feature and deletes the settings. The saved options are read later by ScanJobHelperMethods
 * when owners are gathered and exclusions checked.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.ApplicationPages;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.TORVIRIA.SPSiteDirectory2010.Features.ScanJob;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    /// <summary>
    /// Custom Application Page used to view and modify schedule and behaviour for the Scan Site Job
    /// 
    /// Inherits SharePoint Admin base page, and refenreces the page markup to do the majority of 
    /// UI.
    /// </summary>
    public class ScanJobManager : GlobalAdminPageBase
    {
        /// <summary>
        /// Protected fields are bound by ASP.NET to the controls of the same ID in the page markup.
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

        /// <summary>
        /// OnChange event of the WebAppSelector control.
        /// 
        /// Shows or hides certain settings if the job has been configured - otherwise
        /// shows blank and clear controls.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void WebAppSelector_OnContextChange(object sender, EventArgs e)
        {
            GlobalMethods gm = new GlobalMethods();

            try
            {
                // CurrentItem is null until a web application is chosen, and the controls are then
                // left as they are.
                if (WebAppSelector.CurrentItem != null)
                {
                    // A null feature means the scan job is not activated on this web application.
                    SPFeature scanJobFeature = WebAppSelector.CurrentItem.Features[GlobalConstants.ScanJobFeatureID];

                    if (scanJobFeature != null)
                    {
                        WebAppStatus.Text = SPUtility.GetLocalizedString("$Resources:ScanJobActivatedOnWebApplication", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
                        ScanJobSettings settings = gm.GetOrCreateScanJobSettings(WebAppSelector.CurrentItem);

                        // The schedule is read from the job definition whose Id OK stored in the
                        // settings.
                        JobSchedule.Schedule = WebAppSelector.CurrentItem.JobDefinitions[settings.JobDefinitionGUID].Schedule;

                        UseSiteOwnersGroup.Checked = settings.UseSiteOwnersGroup;
                        UseManageWebPermission.Checked = settings.UseManageWebPermission;
                        // The settings field spelled UserSiteCollectionAdministrators backs this
                        // checkbox; GetSiteOwners reads it to add site collection administrators
                        // to the owners.
                        UseSiteCollectionAdministrators.Checked = settings.UserSiteCollectionAdministrators;
                        // IsSiteExcluded splits this text on CRLF and matches each line exactly,
                        // so two lines give two excluded URLs, and a trailing slash or space means
                        // no match.
                        ExclusionURLs.Text = settings.ExclusionURLs;
                    }
                    else
                    {
                        WebAppStatus.Text = SPUtility.GetLocalizedString("$Resources:ScanJobNotActivatedOnWebApplication", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessageLiteral.Text = SPUtility.GetLocalizedString("$Resources:GenericUIErrorText", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
                gm.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Takes the individual web application selected by the user, and removes
        /// the SPPersistedObject settings as well as deactivating the scan job.
        /// 
        /// Purpose is to revert back to a clean version as possible without uninstalling
        /// everything.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DisableButton_OnClick(Object sender, EventArgs e)
        {
            GlobalMethods gm = new GlobalMethods();

            try
            {
                // Settings are fetched for the currently selected web application.
                ScanJobSettings settings = gm.GetOrCreateScanJobSettings(WebAppSelector.CurrentItem);

                // Only configured settings lead to deactivation and deletion; otherwise the page
                // just redirects.
                if (settings != null && settings.IsScanJobConfigured)
                {
                    gm.DeactivateFeatureInWebApp(WebAppSelector.CurrentItem, GlobalConstants.ScanJobFeatureID);
                    settings.Delete();
                }

                // DoNotEndResponse keeps the redirect from aborting the thread, so no abort
                // exception reaches the catch below.
                SPUtility.Redirect(GlobalConstants.CentralAdminRedirectURL, SPRedirectFlags.RelativeToLayoutsPage | SPRedirectFlags.UseSource | SPRedirectFlags.DoNotEndResponse, Context);
            }
            catch (Exception ex)
            {
                ErrorMessageLiteral.Text = SPUtility.GetLocalizedString("$Resources:GenericUIErrorText", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
                gm.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Enables the job, and takes the supplied options from the admin page
        /// saving it within the job
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OKButton_OnClick(Object sender, EventArgs e)
        {
            GlobalMethods gm = new GlobalMethods();

            try
            {
                // Invalid controls skip all changes and show the message in the else branch.
                if (Page.IsValid)
                {
                    // With no web application selected nothing is saved, but the page still
                    // redirects.
                    if (WebAppSelector.CurrentItem != null)
                    {
                        // Deactivating before re-adding with force true resets the feature even
                        // when it is already active.
                        gm.DeactivateFeatureInWebApp(WebAppSelector.CurrentItem, GlobalConstants.ScanJobFeatureID);
                        WebAppSelector.CurrentItem.Features.Add(GlobalConstants.ScanJobFeatureID, true);

                        // A new job definition is created on each save, and its Id replaces the
                        // one held in the settings.
                        ScanJob WebAppJob = new ScanJob(WebAppSelector.CurrentItem);
                        WebAppJob.Schedule = JobSchedule.Schedule;
                        WebAppJob.Update();

                        ScanJobSettings settings = gm.GetOrCreateScanJobSettings(WebAppSelector.CurrentItem);
                        settings.UseSiteOwnersGroup = UseSiteOwnersGroup.Checked;
                        settings.UseManageWebPermission = UseManageWebPermission.Checked;
                        settings.UserSiteCollectionAdministrators = UseSiteCollectionAdministrators.Checked;
                        settings.IsScanJobConfigured = true;
                        // WebAppSelector_OnContextChange uses this Id to find the job and show its
                        // schedule.
                        settings.JobDefinitionGUID = WebAppJob.Id;
                        // The text is stored exactly as typed; splitting into URLs happens only
                        // when IsSiteExcluded reads it.
                        settings.ExclusionURLs = ExclusionURLs.Text;
                        settings.Update();
                    }

                    SPUtility.Redirect(GlobalConstants.CentralAdminRedirectURL, SPRedirectFlags.RelativeToLayoutsPage | SPRedirectFlags.UseSource | SPRedirectFlags.DoNotEndResponse, Context);
                }
                else
                {
                    // Shown when page validation fails, in place of the redirect.
                    ErrorMessageLiteral.Text = SPUtility.GetLocalizedString("$Resources:InvalidPageControls", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
                }

            }
            catch (Exception ex)
            {
                ErrorMessageLiteral.Text = SPUtility.GetLocalizedString("$Resources:GenericUIErrorText", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
                gm.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }


        }
    }
}
