namespace Microsoft.VisualStudio.Silverlight {
    using Microsoft.VisualStudio.OLE.Interop;
using System;

    /// <summary>
    /// COM enumerator over a FormatList. It reads the shared list directly, so later changes to
    /// that list show through. A clone shares the list and starts at the same position.
    /// </summary>
    internal class FormatEnumerator : IEnumFORMATETC {
        private readonly FormatList _formats;
        private uint _current;

        public FormatEnumerator(FormatList formats) {
            this._formats = formats;
            this._current = 0;
        }

        int IEnumFORMATETC.Next(uint celt, FORMATETC[] rgelt, uint[] pceltFetched) {
            uint i = 0;
            // Copies up to celt entries and fewer when the list runs out. rgelt must hold at least
            // celt items.
            while (_formats != null && _current < _formats.Count && i < celt) {
                rgelt[i] = _formats[(int)_current];
                _current++;
                i++;
            }

            if (pceltFetched != null) {
                pceltFetched[0] = i;
            }
            // S_FALSE only when nothing was fetched. A partial batch still returns S_OK.
            if (i == 0) {
                return VSConstants.S_FALSE;
            }
            return VSConstants.S_OK;
        }

        int IEnumFORMATETC.Skip(uint celt) {
            _current += celt;
            // The position advances even past the end. S_FALSE is returned once it reaches or
            // passes Count.
            if (_current >= _formats.Count) {
                return VSConstants.S_FALSE;
            }
            return VSConstants.S_OK;
        }

        int IEnumFORMATETC.Reset() {
            _current = 0;
            return VSConstants.S_OK;
        }

        void IEnumFORMATETC.Clone(out IEnumFORMATETC ppenum) {
            ppenum = new FormatEnumerator(this._formats) { _current = this._current };
        }
    }

    internal class FormatList : System.Collections.Generic.List<FORMATETC> {
    }
}
