// Stand-in for SharePoint 2010 (Microsoft.SharePoint): features read from their deployed
// Feature.xml files, activated on a web application, site collection or web, with the receiver
// called and the elements (Field, ContentType, ListInstance, ContentTypeBinding) provisioned.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    /// <summary>An installed feature: its Feature.xml and the element manifests it names.</summary>
    internal sealed class FeatureDefinition
    {
        private static readonly XNamespace Sp = "http://schemas.microsoft.com/sharepoint/";
        internal Guid Id;
        internal string Scope;
        internal string Receiver;
        internal readonly List<XElement> Elements = new List<XElement>();

        internal static FeatureDefinition Load(string featureXmlPath)
        {
            XElement feature = XDocument.Load(featureXmlPath).Root;
            FeatureDefinition definition = new FeatureDefinition
            {
                Id = new Guid((string)feature.Attribute("Id")),
                Scope = (string)feature.Attribute("Scope"),
                Receiver = feature.Attribute("ReceiverClass") == null ? null : (string)feature.Attribute("ReceiverClass") + ", " + (string)feature.Attribute("ReceiverAssembly")
            };
            foreach (XElement manifest in feature.Descendants(Sp + "ElementManifest"))
            {
                string path = Path.Combine(Path.GetDirectoryName(featureXmlPath), (string)manifest.Attribute("Location"));
                definition.Elements.AddRange(XDocument.Load(path).Root.Elements());
            }

            return definition;
        }

        internal SPFeatureReceiver CreateReceiver()
        {
            return Receiver == null ? null : (SPFeatureReceiver)Activator.CreateInstance(Type.GetType(Receiver, true));
        }

        /// <summary>Site columns, content types and lists go into the web; what exists already stays.</summary>
        internal void Provision(SPWeb web)
        {
            foreach (XElement element in Elements)
            {
                switch (element.Name.LocalName)
                {
                    case "Field":
                        if (!web.AvailableFields.Any(f => f.InternalName == (string)element.Attribute("Name")))
                        {
                            web.AvailableFields.Add(new SPField((string)element.Attribute("Name"), (string)element.Attribute("DisplayName"), (string)element.Attribute("Type")));
                        }

                        break;
                    case "ContentType":
                        web.ContentTypes[(string)element.Attribute("ID")] = element.Descendants(Sp + "FieldRef").Select(f => (string)f.Attribute("Name")).ToList();
                        break;
                    case "ListInstance":
                        string url = web.ServerRelativeUrl.TrimEnd('/') + "/" + (string)element.Attribute("Url");
                        if (!web.Lists.Any(l => string.Equals(l.ServerRelativeUrl, url, StringComparison.OrdinalIgnoreCase)))
                        {
                            // Only Title and Url are read, and TemplateType and the other
                            // attributes are ignored, so every instance becomes a list with just a
                            // Title column. SharePoint would build the list from its template
                            // instead.
                            web.Lists.Add(new SPList(web, (string)element.Attribute("Title"), url));
                        }

                        break;
                    case "ContentTypeBinding":
                        SPList list = web.GetList(web.ServerRelativeUrl.TrimEnd('/') + "/" + (string)element.Attribute("ListUrl"));
                        IEnumerable<SPWeb> scope = Ancestry(web);
                        List<string> fieldNames = scope.Select(w => w.ContentTypes.TryGetValue((string)element.Attribute("ContentTypeId"), out List<string> names) ? names : null).First(n => n != null);
                        foreach (string name in fieldNames)
                        {
                            list.AddField(scope.SelectMany(w => w.AvailableFields).First(f => f.InternalName == name));
                        }

                        break;
                }
            }
        }

        private static IEnumerable<SPWeb> Ancestry(SPWeb web)
        {
            for (SPWeb current = web; current != null; current = current.ParentWeb)
            {
                yield return current;
            }
        }
    }

    public sealed class SPFeature
    {
        internal SPFeature(object parent)
        {
            Parent = parent;
        }

        public object Parent { get; private set; }
    }

    public sealed class SPFeatureReceiverProperties
    {
        internal SPFeatureReceiverProperties(SPFeature feature)
        {
            Feature = feature;
        }

        public SPFeature Feature { get; private set; }
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }
    }

    /// <summary>The features active on one web application, site collection or web.</summary>
    public sealed class SPFeatureCollection
    {
        private readonly object parent;
        private readonly string scope;
        private readonly Dictionary<Guid, SPFeature> active = new Dictionary<Guid, SPFeature>();

        internal SPFeatureCollection(object parent, string scope)
        {
            this.parent = parent;
            this.scope = scope;
        }

        internal IEnumerable<Guid> ActiveIds
        {
            get { return active.Keys; }
        }

        /// <summary>The active feature, or null when it is not active here.</summary>
        public SPFeature this[Guid featureId]
        {
            get { return active.TryGetValue(featureId, out SPFeature feature) ? feature : null; }
        }

        public SPFeature Add(Guid featureId, bool force)
        {
            FeatureDefinition definition;
            if (!SPFarm.Local.FeatureDefinitions.TryGetValue(featureId, out definition))
            {
                throw new SPException("Feature '" + featureId + "' is not installed in this farm, and cannot be added to this scope.");
            }

            if (!string.Equals(definition.Scope, scope, StringComparison.OrdinalIgnoreCase))
            {
                throw new SPException("Feature '" + featureId + "' is scoped to " + definition.Scope + ", not " + scope + ".");
            }

            if (active.ContainsKey(featureId) && !force)
            {
                throw new SPException("Feature '" + featureId + "' is already activated at scope " + scope + ".");
            }

            SPFeature feature = new SPFeature(parent);
            SPWeb web = parent is SPSite ? ((SPSite)parent).RootWeb : parent as SPWeb;
            if (web != null)
            {
                definition.Provision(web);
            }

            active[featureId] = feature;
            SPFeatureReceiver receiver = definition.CreateReceiver();
            if (receiver != null)
            {
                receiver.FeatureActivated(new SPFeatureReceiverProperties(feature));
            }

            return feature;
        }

        public void Remove(Guid featureId, bool force)
        {
            SPFeature feature;
            if (!active.TryGetValue(featureId, out feature))
            {
                if (force)
                {
                    return;
                }

                throw new SPException("Feature '" + featureId + "' is not activated at scope " + scope + ".");
            }

            SPFeatureReceiver receiver = SPFarm.Local.FeatureDefinitions.ContainsKey(featureId) ? SPFarm.Local.FeatureDefinitions[featureId].CreateReceiver() : null;
            if (receiver != null)
            {
                receiver.FeatureDeactivating(new SPFeatureReceiverProperties(feature));
            }

            active.Remove(featureId);
        }
    }
}
