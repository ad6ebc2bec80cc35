// The IDE stand-in's own part: creating a project or an item from a template (.vstemplate), as the IDE's New
// Project and Add New Item dialogs and DTE's Solution.AddFromTemplate do. It reads the template (TemplateData,
// TemplateContent with its Project/ProjectItem entries and CustomParameters, WizardExtension), fills the replacement
// tokens, runs the template's wizard (IWizard) where the IDE calls it, writes the files with the tokens replaced, and
// opens the new project (or adds the new items to the project). The templates are in the Templates folder beside the
// program. Its setup registers what the IDE's web tools register: the web project types that can host an
// application (SilverlightProjects\SupportedWebProjects) with the web application project template.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TemplateWizard;
using Microsoft.Win32;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace IdeStandIn
{
    public static class Templates
    {
        static readonly XNamespace Ns = "http://schemas.microsoft.com/developer/vstemplate/2005";

        /// <summary>The folder of the installed templates.</summary>
        public static string Folder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates"); }
        }

        /// <summary>The web tools' setup: the web application project as a host of applications.</summary>
        public static void Install(Ide ide)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(Ide.RegistryRoot + @"\SilverlightProjects\SupportedWebProjects\WebApplicationProject"))
            {
                key.SetValue("", "ASP.NET Web Application Project");
                key.SetValue("SortIndex", 1);
                key.SetValue("SupportsAspNetIntegration", 1);
                using (var entry = key.CreateSubKey("CSharp"))
                {
                    entry.SetValue("ProjectTemplatePath", @"Web\WebApplication\WebApplication.vstemplate");
                    entry.SetValue("AspNetLanguage", "C#");
                }
            }
        }

        /// <summary>
        /// The project template of the New Project dialog: the template of that name in the folder of the language
        /// (Language(VsTemplate)) and template group (TemplateGroupIDs(VsTemplate)) that a project type registered;
        /// the project type is named by its language or its GUID.
        /// </summary>
        public static string ProjectTemplate(string languageOrType, string name)
        {
            using (var projects = Registry.LocalMachine.OpenSubKey(Ide.RegistryRoot + @"\Projects"))
                foreach (string type in projects == null ? new string[0] : projects.GetSubKeyNames())
                    using (var key = projects.OpenSubKey(type))
                    {
                        string group = key.GetValue("TemplateGroupIDs(VsTemplate)") as string;
                        string language = key.GetValue("Language(VsTemplate)") as string;
                        if (group != null && (string.Equals(language, languageOrType, StringComparison.OrdinalIgnoreCase) || string.Equals(type, languageOrType, StringComparison.OrdinalIgnoreCase)))
                            return Path.Combine(language, group, name);
                    }
            throw new ArgumentException("No project type registered templates of " + languageOrType);
        }

        /// <summary>
        /// Creates a project from a template into the destination folder and opens it in the solution (exclusive:
        /// as a new solution); the template path may end in "|$token$=value" parameters. A wizard's cancel
        /// (WizardCancelledException, or E_ABORT) goes to the caller, and nothing is written then.
        /// </summary>
        public static IVsHierarchy NewProject(Ide ide, string template, string destination, string projectName, bool exclusive)
        {
            var parameters = template.Split('|');
            string file = FullPath(parameters[0]);
            var root = XDocument.Load(file).Root;
            var content = root.Element(Ns + "TemplateContent");
            var project = content.Element(Ns + "Project");
            destination = Path.GetFullPath(destination.Replace('\\', Path.DirectorySeparatorChar));

            var replacements = new Dictionary<string, string>
            {
                { "$projectname$", projectName },
                { "$safeprojectname$", SafeName(projectName) },
                { "$destinationdirectory$", destination },
                { "$exclusiveproject$", exclusive ? "True" : "False" },
                { "$guid1$", Guid.NewGuid().ToString().ToUpperInvariant() },
                { "$targetframeworkversion$", "4.0" },
            };
            AddParameters(replacements, content, parameters);
            var wizard = CreateWizard(root);
            if (wizard != null)
                wizard.RunStarted(ide.Solution, replacements, WizardRunKind.AsNewProject, new object[] { file });

            var items = project.Elements(Ns + "ProjectItem").Where(i => wizard == null || wizard.ShouldAddProjectItem(i.Value)).ToList();
            Directory.CreateDirectory(destination);
            string projectFile = Path.Combine(destination, projectName + Path.GetExtension((string)project.Attribute("File")));
            Generate(file, (string)project.Attribute("File"), projectFile, project, replacements);
            foreach (var item in items)
                Generate(file, item.Value, Path.Combine(destination, TargetName(item, replacements)), item, replacements);

            var hierarchy = ide.OpenProject(projectFile);
            if (hierarchy == null)
                throw new COMException("The project " + projectFile + " was not opened.", VSConstants.E_FAIL);
            object dteProject;
            hierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ExtObject, out dteProject);
            if (wizard != null)
                wizard.ProjectFinishedGenerating((Project)dteProject);
            Finish(ide, wizard, items, i => ((Project)dteProject).ProjectItems.Item(TargetName(i, replacements)));
            return hierarchy;
        }

        /// <summary>
        /// Adds new items from an item template to the project, as the IDE's Add New Item dialog does on the selected
        /// project: the item name gives $safeitemname$ and the files' names ($fileinputname$).
        /// </summary>
        public static IList<ProjectItem> NewItem(Ide ide, IVsHierarchy hierarchy, string template, string itemName)
        {
            string file = FullPath(template);
            var root = XDocument.Load(file).Root;
            var content = root.Element(Ns + "TemplateContent");
            object ext;
            hierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ExtObject, out ext);
            var project = (Project)ext;
            ((MonitorSelection)ide.GetService(typeof(IVsMonitorSelection))).Select(hierarchy, VSConstants.VSITEMID_ROOT);

            string baseName = Path.GetFileNameWithoutExtension(itemName);
            var replacements = new Dictionary<string, string>
            {
                { "$rootnamespace$", project.Properties.Item("RootNamespace").Value as string },
                { "$projectname$", project.Name },
                { "$safeprojectname$", SafeName(project.Name) },
                { "$itemname$", itemName },
                { "$safeitemname$", SafeName(baseName) },
                { "$fileinputname$", baseName },
            };
            AddParameters(replacements, content, new string[1]);
            var wizard = CreateWizard(root);
            if (wizard != null)
                wizard.RunStarted(ide.Solution, replacements, WizardRunKind.AsNewItem, new object[] { file });

            var items = content.Elements(Ns + "ProjectItem").Where(i => wizard == null || wizard.ShouldAddProjectItem(i.Value)).ToList();
            string folder = Path.GetDirectoryName(project.FullName);
            var added = new List<ProjectItem>();
            foreach (var item in items)
            {
                string target = Path.Combine(folder, TargetName(item, replacements));
                Generate(file, item.Value, target, item, replacements);
                added.Add(project.ProjectItems.AddFromFile(target));
            }
            if (wizard != null)
                foreach (var item in added)
                    wizard.ProjectItemFinishedGenerating(item);
            Finish(ide, wizard, items, i => added[items.IndexOf(i)]);
            return added;
        }

        /// <summary>The files marked OpenInEditor are opened (the wizard told before each), the wizard finishes, the projects are saved.</summary>
        static void Finish(Ide ide, IWizard wizard, IList<XElement> items, Func<XElement, ProjectItem> itemOf)
        {
            var opener = ide.GetService(typeof(IVsUIShellOpenDocument)) as IVsUIShellOpenDocument;
            foreach (var entry in items.Where(i => (string)i.Attribute("OpenInEditor") == "true"))
            {
                var item = itemOf(entry);
                if (wizard != null)
                    wizard.BeforeOpeningFile(item);
                Guid view = Guid.Empty;
                IOleServiceProvider sp;
                IVsUIHierarchy hier;
                uint itemid;
                IVsWindowFrame frame;
                if (opener != null)
                    opener.OpenDocumentViaProject(item.get_FileNames(1), ref view, out sp, out hier, out itemid, out frame);
            }
            if (wizard != null)
                wizard.RunFinished();
            ide.Solution.SaveSolutionElement(0, null, 0);
        }

        static string FullPath(string template)
        {
            return Path.GetFullPath(Path.Combine(Folder, template.Replace('\\', Path.DirectorySeparatorChar)));
        }

        /// <summary>The template's custom parameters, then those that the template path adds ("|$name$=value").</summary>
        static void AddParameters(Dictionary<string, string> replacements, XElement content, string[] parameters)
        {
            var custom = content.Element(Ns + "CustomParameters");
            if (custom != null)
                foreach (var parameter in custom.Elements(Ns + "CustomParameter"))
                    replacements[(string)parameter.Attribute("Name")] = (string)parameter.Attribute("Value");
            foreach (string parameter in parameters.Skip(1))
            {
                int equals = parameter.IndexOf('=');
                if (equals > 0)
                    replacements[parameter.Substring(0, equals)] = parameter.Substring(equals + 1);
            }
        }

        /// <summary>The WizardExtension's class, created from its assembly; null when the template names none.</summary>
        static IWizard CreateWizard(XElement root)
        {
            var extension = root.Element(Ns + "WizardExtension");
            if (extension == null)
                return null;
            var type = Assembly.Load((string)extension.Element(Ns + "Assembly")).GetType((string)extension.Element(Ns + "FullClassName"), true);
            return (IWizard)Activator.CreateInstance(type, true);
        }

        static string TargetName(XElement item, Dictionary<string, string> replacements)
        {
            return Replace((string)item.Attribute("TargetFileName") ?? item.Value, replacements).Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>Writes a file of the template to its target, with the tokens replaced when the entry says ReplaceParameters.</summary>
        static void Generate(string template, string source, string target, XElement entry, Dictionary<string, string> replacements)
        {
            string text = File.ReadAllText(Path.Combine(Path.GetDirectoryName(template), source.Replace('\\', Path.DirectorySeparatorChar)));
            if ((string)entry.Attribute("ReplaceParameters") == "true")
                text = Replace(text, replacements);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.WriteAllText(target, text);
        }

        static string Replace(string text, Dictionary<string, string> replacements)
        {
            return Regex.Replace(text, @"\$\w+\$", m => { string value; return replacements.TryGetValue(m.Value, out value) ? value : m.Value; });
        }

        /// <summary>A name usable as an identifier: letters, digits, '_' and '.', not starting with a digit.</summary>
        static string SafeName(string name)
        {
            string safe = Regex.Replace(name, @"[^\w.]", "_");
            return safe.Length > 0 && char.IsDigit(safe[0]) ? "_" + safe : safe;
        }
    }

    /// <summary>DTE, the automation object that the IDE hands to a template's wizard, is also its service provider.</summary>
    public partial class Solution : IOleServiceProvider
    {
        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            return ((IOleServiceProvider)_ide).QueryService(ref guidService, ref riid, out ppvObject);
        }
    }
}
