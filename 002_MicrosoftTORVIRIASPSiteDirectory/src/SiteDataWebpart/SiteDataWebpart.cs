using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010.SiteDataWebpart
{
    /// <summary>
    /// Web part that shows the Site Directory listing of the site it is placed on, through its
    /// user control
    /// </summary>
    [ToolboxItemAttribute(false)]
    public class SiteDataWebpart : Microsoft.SharePoint.WebPartPages.WebPart
    {
        /// <summary>
        /// Where the solution deploys the user control
        /// </summary>
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/SiteDataWebpart/SiteDataWebpartUserControl.ascx";

        /// <summary>
        /// CSS class to add to the webpart (optional)
        /// </summary>
        [WebBrowsable(true), Personalizable(PersonalizationScope.Shared)]
        public string CSS { get; set; }

        /// <summary>
        /// Comma seperated list of fields not to show in the webpart (optional)
        /// </summary>
        [WebBrowsable(true), Personalizable(PersonalizationScope.Shared)]
        public string FieldsToExclude { get; set; }

        /// <summary>
        /// Whether to display the site image
        /// </summary>
        [WebBrowsable(true), Personalizable(PersonalizationScope.Shared)]
        public bool ShowImage { get; set; }

        /// <summary>
        /// Whether to display the site title
        /// </summary>
        [WebBrowsable(true), Personalizable(PersonalizationScope.Shared)]
        public bool ShowTitle { get; set; }

        /// <summary>
        /// Loads the user control and hands it this web part's properties
        /// </summary>
        protected override void CreateChildControls()
        {
            SiteDataWebpartUserControl control = (SiteDataWebpartUserControl)Page.LoadControl(_ascxPath);
            control.ParentWebPart = this;
            Controls.Add(control);
        }
    }
}
