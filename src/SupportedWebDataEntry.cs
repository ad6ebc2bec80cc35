/*
 * Pairs a project template path with an ASP.NET language name.
 */
namespace Microsoft.VisualStudio.Silverlight
{
    internal class SupportedWebDataEntry
    {
        public string projectTemplatePath;
        public string aspnetLanguage;
    }
}
