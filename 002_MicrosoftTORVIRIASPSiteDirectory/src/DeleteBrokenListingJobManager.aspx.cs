/*
 * Lets an administrator view, schedule and switch off the web-application timer job for broken
 * listings that belongs to the site directory. On the first request, OnLoad reads the farm-level
 * global settings and checks that the site directory exists. If the job feature is active in that
 * site's web application, it fills the schedule picker and scan-count dropdown from the job's
 * stored settings. OKButton reactivates the feature with the chosen schedule and saves the
 * settings, including the job GUID that comes back. DisableButton deactivates the feature and
 * deletes those settings. Both handlers redirect to Central Administration, and every handler logs
 * failures to ULS while showing a generic message.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Diagnostics;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    public partial class DeleteBrokenListingJobManager : LayoutsPageBase 
    {
        protected override void OnLoad(EventArgs e)
        {
            GlobalMethods myGlobalMethods = new GlobalMethods();
            // Controls are filled only on the first request, so a postback keeps the schedule and
            // scan count the user just chose.
            if (!this.IsPostBack)
            {
                try
                {
                    GlobalSolutionSettings myGlobalSolutionSettings = 
                        myGlobalMethods.GetOrCreateGlobalSolutionSettings(SPFarm.Local);

                    if (myGlobalMethods.DoesSiteExist(myGlobalSolutionSettings.SiteDirectoryURL) == true)
                    {
                        // Existence was checked by URL, but the site is opened by the stored site
                        // GUID; the using block disposes the SPSite.
                        using (SPSite mySite = new SPSite(myGlobalSolutionSettings.SiteDirectorySiteGuid))
                        {
                            SPWebApplication myWA = mySite.WebApplication;
                            // The web application's feature collection gives null when the feature
                            // is not activated there, which selects the "not activated" status
                            // below.
                            SPFeature siteDirectoryWebAppFeature = myWA.Features[GlobalConstants.DeleteJobFeatureID];
                            if (siteDirectoryWebAppFeature != null)
                            {
                                WebAppStatus.Text = HttpContext.GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", 
                                    "Code_DeleteBrokenListingJob_JobActivated").ToString();
                                DeleteBrokenListingJobSettings deleteBrokenListingJobSettings =
                                    myGlobalMethods.GetOrCreateDeleteListingJobSettings(myWA);
                                // The schedule comes from the job definition whose GUID
                                // OKButton_OnClick stored, so the picker shows the schedule
                                // actually registered.
                                JobSchedule.Schedule = myWA.JobDefinitions[deleteBrokenListingJobSettings.JobDefinitionGUID].Schedule;
                                // The existing selection is cleared first because a DropDownList
                                // cannot have two selected items. If the stored count has no
                                // matching item text, FindByText returns null and the catch block
                                // handles the exception.
                                DeleteBrokenListingNumberScans.ClearSelection();
                                DeleteBrokenListingNumberScans.Items
                                    .FindByText(deleteBrokenListingJobSettings.DeleteBrokenListingNumberScans.ToString())
                                    .Selected = true;
                            }
                            else
                            {
                                WebAppStatus.Text = HttpContext.GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", 
                                    "Code_DeleteBrokenListingJob_JobNotActivated").ToString();
                            }
                        }
                    }
                    else
                    {
                        // Without a configured site directory neither action can work, so both
                        // buttons are disabled.
                        OKButton.Enabled = false;
                        DisableButton.Enabled = false;
                        ErrorMessageLiteral.Text = HttpContext.GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", 
                            "Code_Generic_SiteDirectoryNotConfigured").ToString();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure during loading shows only the generic text, and the exception
                    // goes to ULS at Unexpected severity.
                    ErrorMessageLiteral.Text = HttpContext.GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", "Code_GenericUIErrorText").ToString();
                    myGlobalMethods.WriteULSEntry(ex, TraceSeverity.Unexpected);
                }
            }
        }
        protected void DisableButton_OnClick(object sender, System.EventArgs e)
        {
            GlobalMethods myGlobalMethods = new GlobalMethods();
            try
            {
                GlobalSolutionSettings myGlobalSolutionSettings = 
                    myGlobalMethods.GetOrCreateGlobalSolutionSettings(SPFarm.Local);
                 // This can only be called if the site has been configured
                if (myGlobalMethods.DoesSiteExist(myGlobalSolutionSettings.SiteDirectoryURL) == true)
                {
                    using (SPSite mySite = new SPSite(myGlobalSolutionSettings.SiteDirectorySiteGuid))
                    {
                        SPWebApplication myWA = mySite.WebApplication;
                        DeleteBrokenListingJobSettings myDeleteBrokenListingJobSettings = 
                            myGlobalMethods.GetOrCreateDeleteListingJobSettings(myWA);
                        // Only do anything if the delete job has been configured
                        if (myDeleteBrokenListingJobSettings != null)
                        {
                            // Deactivation and deletion happen only if OKButton_OnClick has marked
                            // the job as configured.
                            if (myDeleteBrokenListingJobSettings.IsDeleteBrokenListingJobConfigured == true)
                            {
                                myGlobalMethods.DeactivateFeatureInWebApp(myWA, GlobalConstants.DeleteJobFeatureID);
                                // The settings are deleted after the feature is deactivated, so
                                // OnLoad and later calls no longer see a configured job.
                                myDeleteBrokenListingJobSettings.Delete();
                            }
                        }
                    }
                }
                else
                {
                    // Without a configured site directory, deactivation is still requested, with
                    // null passed in place of the web application.
                    myGlobalMethods.DeactivateFeatureInWebApp(null, GlobalConstants.DeleteJobFeatureID);
                }
                // DoNotEndResponse lets the redirect return without ending the response inside
                // this try block.
                SPUtility.Redirect(GlobalConstants.CentralAdminRedirectURL, SPRedirectFlags.Trusted | SPRedirectFlags.DoNotEncodeUrl | SPRedirectFlags.DoNotEndResponse, this.Context);
            }
            catch (Exception ex)
            {
                ErrorMessageLiteral.Text = HttpContext.GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", 
                    "Code_GenericUIErrorText").ToString();
                myGlobalMethods.WriteULSEntry(ex, TraceSeverity.Unexpected);
            }
        }
        protected void OKButton_OnClick(object sender, System.EventArgs e)
        {
            GlobalMethods myGlobalMethods = new GlobalMethods();
            try
            {
                // This can only be called if the page is valid
                if (this.Page.IsValid)
                {
                    // This handler runs only for a valid page, so the dropdown's text is expected
                    // to parse as an integer.
                    GlobalSolutionSettings myGlobalSolutionSettings = 
                        myGlobalMethods.GetOrCreateGlobalSolutionSettings(SPFarm.Local);
                    using (SPSite mySite = new SPSite(myGlobalSolutionSettings.SiteDirectorySiteGuid))
                    {
                        // Reactivation uses the picker's schedule and returns the GUID of the
                        // resulting job definition.
                        SPWebApplication myWA = mySite.WebApplication;
                        // Reactivate the web app scoped feature
                        Guid jobGUID = 
                            myGlobalMethods.ReActivateFeatureInWebApp(myWA, GlobalConstants.DeleteJobFeatureID,
                                                                        GlobalConstants.DeleteBrokenListingJobName,
                                                                        JobSchedule.Schedule);
                        DeleteBrokenListingJobSettings myDeleteBrokenListingJobSettings =
                            myGlobalMethods.GetOrCreateDeleteListingJobSettings(myWA);
                        myDeleteBrokenListingJobSettings.IsDeleteBrokenListingJobConfigured = true;
                        // The item text is parsed as the count; for example, "3" becomes 3, and
                        // OnLoad later finds the item whose text is "3".
                        myDeleteBrokenListingJobSettings.DeleteBrokenListingNumberScans = Convert.ToInt32(DeleteBrokenListingNumberScans.SelectedItem.Text);
                        // Stored so OnLoad can look up this job definition and show its schedule.
                        myDeleteBrokenListingJobSettings.JobDefinitionGUID = jobGUID;
                        // Update saves all three values together, after every one has been set.
                        myDeleteBrokenListingJobSettings.Update();
                    }
                    // The redirect happens only inside the validity check, so an invalid page
                    // stays visible with its validation messages.
                    SPUtility.Redirect(GlobalConstants.CentralAdminRedirectURL, SPRedirectFlags.Trusted | SPRedirectFlags.DoNotEncodeUrl | SPRedirectFlags.DoNotEndResponse, this.Context);
                }
            }
            catch (Exception ex)
            {
                ErrorMessageLiteral.Text = HttpContext.GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", 
                    "Code_GenericUIErrorText").ToString();
                myGlobalMethods.WriteULSEntry(ex, TraceSeverity.Unexpected);
            }
        }
    }
}
