/*
 * Test helper that starts a farm part from example/farm.xml in the host and drives its
 * administration pages over HTTP. ConfigureDirectory and Submit each GET a page before posting it,
 * and Form builds the posted fields. Listings reads the site listings list, while Input and
 * SelectedOption pull values out of returned HTML with regular expressions.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SPSiteDirectory.Host;
using Xunit;

// Each host runs Mono's ASP.NET in its own application domain; starting two at once can deadlock.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SPSiteDirectory.Tests
{
    /// <summary>Starts a part in the host with example/farm.xml and drives its pages as an administrator.</summary>
    internal static class Farm
    {
        internal const string Server = "http://localhost:47613";
        internal const string SiteManager = "/SiteDirectorySiteManager.aspx";
        internal const string ScanPage = "/ScanJobManager.aspx";
        internal const string DeletePage = "/DeleteBrokenListingJobManager.aspx";
        internal const string NotConfigured = "The current Site Directory has not been configured.  Use Central Administration to configure the  Site Directory";

        internal static FarmHost Start(int part)
        {
            return FarmHost.Start(part, Path.Combine(FarmHost.RepositoryRoot(), "example", "farm.xml"));
        }

        /// <summary>Chooses the site collection at this path on the Site Directory manager and clicks OK.</summary>
        internal static PageResult ConfigureDirectory(FarmHost host, int part, string sitePath = "/")
        {
            PageResult page = host.Get(SiteManager);
            return part <= 2
                ? host.Post(SiteManager, Form("SiteSelector", Server + sitePath.TrimEnd('/'), "OKButton", "OK"))
                : host.Post(SiteManager, Form("SiteDirectorySiteCollection", page.OptionValue(sitePath), "OKButton", "OK"));
        }

        /// <summary>Opens a page and posts it with these field changes.</summary>
        internal static PageResult Submit(FarmHost host, string path, params string[] changes)
        {
            host.Get(path);
            return host.Post(path, Form(changes));
        }

        internal static Dictionary<string, string> Form(params string[] namesAndValues)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            // Arguments alternate name, value. An odd count puts the last i + 1 out of range, and
            // a repeated name keeps its later value.
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                form[namesAndValues[i]] = namesAndValues[i + 1];
            }

            return form;
        }

        internal static List<Dictionary<string, string>> Listings(FarmHost host)
        {
            return host.ListItems(Server, "Lists/SiteListingsInstance");
        }

        internal static Dictionary<string, string> Listing(FarmHost host, string title)
        {
            // Single throws when no listing, or more than one, has this title.
            return Listings(host).Single(l => l["Title"] == title);
        }

        /// <summary>The logins of a stored user field value ("id;#login;#id;#login").</summary>
        internal static string[] Logins(string userFieldValue)
        {
            // "1;#u1;#2;#u2" splits into "1", "u1", "2", "u2", and the odd positions give "u1" and
            // "u2".
            return userFieldValue.Split(new[] { ";#" }, System.StringSplitOptions.None).Where((part, i) => i % 2 == 1).ToArray();
        }

        internal static string Input(PageResult page, string name, string attribute)
        {
            // Only the first matching input tag is read. If there is none, or it lacks the
            // attribute, the result is null.
            Match input = Regex.Match(page.Html, "<input[^>]*name=\"" + name + "\"[^>]*>");
            Match value = Regex.Match(input.Value, attribute + "=\"([^\"]*)\"");
            return value.Success ? value.Groups[1].Value : null;
        }

        internal static string SelectedOption(PageResult page, string name)
        {
            Match select = Regex.Match(page.Html, "<select[^>]*name=\"" + name + "\"[^>]*>.*?</select>", RegexOptions.Singleline);
            // A missing select or selected option yields "" rather than null. Only options written
            // exactly as selected="selected" right after "option" are recognised.
            return Regex.Match(select.Value, "<option selected=\"selected\"[^>]*>([^<]*)<").Groups[1].Value.Trim();
        }
    }
}
