/*
 * Tells whether a URL still answers: SharePoint is asked first whether a site collection exists
 * there, and only if not is a plain web request sent, where any response counts as existing and a
 * WebException as missing.
 */
using System;
using System.Net;
using Microsoft.SharePoint;

namespace Microsoft.TORVIRIA.SPSiteDirectory2010
{
    class DeleteBrokenListingJobHelperMethods
    {
        public Boolean DoesSiteExist(string siteURL)
        {
            bool siteExists = false;

            // A malformed URL throws from the Uri constructor, which is not caught here.
            if (SPSite.Exists(new Uri(siteURL)))
            {
                siteExists = true;
            }
            else
            {
                try
                {
                    WebRequest req = WebRequest.Create(siteURL);
                    WebResponse resp = req.GetResponse();
                    // Closing the response frees its connection for the next check.
                    resp.Close();
                    siteExists = true;
                }
                catch (WebException)
                {
                    siteExists = false;
                }
            }

            return siteExists;
        }
    }
}
