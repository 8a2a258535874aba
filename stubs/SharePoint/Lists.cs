// Stand-in for SharePoint 2010 (Microsoft.SharePoint): lists, their fields and items, CAML queries
// and the URL and user field values, stored in memory as SharePoint stores them (as text).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public sealed class SPField
    {
        internal SPField(string internalName, string title, string typeAsString)
        {
            InternalName = internalName;
            Title = title;
            TypeAsString = typeAsString;
        }

        public string InternalName { get; private set; }

        public string Title { get; private set; }

        public string TypeAsString { get; private set; }

        /// <summary>URL and user values are kept as their text; numbers as double, as SharePoint returns them.</summary>
        internal object ToStored(object value)
        {
            switch (TypeAsString)
            {
                case "URL":
                case "User":
                case "UserMulti":
                    return value == null ? null : value.ToString();
                case "Number":
                    return value == null ? (object)null : Convert.ToDouble(value);
                case "Boolean":
                    return value == null ? (object)null : Convert.ToBoolean(value);
                default:
                    return value;
            }
        }
    }

    public sealed class SPFieldCollection : ReadOnlyCollection<SPField>
    {
        internal SPFieldCollection(IList<SPField> fields) : base(fields)
        {
        }

        public bool ContainsField(string fieldName)
        {
            return this.Any(f => string.Equals(f.InternalName, fieldName, StringComparison.OrdinalIgnoreCase));
        }
    }

    public sealed class SPList
    {
        internal readonly List<SPField> FieldList = new List<SPField>();
        internal readonly SortedDictionary<int, Dictionary<string, object>> Rows = new SortedDictionary<int, Dictionary<string, object>>();
        private int nextId = 1;

        internal SPList(SPWeb web, string title, string serverRelativeUrl)
        {
            ParentWeb = web;
            Title = title;
            ServerRelativeUrl = serverRelativeUrl;
            // Title is the only column created here. SharePoint lists also carry built-in columns
            // such as ID, Created and Modified, so item["ID"] throws ArgumentException in this
            // stub, while SharePoint returns the item's ID.
            FieldList.Add(new SPField("Title", "Title", "Text"));
        }

        internal string Title { get; private set; }

        public SPWeb ParentWeb { get; private set; }

        internal string ServerRelativeUrl { get; private set; }

        public string DefaultDisplayFormUrl
        {
            get { return ServerRelativeUrl + "/DispForm.aspx"; }
        }

        public SPFieldCollection Fields
        {
            get { return new SPFieldCollection(FieldList.ToList()); }
        }

        /// <summary>A fresh collection on every read, holding copies of the items as stored now.</summary>
        public SPListItemCollection Items
        {
            get { return new SPListItemCollection(this, Rows.Keys.Select(GetItemById).ToList()); }
        }

        /// <summary>Supports the Where clause with one Eq, compared as text without regard to case.</summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            List<SPListItem> items = Items.ToList();
            if (!string.IsNullOrEmpty(query.Query))
            {
                XElement where = XElement.Parse("<Query>" + query.Query + "</Query>").Element("Where");
                XElement eq = where.Element("Eq");
                if (eq == null || where.Elements().Count() != 1)
                {
                    throw new NotSupportedException("Only <Where><Eq> queries are supported: " + query.Query);
                }

                string field = (string)eq.Element("FieldRef").Attribute("Name");
                string value = eq.Element("Value").Value;
                // The Value element's Type is ignored here. Each stored value is turned to text
                // with Convert.ToString and compared without regard to case, whereas SharePoint
                // compares by the given Type. For example, a Number stored as 2.0 becomes "2" and
                // matches "2".
                items = items.Where(i => string.Equals(Convert.ToString(i[field]), value, StringComparison.OrdinalIgnoreCase)).ToList();
            }

            return new SPListItemCollection(this, items);
        }

        public SPListItem GetItemById(int id)
        {
            Dictionary<string, object> row;
            if (!Rows.TryGetValue(id, out row))
            {
                throw new ArgumentException("Item does not exist. It may have been deleted by another user.", "id");
            }

            return new SPListItem(this, id, new Dictionary<string, object>(row, StringComparer.OrdinalIgnoreCase));
        }

        internal SPField FindField(string name)
        {
            return FieldList.FirstOrDefault(f => string.Equals(f.InternalName, name, StringComparison.OrdinalIgnoreCase));
        }

        internal void AddField(SPField field)
        {
            if (FindField(field.InternalName) == null)
            {
                FieldList.Add(field);
            }
        }

        internal int Save(int id, Dictionary<string, object> values)
        {
            if (id == 0)
            {
                id = nextId++;
            }
            else if (!Rows.ContainsKey(id))
            {
                throw new SPException("Item does not exist. It may have been deleted by another user.");
            }

            Rows[id] = new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase);
            return id;
        }
    }

    public sealed class SPListItemCollection : ReadOnlyCollection<SPListItem>
    {
        private readonly SPList list;

        internal SPListItemCollection(SPList list, IList<SPListItem> items) : base(items)
        {
            this.list = list;
        }

        /// <summary>A new item that gets its ID when it is first updated.</summary>
        public SPListItem Add()
        {
            return new SPListItem(list, 0, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase));
        }

        public SPListItem GetItemById(int id)
        {
            return list.GetItemById(id);
        }
    }

    public sealed class SPListItem
    {
        private readonly SPList list;
        private readonly Dictionary<string, object> values;

        internal SPListItem(SPList list, int id, Dictionary<string, object> values)
        {
            this.list = list;
            ID = id;
            this.values = values;
        }

        public int ID { get; private set; }

        public SPList ParentList
        {
            get { return list; }
        }

        public SPWeb Web
        {
            get { return list.ParentWeb; }
        }

        public SPFieldCollection Fields
        {
            get { return list.Fields; }
        }

        public object this[string fieldName]
        {
            get
            {
                object value;
                return values.TryGetValue(Field(fieldName).InternalName, out value) ? value : null;
            }

            set
            {
                SPField field = Field(fieldName);
                values[field.InternalName] = field.ToStored(value);
            }
        }

        public void Update()
        {
            ID = list.Save(ID, values);
        }

        /// <summary>Saves without a new version; this stand-in keeps no versions or editors.</summary>
        public void SystemUpdate(bool incrementListItemVersion)
        {
            ID = list.Save(ID, values);
        }

        /// <summary>Moves the item out of the list.</summary>
        public void Recycle()
        {
            // The row is dropped outright, with no recycle bin to restore it from, and nothing is
            // returned. In SharePoint, Recycle moves the item to the recycle bin and returns the
            // Guid of the recycle-bin entry.
            if (!list.Rows.Remove(ID))
            {
                throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            }
        }

        private SPField Field(string fieldName)
        {
            SPField field = list.FindField(fieldName);
            if (field == null)
            {
                throw new ArgumentException("Column '" + fieldName + "' does not exist. It may have been deleted by another user.");
            }

            return field;
        }
    }

    public sealed class SPQuery
    {
        public string Query { get; set; }
    }

    /// <summary>A hyperlink field value, stored as "url, description".</summary>
    public class SPFieldUrlValue
    {
        public SPFieldUrlValue()
        {
        }

        public SPFieldUrlValue(string fieldValue)
        {
            if (!string.IsNullOrEmpty(fieldValue))
            {
                int comma = fieldValue.IndexOf(", ", StringComparison.Ordinal);
                Url = comma < 0 ? fieldValue : fieldValue.Substring(0, comma);
                Description = comma < 0 ? fieldValue : fieldValue.Substring(comma + 2);
            }
        }

        public string Url { get; set; }

        public string Description { get; set; }

        public override string ToString()
        {
            return Url + ", " + Description;
        }
    }

    /// <summary>A user field value, stored as "id;#login"; the user is looked up in the web's site collection.</summary>
    public class SPFieldUserValue
    {
        private readonly SPWeb web;

        public SPFieldUserValue(SPWeb web, int lookupId, string lookupValue)
        {
            this.web = web;
            LookupId = lookupId;
            LookupValue = lookupValue;
        }

        public int LookupId { get; private set; }

        public string LookupValue { get; private set; }

        public SPUser User
        {
            get { return web.SiteData.Users.FirstOrDefault(u => u.ID == LookupId); }
        }

        public override string ToString()
        {
            return LookupId + ";#" + LookupValue;
        }
    }

    public class SPFieldUserValueCollection : List<SPFieldUserValue>
    {
        public SPFieldUserValueCollection()
        {
        }

        public SPFieldUserValueCollection(SPWeb web, string fieldValue)
        {
            string[] parts = (fieldValue ?? "").Split(new[] { ";#" }, StringSplitOptions.None);
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                Add(new SPFieldUserValue(web, int.Parse(parts[i]), parts[i + 1]));
            }
        }

        public override string ToString()
        {
            return string.Join(";#", this.Select(v => v.ToString()));
        }
    }
}
