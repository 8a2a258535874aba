/*
 * Fixed names, IDs and limits shared by the jobs, feature receivers, admin page and GlobalMethods.
 */
using System;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    static class GlobalConstants
    {
        static internal string DeleteBrokenListingJobName
        {
            get { return "Microsoft.MCSUK.SPSiteDirectory2010 Delete Broken Listing Job"; }
        }

        /// <summary>
        /// DeleteJob removes every job definition whose Name equals this exact string, so it must
        /// match the name the scan job is created with.
        /// </summary>
        static internal string ScanJobName
        {
            get { return "Microsoft.MCSUK.SPSiteDirectory2010 Scan Job"; }
        }

        static internal int SaveConflictAttemptCountThreshold
        {
            // LockUpdateListItem stops after this many failed save attempts, whatever caused them.
            get { return 5; }
        }

        static internal string CentralAdminRedirectURL
        {
            get { return "/generalapplicationsettings.aspx"; }
        }

        static internal Guid SiteListingsFeatureID
        {
            get { return new Guid("3a302171-68f3-481e-993c-3c2c834ad56c"); }
        }

        static internal Guid ScanJobFeatureID
        {
            get { return new Guid("53254bb4-e750-446d-a1df-e4738320a6e5"); }
        }

        static internal Guid DeleteJobFeatureID
        {
            get { return new Guid("c384f4eb-d5cf-47b1-bb84-5203f63737f3"); }
        }

        static internal string SolutionName
        {
            get { return "Microsoft.MCSUK.SPSiteDirectory2010"; }
        }

        static internal string ULSCategoryName
        {
            get { return "SPSiteDirectory2010"; }
        }

        static internal string ULSAreaName
        {
            get { return "Microsoft.MCSUK"; }
        }

        static internal string SiteRelativeSiteListingsListURL
        {
            // Appended to the directory root web's server-relative URL after its trailing slash is
            // trimmed: a root of / yields /Lists/SiteListingsInstance, and /sites/dir yields
            // /sites/dir/Lists/SiteListingsInstance.
            get { return "/Lists/SiteListingsInstance"; }
        }

        static internal uint LanguageCode
        {
            // Passed as the language to every resource-string lookup in the shown code.
            get { return 1033; }
        }
    }
}
