/*
 * Tests the site directory settings page end to end against a hosted farm started with
 * Farm.Start(part), once for each listed part. Each test drives the page with GET and POST
 * requests, then checks the redirect or re-rendered HTML, the fields of the provisioned list, the
 * farm state lines from host.Farm() and the status label. Every host is disposed at the end of its
 * test, so no state carries between cases.
 */
using System.Linq;
using SPSiteDirectory.Host;
using Xunit;

namespace SPSiteDirectory.Tests
{
    public class SiteDirectoryManagerTests
    {
        private const string Activated = "Site Directory Feature Activated";
        private const string NotActivated = "Site Directory Feature is not Activated";

        /// <summary>
        /// The first test sorts both this array and the list's actual field names before comparing,
        /// so their order is irrelevant, but any extra or missing field fails it.
        /// </summary>
        private static readonly string[] ListingFields =
        {
            "Title", "SiteID", "SiteURL", "SiteDescription", "SiteTemplate", "SiteCreationDate", "SiteOwners", "SiteMultiLingual",
            "SiteAuthor", "SiteLanguage", "SiteSecondaryContact", "SiteStorage", "SiteHits", "SiteQuotaUsed", "SiteSubWebs",
            "ParentSiteID", "ParentWebID", "SiteImage", "SiteMissingCount"
        };

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        public void Choosing_a_site_provisions_the_listings_list_and_disable_removes_the_directory(int part)
        {
            using (FarmHost host = Farm.Start(part))
            {
                // A freshly started host must report the feature as not activated before anything
                // is configured.
                Assert.Equal(NotActivated, host.Get(Farm.SiteManager).Text("SiteDirectoryStatusLabel"));

                PageResult ok = Farm.ConfigureDirectory(host, part);
                Assert.Equal(302, ok.Status);
                Assert.Equal("/generalapplicationsettings.aspx", ok.Location);
                Assert.Equal(ListingFields.OrderBy(f => f), host.ListFields(Farm.Server, "Lists/SiteListingsInstance").OrderBy(f => f));
                // Once configured, the label is the activated text, one space, then Farm.Server.
                Assert.Equal(Activated + " " + Farm.Server, host.Get(Farm.SiteManager).Text("SiteDirectoryStatusLabel"));

                PageResult disabled = host.Post(Farm.SiteManager, Farm.Form("DisableButton", "Disable"));
                Assert.Equal("/generalapplicationsettings.aspx", disabled.Location);
                // After disabling, no farm state line may start with "feature" or still hold the
                // directory URL or the configured flag.
                Assert.DoesNotContain(host.Farm(), l => l.StartsWith("feature") || l.Contains("SiteDirectoryURL=http") || l.Contains("IsSiteDirectoryConfigured=True"));
                Assert.Equal(NotActivated, host.Get(Farm.SiteManager).Text("SiteDirectoryStatusLabel"));
            }
        }

        [Theory]
        [InlineData(3)]
        [InlineData(4)]
        public void OK_on_a_web_application_without_site_collections_shows_the_error_and_saves_nothing(int part)
        {
            using (FarmHost host = Farm.Start(part))
            {
                PageResult page = host.Get(Farm.SiteManager);
                // The option value is read from the fetched page by its visible text, then posted
                // with OK; the response is a 200 re-render rather than a redirect.
                page = host.Post(Farm.SiteManager, Farm.Form("WebAppSelector", page.OptionValue("SharePoint - 47614"), "OKButton", "OK"));

                Assert.Equal(200, page.Status);
                Assert.Contains("There was an error committing the changes. Please try again later", page.Html);
                Assert.DoesNotContain(host.Farm(), l => l.Contains("IsSiteDirectoryConfigured=True"));
            }
        }

        [Theory]
        [InlineData(3)]
        [InlineData(4)]
        public void Disable_with_nothing_configured_redirects(int part)
        {
            using (FarmHost host = Farm.Start(part))
            {
                // Disable is pressed with no directory ever configured and must still redirect.
                PageResult disabled = Farm.Submit(host, Farm.SiteManager, "DisableButton", "Disable");

                Assert.Equal("/generalapplicationsettings.aspx", disabled.Location);
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        public void A_directory_site_deleted_from_the_farm_shows_not_activated_and_clears_the_settings(int part)
        {
            using (FarmHost host = Farm.Start(part))
            {
                Farm.ConfigureDirectory(host, part, "/sites/team");
                host.DeleteSite(Farm.Server + "/sites/team");

                PageResult page = host.Get(Farm.SiteManager);
                // The first read after deletion shows the not-activated text for part 1 but an
                // empty label for part 3; by then the settings are already cleared, and the next
                // read shows not activated for both parts.
                Assert.Equal(part == 1 ? NotActivated : "", page.Text("SiteDirectoryStatusLabel"));
                Assert.DoesNotContain(host.Farm(), l => l.Contains("SiteDirectoryURL=http") || l.Contains("IsSiteDirectoryConfigured=True"));
                Assert.Equal(NotActivated, host.Get(Farm.SiteManager).Text("SiteDirectoryStatusLabel"));
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        [InlineData(4)]
        public void Choosing_another_site_deactivates_the_directory_on_the_first(int part)
        {
            using (FarmHost host = Farm.Start(part))
            {
                Farm.ConfigureDirectory(host, part);
                Farm.ConfigureDirectory(host, part, "/sites/team");

                // Lines containing " on site " or " on web " count as activations. Part 1 expects
                // two and the other parts one, and every such line must end with the team site
                // URL, so none remain on the first site.
                string[] features = host.Farm().Where(l => l.Contains(" on site ") || l.Contains(" on web ")).ToArray();
                Assert.Equal(part == 1 ? 2 : 1, features.Length);
                Assert.All(features, l => Assert.EndsWith(Farm.Server + "/sites/team", l));
            }
        }
    }
}
