using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Administration.Claims;
using System.Web;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010.Features.ScanJob
{
    /// <summary>
    /// This feature is associated with the job functionality in the site directory solution
    /// Handles feature activated and feature deactivating events
    /// </summary>
    [Guid("f79da881-507e-4b5e-868c-3fbf7b095c8b")]
    public class ScanJobEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Nothing to do on activation: the job is created by ReActivateFeatureInWebApp rather than
        /// by this receiver.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            //not using
        }

        /// <summary>
        /// Feature deactivating event receiver
        /// - will delete the scan job associated with the feature if it exists
        /// </summary>
        /// <param name="properties">the properties of the feature being deactivated</param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            GlobalMethods global = new GlobalMethods();
            // The feature is web-application scoped, so Parent is the web application; this
            // deletes every job with the scan job name under it.
            global.DeleteJob(properties.Feature.Parent as SPWebApplication, GlobalConstants.ScanJobName);
        }
    }
}
