/*
 * Bit flags in which every member except None is a distinct power of two, so values combine with
 * bitwise OR and are tested by masking; the Flags attribute makes ToString list the set names.
 */
namespace Microsoft.VisualStudio.Silverlight
{
    using System;

    [Flags()]
    internal enum ExtInfo
    {
        /// <summary>
        /// None is zero, so masking with it always gives zero; check for an empty set by comparing
        /// the whole value to None.
        /// </summary>
        None = 0,
        SupportsPreview = 1,
        SupportsDesignerFile = 2,
        CanHaveCodeBehind = 4,
        SupportsDesigner = 8,
        SupportsComponentDesigner = 16,
        SupportsMarkup = 32,
        SupportsStartPage = 128,
        NeedToBeMarkedResource = 256,
        NeedToBeMarkedNone = 512,
        WithoutNumericalSuffix = 4096,
        NeedToBeMarkedContent = 8192,
        NeedsToBeMarkedDoNotCopy = 16384,
        ContentTypeData = 32768,
        SupportsAccessibility = 65536,
        NeedsXamlGenerator = 262144,
        SupportsExpressionBlend = 524288,
        SupportsAspXamlControl = 1048576,
        /// <summary>
        /// 0x00200000 is 2097152, the bit just above 1048576.
        /// </summary>
        SupportsAspMediaControl = 0x00200000,
    }
}
