using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Silverlight
{
    /// <summary>
    /// An output group of the base project as the flavor gives it out. Everything is the base
    /// group's, except that the "Built" group of an SL application that builds a XAP package also
    /// lists that package (OutputDirectory\XapFilename), which is what the application's build
    /// really delivers.
    /// </summary>
    internal class VsOutputGroupWrapper : IVsOutputGroup
    {
        private readonly IVsOutputGroup _baseGroup;
        private readonly SLProject _project;

        public VsOutputGroupWrapper(IVsOutputGroup baseGroup, SLProject project)
        {
            _baseGroup = baseGroup;
            _project = project;
        }

        public int get_CanonicalName(out string pbstrCanonicalName)
        {
            return _baseGroup.get_CanonicalName(out pbstrCanonicalName);
        }

        public int get_DisplayName(out string pbstrDisplayName)
        {
            return _baseGroup.get_DisplayName(out pbstrDisplayName);
        }

        public int get_Description(out string pbstrDescription)
        {
            return _baseGroup.get_Description(out pbstrDescription);
        }

        public int get_KeyOutput(out string pbstrCanonicalName)
        {
            return _baseGroup.get_KeyOutput(out pbstrCanonicalName);
        }

        /// <summary>
        /// With celt 0 (or no array) only the count is returned in pcActual[0]; otherwise up to
        /// celt outputs are copied into rgpcfg and pcActual[0] says how many.
        /// </summary>
        public int get_Outputs(uint celt, IVsOutput2[] rgpcfg, uint[] pcActual)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            List<IVsOutput2> outputs = new List<IVsOutput2>();
            uint[] count = new uint[1];
            int hr = _baseGroup.get_Outputs(0, null, count);
            if (NativeMethods.Failed(hr))
            {
                return hr;
            }
            if (count[0] > 0)
            {
                IVsOutput2[] baseOutputs = new IVsOutput2[count[0]];
                hr = _baseGroup.get_Outputs(count[0], baseOutputs, count);
                if (NativeMethods.Failed(hr))
                {
                    return hr;
                }
                for (uint i = 0; i < count[0]; i++)
                {
                    outputs.Add(baseOutputs[i]);
                }
            }

            string xapPath = GetXapPath();
            if (xapPath != null && !outputs.Exists(output => IsOutputOf(output, xapPath)))
            {
                outputs.Add(new FileOutput(xapPath));
            }

            uint fetched = (uint)outputs.Count;
            if (celt != 0 && rgpcfg != null)
            {
                fetched = Math.Min(Math.Min(celt, (uint)rgpcfg.Length), (uint)outputs.Count);
                for (int i = 0; i < fetched; i++)
                {
                    rgpcfg[i] = outputs[i];
                }
            }
            if (pcActual != null && pcActual.Length > 0)
            {
                pcActual[0] = fetched;
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The XAP package the group gains, or null: only the "Built" group of an SL application
        /// that builds a XAP gains it.
        /// </summary>
        private string GetXapPath()
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            if (NativeMethods.Failed(_baseGroup.get_CanonicalName(out string canonicalName)) ||
                string.Compare(canonicalName, "Built", StringComparison.OrdinalIgnoreCase) != 0 ||
                !_project.IsSilverlightApplication || !_project.XapOutputs || string.IsNullOrEmpty(_project.XapFilename))
            {
                return null;
            }
            return Path.Combine(_project.OutputDirectory, _project.XapFilename);
        }

        private static bool IsOutputOf(IVsOutput2 output, string path)
        {
            return output != null &&
                   NativeMethods.Succeeded(output.get_CanonicalName(out string name)) &&
                   string.Compare(name, path, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// A file the build writes to the output folder.
        /// </summary>
        private sealed class FileOutput : IVsOutput2
        {
            private readonly string _path;

            public FileOutput(string path)
            {
                _path = path;
            }

            public int get_CanonicalName(out string pbstrCanonicalName)
            {
                pbstrCanonicalName = _path;
                return VSConstants.S_OK;
            }

            public int get_DisplayName(out string pbstrDisplayName)
            {
                pbstrDisplayName = Path.GetFileName(_path);
                return VSConstants.S_OK;
            }

            public int get_DeploySourceURL(out string pbstrDeploySourceURL)
            {
                pbstrDeploySourceURL = "file:///" + _path.Replace('\\', '/');
                return VSConstants.S_OK;
            }

            /// <summary>
            /// The path relative to the output folder: just the file name.
            /// </summary>
            public int get_RootRelativeURL(out string pbstrRelativePath)
            {
                pbstrRelativePath = Path.GetFileName(_path);
                return VSConstants.S_OK;
            }
        }
    }
}
