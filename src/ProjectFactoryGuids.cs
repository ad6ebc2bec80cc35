/*
 * Holds project-type GUIDs as braced strings, so they can serve as compile-time constants in
 * attributes and switch cases.
 */
namespace Microsoft.VisualStudio.Silverlight
{
    internal static class ProjectFactoryGuids
    {
        public const string CSharp = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
        public const string VBasic = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";

        public const string JSharp = "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}";
    }
}
