using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    /// <summary>
    /// This class contains helper methods used for the job to delete broken listings
    /// </summary>
    class DeleteBrokenListingJobHelperMethods
    {
        /// <summary>
        /// Checks to see whether the specified site exists
        /// - includes a check to ensure that if we don't get a response on the current URL, we re-attempt at least
        /// once using an actual HTTP request (this can be slower)
        /// </summary>
        /// <param name="siteURL">the complete URL of the site to verify</param>
        /// <returns>whether the site exists</returns>
        public bool DoesSiteExist(string siteURL)
        {
            bool returnValue = false;
            try
            {
                // Opening the SPSite throws FileNotFoundException when no site exists at that URL
                // in the local farm; only then is an HTTP request tried.
                using (new SPSite(siteURL))
                {
                    returnValue = true;
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                try
                {
                    System.Net.WebRequest req = System.Net.WebRequest.Create(siteURL);
                    // Timeout is in milliseconds: 15 seconds.
                    req.Timeout = 15000;
                    // Any successful response counts as existing. Exceptions other than
                    // WebException propagate to the caller.
                    System.Net.WebResponse resp = req.GetResponse();
                    // Closing the response frees its connection for the next check.
                    resp.Close();
                    returnValue = true;
                }
                catch (System.Net.WebException)
                {
                    returnValue = false;
                }
            }
            return returnValue;
        }
    }
}
