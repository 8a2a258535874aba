/*
 * Feature receiver whose activation does nothing and whose deactivation removes the scan job
 * definitions from the web application the feature belongs to.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010.Features.ScanJob
{

    [Guid("f79da881-507e-4b5e-868c-3fbf7b095c8b")]
    public class ScanJobEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            GlobalMethods globalMethodsInstance = new GlobalMethods();
            // A parent that is not a web application becomes null here, and DeleteJob then fails
            // inside its own try and only logs.
            globalMethodsInstance.DeleteJob(properties.Feature.Parent as Microsoft.SharePoint.Administration.SPWebApplication, GlobalConstants.ScanJobName);
        }
    }
}
