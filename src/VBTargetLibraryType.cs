/*
 * Lists target library choices, numbered 0 to 2, with auto-detection first.
 */
namespace Microsoft.VisualStudio.Silverlight
{
    internal enum VBTargetLibraryType
    {
        TLB_AutoDetect,
        TLB_Desktop,
        TLB_Starlite
    }
}
