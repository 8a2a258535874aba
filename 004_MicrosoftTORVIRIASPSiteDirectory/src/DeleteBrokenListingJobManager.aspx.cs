/*
 * Central Administration page that configures the timer job that removes site directory listings
 * whose URLs keep failing to resolve. On the first load it checks that the site directory is
 * configured. It then reports whether the delete job feature is active on the site directory web
 * application and, if it is, fills the schedule and scan count from the persisted settings and the
 * job definition they point to. OK resets the feature, creates a new job definition with the
 * chosen schedule, saves the settings with that job's Id and redirects. Disable deactivates the
 * feature and deletes the settings. Every handler shows a generic localized error and logs to ULS
 * on failure.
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
using Microsoft.TORVIRIA.SPSiteDirectory2010.Features.DeleteBrokenListingJob;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    /// <summary>
    /// Application Page - inherits from SharePoint's Admin base class
    /// 
    /// The aim of the manager is to provide the ability to configure the Job
    /// in a friendly way.
    /// </summary>
    public class DeleteBrokenListingJobManager : GlobalAdminPageBase
    {
        /// <summary>
        /// Protected fields are bound by ASP.NET to the controls of the same ID in the page markup.
        /// </summary>
        protected Literal ErrorMessageLiteral;
        protected Button OKButton;
        protected DropDownList DeleteBrokenListingNumberScans;
        protected SchedulePicker JobSchedule;
        protected Label WebAppStatus;
        protected Button DisableButton;

        /// <summary>
        /// Shows whether the job is activated and loads its current settings
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            GlobalMethods gm = new GlobalMethods();

            try
            {
                // Controls are filled only on the first request; on a postback they keep the
                // posted values, which the click handlers read, and reloading here would overwrite
                // them.
                if (IsPostBack == false)
                {
                    GlobalSolutionSettings gss = gm.GetOrCreateGlobalSolutionSettings(SPFarm.Local);

                    if (gss.IsSiteDirectoryConfigured)
                    {
                        SPWebApplication WebApp = gm.GetSiteDirectoryWebApplication();

                        // The Features indexer gives null when the feature is not activated on
                        // this web application, which picks the status text.
                        SPFeature JobFeature = WebApp.Features[GlobalConstants.DeleteJobFeatureID];
                        if (JobFeature != null)
                        {
                            WebAppStatus.Text = SPUtility.GetLocalizedString("$Resources:DeleteJobActivated", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
                            DeleteBrokenListingJobSettings settings = gm.GetOrCreateDeleteListingJobSettings(WebApp);

                            // The schedule comes from the job definition whose Id OK stored in the
                            // settings, not from the settings themselves.
                            JobSchedule.Schedule = WebApp.JobDefinitions[settings.JobDefinitionGUID].Schedule;
                            // A DropDownList allows one selected item, so the old selection is
                            // cleared before another is marked.
                            DeleteBrokenListingNumberScans.ClearSelection();
                            // FindByText returns null when the stored count is not the text of any
                            // item; setting Selected then throws and the catch shows the generic
                            // error.
                            DeleteBrokenListingNumberScans.Items.FindByText(settings.DeleteBrokenListingNumberScans.ToString()).Selected = true;
                        }
                        else
                        {
                            WebAppStatus.Text = SPUtility.GetLocalizedString("$Resources:DeleteJobNotActivated", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
                        }
                    }
                    else
                    {
                        // Without a site directory there is nothing to schedule against, so saving
                        // is blocked.
                        OKButton.Enabled = false;
                        ErrorMessageLiteral.Text = SPUtility.GetLocalizedString("$Resources:SiteDirectoryNotConfigured", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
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
        /// Deletes the setting's and the activated Feature
        /// </summary>
        /// <param name="sender">Disable Button</param>
        /// <param name="e">Disable Event</param>
        protected void DisableButton_OnClick(Object sender, EventArgs e)
        {
            GlobalMethods gm = new GlobalMethods();

            try
            {
                SPWebApplication WebApp = gm.GetSiteDirectoryWebApplication();

                DeleteBrokenListingJobSettings settings = gm.GetOrCreateDeleteListingJobSettings(WebApp);

                // Deactivation runs only for configured settings; otherwise the page just
                // redirects.
                if (settings != null && settings.IsDeleteBrokenListingJobConfigured)
                {
                    gm.DeactivateFeatureInWebApp(gm.GetSiteDirectoryWebApplication(), GlobalConstants.DeleteJobFeatureID);
                    // The feature receiver's FeatureDeactivating deletes the job by name; the
                    // persisted settings are removed separately here.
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
        /// Takes the supplied configuration and saves it into a job definition.  Also enables the job on the correct
        /// web app.
        /// 
        /// NOTE: AT the moment it always enables on the Site Directory web application, which
        /// might not always be desireable.
        /// </summary>
        /// <param name="sender">OK Button</param>
        /// <param name="e">Event</param>
        protected void OKButton_OnClick(Object sender, EventArgs e)
        {
            GlobalMethods gm = new GlobalMethods();

            try
            {
                SPWebApplication WebApp = gm.GetSiteDirectoryWebApplication();

                // Invalid input skips the save and the redirect, so the page shows why.
                if (Page.IsValid)
                {                    
                    // Deactivating first runs the receiver that deletes any existing job of this
                    // name, so re-adding with force true leaves one fresh job instead of two.
                    gm.DeactivateFeatureInWebApp(WebApp, GlobalConstants.DeleteJobFeatureID);
                    WebApp.Features.Add(GlobalConstants.DeleteJobFeatureID, true);


                    DeleteBrokenListingJob WebAppJob = new DeleteBrokenListingJob(WebApp);
                    WebAppJob.Schedule = JobSchedule.Schedule;
                    WebAppJob.Update();

                    DeleteBrokenListingJobSettings jobSettings = gm.GetOrCreateDeleteListingJobSettings(WebApp);
                    jobSettings.IsDeleteBrokenListingJobConfigured = true;
                    // The selected text is parsed as the threshold, and non-numeric text throws
                    // into the catch. With "3", a listing whose count starts at 0 goes to 1 and
                    // then 2 on the next failed scans, and is deleted on the third, when 3 >= 3.
                    jobSettings.DeleteBrokenListingNumberScans = Convert.ToInt32(DeleteBrokenListingNumberScans.SelectedItem.Text);
                    // OnLoad uses this Id to find the job and show its schedule.
                    jobSettings.JobDefinitionGUID = WebAppJob.Id;
                    jobSettings.Update();

                    SPUtility.Redirect(GlobalConstants.CentralAdminRedirectURL, SPRedirectFlags.RelativeToLayoutsPage | SPRedirectFlags.UseSource | SPRedirectFlags.DoNotEndResponse, Context);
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
