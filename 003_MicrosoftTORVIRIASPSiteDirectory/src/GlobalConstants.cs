/*
 * Gathers the fixed names, feature IDs, paths and language used by the jobs, pages and ULS
 * logging, each exposed as a read-only property that returns the same value on every call.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    /// <summary>
    /// Contains constants that are used throughout the solution
    /// </summary>
    internal static class GlobalConstants
    {
        /// <summary>
        /// Used as the job definition's Name; GlobalMethods.ReActivateFeatureInWebApp compares
        /// against this exact string to choose which job type to create.
        /// </summary>
        internal static string DeleteBrokenListingJobName
        {
            get
            {
                return "Microsoft.MCSUK.SPSiteDirectory2010 Delete Broken Listing Job";
            }
        }

        /// <summary>
        /// Also set as the job Title; DeleteJob matches definitions by Name, so changing this
        /// string leaves jobs created under the old name undeleted.
        /// </summary>
        internal static string ScanJobName
        {
            get
            {
                return "Microsoft.MCSUK.SPSiteDirectory2010 Scan Job";
            }
        }

        internal static int SaveConflictAttemptCountThreshold
        {
            get
            {
                return 5;
            }
        }

        /// <summary>
        /// Relative page that the scan job manager redirects to after OK or Disable.
        /// </summary>
        internal static string CentralAdminRedirectURL
        {
            get
            {
                return "/generalapplicationsettings.aspx";
            }
        }

        internal static Guid SiteListingsFeatureID
        {
            get
            {
                return new Guid("3a302171-68f3-481e-993c-3c2c834ad56c");
            }
        }

        internal static Guid AddSiteListingContentTypeFeatureID
        {
            get
            {
                return new Guid("9d7f2c61-4b0e-4f7a-8e55-2b6c1d0a7f43");
            }
        }

        /// <summary>
        /// Looked up in a web application's feature collection to tell whether the scan job is
        /// active, and added or removed when it is configured or disabled.
        /// </summary>
        internal static Guid ScanJobFeatureID
        {
            get
            {
                return new Guid("53254bb4-e750-446d-a1df-e4738320a6e5");
            }
        }

        internal static Guid DeleteJobFeatureID
        {
            get
            {
                return new Guid("c384f4eb-d5cf-47b1-bb84-5203f63737f3");
            }
        }

        internal static string SolutionName
        {
            get
            {
                return "Microsoft.MCSUK.SPSiteDirectory2010";
            }
        }

        internal static string ULSCategoryName
        {
            get
            {
                return "SPSiteDirectory2010";
            }
        }

        internal static string ULSAreaName
        {
            get
            {
                return "Microsoft.MCSUK";
            }
        }

        /// <summary>
        /// Appended to the directory web's server-relative URL after its trailing slash is trimmed:
        /// "/sites/dir/" gives "/sites/dir/Lists/SiteListingsInstance", and "/" gives
        /// "/Lists/SiteListingsInstance".
        /// </summary>
        internal static string SiteRelativeSiteListingsListURL
        {
            get 
            {
                return "/Lists/SiteListingsInstance";
            }
        }

        /// <summary>
        /// Language passed to every localized resource lookup for status and error text.
        /// </summary>
        internal static uint LanguageCode
        {
            get 
            {
                return 1033;
            }
        }
    }
}
