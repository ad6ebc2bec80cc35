namespace Microsoft.VisualStudio.Silverlight {
    using System;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using Microsoft.VisualStudio.OLE.Interop;
    using IDataObject = Microsoft.VisualStudio.OLE.Interop.IDataObject;

    /// <summary>
    /// The drag data of project items: the base project's data object plus the items' file:///
    /// URLs. Every format of the base data is passed through, except the URL and text formats,
    /// which this object serves itself:
    /// - "UniformResourceLocatorW" / "UniformResourceLocator": the first URL (UTF-16 / ANSI),
    /// - "UniformResourceLocator2W": the first URL, then the first item's caption (UTF-16),
    /// - "MultiURL": every URL (UTF-16), ending with an empty string,
    /// - "UnicodeText" / "Text": every URL, one per line (UTF-16 / ANSI).
    /// Each string is zero-terminated, in global memory.
    /// </summary>
    internal class MultiURLDataObject : MergedDataObject {
        private readonly string[] _urls;
        private readonly string _firstUrl;
        private readonly string _firstCaption;

        private readonly int _cfUrlW;
        private readonly int _cfUrl;
        private readonly int _cfUrl2W;
        private readonly int _cfMultiUrl;
        private readonly int _cfUnicodeText;
        private readonly int _cfText;

        public MultiURLDataObject(IDataObject innerData, string[] urls, string firstUrl, string firstCaption)
            : base(innerData) {
            _urls = urls ?? new string[0];
            _firstUrl = firstUrl ?? (_urls.Length > 0 ? _urls[0] : string.Empty);
            _firstCaption = firstCaption ?? string.Empty;

            _cfUrlW = AddLocalFormat("UniformResourceLocatorW");
            _cfUrl = AddLocalFormat("UniformResourceLocator");
            _cfUrl2W = AddLocalFormat("UniformResourceLocator2W");
            _cfMultiUrl = AddLocalFormat("MultiURL");
            _cfUnicodeText = AddLocalFormat(DataFormats.UnicodeText);
            _cfText = AddLocalFormat(DataFormats.Text);
        }

        /// <summary>
        /// The text of a local format, with its terminators, and whether it is UTF-16; null for
        /// any other format.
        /// </summary>
        internal string GetLocalText(int cfFormat, out bool unicode) {
            unicode = true;
            if (cfFormat == _cfUrlW) {
                return _firstUrl + "\0";
            }
            if (cfFormat == _cfUrl2W) {
                return _firstUrl + "\0" + _firstCaption + "\0";
            }
            if (cfFormat == _cfMultiUrl) {
                StringBuilder all = new StringBuilder();
                foreach (string url in _urls) {
                    all.Append(url).Append('\0');
                }
                return all.Append('\0').ToString();
            }
            if (cfFormat == _cfUnicodeText) {
                return string.Join("\r\n", _urls) + "\0";
            }
            unicode = false;
            if (cfFormat == _cfUrl) {
                return _firstUrl + "\0";
            }
            if (cfFormat == _cfText) {
                return string.Join("\r\n", _urls) + "\0";
            }
            return null;
        }

        protected override bool GetLocalData(FORMATETC[] format, STGMEDIUM[] medium) {
            if (format == null || format.Length == 0 || medium == null || medium.Length == 0) {
                return false;
            }
            string text = GetLocalText(format[0].cfFormat, out bool unicode);
            if (text == null) {
                return false;
            }
            // Local formats are offered in global memory only.
            if ((format[0].tymed & (uint)TYMED.TYMED_HGLOBAL) == 0) {
                throw new COMException(null, VSConstants.E_FAIL);
            }
            medium[0].tymed = (uint)TYMED.TYMED_HGLOBAL;
            medium[0].unionmember = unicode ? Marshal.StringToHGlobalUni(text) : Marshal.StringToHGlobalAnsi(text);
            medium[0].pUnkForRelease = null;
            return true;
        }
    }
}
