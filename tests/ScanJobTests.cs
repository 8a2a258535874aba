/*
 * Checks the site directory scan job through its settings page and its runs on each of the four
 * parts. The page is posted like a browser form, and saved objects are read back as host.Farm()
 * lines. Run results are read as listing items by title with Farm.Listing and Farm.Listings, and
 * owner fields are reduced to logins with Farm.Logins. Each test configures the directory first,
 * saves the scan page with the options under test, then runs the timer jobs once or twice and
 * checks the listings and the ULS log.
 */
using System;
using System.Linq;
using SPSiteDirectory.Host;
using Xunit;

namespace SPSiteDirectory.Tests
{
    public class ScanJobTests
    {
        /// <summary>
        /// Compared whole with Equal, so it must match the page's status text word for word.
        /// </summary>
        private const string Activated = "Site Directory Scanning timer job is activated and will run according the schedule configured";
        /// <summary>
        /// Serves both as a posted exclusion and as the text the page must show back.
        /// </summary>
        private const string Archive = Farm.Server + "/sites/archive";

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        public void The_page_activates_one_job_with_its_options_resaves_it_and_disables_it(int part)
        {
            using (FarmHost host = Farm.Start(part))
            {
                Farm.ConfigureDirectory(host, part);
                Assert.Equal("Site Directory Scanning timer job is not activated", host.Get(Farm.ScanPage).Text("WebAppStatus"));

                PageResult ok = host.Post(Farm.ScanPage, Farm.Form("JobSchedule", "daily at 03:00:00", "UseSiteOwnersGroup", "on", "ExclusionURLs", Archive, "OKButton", "OK"));
                Assert.Equal("/generalapplicationsettings.aspx", ok.Location);
                Assert.Single(host.Farm(), l => l.StartsWith("ScanJob ") && l.EndsWith("Schedule=daily at 03:00:00"));

                PageResult page = host.Get(Farm.ScanPage);
                // The state is read from a fresh GET, so it reflects what was saved and not the
                // posted form.
                Assert.Equal(Activated, page.Text("WebAppStatus"));
                Assert.Equal("checked", Farm.Input(page, "UseSiteOwnersGroup", "checked"));
                Assert.Null(Farm.Input(page, "UseManageWebPermission", "checked"));
                Assert.Equal(Archive, page.Text("ExclusionURLs"));
                Assert.Equal("daily at 03:00:00", Farm.Input(page, "JobSchedule", "value"));

                // UseSiteOwnersGroup is given null so that the resave turns that option off, as
                // the settings line below checks.
                host.Post(Farm.ScanPage, Farm.Form("JobSchedule", "hourly between 0 and 59", "UseSiteOwnersGroup", null, "UseManageWebPermission", "on", "OKButton", "OK"));
                // Resaving replaces the job's schedule in place; there is still exactly one job
                // line.
                Assert.Single(host.Farm(), l => l.StartsWith("ScanJob "));
                Assert.Contains(host.Farm(), l => l.EndsWith("Schedule=hourly between 0 and 59"));
                Assert.Contains(host.Farm(), l => l.StartsWith("ScanJobSettings") && l.Contains("UseSiteOwnersGroup=False; UseManageWebPermission=True"));

                PageResult disabled = Farm.Submit(host, Farm.ScanPage, "DisableButton", "Disable");
                // Disable answers with a redirect, status 302.
                Assert.Equal(302, disabled.Status);
                Assert.DoesNotContain(host.Farm(), l => l.StartsWith("ScanJob") || l.StartsWith("feature 53254bb4"));
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        public void The_job_lists_each_site_collection_and_updates_the_same_items_on_the_next_run(int part)
        {
            using (FarmHost host = Farm.Start(part))
            {
                Farm.ConfigureDirectory(host, part);
                Farm.Submit(host, Farm.ScanPage, "JobSchedule", "daily at 03:00:00", "UseSiteOwnersGroup", "on", "UseSiteCollectionAdministrators", "on", "ExclusionURLs", Archive, "OKButton", "OK");

                host.RunTimerJobs();
                var first = Farm.Listings(host);
                host.RunTimerJobs();
                var second = Farm.Listings(host);

                Assert.Equal(new[] { "Portal", "Team Site", "Carol's Blog" }, second.Select(l => l["Title"]));
                // Equal IDs across two runs show that the second run updates the existing items
                // rather than adding new ones.
                Assert.Equal(first.Select(l => l["ID"]), second.Select(l => l["ID"]));
                var team = Farm.Listing(host, "Team Site");
                // SiteID is stored as an upper-case GUID with hyphens.
                Assert.Matches("^[0-9A-F]{8}(-[0-9A-F]{4}){3}-[0-9A-F]{12}$", team["SiteID"]);
                // The URL field holds "url, description", here the site's address and its title.
                Assert.Equal(Farm.Server + "/sites/team, Team Site", team["SiteURL"]);
                Assert.Equal("Team work", team["SiteDescription"]);
                Assert.Equal("Team Site", team["SiteTemplate"]);
                Assert.Equal(new DateTime(2011, 3, 15).ToLongDateString(), team["SiteCreationDate"]);
                Assert.Equal(new[] { @"CONTOSO\carol", @"CONTOSO\bob" }, Farm.Logins(team["SiteOwners"]));
                Assert.Equal(new[] { @"CONTOSO\bob" }, Farm.Logins(team["SiteAuthor"]));
                Assert.Equal("English", team["SiteLanguage"]);
                Assert.Equal("300", team["SiteStorage"]);
                Assert.Equal("42", team["SiteHits"]);
                Assert.Equal("30", team["SiteQuotaUsed"]);
                Assert.Equal("2", team["SiteSubWebs"]);
                Assert.Equal(new[] { @"CONTOSO\alice" }, Farm.Logins(Farm.Listing(host, "Portal")["SiteSecondaryContact"]));

                // The blog has no quota, a custom template, and an owners group holding a login the
                // farm no longer knows, which leaves its administrator as its only owner.
                var blog = Farm.Listing(host, "Carol's Blog");
                Assert.Equal("0", blog["SiteQuotaUsed"]);
                Assert.Equal("CONTOSOBLOG#0", blog["SiteTemplate"]);
                Assert.Equal(new[] { @"CONTOSO\carol" }, Farm.Logins(blog["SiteOwners"]));
                // This is the message that SPSiteData.EnsureUser throws for a login the farm
                // lacks; it is logged, and the next line shows that the job still succeeds.
                Assert.Contains(host.Uls(), l => l.Contains(@"The user does not exist or is not unique: CONTOSO\leaver"));
                Assert.Contains(host.Uls(), l => l.EndsWith("ScanJob succeeded on SharePoint - 47613"));
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        public void Excluding_a_listed_site_recycles_its_listing(int part)
        {
            using (FarmHost host = Farm.Start(part))
            {
                Farm.ConfigureDirectory(host, part);
                Farm.Submit(host, Farm.ScanPage, "OKButton", "OK");
                host.RunTimerJobs();
                Assert.Contains(Farm.Listings(host), l => l["Title"] == "Archive");

                // Exclusions are separated by CRLF; an address that matches no site, placed first,
                // does not stop the archive from being excluded.
                Farm.Submit(host, Farm.ScanPage, "ExclusionURLs", "http://localhost:47613/sites/other\r\n" + Archive, "OKButton", "OK");
                host.RunTimerJobs();

                Assert.Equal(new[] { "Portal", "Team Site", "Carol's Blog" }, Farm.Listings(host).Select(l => l["Title"]));
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(4)]
        public void A_site_listed_twice_keeps_its_two_listings(int part)
        {
            using (FarmHost host = Farm.Start(part))
            {
                Farm.ConfigureDirectory(host, part);
                Farm.Submit(host, Farm.ScanPage, "OKButton", "OK");
                host.RunTimerJobs();
                // A second item is added with Portal's SiteID, so two listings now point at one
                // site.
                host.AddListItem(Farm.Server, "Lists/SiteListingsInstance", Farm.Form("Title", "Portal", "SiteID", Farm.Listing(host, "Portal")["SiteID"]));
                int listings = Farm.Listings(host).Count;

                host.RunTimerJobs();

                // The run neither merges nor adds listings for the duplicated site; the count
                // stays as it was before the run.
                Assert.Equal(listings, Farm.Listings(host).Count);
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(4)]
        public void Manage_web_permission_lists_administrators_and_members_of_groups_that_grant_it(int part)
        {
            using (FarmHost host = Farm.Start(part))
            {
                Farm.ConfigureDirectory(host, part);
                Farm.Submit(host, Farm.ScanPage, "UseManageWebPermission", "on", "OKButton", "OK");
                host.RunTimerJobs();

                // With UseManageWebPermission, owners are the site administrators plus members of
                // groups whose rights include ManageWeb. In the farm's DoesUserHavePermissions,
                // administrators hold the full mask.
                Assert.Equal(new[] { @"CONTOSO\bob", @"CONTOSO\carol", @"CONTOSO\dave" }, Farm.Logins(Farm.Listing(host, "Team Site")["SiteOwners"]));
            }
        }

        [Fact]
        public void Sub_sites_are_listed_with_their_parents_and_the_nearest_logo_up_the_web_tree()
        {
            using (FarmHost host = Farm.Start(1))
            {
                Farm.ConfigureDirectory(host, 1);
                Farm.Submit(host, Farm.ScanPage, "IncludeSubSites", "on", "UseSiteLogo", "on", "EnsureLogo", "on", "DefaultLogoURL", "/images/default.png", "OKButton", "OK");
                host.RunTimerJobs();

                var team = Farm.Listing(host, "Team Site");
                var projects = Farm.Listing(host, "Projects");
                // A sub site's ParentWebID is the SiteID of the web above it.
                Assert.Equal(team["SiteID"], projects["ParentWebID"]);
                // Only the GUID shape is checked, because the parent site collection's ID is
                // generated.
                Assert.Matches("^[0-9A-F-]{36}$", projects["ParentSiteID"]);
                Assert.Equal("0", projects["SiteSubWebs"]);
                Assert.Equal("French", projects["SiteLanguage"]);
                Assert.Equal("/sites/team/logo.png, Team logo", team["SiteImage"]);
                // Projects shows Team Site's logo and description, taken from the nearest web
                // above it.
                Assert.Equal("/sites/team/logo.png, Team logo", projects["SiteImage"]);
                // The blog has no logo anywhere up its tree, so EnsureLogo gives the default URL
                // with an empty description.
                Assert.Equal("/images/default.png, ", Farm.Listing(host, "Carol's Blog")["SiteImage"]);
            }
        }
    }
}
