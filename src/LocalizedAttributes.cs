/*
 * Two attributes override the display name and the description of the item they mark. Each looks
 * up a prefixed resource key with SR.GetString on every read and falls back to the raw name when
 * the lookup returns null.
 */
using System;
using System.ComponentModel;
using System.Resources;

namespace Microsoft.VisualStudio.Silverlight {
    /// <summary>
    /// Like DisplayName, but shows the localized string, instead of the English string.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    internal sealed class LocDisplayNameAttribute : DisplayNameAttribute {
        private readonly string _displayName;

        public override string DisplayName {
          get {
            // For example, the name Foo looks up Project_PropName_Foo. Nothing is cached, so every
            // read repeats the lookup.
            string rv = SR.GetString("Project_PropName_" + _displayName);
            if (null == rv) {
              rv = _displayName;
            }
            return rv;
          }
        }

        public LocDisplayNameAttribute(string name) {
          _displayName = name;
        }
    }

    /// <summary>
    /// Like Description, but shows the localized string, instead of the English string.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    internal sealed class LocDescriptionAttribute : DescriptionAttribute {
        private readonly string _descName;

        public override string Description {
          get {
            // Uses the same scheme as the display name, with the Project_PropDesc_ prefix.
            string rv = SR.GetString("Project_PropDesc_" + _descName);
            if (null == rv) {
              rv = _descName;
            }
            return rv;
          }
        }

        public LocDescriptionAttribute(string name) {
          _descName = name;
        }
    }
}
