// Stand-in for SharePoint 2010: what an administrator does outside the parts' code (building
// the farm, installing features, deleting a site collection), for the host in stubs/Host.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    internal static class FarmLoader
    {
        /// <summary>Builds the farm from its XML description (see example/farm.xml).</summary>
        internal static void Load(string farmXmlPath)
        {
            SPFarm farm = SPFarm.Local;
            XElement root = XDocument.Load(farmXmlPath).Root;
            foreach (XElement language in root.Elements("language"))
            {
                farm.Languages.Add(new SPLanguage((int)language.Attribute("lcid"), (string)language.Attribute("name")));
            }

            foreach (XElement template in root.Elements("template"))
            {
                farm.Templates[(string)template.Attribute("name")] = (string)template.Attribute("title");
            }

            foreach (XElement user in root.Elements("user"))
            {
                farm.Users.Add(new FarmUser { Login = (string)user.Attribute("login"), Name = (string)user.Attribute("name"), Sip = (string)user.Attribute("sip") });
            }

            foreach (XElement webApplicationElement in root.Elements("webApplication"))
            {
                SPWebApplication webApplication = new SPWebApplication((string)webApplicationElement.Attribute("name"), new Uri((string)webApplicationElement.Attribute("url")));
                farm.WebApplications.Add(webApplication);
                foreach (XElement siteElement in webApplicationElement.Elements("site"))
                {
                    SPSiteData site = new SPSiteData
                    {
                        WebApplication = webApplication,
                        Path = SPWeb.NormalizePath((string)siteElement.Attribute("path")),
                        Storage = (long?)siteElement.Attribute("storage") ?? 0,
                        Hits = (long?)siteElement.Attribute("hits") ?? 0,
                        QuotaMaximum = (long?)siteElement.Attribute("quota") ?? 0
                    };
                    site.Features = new SPFeatureCollection(new SPSite(site, site.Path), "Site");
                    foreach (string admin in new[] { "owner", "secondaryContact" }.Select(a => (string)siteElement.Attribute(a)).Where(a => a != null))
                    {
                        SiteUser(site, admin).IsSiteAdmin = true;
                    }

                    if (siteElement.Attribute("secondaryContact") != null)
                    {
                        site.SecondaryContact = SiteUser(site, (string)siteElement.Attribute("secondaryContact"));
                    }

                    foreach (XElement groupElement in siteElement.Elements("group"))
                    {
                        SPGroup group = new SPGroup((string)groupElement.Attribute("name"), (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), (string)groupElement.Attribute("permissions") ?? "EmptyMask"));
                        group.Members.AddRange(groupElement.Elements("member").Select(m => SiteUser(site, (string)m.Attribute("login"))));
                        site.Groups.Add(group);
                    }

                    site.RootWeb = LoadWeb(site, null, siteElement);
                    webApplication.SiteData.Add(site);
                }
            }
        }

        private static SPWeb LoadWeb(SPSiteData site, SPWeb parent, XElement element)
        {
            string[] template = ((string)element.Attribute("template") ?? "STS#0").Split('#');
            SPWeb web = new SPWeb(site, parent, SPWeb.NormalizePath((string)element.Attribute("path")))
            {
                Title = (string)element.Attribute("title"),
                Description = (string)element.Attribute("description") ?? "",
                Created = (DateTime?)element.Attribute("created") ?? DateTime.Today,
                IsMultilingual = (bool?)element.Attribute("multilingual") ?? false,
                Language = (uint?)element.Attribute("language") ?? 1033,
                SiteLogoUrl = (string)element.Attribute("logo") ?? "",
                SiteLogoDescription = (string)element.Attribute("logoDescription") ?? "",
                WebTemplate = template[0],
                Configuration = short.Parse(template[1])
            };
            if (element.Attribute("author") != null)
            {
                web.Author = SiteUser(site, (string)element.Attribute("author"));
            }

            web.Children.AddRange(element.Elements("web").Select(child => LoadWeb(site, web, child)));
            return web;
        }

        /// <summary>
        /// A user of the site collection. A login that the farm's directory no longer knows is
        /// still a user here, as an account removed after it was given access.
        /// </summary>
        private static SPUser SiteUser(SPSiteData site, string login)
        {
            if (!SPFarm.Local.Users.Any(u => string.Equals(u.Login, login, StringComparison.OrdinalIgnoreCase))
                && !site.Users.Any(u => string.Equals(u.LoginName, login, StringComparison.OrdinalIgnoreCase)))
            {
                site.Users.Add(new SPUser(site, site.Users.Count + 1, new FarmUser { Login = login, Name = login }));
            }

            return site.EnsureUser(login);
        }

        /// <summary>Installs every Features/&lt;Name&gt;/Feature.xml under the given folder.</summary>
        internal static void InstallFeatures(string featuresFolder)
        {
            foreach (string featureXml in Directory.GetFiles(featuresFolder, "Feature.xml", SearchOption.AllDirectories))
            {
                FeatureDefinition definition = FeatureDefinition.Load(featureXml);
                // A second Feature.xml with the same Id silently replaces the first here, whereas
                // SharePoint's Install-SPFeature refuses a feature that is already installed
                // unless it is forced.
                SPFarm.Local.FeatureDefinitions[definition.Id] = definition;
            }
        }

        /// <summary>Moves the site collection with exactly this URL to the farm's recycle bin.</summary>
        internal static bool DeleteSite(string url)
        {
            SPSiteData site = SPFarm.Local.Sites.FirstOrDefault(s => s.Url.Equals(url.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            if (site != null)
            {
                site.WebApplication.SiteData.Remove(site);
                SPFarm.Local.DeletedSites.Add(site);
            }

            return site != null;
        }

        /// <summary>Brings a deleted site collection back from the recycle bin.</summary>
        internal static bool RestoreSite(string url)
        {
            SPSiteData site = SPFarm.Local.DeletedSites.FirstOrDefault(s => s.Url.Equals(url.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            if (site != null)
            {
                SPFarm.Local.DeletedSites.Remove(site);
                site.WebApplication.SiteData.Add(site);
            }

            return site != null;
        }
    }
}
