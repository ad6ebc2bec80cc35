// The IDE stand-in's own part: the solution (IVsSolution and its automation object, EnvDTE's DTE/Solution/
// SolutionBuild) over the projects that the IDE opened, and the automation extenders that packages register.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace IdeStandIn
{
    public partial class Solution : IVsSolution, DTE, EnvDTE.Solution, SolutionBuild, SolutionConfiguration, ObjectExtenders
    {
        readonly Ide _ide;
        readonly List<KeyValuePair<IVsHierarchy, BaseProject>> _projects = new List<KeyValuePair<IVsHierarchy, BaseProject>>();
        readonly Sinks<IVsSolutionEvents> _sinks = new Sinks<IVsSolutionEvents>();
        readonly Dictionary<int, Tuple<string, string, IExtenderProvider>> _extenders = new Dictionary<int, Tuple<string, string, IExtenderProvider>>();
        int _nextExtenderCookie = 1;

        public Solution(Ide ide)
        {
            _ide = ide;
        }

        public IEnumerable<IVsHierarchy> Projects { get { return _projects.Select(p => p.Key); } }

        /// <summary>The folder of the solution: that of its first project.</summary>
        public string Directory
        {
            get { return _projects.Count == 0 ? Environment.CurrentDirectory : Path.GetDirectoryName(_projects[0].Value.FullPath); }
        }

        public void Add(IVsHierarchy project, BaseProject baseProject)
        {
            _projects.Add(new KeyValuePair<IVsHierarchy, BaseProject>(project, baseProject));
            foreach (var sink in _sinks.Listeners)
                sink.OnAfterOpenProject(project, 1);
        }

        /// <summary>Closes every project, as the IDE does when the solution closes.</summary>
        public void CloseAll()
        {
            foreach (var project in _projects.ToList())
                project.Key.Close();
            _projects.Clear();
        }

        public BaseProject BaseOf(IVsHierarchy project)
        {
            return _projects.FirstOrDefault(p => ReferenceEquals(p.Key, project) || ReferenceEquals(p.Value, project)).Value;
        }

        /// <summary>A project's unique name: its file's path relative to the solution's folder.</summary>
        public string UniqueNameOf(BaseProject project)
        {
            string dir = Directory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return project.FullPath.StartsWith(dir, StringComparison.OrdinalIgnoreCase) ? project.FullPath.Substring(dir.Length) : project.FullPath;
        }

        public IVsHierarchy FindByUniqueName(string uniqueName)
        {
            return _projects.FirstOrDefault(p => string.Equals(UniqueNameOf(p.Value), uniqueName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(p.Value.FullPath, uniqueName, StringComparison.OrdinalIgnoreCase)).Key;
        }

        #region IVsSolution

        public int GetProjectEnum(uint grfEnumFlags, ref Guid rguidEnumOnlyThisType, out IEnumHierarchies ppenum)
        {
            var projects = new List<IVsHierarchy>();
            // Every open project is loaded; there are no unloaded ones.
            if ((grfEnumFlags & (uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION) != 0)
            {
                Guid type = rguidEnumOnlyThisType;
                projects.AddRange(_projects.Where(p => type == Guid.Empty || p.Value.ProjectType == type).Select(p => p.Key));
            }
            ppenum = new HierarchyEnum(projects);
            return VSConstants.S_OK;
        }

        public int GetProjectOfUniqueName(string pszUniqueName, out IVsHierarchy ppHierarchy)
        {
            ppHierarchy = FindByUniqueName(pszUniqueName);
            return ppHierarchy == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
        }

        public int GetUniqueNameOfProject(IVsHierarchy pHierarchy, out string pbstrUniqueName)
        {
            var project = BaseOf(pHierarchy);
            pbstrUniqueName = project == null ? null : UniqueNameOf(project);
            return project == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
        }

        /// <summary>A project reference names the project's GUID first, then its unique name: "{guid}|name".</summary>
        public int GetProjectOfProjref(string pszProjref, out IVsHierarchy ppHierarchy, out string pbstrUpdatedProjref, uint[] rgReason)
        {
            pbstrUpdatedProjref = pszProjref;
            string[] parts = (pszProjref ?? "").Split('|');
            Guid guid;
            Guid.TryParse(parts[0], out guid);
            ppHierarchy = _projects.FirstOrDefault(p => p.Value.ProjectGuid == guid).Key
                ?? (parts.Length > 1 ? FindByUniqueName(parts[1]) : null);
            return ppHierarchy == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        /// <summary>Saves the project's file (and its flavors' data).</summary>
        public int SaveSolutionElement(uint grfSaveOpts, IVsHierarchy pHier, uint docCookie)
        {
            foreach (var project in pHier == null ? _projects.Select(p => p.Value) : new[] { BaseOf(pHier) })
                project?.Save();
            return VSConstants.S_OK;
        }

        public int GetSolutionInfo(out string pbstrSolutionDirectory, out string pbstrSolutionFile, out string pbstrUserOptsFile)
        {
            pbstrSolutionDirectory = Directory + Path.DirectorySeparatorChar;
            pbstrSolutionFile = null;
            pbstrUserOptsFile = null;
            return VSConstants.S_OK;
        }

        /// <summary>The base name with the first number that no folder in the location already has.</summary>
        public int GenerateNextDefaultProjectName(string pszBaseName, string pszLocation, out string pbstrProjectName)
        {
            int n = 1;
            while (System.IO.Directory.Exists(Path.Combine(pszLocation ?? Directory, pszBaseName + n)))
                n++;
            pbstrProjectName = pszBaseName + n;
            return VSConstants.S_OK;
        }

        public int AdviseSolutionEvents(IVsSolutionEvents pSink, out uint pdwCookie)
        {
            return _sinks.Advise(pSink, out pdwCookie);
        }

        public int UnadviseSolutionEvents(uint dwCookie)
        {
            return _sinks.Unadvise(dwCookie);
        }

        class HierarchyEnum : ListEnum<IVsHierarchy>, IEnumHierarchies
        {
            public HierarchyEnum(List<IVsHierarchy> items) : base(items) { }
        }

        #endregion

        #region automation

        EnvDTE.Solution DTE.Solution { get { return this; } }

        ObjectExtenders DTE.ObjectExtenders { get { return this; } }

        SolutionBuild EnvDTE.Solution.SolutionBuild { get { return this; } }

        /// <summary>The unique names of the startup projects.</summary>
        public object StartupProjects { get; set; }

        public SolutionConfiguration ActiveConfiguration { get { return this; } }

        /// <summary>The active solution configuration's name.</summary>
        public string Name { get; set; } = "Debug";

        /// <summary>The number of projects that failed in the last build.</summary>
        public int LastBuildInfo { get; set; }

        public int RegisterExtenderProvider(string ExtenderCATID, string ExtenderName, IExtenderProvider ExtenderProvider, string LocalizedName)
        {
            _extenders[_nextExtenderCookie] = Tuple.Create(ExtenderCATID, ExtenderName, ExtenderProvider);
            return _nextExtenderCookie++;
        }

        /// <summary>The stand-in runs no compiler: it tells the project's listeners and prints what it was asked.</summary>
        public void BuildProject(string SolutionConfiguration, string ProjectUniqueName, bool WaitForBuildToFinish)
        {
            _ide.Print("build {0} ({1})", ProjectUniqueName, SolutionConfiguration);
            var buildManager = (SolutionBuildManager)_ide.GetService(typeof(IVsSolutionBuildManager));
            LastBuildInfo = buildManager.Build(FindByUniqueName(ProjectUniqueName)) ? 0 : 1;
        }

        /// <summary>Creates and opens a project from a template (Templates.NewProject); like the IDE's, it hands back no project.</summary>
        public Project AddFromTemplate(string FileName, string Destination, string ProjectName, bool Exclusive)
        {
            Templates.NewProject(_ide, FileName, Destination, ProjectName, Exclusive);
            return null;
        }

        public void UnregisterExtenderProvider(int Cookie)
        {
            _extenders.Remove(Cookie);
        }

        /// <summary>The extenders that the registered providers give an object of the category, as the IDE merges them into its properties.</summary>
        public IEnumerable<object> GetExtenders(string catid, object extendee)
        {
            foreach (var entry in _extenders.ToList())
            {
                var e = entry.Value;
                if (string.Equals(e.Item1, catid, StringComparison.OrdinalIgnoreCase) && e.Item3.CanExtend(catid, e.Item2, extendee))
                {
                    object extender = e.Item3.GetExtender(catid, e.Item2, extendee, null, entry.Key);
                    if (extender != null)
                        yield return extender;
                }
            }
        }

        #endregion
    }
}
