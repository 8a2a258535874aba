// Stand-in for SharePoint 2010's page bases and Central Administration controls
// (Microsoft.SharePoint.WebControls, Microsoft.SharePoint.ApplicationPages): real System.Web
// pages and controls that list the farm's web applications and site collections and take a
// schedule as text.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.WebControls
{
    public class LayoutsPageBase : Page
    {
    }

    /// <summary>
    /// A drop-down of farm objects. The first is chosen on first load, and ContextChange is raised
    /// then and whenever a postback brings another choice.
    /// </summary>
    public abstract class ContextSelector<T> : WebControl, IPostBackDataHandler where T : class
    {
        public event EventHandler ContextChange;

        public T CurrentItem
        {
            get { return Choices().Where(c => c.Value == Selected).Select(c => c.Item).FirstOrDefault(); }
        }

        private string Selected
        {
            get { return (string)ViewState["Selected"]; }
            set { ViewState["Selected"] = value; }
        }

        internal abstract IEnumerable<(string Value, string Text, T Item)> Choices();

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!Page.IsPostBack)
            {
                Selected = Choices().Select(c => c.Value).FirstOrDefault();
                ContextChange?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.RenderBeginTag(HtmlTextWriterTag.Select);
            foreach (var choice in Choices())
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, choice.Value);
                if (choice.Value == Selected)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                }

                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(choice.Text);
                writer.RenderEndTag();
            }

            writer.RenderEndTag();
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null || posted == Selected)
            {
                return false;
            }

            Selected = posted;
            return true;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            ContextChange?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Chooses one of the farm's content web applications.</summary>
    public class WebApplicationSelector : ContextSelector<SPWebApplication>
    {
        internal override IEnumerable<(string Value, string Text, SPWebApplication Item)> Choices()
        {
            return SPWebService.ContentService.WebApplications.Select(w => (w.Id.ToString(), w.Name, w));
        }
    }

    /// <summary>Chooses one of the site collections of the content web applications.</summary>
    public class SiteAdministrationSelector : ContextSelector<SPSiteAdministration>
    {
        internal override IEnumerable<(string Value, string Text, SPSiteAdministration Item)> Choices()
        {
            return SPFarm.Local.Sites.Select(s => (s.Url, s.Url, new SPSiteAdministration(s.Url)));
        }
    }

    /// <summary>Takes a job schedule as its text, in the form SPSchedule.FromString reads.</summary>
    public class SchedulePicker : WebControl, IPostBackDataHandler
    {
        private string Text
        {
            get { return (string)ViewState["Text"] ?? "daily at 00:00:00"; }
            set { ViewState["Text"] = value; }
        }

        public SPSchedule Schedule
        {
            get { return SPSchedule.FromString(Text); }
            set { Text = value.ToString(); }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            Text = postCollection[postDataKey] ?? Text;
            return false;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
        }
    }
}

namespace Microsoft.SharePoint.Administration
{
    /// <summary>A site collection as Central Administration names it.</summary>
    public sealed class SPSiteAdministration
    {
        internal SPSiteAdministration(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
    }
}

namespace Microsoft.SharePoint.ApplicationPages
{
    public class GlobalAdminPageBase : System.Web.UI.Page
    {
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>
    /// SharePoint's web part base. It keeps the text direction itself, which Mono's System.Web
    /// web part leaves unimplemented.
    /// </summary>
    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        public override System.Web.UI.WebControls.ContentDirection Direction { get; set; }
    }
}
