// Stand-in for the IDE's SDK: namespaces that src/ imports but of which it uses no type. A namespace is only
// seen in another assembly through a type in it, so each holds one internal marker.
namespace Microsoft.VisualStudio.Web.Application { internal static class NamespaceMarker { } }
namespace Microsoft.VisualStudio.Web.Silverlight.ComponentModel { internal static class NamespaceMarker { } }
namespace Microsoft.VisualStudio.Web.TemplateWizard { internal static class NamespaceMarker { } }
namespace Microsoft.VisualStudio.Shell.Interop.Internal { internal static class NamespaceMarker { } }
namespace Microsoft.VisualStudio.Shell.Design { internal static class NamespaceMarker { } }
namespace Microsoft.VisualStudio.VWDCommon { internal static class NamespaceMarker { } }
namespace VBPackage { internal static class NamespaceMarker { } }
namespace VSLangProj80 { internal static class NamespaceMarker { } }
namespace VSLangProj90 { internal static class NamespaceMarker { } }
namespace VSLangProj110 { internal static class NamespaceMarker { } }
namespace VSLangProj140 { internal static class NamespaceMarker { } }
