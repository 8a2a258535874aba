/*
 * Resets the farm-level global solution settings when OK is clicked, then redirects to Central
 * Administration. If anything fails, the page shows a generic error and writes the exception to
 * ULS.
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
    public partial class ResetGlobalSettings : LayoutsPageBase 
    {
        protected void OKButton_OnClick(object sender, System.EventArgs e)
        {
            GlobalMethods myGlobalMethods = new GlobalMethods();
            try
            {

                // Reset the stored global settings
                myGlobalMethods.ResetGlobalSolutionSettings(SPFarm.Local);
                // The redirect runs only after the reset returns without throwing;
                // DoNotEndResponse keeps the response open inside the try block.
                SPUtility.Redirect(GlobalConstants.CentralAdminRedirectURL, SPRedirectFlags.Trusted | SPRedirectFlags.DoNotEncodeUrl | SPRedirectFlags.DoNotEndResponse, this.Context);
            }
            catch (Exception ex)
            {
                // The user sees only the generic resource text, and the details go to ULS at
                // Unexpected severity.
                ErrorMessageLiteral.Text = HttpContext.GetGlobalResourceObject("SPSiteDirectory2010GlobalResources", "Code_GenericUIErrorText").ToString();
                myGlobalMethods.WriteULSEntry(ex, TraceSeverity.Unexpected);
            }
        }
    }
}
