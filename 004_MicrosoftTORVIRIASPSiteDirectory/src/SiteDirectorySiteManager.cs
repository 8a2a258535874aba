/*
 * Central Administration page that picks which site collection hosts the site directory. Choosing
 * a web application fills a drop-down with its site collections and preselects the current
 * directory. OK activates the site-listings feature on the choice, removes it from any previous
 * directory and records the choice in the farm settings. Disable removes the feature and deletes
 * those settings. Load shows the current state, and any failure in the handlers shows a generic
 * error text and is traced.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.ApplicationPages;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    public class SiteDirectorySiteManager : GlobalAdminPageBase
    {
        protected Literal ErrorMessageLiteral;
        protected WebApplicationSelector WebAppSelector;
        protected Button OKButton;
        protected Label SiteDirectoryWebAppLabel;
        protected DropDownList SiteDirectorySiteCollection;
        protected Label SiteDirectoryStatusLabel;
        protected Button DisableButton;

        /// <summary>
        /// Shows either the not-activated text or the activated text followed by a link to the
        /// directory site collection's URL; if that site collection no longer exists, opening it
        /// throws and the generic error appears instead.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            GlobalMethods globalMethodsInstance = new GlobalMethods();
            GlobalSolutionSettings globalSettings = globalMethodsInstance.GetOrCreateGlobalSolutionSettings(SPFarm.Local);

            try
            {
                if (!globalSettings.IsSiteDirectoryConfigured)
                {
                    SiteDirectoryStatusLabel.Text = SPUtility.GetLocalizedString("$Resources:SiteDirectoryNotActivated", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
                }
                else
                {
                    using (SPSite s = new SPSite(globalSettings.SiteDirectoryGuid))
                    {
                        SiteDirectoryStatusLabel.Text = SPUtility.GetLocalizedString("$Resources:SiteDirectoryActivated", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode) + "<A href='" + s.Url + "'>" + s.Url + "</A>";
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessageLiteral.Text = SPUtility.GetLocalizedString("$Resources:GenericUIErrorText", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
                globalMethodsInstance.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Runs when the web application selection changes; nothing happens while no web
        /// application is selected.
        /// </summary>
        protected void WebAppSelector_OnContextChange(object sender, EventArgs e)
        {
            GlobalMethods globalMethodsInstance = new GlobalMethods();

            try
            {
                if (WebAppSelector.CurrentItem != null)
                {
                    GlobalSolutionSettings globalSettings = globalMethodsInstance.GetOrCreateGlobalSolutionSettings(SPFarm.Local);
                    // The default zone's URL is shown without a trailing slash.
                    SiteDirectoryWebAppLabel.Text = WebAppSelector.CurrentItem.GetResponseUri(SPUrlZone.Default).ToString().TrimEnd('/');
                    // Cleared first so a repeated change does not append the previous web
                    // application's site collections.
                    SiteDirectorySiteCollection.Items.Clear();

                    foreach (SPSite s in WebAppSelector.CurrentItem.Sites)
                    {
                        using (s)
                        {
                            // Text is the server-relative URL and value the site collection ID;
                            // the value is what OK later turns back into a Guid.
                            ListItem item = new ListItem(s.ServerRelativeUrl, s.ID.ToString());
                            SiteDirectorySiteCollection.Items.Add(item);
                        }
                    }

                    // Both sides use Guid.ToString() in its default format, so the stored
                    // directory ID matches an item value exactly; a directory in another web
                    // application leaves the drop-down's default selection.
                    if (globalSettings.IsSiteDirectoryConfigured && SiteDirectorySiteCollection.Items.FindByValue((globalSettings.SiteDirectoryGuid).ToString()) != null)
                    {
                        SiteDirectorySiteCollection.ClearSelection();
                        SiteDirectorySiteCollection.Items.FindByValue((globalSettings.SiteDirectoryGuid).ToString()).Selected = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessageLiteral.Text = SPUtility.GetLocalizedString("$Resources:GenericUIErrorText", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
                globalMethodsInstance.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// The feature is removed with force before the settings are deleted, so a failed removal
        /// leaves the directory still recorded; once deleted, the next
        /// GetOrCreateGlobalSolutionSettings call creates fresh settings whose
        /// IsSiteDirectoryConfigured is false.
        /// </summary>
        protected void DisableButton_OnClick(object sender, EventArgs e)
        {
            GlobalMethods globalMethodsInstance = new GlobalMethods();

            try
            {
                GlobalSolutionSettings globalSettings = globalMethodsInstance.GetOrCreateGlobalSolutionSettings(SPFarm.Local);

                if (globalSettings.IsSiteDirectoryConfigured)
                {
                    using (SPSite s = new SPSite(globalSettings.SiteDirectoryGuid))
                    {
                        // Allows the feature change on this site collection during the page
                        // request.
                        s.AllowUnsafeUpdates = true;
                        s.Features.Remove(GlobalConstants.SiteListingsFeatureID, true);
                    }

                    globalSettings.Delete();
                }

                // DoNotEndResponse sends the redirect without ending the response, so code after
                // it still runs; the redirect happens even when nothing was configured.
                SPUtility.Redirect(GlobalConstants.CentralAdminRedirectURL, SPRedirectFlags.Trusted | SPRedirectFlags.DoNotEndResponse, this.Context);
            }
            catch (Exception ex)
            {
                ErrorMessageLiteral.Text = SPUtility.GetLocalizedString("$Resources:GenericUIErrorText", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
                globalMethodsInstance.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Validators must pass before anything changes. The feature is activated with force on the
        /// selected site collection before the settings are touched, so if activation throws the
        /// previous directory stays recorded; with an empty drop-down SelectedItem is null and the
        /// generic error is shown.
        /// </summary>
        protected void OKButton_OnClick(object sender, EventArgs e)
        {
            GlobalMethods globalMethodsInstance = new GlobalMethods();

            try
            {
                if (Page.IsValid)
                {
                    if (WebAppSelector.CurrentItem != null)
                    {
                        GlobalSolutionSettings globalSettings = globalMethodsInstance.GetOrCreateGlobalSolutionSettings(SPFarm.Local);

                        using (SPSite s = new SPSite(new Guid(SiteDirectorySiteCollection.SelectedItem.Value)))
                        {
                            // Force lets this succeed even when the feature is already active on
                            // that site collection.
                            s.Features.Add(GlobalConstants.SiteListingsFeatureID, true);

                            // The site collection that held the directory before loses the feature;
                            // one that was deleted since has nothing to lose.
                            if (globalSettings.IsSiteDirectoryConfigured && globalSettings.SiteDirectoryGuid != s.ID)
                            {
                                try
                                {
                                    using (SPSite previous = new SPSite(globalSettings.SiteDirectoryGuid))
                                    {
                                        previous.Features.Remove(GlobalConstants.SiteListingsFeatureID, true);
                                    }
                                }
                                catch (System.IO.FileNotFoundException)
                                {
                                }
                            }

                            // Update saves the new directory ID and flag to the farm
                            // configuration, where the jobs and GlobalMethods read them.
                            globalSettings.SiteDirectoryGuid = s.ID;
                            globalSettings.IsSiteDirectoryConfigured = true;
                            globalSettings.Update();
                        }
                    }

                    // Also reached when no web application is selected, in which case nothing was
                    // saved.
                    SPUtility.Redirect(GlobalConstants.CentralAdminRedirectURL, SPRedirectFlags.Trusted | SPRedirectFlags.DoNotEndResponse, this.Context);
                }
                else
                {
                    // Shown when a validator on the page failed; nothing is saved.
                    ErrorMessageLiteral.Text = SPUtility.GetLocalizedString("$Resources:InvalidPageControls", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
                }
            }
            catch (Exception ex)
            {
                ErrorMessageLiteral.Text = SPUtility.GetLocalizedString("$Resources:GenericUIErrorText", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
                globalMethodsInstance.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }
    }
}
