using System.IO;

namespace Microsoft.VisualStudio.Silverlight {
    /// <summary>
    /// Plain data holder. Fields are public and unchecked, so any of them may be null when not
    /// assigned.
    /// </summary>
    class InstalledSLProjectLangInfo {
        public string languageTemplateGuid;      // GUID for language template.
        public string defaultProjectTemplatePath;   // Path from vsdir to project template.
        public string languageDisplayString;   // Display string for language template.
        public string aspnetLanguage;          // Silverlight's equivalent of Project.CodeModel.Language.
    };
}
