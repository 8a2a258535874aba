/*
 * Deletes the ScanJob timer job, found by name, from the parent web application when this feature
 * is deactivated. FeatureActivated does nothing.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    [Guid("f79da881-507e-4b5e-868c-3fbf7b095c8b")]
    public class ScanJobEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            GlobalMethods globalMethods = new GlobalMethods();
            globalMethods.DeleteJob(properties.Feature.Parent as SPWebApplication, GlobalConstants.ScanJobName);
        }
    }
}
