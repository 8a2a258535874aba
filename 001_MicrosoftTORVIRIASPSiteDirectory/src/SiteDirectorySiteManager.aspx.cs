/*
 * An administration page that chooses which web hosts the Site Directory and records that choice
 * in the farm-wide GlobalSolutionSettings. On first load it shows whether the stored directory URL
 * still resolves; if it does not, the stored settings are discarded. OKButton moves the directory
 * to the web picked in SiteSelector, removing the two directory features from the previous web and
 * adding them to the new one. DisableButton removes those features and the settings. SharePoint
 * changes run inside RunWithElevatedPrivileges, and failures are logged to ULS while a generic
 * message is shown in ErrorMessageLiteral.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    public class SiteDirectorySiteManager : LayoutsPageBase
    {
        /// <summary>
        /// Shows localized error text from the catch blocks, failed validation, or a missing
        /// directory site.
        /// </summary>
        protected Literal ErrorMessageLiteral;
        /// <summary>
        /// The picker's CurrentItem is the web chosen as the new directory location, or null when
        /// nothing is picked.
        /// </summary>
        protected SiteAdministrationSelector SiteSelector;
        protected Button OKButton;
        protected Label SiteDirectoryWebAppLabel;
        protected Label SiteDirectoryStatusLabel;
        protected Button DisableButton;

        /// <summary>
        /// Only the first request checks status. On postbacks the label keeps its earlier text
        /// through view state.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            GlobalMethods globalMethods = new GlobalMethods();
            GlobalSolutionSettings globalSolutionSettings = globalMethods.GetOrCreateGlobalSolutionSettings(SPFarm.Local);

            if (!IsPostBack)
            {
                try
                {
                   // The delegate runs with the process account's rights, so the existence check
                   // and the settings deletion do not depend on the page user's permissions.
                   SPSecurity.CodeToRunElevated runAsAdmin = new SPSecurity.CodeToRunElevated(delegate()
                   {
                       if (globalMethods.DoesSiteExist(globalSolutionSettings.SiteDirectoryURL))
                       {
                           // The status text is followed by a link to the stored directory URL.
                           // The return skips the cleanup below.
                           SiteDirectoryStatusLabel.Text = GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", "ADMIN_SiteDirectoryManager_StatusSection_SiteDirectoryActivated").ToString() + "<A href='" + globalSolutionSettings.SiteDirectoryURL + "'>" + globalSolutionSettings.SiteDirectoryURL + "</A>";
                           return;
                       }
                       
                       SiteDirectoryStatusLabel.Text = GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", "ADMIN_SiteDirectoryManager_StatusSection_SiteDirectoryNotActivated").ToString();
                       // Delete, Unprovision and Uncache discard the stored location of a
                       // directory site that no longer exists.
                       globalSolutionSettings.Delete();
                       globalSolutionSettings.Unprovision();
                       globalSolutionSettings.Uncache();
                   });
                    
                    SPSecurity.RunWithElevatedPrivileges(runAsAdmin);
                }

                catch (Exception ex)
                {
                    ErrorMessageLiteral.Text = GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", "Code_GenericUIErrorText").ToString();
                    globalMethods.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
                }
            }
        }

        /// <summary>
        /// Deactivates both features on the current directory web when it still exists. It then
        /// discards the stored settings in either case.
        /// </summary>
        protected void DisableButton_OnClick(object sender, EventArgs e)
        {
            GlobalMethods globalMethods = new GlobalMethods();
            GlobalSolutionSettings globalSolutionSettings = globalMethods.GetOrCreateGlobalSolutionSettings(SPFarm.Local);

            try
            {
                // Set when the directory site is gone, so the page stays to show the warning.
                bool siteDirectoryMissing = false;
                SPSecurity.CodeToRunElevated runAsAdmin = new SPSecurity.CodeToRunElevated(delegate()
                {
                    if (globalMethods.DoesSiteExist(globalSolutionSettings.SiteDirectoryURL))
                    {
                        using (SPSite siteDirectorySite = new SPSite(globalSolutionSettings.SiteDirectorySiteGuid))
                        {
                            using (SPWeb siteDirectoryWeb = siteDirectorySite.OpenWeb(globalSolutionSettings.SiteDirectoryWebGuid))
                            {
                                // AllowUnsafeUpdates lets the feature removals write to the web
                                // from this request without SharePoint's security validation
                                // stopping them.
                                siteDirectoryWeb.AllowUnsafeUpdates = true;
                                // The second argument, true, forces removal. The content type
                                // feature goes before the Site Listings feature, the reverse of
                                // the order in which OKButton adds them.
                                siteDirectoryWeb.Features.Remove(GlobalConstants.AddSiteListingContentTypeFeatureID, true);
                                siteDirectoryWeb.Features.Remove(GlobalConstants.SiteListingsFeatureID, true);
                            }
                        }
                    }

                    else
                    {
                        ErrorMessageLiteral.Text = GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", "ADMIN_SiteDirectoryManager_CannotDeactivateFeatures").ToString();
                        siteDirectoryMissing = true;
                    }
                    
                    // Settings are discarded even when the directory site is missing, so the farm
                    // no longer points at it.
                    globalSolutionSettings.Delete();
                    globalSolutionSettings.Unprovision();
                    globalSolutionSettings.Uncache();
                });

                SPSecurity.RunWithElevatedPrivileges(runAsAdmin);

                if (!siteDirectoryMissing)
                {
                    // Redirect happens only when the features were removed. DoNotEndResponse keeps
                    // the redirect from ending the response, so no thread abort reaches the catch
                    // below.
                    SPUtility.Redirect(GlobalConstants.CentralAdminRedirectURL, SPRedirectFlags.Trusted | SPRedirectFlags.DoNotEncodeUrl | SPRedirectFlags.DoNotEndResponse, Context);
                }
            }

            catch (Exception ex)
            {
                ErrorMessageLiteral.Text = GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", "Code_GenericUIErrorText").ToString();
                globalMethods.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }

        /// <summary>
        /// Moves the directory to the chosen web, then redirects. If nothing is picked in
        /// SiteSelector, the page redirects without changing anything.
        /// </summary>
        protected void OKButton_OnClick(object sender, EventArgs e)
        {
            GlobalMethods globalMethods = new GlobalMethods();
            GlobalSolutionSettings globalSolutionSettings = globalMethods.GetOrCreateGlobalSolutionSettings(SPFarm.Local);

            try
            {
                if (this.Page.IsValid)
                {
                    if (SiteSelector.CurrentItem != null)
                    {
                        SPSecurity.CodeToRunElevated runAsAdmin = new SPSecurity.CodeToRunElevated(delegate()
                        {
                            // The site is opened inside the delegate so that this SPSite, and the
                            // web opened from it, carry the elevated account.
                            using (SPSite selectedSite = new SPSite(SiteSelector.CurrentItem.Url))
                            {
                                using (SPWeb selectedWeb = selectedSite.OpenWeb())
                                {
                                    // The web that held the directory before loses its features.
                                    if (globalSolutionSettings.SiteDirectoryWebGuid != selectedWeb.ID && globalMethods.DoesSiteExist(globalSolutionSettings.SiteDirectoryURL))
                                    {
                                        // The previous site and web are opened by their stored
                                        // GUIDs, not by the stored URL.
                                        using (SPSite previousSite = new SPSite(globalSolutionSettings.SiteDirectorySiteGuid))
                                        {
                                            using (SPWeb previousWeb = previousSite.OpenWeb(globalSolutionSettings.SiteDirectoryWebGuid))
                                            {
                                                previousWeb.AllowUnsafeUpdates = true;
                                                previousWeb.Features.Remove(GlobalConstants.AddSiteListingContentTypeFeatureID, true);
                                                previousWeb.Features.Remove(GlobalConstants.SiteListingsFeatureID, true);
                                            }
                                        }
                                    }

                                    // Settings are updated before the features are added. If an
                                    // Add then fails, the settings already name the new web.
                                    globalSolutionSettings.SiteDirectorySiteGuid = selectedSite.ID;
                                    globalSolutionSettings.SiteDirectoryWebGuid = selectedWeb.ID;
                                    globalSolutionSettings.SiteDirectoryURL = selectedWeb.Url;
                                    globalSolutionSettings.Update();

                                    // Picking the web that already hosts the directory skips the
                                    // removal above, so these Adds run where the features may
                                    // already be active. Force is true for both.
                                    selectedWeb.Features.Add(GlobalConstants.SiteListingsFeatureID, true);
                                    selectedWeb.Features.Add(GlobalConstants.AddSiteListingContentTypeFeatureID, true);
                                }
                            }
                        });
                        
                        SPSecurity.RunWithElevatedPrivileges(runAsAdmin);
                    }

                    SPUtility.Redirect(GlobalConstants.CentralAdminRedirectURL, SPRedirectFlags.Trusted | SPRedirectFlags.DoNotEncodeUrl | SPRedirectFlags.DoNotEndResponse, Context);
                }

                else
                {
                    // Reached when page validators fail. No settings or features change.
                    ErrorMessageLiteral.Text = GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", "ADMIN_Generic_InvalidPageControls").ToString();
                }
            }

            catch (Exception ex)
            {
                // Any failure in the elevated work shows the generic text here and is logged to
                // ULS.
                ErrorMessageLiteral.Text = GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", "Code_GenericUIErrorText").ToString();
                globalMethods.WriteULSEntry(ex, TraceSeverity.Unexpected, null);
            }
        }
    }
}
