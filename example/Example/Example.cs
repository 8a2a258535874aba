/*
 * Walks one deployed part through a fixed administrator session against the FarmHost and prints
 * what each step shows. Every admin page is first fetched with Get, and then its form is posted
 * with Post as a dictionary of field names and values, with OKButton set to OK. After each post
 * the redirect Location is printed, and the page is fetched again to read its status label. All
 * state stays in the host, so the settings posted first decide what RunTimerJobs writes to the
 * Site Listings list, and the site deletion shows only in the job runs that follow it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SPSiteDirectory.Host;

namespace Example
{
    /// <summary>
    /// Drives one part as an administrator would: deploys it into the host, configures the Site
    /// Directory, the scan job and the broken-listing job through their pages, runs the timer jobs,
    /// deletes a site, and prints what the pages show, the Site Listings list and the ULS.
    /// Usage: mono Example.exe &lt;part 1-4&gt; [farm.xml]
    /// </summary>
    public static class Program
    {
        private const string Server = "http://localhost:47613";

        public static int Main(string[] args)
        {
            // A missing argument gives 0, and any number outside 1 to 4 ends with the usage text
            // and exit code 2. A non-numeric argument makes int.Parse throw instead.
            int part = args.Length > 0 ? int.Parse(args[0]) : 0;
            if (part < 1 || part > 4)
            {
                Console.Error.WriteLine("usage: mono Example.exe <part 1-4> [farm.xml]");
                return 2;
            }

            // Without a second argument the farm is read from example/farm.xml under the
            // repository root.
            string farm = args.Length > 1 ? args[1] : Path.Combine(FarmHost.RepositoryRoot(), "example", "farm.xml");
            FarmHost host = FarmHost.Start(part, farm);
            Console.WriteLine("Part {0:000} deployed with the farm in {1}", part, farm);

            PageResult page = host.Get("/SiteDirectorySiteManager.aspx");
            Console.WriteLine("Site Directory manager: " + page.Text("SiteDirectoryStatusLabel"));
            // Parts 1 and 2 pick the site by posting the server URL in SiteSelector. Parts 3 and 4
            // post the value that OptionValue("/") reads from the page fetched just above, so that
            // Get has to come first.
            Dictionary<string, string> choice = part <= 2
                ? new Dictionary<string, string> { { "SiteSelector", Server } }
                : new Dictionary<string, string> { { "SiteDirectorySiteCollection", page.OptionValue("/") } };
            // OKButton is added after the branch, so both kinds of choice carry it.
            choice["OKButton"] = "OK";
            page = host.Post("/SiteDirectorySiteManager.aspx", choice);
            Console.WriteLine("OK redirects to " + page.Location);
            Console.WriteLine("Site Directory manager: " + host.Get("/SiteDirectorySiteManager.aspx").Text("SiteDirectoryStatusLabel"));

            host.Get("/ScanJobManager.aspx");
            Dictionary<string, string> scan = new Dictionary<string, string>
            {
                { "JobSchedule", "daily at 03:00:00" },
                { "UseSiteOwnersGroup", "on" },
                { "UseSiteCollectionAdministrators", "on" },
                { "ExclusionURLs", Server + "/sites/archive" },
                { "OKButton", "OK" }
            };
            // Only parts 1 and 2 post the subsite and logo settings. Parts 3 and 4 leave them out,
            // just as a browser leaves unchecked boxes out of a form post.
            if (part <= 2)
            {
                // "on" is what a browser sends for a checked box that has no value attribute.
                scan["IncludeSubSites"] = "on";
                scan["UseSiteLogo"] = "on";
                scan["EnsureLogo"] = "on";
                scan["DefaultLogoURL"] = "/images/default.png";
            }

            Console.WriteLine("Scan job OK redirects to " + host.Post("/ScanJobManager.aspx", scan).Location);
            page = host.Get("/ScanJobManager.aspx");
            Console.WriteLine("Scan job manager: " + page.Text("WebAppStatus"));

            host.Get("/DeleteBrokenListingJobManager.aspx");
            page = host.Post("/DeleteBrokenListingJobManager.aspx", new Dictionary<string, string>
            {
                { "JobSchedule", "hourly between 0 and 59" },
                { "DeleteBrokenListingNumberScans", "2" },
                { "OKButton", "OK" }
            });
            Console.WriteLine("Delete job OK redirects to " + page.Location);
            Console.WriteLine("Delete job manager: " + host.Get("/DeleteBrokenListingJobManager.aspx").Text("WebAppStatus"));
            Console.WriteLine();
            Console.WriteLine("Farm:");
            foreach (string line in host.Farm())
            {
                Console.WriteLine("  " + line);
            }

            Console.WriteLine();
            Console.WriteLine("Timer jobs run: " + string.Join(", ", host.RunTimerJobs()));
            PrintListings(host);

            if (part == 2)
            {
                // Part 2 only: lays a page holding the Site Data web part at /sites/team, with
                // SiteMissingCount excluded from its fields, so that its rendered table can be
                // printed.
                host.LayPage("/sites/team/default.aspx", "<%@ Page Language=\"C#\" %>\n<%@ Register TagPrefix=\"SiteDirectory\" Namespace=\"Microsoft.TORVIRIA.SPSiteDirectory2010.SiteDataWebpart\" Assembly=\"Microsoft.TORVIRIA.SPSiteDirectory2010\" %>\n<html><body><form runat=\"server\"><SiteDirectory:SiteDataWebpart runat=\"server\" ShowTitle=\"true\" ShowImage=\"true\" FieldsToExclude=\"SiteMissingCount\" /></form></body></html>\n");
                Console.WriteLine("Site Data web part on " + Server + "/sites/team:");
                page = host.Get("/sites/team/default.aspx");
                // The match is non-greedy and Singleline, so each row is matched separately even
                // when it spans several lines.
                foreach (Match row in Regex.Matches(page.Html, "<tr>(.*?)</tr>", RegexOptions.Singleline))
                {
                    // The cell boundary becomes ": ", and then tags and whitespace runs become
                    // spaces. For example, "<td>Title</td> <td>Team</td>" becomes "<td>Title:
                    // Team</td>", which trims to "Title: Team".
                    Console.WriteLine("  " + Regex.Replace(Regex.Replace(row.Groups[1].Value, "</td>\\s*<td>", ": "), "<[^>]+>|\\s+", " ").Trim());
                }

                Console.WriteLine();
            }

            Console.WriteLine("Deleting the site collection " + Server + "/sites/blog");
            host.DeleteSite(Server + "/sites/blog");
            // The jobs run twice after the deletion, with the broken-listing scan count posted
            // above set to 2, and the listings are printed after each round.
            for (int run = 1; run <= 2; run++)
            {
                Console.WriteLine("Timer jobs run: " + string.Join(", ", host.RunTimerJobs()));
                PrintListings(host);
            }

            if (part == 2)
            {
                // Part 2 only: resets the global settings and then reads the manager's status
                // label again.
                host.Get("/ResetGlobalSettings.aspx");
                Console.WriteLine("Reset global settings OK redirects to " + host.Post("/ResetGlobalSettings.aspx", new Dictionary<string, string> { { "OKButton", "OK" } }).Location);
                Console.WriteLine("Site Directory manager: " + host.Get("/SiteDirectorySiteManager.aspx").Text("SiteDirectoryStatusLabel"));
            }

            Console.WriteLine();
            Console.WriteLine("ULS:");
            foreach (string line in host.Uls())
            {
                // Only the first line of each ULS entry is printed.
                Console.WriteLine("  " + line.Split('\n')[0]);
            }

            return 0;
        }

        /// <summary>
        /// Prints every item of Lists/SiteListingsInstance on the root site at Server as
        /// field=value pairs joined by " | ", leaving out ID. An empty list prints only the heading
        /// and a blank line.
        /// </summary>
        private static void PrintListings(FarmHost host)
        {
            Console.WriteLine("Site Listings:");
            foreach (Dictionary<string, string> item in host.ListItems(Server, "Lists/SiteListingsInstance"))
            {
                Console.WriteLine("  " + string.Join(" | ", item.Where(f => f.Key != "ID").Select(f => f.Key + "=" + f.Value)));
            }

            Console.WriteLine();
        }
    }
}
