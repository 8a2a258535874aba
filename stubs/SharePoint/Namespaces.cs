// Stand-in for SharePoint 2010: namespaces that the parts import but take nothing from.
namespace Microsoft.SharePoint.Security { internal static class NamespaceMarker { } }
namespace Microsoft.SharePoint.Workflow { internal static class NamespaceMarker { } }
namespace Microsoft.SharePoint.Diagnostics { internal static class NamespaceMarker { } }
namespace Microsoft.SharePoint.Administration.Claims { internal static class NamespaceMarker { } }
namespace Microsoft.SharePoint.Client { internal static class NamespaceMarker { } }
namespace Microsoft.SharePoint.Client.Utilities { internal static class NamespaceMarker { } }
namespace Microsoft.SharePoint.Publishing.Fields { internal static class NamespaceMarker { } }
