/*
 * Names a single native resource id, the product icon, as an enum constant.
 */
namespace Microsoft.VisualStudio.Silverlight
{
    internal enum NativeResourceIDs
    {
        IDI_ProductIcon = 0x232e
    }
}
