/*
 * Removes the DeleteBrokenListingJob timer job from its web application when this feature is
 * deactivated. FeatureActivated does nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    [Guid("8272e668-a0c5-48fd-8b75-5ba8a87eadd4")]
    public class DeleteBrokenListingJobEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            GlobalMethods globalMethods = new GlobalMethods();
            // The feature's parent is cast to SPWebApplication, and the job is found on it by
            // name.
            globalMethods.DeleteJob(properties.Feature.Parent as SPWebApplication, GlobalConstants.DeleteBrokenListingJobName);
        }
    }
}
