/*
 * Checks two behaviours on part 2 only. Resetting the global settings must remove the directory
 * settings, so that a later scan writes no listings. The site data web part, laid onto a page
 * under a site collection, must render that site's listing according to its attributes: title,
 * image and excluded fields. A site the scan excluded must still render, but without the fields
 * table.
 */
using System.Linq;
using SPSiteDirectory.Host;
using Xunit;

namespace SPSiteDirectory.Tests
{
    public class Part002Tests
    {
        /// <summary>
        /// {0} takes the web part's attribute list; the page has no other braces, so string.Format
        /// leaves the rest unchanged.
        /// </summary>
        private const string WebPartPage = "<%@ Page Language=\"C#\" %>\n<%@ Register TagPrefix=\"SiteDirectory\" Namespace=\"Microsoft.TORVIRIA.SPSiteDirectory2010.SiteDataWebpart\" Assembly=\"Microsoft.TORVIRIA.SPSiteDirectory2010\" %>\n<html><body><form runat=\"server\"><SiteDirectory:SiteDataWebpart runat=\"server\" {0} /></form></body></html>";

        [Fact]
        public void Reset_removes_the_directory_settings_so_the_scan_job_writes_nothing()
        {
            using (FarmHost host = Farm.Start(2))
            {
                Farm.ConfigureDirectory(host, 2);
                Farm.Submit(host, Farm.ScanPage, "OKButton", "OK");

                PageResult reset = Farm.Submit(host, "/ResetGlobalSettings.aspx", "OKButton", "OK");
                // Reset redirects back to the general settings page, like the job pages do.
                Assert.Equal("/generalapplicationsettings.aspx", reset.Location);
                Assert.DoesNotContain(host.Farm(), l => l.StartsWith("GlobalSolutionSettings"));

                Assert.Equal("Site Directory Feature is not Activated", host.Get(Farm.SiteManager).Text("SiteDirectoryStatusLabel"));
                host.RunTimerJobs();
                // The scan job was saved before the reset, yet once the settings are gone a run
                // adds no listings.
                Assert.Empty(Farm.Listings(host));
            }
        }

        [Fact]
        public void The_web_part_shows_the_sites_listing_as_its_properties_say()
        {
            using (FarmHost host = Farm.Start(2))
            {
                Farm.ConfigureDirectory(host, 2);
                // The archive is excluded here, which the last page below relies on to have no
                // listing.
                Farm.Submit(host, Farm.ScanPage, "UseSiteOwnersGroup", "on", "UseSiteLogo", "on", "ExclusionURLs", Farm.Server + "/sites/archive", "OKButton", "OK");
                host.RunTimerJobs();

                // FieldsToExclude is a comma and space separated list; it hides both the hits row
                // and the description, as the asserts check.
                host.LayPage("/sites/team/default.aspx", string.Format(WebPartPage, "ShowTitle=\"true\" ShowImage=\"true\" FieldsToExclude=\"SiteHits, SiteDescription\""));
                PageResult page = host.Get("/sites/team/default.aspx");
                string table = page.Text("tblFields");
                Assert.StartsWith("Title Team Site Site ID", table);
                Assert.Contains("<a href=\"http://localhost:47613/sites/team\">Team Site</a>", page.Html);
                Assert.Contains("Site Owners Carol Cole", table);
                Assert.Contains("id=\"ProfileLinkcarol@contoso.com\"", page.Html);
                Assert.DoesNotContain("Site Hits", table);
                Assert.DoesNotContain("Team work", table);
                Assert.Contains("src=\"/sites/team/logo.png\"", page.Html);
                // The item ID is matched as any number, because it depends on the order in which
                // the scan added the listings.
                Assert.Matches("href=\"/Lists/SiteListingsInstance/DispForm.aspx\\?ID=\\d+\">Click to see more</a>", page.Html);

                host.LayPage("/sites/team/plain.aspx", string.Format(WebPartPage, ""));
                page = host.Get("/sites/team/plain.aspx");
                // Without ShowTitle the table opens at the Site ID row, and without
                // FieldsToExclude the hits count of 42 appears.
                Assert.StartsWith("Site ID", page.Text("tblFields"));
                Assert.Contains("Site Hits 42", page.Text("tblFields"));
                Assert.DoesNotContain("imgSiteImage", page.Html);

                host.LayPage("/sites/archive/default.aspx", string.Format(WebPartPage, "ShowTitle=\"true\""));
                page = host.Get("/sites/archive/default.aspx");
                // The excluded site still renders with status 200; the missing listing only leaves
                // the fields table out.
                Assert.Equal(200, page.Status);
                Assert.DoesNotContain("tblFields", page.Html);
            }
        }
    }
}
