using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;   
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Publishing.Fields;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010.SiteDataWebpart
{
    /// <summary>
    /// Web part user control to display fields from Site Directory site listings 
    /// for a specified site/item in a nice table style display, allowing users
    /// to navigate back to the item for more information, edit etc
    /// </summary>
    public partial class SiteDataWebpartUserControl : UserControl
    {
        /// <summary>
        /// The web part that loaded this control, holding its properties
        /// </summary>
        public SiteDataWebpart ParentWebPart { get; set; }

        /// <summary>
        /// Handler for page load event
        /// </summary>
        /// <param name="sender">Sender object, e.g. button, asp control etc</param>
        /// <param name="e">Arguments for event</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            GlobalMethods globalMethods = new GlobalMethods();
            try
            {
                SPListItem siteListing = globalMethods.GetSiteListing(SPContext.Current.Web.ID);
                // A site that the scan job has not listed yet shows nothing
                if (siteListing == null)
                {
                    tblFields.Visible = false;
                    imgSiteImage.Visible = false;
                    lnkSeeFullDetails.Visible = false;
                    return;
                }

                tblFields.CssClass = ParentWebPart.CSS;
                List<string> fieldsToExclude = (ParentWebPart.FieldsToExclude ?? "").Split(',').Select(f => f.Trim()).ToList();
                SPFieldUrlValue siteImage = new SPFieldUrlValue(siteListing["SiteImage"] as string);
                imgSiteImage.Visible = ParentWebPart.ShowImage && !String.IsNullOrEmpty(siteImage.Url);
                imgSiteImage.ImageUrl = siteImage.Url;
                imgSiteImage.AlternateText = siteImage.Description;

                foreach (SPField field in siteListing.Fields)
                {
                    object value = siteListing[field.InternalName];
                    // The image has its own control and the title its own property
                    if (value == null || String.IsNullOrEmpty(value.ToString()) || fieldsToExclude.Contains(field.InternalName)
                        || field.InternalName == "SiteImage" || (field.InternalName == "Title" && !ParentWebPart.ShowTitle))
                    {
                        continue;
                    }

                    TableRow row = new TableRow();
                    row.Cells.Add(new TableCell { Text = SPHttpUtility.HtmlEncode(field.Title) });
                    row.Cells.Add(new TableCell { Text = GetFieldHTML(globalMethods, siteListing, field, value.ToString()) });
                    tblFields.Rows.Add(row);
                }

                lnkSeeFullDetails.NavigateUrl = siteListing.ParentList.DefaultDisplayFormUrl + "?ID=" + siteListing.ID;
                litClickToSeeMore.Text = SiteDataWebpartResources.SiteDataWebpart_ClickToSeeMore;
            }
            catch (Exception ex)
            {
                lblError.Text = SPHttpUtility.HtmlEncode(ex.Message);
                globalMethods.WriteULSEntry(ex, TraceSeverity.Unexpected);
            }
        }

        /// <summary>
        /// Renders a listing value: users with their presence, links as links, the rest as text
        /// </summary>
        private static string GetFieldHTML(GlobalMethods globalMethods, SPListItem siteListing, SPField field, string value)
        {
            switch (field.TypeAsString)
            {
                case "User":
                case "UserMulti":
                    return globalMethods.GetPresenceHTMLFromUVC(siteListing.Web.Site, new SPFieldUserValueCollection(siteListing.Web, value));
                case "URL":
                    SPFieldUrlValue link = new SPFieldUrlValue(value);
                    return "<a href=\"" + SPHttpUtility.HtmlEncode(link.Url) + "\">" + SPHttpUtility.HtmlEncode(link.Description) + "</a>";
                default:
                    return SPHttpUtility.HtmlEncode(value);
            }
        }
    }
}
