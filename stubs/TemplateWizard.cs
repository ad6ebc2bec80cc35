// Stand-in for the IDE's SDK: the template wizard types (Microsoft.VisualStudio.TemplateWizard, .Web.TemplateWizard) that src/ uses.
// The IDE calls an IWizard while it creates a project or an item from a template.
using System.Collections.Generic;

namespace Microsoft.VisualStudio.TemplateWizard
{
    public interface IWizard
    {
        void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams);
        void ProjectFinishedGenerating(EnvDTE.Project project);
        void ProjectItemFinishedGenerating(EnvDTE.ProjectItem projectItem);
        bool ShouldAddProjectItem(string filePath);
        void BeforeOpeningFile(EnvDTE.ProjectItem projectItem);
        void RunFinished();
    }

    /// <summary>What the IDE is creating from the template when it runs a wizard.</summary>
    public enum WizardRunKind
    {
        AsNewItem = 1,
        AsNewProject = 2,
    }
}

