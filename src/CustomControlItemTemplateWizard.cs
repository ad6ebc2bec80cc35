using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TemplateWizard;
using System.IO;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Silverlight
{
	/// <summary>
	/// Add the custom control to the theme file as we add it to the project.
	/// </summary>
	internal class CustomControlItemTemplateWizard : IWizard
	{
		private ServiceProvider _serviceProvider;
		/// <summary>
		/// {0} receives the project's root namespace, the clr-namespace used by the local prefix in
		/// styles.
		/// </summary>
		const string beginningOfFile = @"<ResourceDictionary
    xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
    xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""
    xmlns:local=""clr-namespace:{0}"">
";
		/// <summary>
		/// {0} receives the control's class name; doubled braces become single braces after
		/// string.Format so the TemplateBinding markup stays intact.
		/// </summary>
		const string newStyle = @"
    <Style TargetType=""local:{0}"">
        <Setter Property=""Template"">
            <Setter.Value>
                <ControlTemplate TargetType=""local:{0}"">
                    <Border Background=""{{TemplateBinding Background}}""
                            BorderBrush=""{{TemplateBinding BorderBrush}}""
                            BorderThickness=""{{TemplateBinding BorderThickness}}"">
                    </Border>
                </ControlTemplate>
            </Setter.Value>
        </Setter>
    </Style>";
		const string endOfFile = "</ResourceDictionary>";

		void IWizard.RunStarted(object application, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams)
		{
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread(nameof(IWizard.RunStarted));
			Microsoft.VisualStudio.OLE.Interop.IServiceProvider VsServiceProvider =
				application as Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
			if (VsServiceProvider != null)
			{
				// Without an OLE service provider no source-control checkout is attempted later.
				_serviceProvider = new ServiceProvider(VsServiceProvider);
			}
        }

		void IWizard.ProjectFinishedGenerating(EnvDTE.Project project)
		{
		}

		void IWizard.ProjectItemFinishedGenerating(ProjectItem projectItem)
		{
            ThreadHelper.ThrowIfNotOnUIThread(nameof(IWizard.ProjectItemFinishedGenerating));
            var dte = projectItem.DTE;
            Project containingProject = projectItem.ContainingProject;

            // the Themes folder and the Generic.xaml file inside it
            ProjectItem themesFolder = null;
            ProjectItem genericFile = null;

            FileInfo projectItemFileInfo = new FileInfo(projectItem.Name);
            string projectItemNameWithoutExtension = projectItem.Name;
            // Strips the extension, e.g. "MyControl.cs" becomes "MyControl", which becomes the
            // style's target type.
            projectItemNameWithoutExtension = projectItemNameWithoutExtension.Remove(projectItemNameWithoutExtension.Length - projectItemFileInfo.Extension.Length);

            bool themesMissing = false;  // the Themes folder is not in the project
            bool genericMissing = false; // the Generic.xaml file is not in the project
            try
            {
                // Item throws ArgumentException when the name is absent, so a missing folder is
                // detected through the exception.
                themesFolder = containingProject.ProjectItems.Item("Themes");
            }
            catch (ArgumentException)
            {
                // the Themes folder could not be found
                themesMissing = true;
            }
            if (themesMissing)
            {
                // the Themes folder was not found.  First, see if we can add it from the directory,
                // otherwise create a new folder
                bool couldNotAddDirectory = false;
                // A freshly added Themes folder is treated as lacking Generic.xaml, even if
                // AddFromDirectory brought one in; the file check below then adds it from disk
                // rather than creating it.
                genericMissing = true;
                try
                {
                    // A COM exception is thrown if the directory cannot be added.
                    containingProject.ProjectItems.AddFromDirectory(System.IO.Path.GetDirectoryName(containingProject.FullName) + "\\Themes");
                }
                catch (COMException)
                {
                    couldNotAddDirectory = true;
                }

                if (couldNotAddDirectory)
                {
                    // Falls back to an empty folder when no Themes directory exists on disk to
                    // add.
                    containingProject.ProjectItems.AddFolder("Themes", null);
                }

                themesFolder = containingProject.ProjectItems.Item("Themes");
            }
            else
            {
                // the Themes folder already exists.  Does Generic.xaml exist?
                try
                {
                    genericFile = themesFolder.ProjectItems.Item("Generic.xaml");
                }
                catch (ArgumentException)
                {
                    // could not find the Generic.xaml file
                    genericMissing = true;
                }
            }

            if (genericMissing)
            {
                // A Generic.xaml already on disk but not in the project is added as is, so its
                // existing styles are kept.
                if (System.IO.File.Exists(System.IO.Path.GetDirectoryName(containingProject.FullName) + "\\Themes\\Generic.xaml"))
                {
                    themesFolder.ProjectItems.AddFromFile(System.IO.Path.GetDirectoryName(containingProject.FullName) + "\\Themes\\Generic.xaml");
                }
                else
                {
                    CreateGeneric(themesFolder, projectItemNameWithoutExtension);
                }
            }

            // Looked up again because in every path above the file may only just have been added.
            genericFile = themesFolder.ProjectItems.Item("Generic.xaml");

            // file may be under source control, check it out
			if (_serviceProvider != null)
			{
				IVsQueryEditQuerySave2 queryEditQuerySave =
					_serviceProvider.GetService(typeof(SVsQueryEditQuerySave)) as IVsQueryEditQuerySave2;
				if (queryEditQuerySave != null)
				{
					string[] files = { genericFile.get_FileNames(1) };
					uint editVerdict;
					uint moreInfo;
					// A nonzero verdict means the edit was refused, so the file is left unchanged.
					if(NativeMethods.Succeeded(queryEditQuerySave.QueryEditFiles(0, 1, files, null, null, out editVerdict, out moreInfo)) &&
						(editVerdict != 0))
					{
						// if we were unsuccessful, it has most likely been reported as a failed saved to the user.
						// because of that, we'll just leave the file alone
						return;
					}
				}
			}

            Document doc = genericFile.Document;

            if (doc == null)
            {
                // have to edit the file directly if it's not open
				string[] savedLines = System.IO.File.ReadAllLines(
					System.IO.Path.GetDirectoryName(genericFile.ContainingProject.FullName)
					+ "\\Themes\\Generic.xaml");
                StreamWriter outStream = System.IO.File.CreateText(
					System.IO.Path.GetDirectoryName(genericFile.ContainingProject.FullName)
					+ "\\Themes\\Generic.xaml");
                int endOfFileToReplace = savedLines.Length - 1;
                // Scans upward for the last line naming ResourceDictionary, normally the closing
                // tag; line 0 is never chosen, and with no match the style goes before the final
                // line.
                for (int lineNum = savedLines.Length - 1; lineNum > 0; lineNum--)
                {
                    // we want to get the last instance of ResourceDictionary in our file
                    if (savedLines[lineNum].Contains("ResourceDictionary"))
                    {
                        endOfFileToReplace = lineNum;
                        break;
                    }
                }

                for (int line = 0; line < endOfFileToReplace; line++)
                {
                    outStream.WriteLine(savedLines[line]);
                }

                // The new style goes just before the closing line, which is written out again with
                // everything after it.
                outStream.WriteLine(string.Format(newStyle, projectItemNameWithoutExtension));

                for (int line = endOfFileToReplace; line < savedLines.Length; line++)
                {
                    outStream.WriteLine(savedLines[line]);
                }

                outStream.Close();
            }
            else
            {
                // Open and don't close Generic.xaml if the document already exists for now
                TextDocument textDoc = doc.Object("TextDocument") as TextDocument;

                // In an open document the regex replaces the closing tag, tolerating spaces inside
                // it, with the new style followed by a fresh closing tag, so unsaved edits are
                // kept.
                textDoc.ReplaceText("\\</[ ]*ResourceDictionary[ ]*\\>", string.Format(newStyle, projectItemNameWithoutExtension) + System.Environment.NewLine + endOfFile, (int)vsFindOptions.vsFindOptionsRegularExpression);
            }
		}

        /// <summary>
        /// Create the Generic.xaml file in the beginning.
        /// </summary>
        /// <param name="themesDirectory">
        /// The Themes folder the new file is added to
        /// </param>
        private void CreateGeneric(ProjectItem themesDirectory, string itemName)
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(CreateGeneric));
            // Writes an empty dictionary of opening and closing lines only; the caller's style is
            // inserted afterwards like any other.
            StreamWriter fileHandle = System.IO.File.CreateText(System.IO.Path.GetDirectoryName(themesDirectory.ContainingProject.FullName) + "\\Themes\\Generic.xaml");
            fileHandle.WriteLine(string.Format(beginningOfFile, GetRootNamespace(themesDirectory)));
            fileHandle.WriteLine(endOfFile);

            fileHandle.Close();
            themesDirectory.ProjectItems.AddFromFile(System.IO.Path.GetDirectoryName(themesDirectory.ContainingProject.FullName) + "\\Themes\\Generic.xaml");
        }

        /// <summary>
        /// Gets the root namespace of the project containing the project item passed in.
        /// </summary>
        /// <param name="projectItem">The project item to find the namespace of.</param>
        /// <returns>The root namespace of the containing project, or an empty string.</returns>
        private string GetRootNamespace(ProjectItem projectItem)
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(GetRootNamespace));
            // Returns an empty string when the project or its RootNamespace property is missing or
            // not a string, leaving clr-namespace blank.
            if (projectItem == null || projectItem.ContainingProject == null)
            {
                return string.Empty;
            }
            else
            {
                Property theProperty = projectItem.ContainingProject.Properties.Item("RootNamespace");
                if (theProperty != null && theProperty.Value != null && theProperty.Value is string)
                {
                    return (string)theProperty.Value;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

		bool IWizard.ShouldAddProjectItem(string filePath)
		{
			return true;
		}

		void IWizard.BeforeOpeningFile(ProjectItem projectItem)
		{
		}

		void IWizard.RunFinished()
		{
		}
	}
}
