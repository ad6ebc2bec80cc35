// The IDE stand-in's own part: the IDE's web application project, which hosts SL applications. A base project (its
// ProjectTypeGuids name the web application type) that is also the consumer of SL applications: linking one records
// it in the project file (SilverlightApplicationList: "{project guid}|project path|XAP folder|config folders"
// entries, and SilverlightDebugging), and the links are read back as the application outputs that it hosts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Web.Silverlight;

namespace IdeStandIn
{
    public class WebProject : BaseProject, IVsSilverlightProjectConsumer, IVsSilverlightProjectConsumer2
    {
        /// <summary>The project type of web application projects.</summary>
        public static readonly Guid WebApplicationType = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");

        public WebProject(string projectFile, IServiceProvider site) : base(projectFile, site)
        {
        }

        /// <summary>True when the project file is a web application project.</summary>
        public static bool IsWebProject(string projectFile)
        {
            string types = new MSBuildFile(projectFile).GetProperty("ProjectTypeGuids", null, false) ?? "";
            return types.Split(';').Any(t => { Guid g; return Guid.TryParse(t, out g) && g == WebApplicationType; });
        }

        /// <summary>The linked applications' entries.</summary>
        public IList<string> Links
        {
            get { return (File.GetProperty("SilverlightApplicationList", null, false) ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries); }
        }

        /// <summary>Records the link to the application (once; linking again replaces its entry).</summary>
        public int LinkToSilverlightProject(string strDestinationFolder, bool enableSilverlightDebugging, bool useCfgSpecificFolders, IVsSilverlightProject pSilverlightProject)
        {
            var application = Ide.Current.Solution.BaseOf(pSilverlightProject as IVsHierarchy);
            if (application == null)
                return VSConstants.E_INVALIDARG;
            string guid = application.ProjectGuid.ToString("B").ToUpperInvariant();
            string relative = new Uri(FullPath).MakeRelativeUri(new Uri(application.FullPath)).OriginalString.Replace('/', '\\');
            var links = Links.Where(l => !l.StartsWith(guid, StringComparison.OrdinalIgnoreCase)).ToList();
            links.Add(string.Join("|", guid, Uri.UnescapeDataString(relative), strDestinationFolder, useCfgSpecificFolders ? "True" : "False"));
            File.SetProperty("SilverlightApplicationList", null, false, string.Join(";", links));
            File.SetProperty("SilverlightDebugging", null, false, enableSilverlightDebugging ? "True" : "False");
            MarkDirty();
            Ide.Current.Print("web project {0} links {1} into {2}", Name, application.Name, strDestinationFolder);
            return VSConstants.S_OK;
        }

        public int CountOfSilverlightOutputs(out uint pcOutputs)
        {
            pcOutputs = (uint)Links.Count;
            return VSConstants.S_OK;
        }

        /// <summary>The XAP's URL below the web project (folder/XapFilename of the linked project file) and the link's project reference.</summary>
        public int GetSilverlightOutputInfo(uint index, out string pbstrSilverlightOutputUrl, out bool pfLaunchPickedOnce, out string pbstrGuidProjRef)
        {
            pbstrSilverlightOutputUrl = pbstrGuidProjRef = null;
            pfLaunchPickedOnce = false;
            if (index >= Links.Count)
                return VSConstants.E_INVALIDARG;
            string[] parts = Links[(int)index].Split('|');
            string applicationFile = ToFullPath(parts[1]);
            string xap = System.IO.File.Exists(applicationFile) ? new MSBuildFile(applicationFile).GetProperty("XapFilename", null, false) : null;
            pbstrSilverlightOutputUrl = parts[2].Trim('\\', '/').Replace('\\', '/') + "/" + (xap ?? Path.GetFileNameWithoutExtension(applicationFile) + ".xap");
            pbstrGuidProjRef = parts[0] + "|" + parts[1];
            return VSConstants.S_OK;
        }
    }
}
