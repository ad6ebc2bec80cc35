/*
 * Flags that choose the URL form; the zero-valued member is the default and means no flag is set.
 */
namespace Microsoft.VisualStudio.Silverlight
{
    using System;

    [Flags]
    internal enum ProjectItemSelectorFlags
    {
        PISF_ReturnAppRelativeUrls = 0,
        PSIF_ReturnDocRelativeUrls = 1
    }
}
