using System.Linq;
using SPSiteDirectory.Host;
using Xunit;

namespace SPSiteDirectory.Tests
{
    public class SiteDirectoryManagerTests
    {
        private const string Activated = "Site Directory Feature Activated";
        private const string NotActivated = "Site Directory Feature is not Activated";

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
                Assert.Equal(NotActivated, host.Get(Farm.SiteManager).Text("SiteDirectoryStatusLabel"));

                PageResult ok = Farm.ConfigureDirectory(host, part);
                Assert.Equal(302, ok.Status);
                Assert.Equal("/generalapplicationsettings.aspx", ok.Location);
                Assert.Equal(ListingFields.OrderBy(f => f), host.ListFields(Farm.Server, "Lists/SiteListingsInstance").OrderBy(f => f));
                Assert.Equal(Activated + " " + Farm.Server, host.Get(Farm.SiteManager).Text("SiteDirectoryStatusLabel"));

                PageResult disabled = host.Post(Farm.SiteManager, Farm.Form("DisableButton", "Disable"));
                Assert.Equal("/generalapplicationsettings.aspx", disabled.Location);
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
                PageResult disabled = Farm.Submit(host, Farm.SiteManager, "DisableButton", "Disable");

                Assert.Equal("/generalapplicationsettings.aspx", disabled.Location);
            }
        }

        [Fact]
        public void A_directory_site_deleted_from_the_farm_shows_not_activated_and_clears_the_settings()
        {
            using (FarmHost host = Farm.Start(1))
            {
                Farm.ConfigureDirectory(host, 1, "/sites/team");
                host.DeleteSite(Farm.Server + "/sites/team");

                Assert.Equal(NotActivated, host.Get(Farm.SiteManager).Text("SiteDirectoryStatusLabel"));
                Assert.DoesNotContain(host.Farm(), l => l.Contains("SiteDirectoryURL=http"));
            }
        }
    }
}
