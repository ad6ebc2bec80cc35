// Stand-in for the IDE's SDK: the EnvDTE and EnvDTE80 automation types that src/ uses.
// The IDE stand-in's base project implements these interfaces.
namespace EnvDTE
{
    [System.Runtime.InteropServices.Guid("37F69D62-B44D-5BBB-8491-170FAD4F6769")]
    public interface DTE
    {
        Solution Solution { get; }
        ObjectExtenders ObjectExtenders { get; }
    }

    public interface ObjectExtenders
    {
        int RegisterExtenderProvider(string ExtenderCATID, string ExtenderName, IExtenderProvider ExtenderProvider, string LocalizedName);
        void UnregisterExtenderProvider(int Cookie);
    }

    public interface IExtenderProvider
    {
        object GetExtender(string ExtenderCATID, string ExtenderName, object ExtendeeObject, IExtenderSite ExtenderSite, int Cookie);
        bool CanExtend(string ExtenderCATID, string ExtenderName, object ExtendeeObject);
    }

    public interface IExtenderSite
    {
        void NotifyDelete(int Cookie);
    }

    public interface Solution
    {
        SolutionBuild SolutionBuild { get; }
        Project AddFromTemplate(string FileName, string Destination, string ProjectName, bool Exclusive);
    }

    public interface SolutionBuild
    {
        object StartupProjects { get; set; }
        SolutionConfiguration ActiveConfiguration { get; }
        int LastBuildInfo { get; }
        void BuildProject(string SolutionConfiguration, string ProjectUniqueName, bool WaitForBuildToFinish);
    }

    public interface SolutionConfiguration
    {
        string Name { get; }
    }

    public interface Project
    {
        string Name { get; }
        string FullName { get; }
        string FileName { get; }
        string UniqueName { get; }
        ProjectItems ProjectItems { get; }
        Properties Properties { get; }
        /// <summary>The language-specific project object (a VSLangProj.VSProject for C#/VB projects).</summary>
        object Object { get; }
    }

    public interface ProjectItems
    {
        int Count { get; }
        ProjectItem Item(object index);
        ProjectItem AddFromFile(string FileName);
        ProjectItem AddFromFileCopy(string FilePath);
        ProjectItem AddFromDirectory(string Directory);
        ProjectItem AddFolder(string Name, string Kind);
    }

    public interface ProjectItem
    {
        string Name { get; set; }
        DTE DTE { get; }
        Project ContainingProject { get; }
        ProjectItems ProjectItems { get; }
        Properties Properties { get; }
        Document Document { get; }
        string get_FileNames(short index);
    }

    public interface Properties
    {
        Property Item(object index);
    }

    public interface Property
    {
        object Value { get; set; }
    }

    public interface Document
    {
        object Object(string ModelKind);
    }

    public interface TextDocument
    {
        bool ReplaceText(string FindText, string ReplaceText, int vsFindOptionsValue);
    }

    public enum vsFindOptions
    {
        vsFindOptionsRegularExpression = 8,
    }

    public interface CodeElement
    {
        vsCMElement Kind { get; }
    }

    public interface CodeType : CodeElement
    {
        bool get_IsDerivedFrom(string FullName);
    }

    public interface CodeClass : CodeType
    {
        vsCMAccess Access { get; }
    }

    public enum vsCMElement
    {
        vsCMElementClass = 1,
    }

    public enum vsCMAccess
    {
        vsCMAccessPublic = 1,
    }

    [System.Runtime.InteropServices.Guid("18B0B413-624C-5DEC-BCCB-5DEE8A17B3A1")]
    public interface IVsExtensibility
    {
        int IsInAutomationFunction();
    }
}

namespace EnvDTE80
{
    /// <summary>
    /// This stub declares no members, unlike the EnvDTE80 interface of the same name, which has
    /// CanExtend, GetExtender and GetExtenderNames. Code that holds an object only through this
    /// stub can call none of them.
    /// </summary>
    public interface IInternalExtenderProvider
    {
    }

    public interface IFilterProperties
    {
        vsFilterProperties IsPropertyHidden(string PropertyName);
    }

    public enum vsFilterProperties
    {
        vsFilterPropertiesNone = 0,
        vsFilterPropertiesAll = 1,
        vsFilterPropertiesSet = 2,
    }
}
