using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;   
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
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
        /// Handler for page load event
        /// </summary>
        /// <param name="sender">Sender object, e.g. button, asp control etc</param>
        /// <param name="e">Arguments for event</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            
        }        
    }
}
