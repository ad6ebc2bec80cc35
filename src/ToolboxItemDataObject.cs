/*
 * Wraps several OLE data objects as one MergedDataObject, and its constructor passes six clipboard
 * format names, for plain and Unicode text and URLs, to AddFilteredFormat.
 */
using Microsoft.VisualStudio.OLE.Interop;

namespace Microsoft.VisualStudio.Silverlight
{
    internal class ToolboxItemDataObject : MergedDataObject
    {
        public ToolboxItemDataObject(IDataObject[] innerData)
            : base(innerData)
        {
            this.AddFilteredFormat("Text");
            this.AddFilteredFormat("UnicodeText");
            this.AddFilteredFormat("MultiURL");
            this.AddFilteredFormat("UniformResourceLocator");
            this.AddFilteredFormat("UniformResourceLocatorW");
            this.AddFilteredFormat("UniformResourceLocator2W");
        }
    }
}
