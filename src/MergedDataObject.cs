namespace Microsoft.VisualStudio.Silverlight {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Shell;
    using IDataObject = Microsoft.VisualStudio.OLE.Interop.IDataObject;

    /// <summary>
    /// A read-only data object that delegates to one or more other data objects
    /// </summary>
    /// <remarks>
    /// When multiple data objects are provided they are searched in the order
    /// that they are specified for each format.  
    /// </remarks>
    internal class MergedDataObject : IDataObject {
        readonly IDataObject[] _innerData;
        private FormatList _formats;
        private List<int> _filteredFormatIds;
        private List<int> _localFormatIds;

        /// <summary>
        /// Creates a wrapper data object null handling
        /// </summary>
        /// <param name="innerData">the objects to wrap</param>
        public MergedDataObject(IDataObject[] innerData) {
            // The array is kept as given and not copied, and the members that loop over it assume
            // it is not null.
            _innerData = innerData;
        }

        /// <summary>
        /// Creates a wrapper data object null handling
        /// </summary>
        /// <param name="innerData">the object to wrap</param>
        public MergedDataObject(IDataObject innerData) {
            _innerData = new IDataObject[] { innerData };
        }

        /// <summary>
        /// Adds a currently unsupported data object format.
        /// </summary>
        /// <param name="format">format to be supported</param>
        /// <returns>the numerical identifier for the format</returns>
        /// <remarks>
        /// Filtered formats are not obtained from the inner objects
        /// </remarks>
        protected int AddFilteredFormat(string format) {
            // The same name always maps to the same id, and the id is what arrives as cfFormat in
            // requests. Adding a name twice stores the id twice, which the lookups tolerate.
            int formatId = DataFormats.GetFormat(format).Id;
            if (_filteredFormatIds == null) {
                _filteredFormatIds = new List<int>();
            }
            _filteredFormatIds.Add(formatId);
            // Kept sorted because IsFilteredFormat looks ids up with BinarySearch, which needs an
            // ordered list.
            _filteredFormatIds.Sort();
            // Dropping the cached list makes the next enumeration rebuild it so the new filter
            // applies; formats added after an enumerator was handed out still show up in that
            // enumerator.
            _formats = null;
            return formatId;
        }

        /// <summary>
        /// Adds a new data format handled by a derived class.
        /// </summary>
        /// <param name="format">format to be supported</param>
        /// <returns>the numerical identifier for the format</returns>
        /// <remarks>
        /// Local format are obtained from <see cref="GetLocalData"/>
        /// </remarks>
        protected int AddLocalFormat(string format) {
            int formatId = DataFormats.GetFormat(format).Id;
            if (_localFormatIds == null) {
                _localFormatIds = new List<int>();
            }
            _localFormatIds.Add(formatId);
            // Kept sorted for the BinarySearch in IsLocalFormat; the list is also walked in this
            // order when local formats are appended to the enumeration.
            _localFormatIds.Sort();
            _formats = null;
            return formatId;
        }

        /// <summary>
        /// Attempts to read local data
        /// </summary>
        /// <param name="format">structure describing requested data</param>
        /// <param name="medium">returned data if succeeded</param>
        /// <returns>false if the data is not handled directly</returns>
        /// <remarks>
        /// Called by the wrapper for all local data requests
        /// </remarks>
        protected virtual bool GetLocalData(FORMATETC[]format, STGMEDIUM[]medium) {
            // By default no local data is served, so every request goes to the inner objects.
            return false;
        }

        /// <summary>
        /// Determines if the given format is handled directly by the wrapper
        /// </summary>
        private bool IsLocalFormat(FORMATETC[] format) {
            //if the format is contained in the local data
            if (_localFormatIds != null && format != null && format.Length > 0 &&
                _localFormatIds.BinarySearch(format[0].cfFormat) >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if the given format is filtered from inner object sources
        /// </summary>
        private bool IsFilteredFormat(FORMATETC[] format) {
            //if the format is contained in the filtered data
            if (_filteredFormatIds != null && format != null && format.Length > 0 &&
                _filteredFormatIds.BinarySearch(format[0].cfFormat) >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a combined list from all the wrapped data objects
        /// </summary>
        private FormatList GetFormats() {
            // The cached list is built from COM calls on the inner objects, which must run on the
            // UI thread.
            ThreadHelper.ThrowIfNotOnUIThread("GetFormats");
            // if the format list has not been determined yet
            if (_formats == null) {
                // create the list
                _formats = new FormatList();

                //get the formats from the inner objects
                foreach (var data in _innerData) {
                    IEnumFORMATETC enumerator;
                    // get the enumerator,
                    data.EnumFormatEtc((uint)DATADIR.DATADIR_GET, out enumerator);

                    // if successful, add the formats
                    if (enumerator != null) {
                        enumerator.Reset();
                        // get the next format
                        var formats = new FORMATETC[1];
                        uint[] fetched = new uint[1];
                        // A source can return a success code with zero items at the end, so
                        // fetched must be 1 as well; fetched is reset each pass so a call that
                        // leaves it untouched does not repeat the last format.
                        while (NativeMethods.Succeeded(enumerator.Next(1, formats, fetched)) && fetched[0] == 1) {
                            // if not filtered, and not contained in direct list of formats
                            if (!IsFilteredFormat(formats) &&
                                !IsLocalFormat(formats)) {
                                // add the format
                                _formats.Add(formats[0]);
                            }
                            // A fresh array each pass keeps the struct already added to the list
                            // apart from the one the next call fills in.
                            formats = new FORMATETC[1];
                            fetched[0] = 0;
                        }
                    }
                }
                // get the directly contained formats
                if (_localFormatIds != null) {
                    foreach (int format in _localFormatIds) {
                        FORMATETC etc = new FORMATETC();
                        // The id from DataFormats fits the 16 bit clipboard format range, so the
                        // cast keeps its value.
                        etc.cfFormat = (ushort)format;
                        // Local formats are advertised as global memory only, so GetLocalData
                        // should return that medium.
                        etc.tymed = (uint)TYMED.TYMED_HGLOBAL;
                        // MSDN: used for pastes only
                        etc.dwAspect = (uint)DVASPECT.DVASPECT_CONTENT;
                        // MSDN: used for additional info, mostly unused. E.g. printing
                        etc.ptd = IntPtr.Zero;
                        // -1 asks for all of the data rather than one part of it.
                        etc.lindex = -1;

                        _formats.Add(etc);
                    }
                }
            }
            return _formats;
        }

        #region IDataObject Members

        /// <summary>
        /// Change notifications are not supported; pdwConnection must still be set because it is an
        /// out parameter.
        /// </summary>
        int IDataObject.DAdvise(FORMATETC[] pFormatetc, uint advf,
                                                        IAdviseSink pAdvSink, out uint pdwConnection) {
            pdwConnection = 0;
            return VSConstants.E_NOTIMPL;
        }

        void IDataObject.DUnadvise(uint connection) {
            // This member returns void in the interop signature, so the failure is raised as a
            // COMException that carries E_NOTIMPL.
            throw new COMException(null, VSConstants.E_NOTIMPL);
        }

        int IDataObject.EnumDAdvise(out IEnumSTATDATA enumAdvise) {
            enumAdvise = null;
            return VSConstants.E_NOTIMPL;
        }

        int IDataObject.EnumFormatEtc(uint direction, out IEnumFORMATETC enumFormat) {
            ThreadHelper.ThrowIfNotOnUIThread("EnumFormatEtc");
            enumFormat = null;

            // if direction is get
            if (direction == (uint)DATADIR.DATADIR_GET) {
                enumFormat = new FormatEnumerator(GetFormats());
                if (enumFormat != null) {
                    return VSConstants.S_OK;
                }
            }
            return VSConstants.E_FAIL;
        }

        int IDataObject.GetCanonicalFormatEtc(FORMATETC[] formatIn, FORMATETC[] formatOut) {
            ThreadHelper.ThrowIfNotOnUIThread("GetCanonicalFormatEtc");
            // Same rule as QueryGetData: the first S_OK wins, otherwise the first failure code is
            // returned, and with no inner objects the result is S_OK.
            int result = VSConstants.S_OK;
            foreach (IDataObject data in _innerData) {
                try {
                    int ret = data.GetCanonicalFormatEtc(formatIn, formatOut);
                    // if the call succeeded
                    if (ret == VSConstants.S_OK) {
                        // return the result immediately
                        return ret;
                    } else if (result == VSConstants.S_OK) {
                        // if there is no result, record the failure
                        result = ret;
                    }
                } catch (Exception e) {

                    if (result == VSConstants.S_OK) {
                        // if there is no result, record the failure
                        result = (e as COMException)?.ErrorCode ?? VSConstants.E_FAIL;
                    }
                }
            }
            return result;
        }

        void IDataObject.GetData(FORMATETC[] format, STGMEDIUM[] medium) {
            ThreadHelper.ThrowIfNotOnUIThread("GetData");
            // if not local data fetch from inner sources
            if (!GetLocalData(format, medium)) {
                // if format is filtered
                if (IsFilteredFormat(format)) {
                    // throw exception
                    throw new COMException(null, VSConstants.E_FAIL);
                }

                Exception lastException = null;
                // Inner objects are tried in the order given; the first that does not throw wins,
                // and only the first failure is rethrown. With no inner objects the call returns
                // without filling medium.
                foreach (IDataObject data in _innerData) {
                    try {
                        data.GetData(format, medium);

                        // return success
                        return;
                    } catch (Exception ex) {
                        if (lastException == null) {
                            lastException = ex;
                        }
                    }
                }

                if (lastException != null) {
                    throw lastException;
                }
                
            }
        }

        void IDataObject.GetDataHere(FORMATETC[] format, STGMEDIUM[] medium) {
            ThreadHelper.ThrowIfNotOnUIThread("GetDataHere");
            // if not local data fetch from inner objects
            if (!GetLocalData(format, medium)) {
                // if the format is filtered
                if (IsFilteredFormat(format)) {
                    // throw exception
                    throw new COMException(null, VSConstants.E_FAIL);
                }

                Exception lastException = null;
                foreach (IDataObject data in _innerData) {
                    try {
                        data.GetDataHere(format, medium);
                        return;
                    } catch (Exception ex) {
                        if (lastException == null) {
                            lastException = ex;
                        }
                    }
                }

                if (lastException != null) {
                    throw lastException;
                }
            }
        }

        /// <summary>
        /// Local formats answer S_OK without asking GetLocalData, so a subclass must actually serve
        /// each format it adds.
        /// </summary>
        int IDataObject.QueryGetData(FORMATETC[] format) {
            ThreadHelper.ThrowIfNotOnUIThread("QueryGetData");
            // if local data, return success
            if (IsLocalFormat(format)) {
                return VSConstants.S_OK;
            }

            // if filtered, return failure
            if (IsFilteredFormat(format)) {
                return VSConstants.E_FAIL;
            }

            // The result stays S_OK until a failure is seen, so an empty inner list also reports
            // S_OK. Otherwise the first failing code is kept unless a later source succeeds.
            int result = VSConstants.S_OK;
            // query inner objects
            foreach (IDataObject data in _innerData) {
                try {
                    int ret = data.QueryGetData(format);
                    // if the call succeeded
                    if (ret == VSConstants.S_OK) {
                        // return the result immediately
                        return ret;
                    } else if (result == VSConstants.S_OK) {
                        // if there is no result, record the failure
                        result = ret;
                    }
                } catch (Exception e) {
                    if (result == VSConstants.S_OK) {
                        // if there is no result, record the failure
                        result = (e as COMException)?.ErrorCode ?? VSConstants.E_FAIL;
                    }
                }
            }
            return result;
        }

        void IDataObject.SetData(FORMATETC[] format, STGMEDIUM[] medium,
                                                     int release) {
            ThreadHelper.ThrowIfNotOnUIThread("SetData");
            Exception lastException = null;

            // Writes go to the first inner object that accepts them and never to the others, so
            // the merged sources are not kept in step.
            foreach (IDataObject data in _innerData) {
                try {
                    data.SetData(format, medium, release);
                    return;
                } catch (Exception ex) {
                    if (lastException == null) {
                        lastException = ex;
                    }
                }
            }

            if (lastException != null) {
                throw lastException;
            }
        }
        #endregion
    }
}
