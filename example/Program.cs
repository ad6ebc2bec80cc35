// The start: boots the IDE stand-in, installs and loads the package as the IDE would, and runs one user
// action given on the command line through the real classes. Each verb does the IDE's part only.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IdeStandIn;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Silverlight;
using Microsoft.VisualStudio.Web.Silverlight;

static class Program
{
    /// <summary>
    /// Returns 2 when arguments are missing or the verb is unknown. Otherwise it returns the verb's
    /// own result: 0 on success, 1 when the action failed or was cancelled.
    /// </summary>
    static int Main(string[] args)
    {
        // At least a verb and a project path (or, for new-project, a name) are needed. Further
        // arguments go to the verb in rest.
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: Example open|set|upgrade|page PROJECT [PROPERTY VALUE | debug|silverlight|signing] | new-project NAME FOLDER [CSharp|VisualBasic] | new-item PROJECT customcontrol|xaml|script NAME | link WEBPROJECT [APPLICATION...] | add PROJECT FILE | rename PROJECT ITEM NEWNAME | command PROJECT ITEM COMMAND | filter PROJECT TEMPLATE | debug PROJECT [--no-debug] | build PROJECT");
            return 2;
        }
        var ide = new Ide();
        // Installs into a fixed folder under the temp path. The second argument is false only when
        // IDESTANDIN_NO_RUNTIME is exactly "1".
        RuntimeInstall.Register(Path.Combine(Path.GetTempPath(), "ide-stand-in-install"), Environment.GetEnvironmentVariable("IDESTANDIN_NO_RUNTIME") != "1");
        // The package must be registered before LoadPackage can load it.
        ide.RegisterPackage(typeof(SLPackage));
        ide.LoadPackage(typeof(SLPackage));
        try
        {
            return Run(ide, args[0], args[1], args.Skip(2).ToArray());
        }
        finally
        {
            // Runs even when a verb throws, for example on a missing argument in rest, so the IDE
            // is always closed.
            ide.Close();
        }
    }

    static int Run(Ide ide, string verb, string project, string[] rest)
    {
        switch (verb)
        {
            case "open":
                var opened = ide.OpenProject(project);
                if (opened == null)
                    return 1;
                // Prints every property of the project's extender as "Name = value", reading each
                // value through the descriptor.
                foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(ide.ProjectExtender(opened)))
                    Console.WriteLine("{0} = {1}", property.Name, property.GetValue(ide.ProjectExtender(opened)));
                return 0;
            case "set":
                var hierarchy = ide.OpenProject(project);
                var extender = ide.ProjectExtender(hierarchy);
                // rest[0] must name a property of the extender. The name is looked up exactly as
                // given.
                var setting = TypeDescriptor.GetProperties(extender)[rest[0]];
                // The text goes through the property's own converter with the invariant culture.
                // For a Boolean property, "true" becomes true.
                setting.SetValue(extender, setting.Converter.ConvertFromInvariantString(rest[1]));
                // Saving writes the changed value to the project file, and the line after reads
                // the value back through the extender.
                ide.Solution.SaveSolutionElement(0, hierarchy, 0);
                Console.WriteLine("{0} = {1}", rest[0], setting.GetValue(extender));
                return 0;
            case "upgrade":
                return ide.UpgradeProject(project) ? 0 : 1;
            case "debug":
                ide.OpenProject(project);
                // "--no-debug" may appear anywhere after the project path.
                return ide.StartDebugging(rest.Contains("--no-debug")) ? 0 : 1;
            case "build":
                var built = ide.OpenProject(project);
                ide.Solution.BuildProject(ide.Solution.Name, ide.Solution.UniqueNameOf(ide.Solution.BaseOf(built)), true);
                // The exit code is 0 only when LastBuildInfo is zero.
                return ide.Solution.LastBuildInfo == 0 ? 0 : 1;
            case "page":
                return ide.ShowPropertyPage(ide.OpenProject(project), rest[0]) ? 0 : 1;
            case "new-project":
                // The New Project dialog: the language's application template, into FOLDER\NAME, as a new solution.
                try
                {
                    // Without a language, CSharp is used. "new-project App1 C:\work" creates
                    // C:\work\App1 with a project named App1. The true argument opens it as a new
                    // solution.
                    ide.Solution.AddFromTemplate(Templates.ProjectTemplate(rest.Length > 1 ? rest[1] : "CSharp", "SilverlightApplication.vstemplate"), Path.Combine(rest[0], project), project, true);
                }
                catch (COMException e)
                {
                    Console.WriteLine("not created: {0}", e.Message);
                    return 1;
                }
                // Lists every file under FOLDER, at any depth and sorted by path, including files
                // that were there before.
                foreach (string file in Directory.GetFiles(rest[0], "*", SearchOption.AllDirectories).OrderBy(f => f))
                    Console.WriteLine("wrote {0}", file);
                Console.WriteLine("startup project: {0}", ide.Solution.StartupProjects);
                return 0;
            case "new-item":
                // Add New Item on the project (the script web template is a project that joins the project's solution).
                var selected = ide.OpenProject(project);
                // The language comes only from the extension: .vbproj, in any case, means
                // VisualBasic, and anything else means CSharp.
                string language = project.EndsWith(".vbproj", StringComparison.OrdinalIgnoreCase) ? "VisualBasic" : "CSharp";
                // The script web project goes beside the project's folder. For C:\s\App\App.csproj
                // and NAME Web, it is created in C:\s\Web.
                if (rest[0] == "script")
                    Templates.NewProject(ide, @"Web\SilverlightScriptWeb\SilverlightScriptWeb.vstemplate", Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetFullPath(project))), rest[1]), rest[1], false);
                else
                    Templates.NewItem(ide, selected, rest[0] == "xaml" ? @"Items\XamlPage\XamlPage.vstemplate" : @"Items\" + language + @"\CustomControl\CustomControl.vstemplate", rest[1]);
                // For each project, prints its path and the Include of every node that is not a
                // folder and has an element.
                foreach (var each in ide.Solution.Projects)
                    Console.WriteLine("{0}: {1}", ide.Solution.BaseOf(each).FullPath, string.Join(", ", ide.Solution.BaseOf(each).Nodes.Where(n => !n.IsFolder && n.Element != null).Select(n => n.Include)));
                return 0;
            case "add":
                // Add Existing Item on the project node.
                var target = ide.OpenProject(project);
                // ThrowOnFailure turns a failing HRESULT into an exception, so a rejected file
                // ends the run without saving.
                ErrorHandler.ThrowOnFailure(ide.AddExistingItem(target, rest[0]));
                ide.Solution.SaveSolutionElement(0, target, 0);
                ide.PrintTree(target);
                return 0;
            case "rename":
                // The user edits the item's label in Solution Explorer.
                var renamed = ide.OpenProject(project);
                ErrorHandler.ThrowOnFailure(ide.Rename(renamed, ide.FindItem(renamed, rest[0]), rest[1]));
                ide.Solution.SaveSolutionElement(0, renamed, 0);
                ide.PrintTree(renamed);
                return 0;
            case "command":
                // A command of the item's context menu ("." is the project node); the design tool's stand-in is installed.
                BlendInstall.Register(Path.Combine(Path.GetTempPath(), "ide-stand-in-blend"));
                var commanded = ide.OpenProject(project);
                // A "." selects the project root. Any other name is looked up as an item of the
                // project.
                bool ran = ide.RunCommand(commanded, rest[0] == "." ? VSConstants.VSITEMID_ROOT : ide.FindItem(commanded, rest[0]), rest[1]);
                ide.Solution.SaveSolutionElement(0, commanded, 0);
                return ran ? 0 : 1;
            case "filter":
                // The Add Item dialog on the project node, for one template.
                ide.ShowsTemplate(ide.OpenProject(project), VSConstants.VSITEMID_ROOT, rest[0]);
                return 0;
            case "link":
                return Link(ide, ide.OpenProject(project), rest);
        }
        Console.Error.WriteLine("unknown verb " + verb);
        return 2;
    }

    /// <summary>
    /// The web project's part of linking: it shows the link dialog (with the applications given opened in the solution),
    /// creates a new application from the template of the chosen language when asked, links it and adds its test page.
    /// </summary>
    static int Link(Ide ide, IVsHierarchy web, string[] applications)
    {
        // The applications are opened first so that the dialog can offer them as existing
        // projects.
        foreach (string application in applications)
            ide.OpenProject(application);
        using (var selector = new SilverlightProjectSelector("ClientBin", web, null, "C#", false))
        {
            if (selector.ShowDialog() != DialogResult.OK)
                return 1;
            IVsHierarchy linked = selector.SelectedProject;
            // On CreateNew the selected project is replaced by a project made from the template of
            // the language picked in the dialog.
            if (selector.SelectedOption == SilverlightProjectSelector.OpenOption.CreateNew)
            {
                var languages = ThreadHelper.JoinableTaskFactory.Run(() => SLPackage.Package.GetAllSLProjectLanguageInfosAsync());
                // First throws when no language's display string matches the dialog's choice.
                var info = languages.Values.First(l => l.languageDisplayString == selector.NewProjectLanguage);
                // The suppress data is set just before the template runs and cleared in finally,
                // so a failing template cannot leave it set for later templates.
                SilverlightProjectTemplateWizard.SetSuppressUIWizardData(selector.TargetFrameworkMoniker);
                try
                {
                    ide.Solution.AddFromTemplate(Templates.ProjectTemplate(info.languageTemplateGuid, info.defaultProjectTemplatePath),
                        selector.NewProjectPath, selector.NewProjectName, false);
                }
                finally
                {
                    SilverlightProjectTemplateWizard.ClearSuppressUIWizardData();
                }
                // The new project is taken to be the last one in the solution's list.
                linked = ide.Solution.Projects.Last();
            }
            ((IVsSilverlightProjectConsumer)web).LinkToSilverlightProject(selector.DestinationFolder, selector.EnableDebugging, selector.ConfigSpecificFolders, (IVsSilverlightProject)linked);
            if (selector.AddTestPage)
                ThreadHelper.JoinableTaskFactory.Run(() => SLPackage.Package.AddTestPageToProjectAsync(web, selector.DestinationFolder, "C#", (IVsSilverlightProject)linked, true, selector.ConfigSpecificFolders));
            // A null hierarchy saves the whole solution, which covers both the web project and a
            // newly created application.
            ide.Solution.SaveSolutionElement(0, null, 0);
            Console.WriteLine("{0} links {1}", ide.Solution.BaseOf(web).FullPath, string.Join(", ", ((WebProject)ide.Solution.BaseOf(web)).Links));
        }
        return 0;
    }
}
