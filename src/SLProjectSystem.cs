/*
 * Provides a combo box item that pairs a hierarchy with its display name. Also provides a template
 * wizard that loads the Silverlight package when a template run starts and, after generation,
 * copies the newest installed Silverlight JavaScript file into the new project. The wizard keeps
 * the project from ProjectFinishedGenerating for use in RunFinished.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.VisualStudio.Editors;
using EnvDTE;
using System.IO;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using VsWebSite;
using Microsoft.VisualStudio.Web.Application;

namespace Microsoft.VisualStudio.Silverlight {
	internal class SLProjHierarchyComboBoxItem {
		public string _name;
		public IVsHierarchy _hierarchy;

		public SLProjHierarchyComboBoxItem(IVsHierarchy hier, string name) {
			_hierarchy = hier;
			_name = name;
		}

		/// <summary>
		/// A combo box shows the item by this name.
		/// </summary>
		public override string ToString() {
			return _name;
		}
	}

	//
	// Summary:
	//     Custom wizard interface used by Visual Studio project and item templates to execute
	//     advanced wizard functionality.
	internal class SLScriptWebTemplateWizard : Microsoft.VisualStudio.TemplateWizard.IWizard {
		/// <summary>
		/// Stays null if no project was generated, in which case RunFinished does nothing.
		/// </summary>
		EnvDTE.Project _project;

		void Microsoft.VisualStudio.TemplateWizard.IWizard.RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, Microsoft.VisualStudio.TemplateWizard.WizardRunKind runKind, object[] customParams) {
			ThreadHelper.ThrowIfNotOnUIThread("RunStarted");

			// The IWizard callback is synchronous, so the async work blocks the UI thread until it
			// completes.
			ThreadHelper.JoinableTaskFactory.Run(async () => {
				await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

				// The package is loaded through IVsShell only when SLPackage.Package is null, with
				// the automation object serving as the service provider.
				if (SLPackage.Package == null) {
					// load the package since it isn't loaded yet
					var serviceProvider = new ServiceProvider(automationObject as Microsoft.VisualStudio.OLE.Interop.IServiceProvider);
					var shell = await SLUtil.GetServiceAsync<IVsShell>(serviceProvider);
					var packageId = typeof(SLPackage).GUID;
					IVsPackage package;
					shell.LoadPackage(ref packageId, out package);
				}
			});
		}

		void Microsoft.VisualStudio.TemplateWizard.IWizard.ProjectFinishedGenerating(EnvDTE.Project project) {
			_project = project;
		}

		void Microsoft.VisualStudio.TemplateWizard.IWizard.ProjectItemFinishedGenerating(EnvDTE.ProjectItem projectItem) {
		}

		bool Microsoft.VisualStudio.TemplateWizard.IWizard.ShouldAddProjectItem(string filePath) {
			// Every template item is added.
			return true;
		}

		void Microsoft.VisualStudio.TemplateWizard.IWizard.BeforeOpeningFile(EnvDTE.ProjectItem projectItem) {
		}

		void Microsoft.VisualStudio.TemplateWizard.IWizard.RunFinished() {
			ThreadHelper.ThrowIfNotOnUIThread("RunFinished");

			ThreadHelper.JoinableTaskFactory.Run(async () => {
				await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

				if (_project != null) {
					// Relies on SLPackage.Package being set. The file is copied into the project's
					// root items only if it exists on disk.
					var jsPath = SLPackage.GetSilverlightJSFilePath(await SLPackage.Package.GetNewestInstalledSLFrameworkAsync());
					if (File.Exists(jsPath)) {
						await SLPackage.Package.AddFileToFolderAsync(_project.ProjectItems, jsPath, copyFileToFolder: true);
					}
				}
			});
		}
	}
}
