using System.Runtime.InteropServices;
using Microsoft.SharePoint.Security;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    /// <summary>
    /// SharePoint feature receiver for DeleteBrokenListingJob, when the Feature
    /// is deactivated this event receiver removes the timer job row from the database
    /// </summary>
    [Guid("8272e668-a0c5-48fd-8b75-5ba8a87eadd4")]
    public class DeleteBrokenListingJobEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Feature actived event
        /// </summary>
        /// <param name="properties">Feature event properties</param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {

        }

        /// <summary>
        /// Feature deactivated event
        /// </summary>
        /// <param name="properties">Feature event properties</param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            // The feature is web application scoped here, so Parent is cast to SPWebApplication; a
            // null from that cast is passed straight to DeleteJob, where the failed enumeration is
            // only logged and the job row stays.
            GlobalMethods g = new GlobalMethods();
            //delete job
            g.DeleteJob(properties.Feature.Parent as SPWebApplication, GlobalConstants.DeleteBrokenListingJobName);
        }
    }
}
