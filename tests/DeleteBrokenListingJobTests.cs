/*
 * Drives the broken-listing cleanup job end to end on a hosted farm, once for each part number.
 * Settings pages are posted like browser forms, the farm's saved objects are read back as text
 * lines through host.Farm() and matched by prefix, and timer jobs run only when RunTimerJobs is
 * called. StartWithListings builds the common starting point: the directory is configured, the
 * scan and delete jobs are saved, and one run leaves four listings. The tests then delete or
 * restore site collections between runs and watch SiteMissingCount rise, reset or reach the
 * threshold. One test serves the farm's own address from a local HTTP listener, so deleted sites
 * still answer.
 */
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using SPSiteDirectory.Host;
using Xunit;

namespace SPSiteDirectory.Tests
{
    public class DeleteBrokenListingJobTests
    {
        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        public void The_page_activates_one_job_with_its_threshold_and_disables_it(int part)
        {
            using (FarmHost host = Farm.Start(part))
            {
                Farm.ConfigureDirectory(host, part);
                // Only the opening of the status is pinned before activation; after OK the whole
                // text is compared with Equal.
                Assert.StartsWith("Listing Cleanup timer job is not active.", host.Get(Farm.DeletePage).Text("WebAppStatus"));

                PageResult ok = host.Post(Farm.DeletePage, Farm.Form("JobSchedule", "hourly between 0 and 59", "DeleteBrokenListingNumberScans", "2", "OKButton", "OK"));
                Assert.Equal("/generalapplicationsettings.aspx", ok.Location);
                // Single proves that OK creates exactly one job line, and that the line ends with
                // the posted JobSchedule text unchanged.
                Assert.Single(host.Farm(), l => l.StartsWith("DeleteBrokenListingJob ") && l.EndsWith("Schedule=hourly between 0 and 59"));
                Assert.Contains(host.Farm(), l => l.StartsWith("DeleteBrokenListingJobSettings") && l.Contains("DeleteBrokenListingNumberScans=2") && l.Contains("IsDeleteBrokenListingJobConfigured=True"));

                // A fresh GET checks that the page reads the saved threshold and schedule back,
                // rather than echoing the form.
                PageResult page = host.Get(Farm.DeletePage);
                Assert.Equal("Listing Cleanup timer job is Active", page.Text("WebAppStatus"));
                Assert.Equal("2", Farm.SelectedOption(page, "DeleteBrokenListingNumberScans"));
                Assert.Equal("hourly between 0 and 59", Farm.Input(page, "JobSchedule", "value"));

                host.Post(Farm.DeletePage, Farm.Form("DisableButton", "Disable"));
                // After Disable, no line for the job, its settings or the named feature may
                // remain, so one button both removes the job and deactivates the feature.
                Assert.DoesNotContain(host.Farm(), l => l.StartsWith("DeleteBrokenListingJob") || l.StartsWith("feature c384f4eb"));
            }
        }

