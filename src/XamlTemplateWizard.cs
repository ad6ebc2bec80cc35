/*
 * Sets a project-namespace template parameter and opens the first generated .xaml file once the
 * template finishes. RunStarted keeps the IDE's service provider and reads the selected project's
 * RootNamespace into "$scriptnamespace$". ProjectItemFinishedGenerating records the path of the
 * first .xaml item produced. RunFinished then uses the stored provider to open that path in a
 * specific editor and show its window. The two private fields carry state between these calls, so
 * RunStarted must run before RunFinished.
 */
namespace Microsoft.VisualStudio.Silverlight {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using EnvDTE;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.TemplateWizard;
    using Task = System.Threading.Tasks.Task;

    // class that implements the template wizard interface
    // and provides the different template replacement parameters
    internal class XamlTemplateWizard : IWizard {

        #region Private Fields
        /// <summary>
        /// Built in RunStarted from the automation object and read in RunFinished to fetch the
        /// open-document service.
        /// </summary>
        private ServiceProvider _serviceProvider;
        /// <summary>
        /// Holds the first .xaml path only; while it stays null, RunFinished opens nothing.
        /// </summary>
        private string _fileToOpen;
        #endregion

        #region IWizard Interface Methods
        void IWizard.RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams) {
            ThreadHelper.ThrowIfNotOnUIThread("RunStarted");

            // Run blocks the UI thread until the async body completes, so the replacement is
            // already in the dictionary when RunStarted returns.
            ThreadHelper.JoinableTaskFactory.Run(async () => {

                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

                var serviceProvider = automationObject as Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
                // Without a service provider no namespace can be looked up, so the template
                // expands without "$scriptnamespace$".
                if (serviceProvider is null)
                {
                    return;
                }
                _serviceProvider = new ServiceProvider(serviceProvider);

                IVsHierarchy hier = await SLUtil.GetSelectedHierarchyAsync(serviceProvider);
                if (hier != null) {
                    var vsHierarchy = new VsHierarchyItem(hier);
                    var properties = vsHierarchy.Properties();
                    if (properties != null) {
                        try {
                            // Add throws on a duplicate key, and the lookup or cast can fail; the
                            // catch lets generation continue without the parameter.
                            replacementsDictionary.Add("$scriptnamespace$", (string)properties.Item("RootNamespace").Value);
                        }
                        catch {
                            /* ignore errors */
                        }
                    }
                }
            });
        }

        void IWizard.BeforeOpeningFile(ProjectItem projectItem) {
        }

        void IWizard.ProjectFinishedGenerating(Project project) {
        }

        void IWizard.ProjectItemFinishedGenerating(ProjectItem projectItem) {
            ThreadHelper.ThrowIfNotOnUIThread("ProjectItemFinishedGenerating");

            string extension = Path.GetExtension(projectItem.Name);
            // First match wins: if "Page.XAML" is generated before "App.xaml", only Page.XAML is
            // kept, because the extension test ignores case and a set path is never replaced.
            if (string.IsNullOrEmpty(_fileToOpen) && !String.IsNullOrEmpty(extension) &&
                String.Compare(extension, ".xaml", StringComparison.OrdinalIgnoreCase) == 0) {
                // Index 1 selects the item's first file name, its full path on disk.
                _fileToOpen = projectItem.get_FileNames(1);
            }
        }

        void IWizard.RunFinished() {
            ThreadHelper.ThrowIfNotOnUIThread("RunFinished");

            ThreadHelper.JoinableTaskFactory.Run(async () => {

                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

                var uiShellOpenDocument = await SLUtil.GetServiceAsync<IVsUIShellOpenDocument>((System.IServiceProvider)_serviceProvider);
                // Nothing is opened when no .xaml item was generated or the service is
                // unavailable.
                if (!string.IsNullOrEmpty(_fileToOpen) && (uiShellOpenDocument != null)) {
                    Guid guidCmdUi = Guid.Empty;
                    Guid guidCodeDefView = new Guid("{fa3cd31e-987b-443a-9b81-186104e8dac1}");
                    Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP;
                    IVsUIHierarchy ppHier;
                    uint itemId;
                    IVsWindowFrame ppWindowFrame;
                    // Guid.Empty for the logical view and null for the physical view leave the
                    // view choice to the editor named by guidCodeDefView.
                    int result = uiShellOpenDocument.OpenDocumentViaProjectWithSpecific(
                        _fileToOpen,                // path to the document to be opened
                        (uint)__VSSPECIFICEDITORFLAGS.VSSPECIFICEDITOR_DoOpen,   // general open flags
                        ref guidCodeDefView,        // unique identifier of the editor type
                        null,                       // physical view of the document, use default
                        ref guidCmdUi,              // unique identifier of the logical view, as specified by the editor
                        out ppSP,                   // service provider of the editor
                        out ppHier,                 // IVsUIHierarchy interface of the project
                        out itemId,                 // item identifier
                        out ppWindowFrame);         // IVsWindowFrame interface to interact with the window
                    // The frame is shown only when the call returns a success HRESULT and actually
                    // yields a window.
                    if (NativeMethods.Succeeded(result) && (ppWindowFrame != null)) {
                        ppWindowFrame.Show();
                    }
                }
            });
        }

        /// <summary>
        /// Every item the template lists is added to the project unchanged.
        /// </summary>
        bool IWizard.ShouldAddProjectItem(string filePath) {
            return true;
        }
        #endregion
    }
}
