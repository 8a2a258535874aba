/*
 * Central Administration page where an administrator picks a web application and one of its site
 * collections to host the site directory, activating a feature there and recording the choice in
 * farm-level settings. The handlers read those settings through GetOrCreateGlobalSolutionSettings
 * on the local farm rather than keeping them in fields. OnLoad shows the current status, the
 * selector's change event refills the site collection list, OK activates the feature on the chosen
 * site and removes it from any previous one, and Disable removes it and deletes the settings. On
 * success they redirect to the Central Administration URL; any exception becomes a localized
 * generic message plus a WriteULSEntry log call.
 */
using System;
using System.Web.UI.WebControls;

using System.Collections.Generic;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    public class SiteDirectorySiteManager : Microsoft.SharePoint.ApplicationPages.GlobalAdminPageBase
    {
        /// <summary>
        /// Server controls from the page markup, matched by ID; ErrorMessageLiteral is where every
        /// handler reports failures.
        /// </summary>
        protected Literal ErrorMessageLiteral;
        protected Microsoft.SharePoint.WebControls.WebApplicationSelector WebAppSelector;
        protected Button OKButton;
        protected Label SiteDirectoryWebAppLabel;
        /// <summary>
        /// Each item shows a server-relative URL but holds the site collection ID as its value,
        /// which OKButton_OnClick parses back into a Guid.
        /// </summary>
        protected DropDownList SiteDirectorySiteCollection;
        protected Label SiteDirectoryStatusLabel;
        protected Button DisableButton;

        /// <summary>
        /// Load runs before the button click handlers, so the status label shows the settings as
        /// they were before any change made in the same postback.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            GlobalMethods method = new GlobalMethods();
            // Fetched outside the try, so an exception here is not turned into the generic page
            // error.
            GlobalSolutionSettings solutionSettings = method.GetOrCreateGlobalSolutionSettings(Microsoft.SharePoint.Administration.SPFarm.Local);
            try
            {
                if (solutionSettings.IsSiteDirectoryConfigured)
                {
                    // The site is opened by Guid, so a site collection whose URL changed is still
                    // found; a deleted one throws FileNotFoundException, and the catch below
                    // deletes the settings while the status label keeps its default text.
                    using (SPSite site = new SPSite(solutionSettings.SiteDirectoryGuid))
                    {
                        // The label is the localized prefix followed by a link whose href and text
                        // are both the site's current URL.
                        SiteDirectoryStatusLabel.Text = SPUtility.GetLocalizedString("$Resources:SiteDirectoryActivated", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode) + "<A href='" + site.Url + "'>" + site.Url + "</A>";
                    }
                }
                else
                    SiteDirectoryStatusLabel.Text = SPUtility.GetLocalizedString("$Resources:SiteDirectoryNotActivated", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
            }
            catch (System.IO.FileNotFoundException)
            {
                //Delete the object anyway, as the site no longer exists
                solutionSettings.Delete();
            }
            catch (Exception exception)
            {
                ErrorMessageLiteral.Text = SPUtility.GetLocalizedString("$Resources:GenericUIErrorText", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
                // Logged at Unexpected severity with no extra argument, the same pattern used by
                // every handler below.
                method.WriteULSEntry(exception, Microsoft.SharePoint.Administration.TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Runs when the selected web application changes; with no current web application the list
        /// and label are left as they were.
        /// </summary>
        protected void WebAppSelector_OnContextChange(object sender, EventArgs e)
        {
            GlobalMethods method = new GlobalMethods();
            try
            {
                if (this.WebAppSelector.CurrentItem != null)
                {
                    GlobalSolutionSettings solutionSettings = method.GetOrCreateGlobalSolutionSettings(Microsoft.SharePoint.Administration.SPFarm.Local);
                    //Update the location of the SiteDirectory Management Settings
                    SiteDirectoryWebAppLabel.Text = this.WebAppSelector.CurrentItem.GetResponseUri(Microsoft.SharePoint.Administration.SPUrlZone.Default).ToString().TrimEnd('/');
                    //Refresh the available site collections
                    this.SiteDirectorySiteCollection.Items.Clear();
                    // Each SPSite from the collection is disposed by the using below once its URL
                    // and ID have been copied into a ListItem.
                    foreach (SPSite site in this.WebAppSelector.CurrentItem.Sites)
                    {
                        using (site)
                        {
                            //Adding the SiteCollection to the Items, with the value as the GUID so we can cope with URI changes
                            ListItem listItem = new ListItem(site.ServerRelativeUrl, site.ID.ToString());
                            SiteDirectorySiteCollection.Items.Add(listItem);
                        }
                    }
                    //Now If we have a valid solutionsettings set the selected item to the one that was saved
                    if (solutionSettings.IsSiteDirectoryConfigured && SiteDirectorySiteCollection.Items.FindByValue(solutionSettings.SiteDirectoryGuid.ToString()) != null)
                    {
                        // A DropDownList may have only one selected item, so the default selection
                        // is cleared before the saved one is marked; this only happens when the
                        // saved Guid belongs to this web application.
                        SiteDirectorySiteCollection.ClearSelection();
                        SiteDirectorySiteCollection.Items.FindByValue(solutionSettings.SiteDirectoryGuid.ToString()).Selected = true;
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorMessageLiteral.Text = SPUtility.GetLocalizedString("$Resources:GenericUIErrorText", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
                method.WriteULSEntry(exception, Microsoft.SharePoint.Administration.TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Turns the site directory off, then returns to Central Administration whether or not
        /// anything was configured.
        /// </summary>
        protected void DisableButton_OnClick(object sender, EventArgs e)
        {
            GlobalMethods method = new GlobalMethods();
            try
            {
                GlobalSolutionSettings solutionSettings = method.GetOrCreateGlobalSolutionSettings(Microsoft.SharePoint.Administration.SPFarm.Local);
                // The SPSite is opened from the saved Guid only once IsSiteDirectoryConfigured is
                // checked, so Disable with nothing configured just redirects.
                if (solutionSettings.IsSiteDirectoryConfigured)
                {
                    using (SPSite site = new SPSite(solutionSettings.SiteDirectoryGuid))
                    {
                        //Deactivate the previous one, leaving featuredefinition in place, for safety
                        site.AllowUnsafeUpdates = true;
                        // The true argument forces deactivation; the settings are deleted only
                        // after this returns, so if it throws they survive and the generic error
                        // is shown instead.
                        site.Features.Remove(GlobalConstants.SiteListingsFeatureID, true);
                        //Remove the saved settings
                        solutionSettings.Delete();
                    }
                }
                // DoNotEndResponse lets the request carry on instead of ending the response
                // abruptly, so the redirect does not raise an exception into the catch below.
                SPUtility.Redirect(GlobalConstants.CentralAdminRedirectURL, SPRedirectFlags.Trusted | SPRedirectFlags.DoNotEncodeUrl | SPRedirectFlags.DoNotEndResponse, this.Context);
            }
            catch (Exception exception)
            {
                ErrorMessageLiteral.Text = SPUtility.GetLocalizedString("$Resources:GenericUIErrorText", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
                method.WriteULSEntry(exception, Microsoft.SharePoint.Administration.TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Saves the chosen site collection as the site directory after activating the feature
        /// there.
        /// </summary>
        protected void OKButton_OnClick(object sender, EventArgs e)
        {
            GlobalMethods method = new GlobalMethods();
            try
            {
                if (this.Page.IsValid)
                {
                    // With no web application selected nothing is saved, but the redirect below
                    // still runs.
                    if (this.WebAppSelector.CurrentItem != null)
                    {
                        GlobalSolutionSettings solutionSettings = method.GetOrCreateGlobalSolutionSettings(Microsoft.SharePoint.Administration.SPFarm.Local);
                        // The value is the Guid string written by WebAppSelector_OnContextChange;
                        // an empty list leaves SelectedItem null and the resulting exception ends
                        // in the generic error.
                        using (SPSite site = new SPSite(new Guid(this.SiteDirectorySiteCollection.SelectedItem.Value)))
                        {
                            //Activate the featurdefinition on the selected site (including duplicate activations)
                            site.Features.Add(GlobalConstants.SiteListingsFeatureID, true);
                            //Deactivate the previous one, when another site collection held it
                            if (solutionSettings.IsSiteDirectoryConfigured && solutionSettings.SiteDirectoryGuid != site.ID)
                            {
                                // Skipped when the same site is saved again, because removing the
                                // feature there would undo the activation just made; if this
                                // removal throws, the settings still hold the old Guid.
                                using (SPSite previousSite = new SPSite(solutionSettings.SiteDirectoryGuid))
                                {
                                    previousSite.Features.Remove(GlobalConstants.SiteListingsFeatureID, true);
                                }
                            }
                            //Save to the SettingsList
                            solutionSettings.SiteDirectoryGuid = site.ID;
                            // The flag, Guid and URL are set together and persisted by Update;
                            // later lookups open the site by Guid, while the URI is only the
                            // address at save time.
                            solutionSettings.IsSiteDirectoryConfigured = true;
                            solutionSettings.SiteDirectoryURI = new System.Uri(site.Url);
                            solutionSettings.Update();
                        }
                    }
                    // Reached after saving or when no web application was selected; invalid
                    // validators instead leave the user on the page with a message.
                    SPUtility.Redirect(GlobalConstants.CentralAdminRedirectURL, SPRedirectFlags.Trusted | SPRedirectFlags.DoNotEncodeUrl | SPRedirectFlags.DoNotEndResponse, this.Context);
                }
                else
                    ErrorMessageLiteral.Text = SPUtility.GetLocalizedString("$Resources:InvalidPageControls", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
            }
            catch (Exception exception)
            {
                ErrorMessageLiteral.Text = SPUtility.GetLocalizedString("$Resources:GenericUIErrorText", "Microsoft.MCSUK.SPSiteDirectory2010.MessageText", GlobalConstants.LanguageCode);
                method.WriteULSEntry(exception, Microsoft.SharePoint.Administration.TraceSeverity.Unexpected, null);
            }
        }
    }
}
