using System;
using System.Runtime.Versioning;

namespace Microsoft.VisualStudio.Silverlight
{
    /// <summary>
    /// One installed SL framework (SDK reference assemblies of one version), as the target version
    /// combo boxes list it.
    /// </summary>
    internal class SilverlightFrameworkInfo
    {
        /// <summary>
        /// The framework identifier that project files carry in TargetFrameworkIdentifier.
        /// </summary>
        public const string Identifier = "Silverlight";

        public SilverlightFrameworkInfo(Version version, bool supportedByVs)
        {
            Version = version;
            SupportedByVs = supportedByVs;
        }

        /// <summary>
        /// Two-part version, e.g. 5.0.
        /// </summary>
        public Version Version { get; }

        /// <summary>
        /// True when the IDE has the tools for this version installed (see
        /// SLPackage.VSSupportsSLVersionAsync).
        /// </summary>
        public bool SupportedByVs { get; }

        /// <summary>
        /// The target framework moniker, e.g. "Silverlight,Version=v5.0".
        /// </summary>
        public string Moniker
        {
            get { return new FrameworkName(Identifier, Version).FullName; }
        }

        /// <summary>
        /// The text a combo box shows, e.g. "Silverlight 5.0".
        /// </summary>
        public override string ToString()
        {
            return Identifier + " " + SLUtil.TargetFrameworkVersionToString(Version, false);
        }
    }
}