        [Theory]
        [InlineData(Farm.ScanPage, 1)]
        [InlineData(Farm.ScanPage, 2)]
        [InlineData(Farm.ScanPage, 3)]
        [InlineData(Farm.DeletePage, 1)]
        [InlineData(Farm.DeletePage, 2)]
        [InlineData(Farm.DeletePage, 3)]
        [InlineData(Farm.DeletePage, 4)]
        public void Job_pages_without_a_directory_say_so_and_disable_OK(string path, int part)
        {
            using (FarmHost host = Farm.Start(part))
            {
                PageResult page = host.Get(path);

                Assert.Contains(Farm.NotConfigured, page.Html);
                Assert.Equal("disabled", Farm.Input(page, "OKButton", "disabled"));
                // For parts 1 and 2 both buttons are disabled; from part 3 on, Disable stays
                // enabled, so the expected attribute is null there.
                Assert.Equal(part < 3 ? "disabled" : null, Farm.Input(page, "DisableButton", "disabled"));
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        public void Missing_sites_are_counted_each_run_and_recycled_at_the_threshold_even_side_by_side(int part)
        {
            using (FarmHost host = StartWithListings(part, 2))
            {
                host.DeleteSite(Farm.Server + "/sites/blog");
                host.DeleteSite(Farm.Server + "/sites/archive");

                host.RunTimerJobs();
                // With threshold 2, the first run after the deletes leaves counts 0, 0, 1, 1 in
                // listing order Portal, Team Site, Carol's Blog, Archive.
                Assert.Equal(new[] { "0", "0", "1", "1" }, Farm.Listings(host).Select(l => l["SiteMissingCount"]));

                host.RunTimerJobs();
                // The second run brings both missing sites to 2, which equals the threshold, so
                // both listings are recycled in the same run and only the two live sites remain.
                Assert.Equal(new[] { "Portal", "Team Site" }, Farm.Listings(host).Select(l => l["Title"]));
                Assert.Contains(host.Uls(), l => l.EndsWith("DeleteBrokenListingsJob succeeded on SharePoint - 47613"));
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        public void A_site_that_comes_back_before_the_threshold_is_reset(int part)
        {
            // Threshold 3 means one run (count 1) cannot recycle the listing, which leaves room to
            // restore the site before it goes.
            using (FarmHost host = StartWithListings(part, 3))
            {
                host.DeleteSite(Farm.Server + "/sites/blog");
                host.RunTimerJobs();
                Assert.Equal("1", Farm.Listing(host, "Carol's Blog")["SiteMissingCount"]);

                host.RestoreSite(Farm.Server + "/sites/blog");
                host.RunTimerJobs();
                // One run after the restore puts the count back to 0 rather than holding it at 1.
                Assert.Equal("0", Farm.Listing(host, "Carol's Blog")["SiteMissingCount"]);
            }
        }

        [Theory]
        [InlineData(3)]
        [InlineData(4)]
        public void Sites_that_still_answer_over_HTTP_are_not_counted_missing(int part)
        {
            using (FarmHost host = StartWithListings(part, 2))
            using (HttpListener web = new HttpListener())
            {
                // HttpListener needs prefixes that end in a slash; this prefix answers every path
                // on the farm's server, including the deleted sites.
                web.Prefixes.Add(Farm.Server + "/");
                web.Start();
                // The thread is a background thread, and Answer stops once the listener is closed,
                // so the test does not hang when the using block ends.
                new Thread(() => Answer(web)) { IsBackground = true }.Start();
                host.DeleteSite(Farm.Server + "/sites/team");
                host.DeleteSite(Farm.Server + "/sites/blog");
                host.DeleteSite(Farm.Server + "/sites/archive");

                host.RunTimerJobs();

                // Although three site collections are deleted, each still answers over HTTP, so no
                // count rises above 0 after the run.
                Assert.Equal(new[] { "0", "0", "0", "0" }, Farm.Listings(host).Select(l => l["SiteMissingCount"]));
            }
        }

        /// <summary>Answers every request with a small page, as a server that still holds the sites would.</summary>
        private static void Answer(HttpListener web)
        {
            // The same bytes are written for every request; only the answer matters, not its
            // content.
            byte[] page = Encoding.UTF8.GetBytes("<html><body>A site</body></html>");
            try
            {
                while (true)
                {
                    // GetContext blocks until a request arrives; disposing the listener makes it
                    // throw, which ends the loop through the catches below.
                    HttpListenerResponse response = web.GetContext().Response;
                    response.OutputStream.Write(page, 0, page.Length);
                    response.Close();
                }
            }
            catch (HttpListenerException)
            {
            }
            catch (System.ObjectDisposedException)
            {
            }
        }

        /// <summary>A part with the directory, the scan job and the delete job configured, after one run.</summary>
        private static FarmHost StartWithListings(int part, int threshold)
        {
            FarmHost host = Farm.Start(part);
            Farm.ConfigureDirectory(host, part);
            Farm.Submit(host, Farm.ScanPage, "OKButton", "OK");
            // The threshold travels as the form's text value, as a posted select would send it.
            Farm.Submit(host, Farm.DeletePage, "DeleteBrokenListingNumberScans", threshold.ToString(), "OKButton", "OK");
            host.RunTimerJobs();
            // This checks the starting state the callers rely on: four listings in this order,
            // before any site is deleted. The host is returned open, and the caller's using
            // disposes it.
            Assert.Equal(new[] { "Portal", "Team Site", "Carol's Blog", "Archive" }, Farm.Listings(host).Select(l => l["Title"]));
            return host;
        }
    }
}
