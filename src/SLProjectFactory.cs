/*
 * Creates the flavored Silverlight project object, answers registry lookups keyed by a base
 * project factory GUID, and upgrades older Silverlight project files. The registry helpers chain:
 * a base factory GUID maps to a language template GUID under this factory's own Projects key, and
 * that template GUID then locates a SilverlightProperties key or a Package value. Every helper
 * swallows exceptions and returns an empty, null or zero default. The upgrade members share a
 * case-insensitive list of file names: UpgradeProjectFlavor adds a file after rewriting its
 * Silverlight imports, and OnUpgradeProjectFlavorCancelled removes it again. The check-only pass
 * inspects TargetFrameworkVersion and the imports without editing anything.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Microsoft.VisualStudio.Silverlight {
	/// <summary>
	/// The GUID on this attribute is read back through typeof(SLProjectFactory).GUID to build the
	/// LanguageTemplates registry path.
	/// </summary>
	[Guid("A1591282-1198-4647-A2B1-27E5FF5F6F3B")]
	internal class SLProjectFactory : FlavoredProjectFactoryBase, IVsProjectFlavorUpgradeViaFactory, IVsProjectFlavorUpgradeViaFactory2 {
		/// <summary>
		/// Supplies services and the registry root, and is passed to each new SLProject.
		/// </summary>
		private readonly SLPackage _package;

		/// <summary>
		/// File names of upgraded projects, compared without regard to case;
		/// AddProjectToUpgradeList keeps each name at most once.
		/// </summary>
		private readonly List<string> _projectsUpgraded = new List<string>();

		public SLProjectFactory(SLPackage package) {
			_package = package;
		}

		/// <summary>
		/// The override must return the project object directly, so the async work runs
		/// synchronously through the joinable task factory. It awaits the ILocalRegistryCorrected
		/// service before creating the SLProject and initializing it with the package and this
		/// factory.
		/// </summary>
		protected override object PreCreateForOuter(IntPtr outerProjectIUnknown) {
			return ThreadHelper.JoinableTaskFactory.Run(async () => {
				await _package.GetServiceAsync<ILocalRegistryCorrected>();

				var unknownPtr = IntPtr.Zero;

				try {
					var project = new SLProject();
					project.Init(_package, this);
					return project;
				}
				finally {
					if (unknownPtr != IntPtr.Zero)
						Marshal.Release(unknownPtr);
				}
			});
		}

		/// <summary>
		/// Use the specified base project factory guid to examine the
		/// registry to figure out what language template guid should be
		/// used for type registration (to get the right project caps list).
		/// </summary>
		public async Task<Guid> GetLanguageTemplateGuidAsync(string baseProjectFactoryGuid) {
			await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
			var languageTemplateGuid = Guid.Empty;

			try {
				var registryRoot = await _package.GetRegistryRootAsync();
				if (!string.IsNullOrEmpty(registryRoot)) {
					// For registry root R the key is
					// R\Projects\{A1591282-1198-4647-A2B1-27E5FF5F6F3B}\LanguageTemplates, because
					// the "B" format wraps the GUID in braces. Each value name there is a base
					// factory GUID, and its data is the template GUID.
					var projectKey = registryRoot + "\\Projects\\" + typeof(SLProjectFactory).GUID.ToString("B") + "\\LanguageTemplates";

					// The key is opened read-only under HKEY_LOCAL_MACHINE, and the using block
					// disposes it on every return path.
					using (var key = Registry.LocalMachine.OpenSubKey(projectKey, false)) {
						if (key == null) return Guid.Empty; // no guid for this base type
						// baseProjectFactoryGuid is used as the value name exactly as passed, so
						// its text format must match the stored value names.
						string guidString = key.GetValue(baseProjectFactoryGuid) as string;
						if (string.IsNullOrEmpty(guidString)) return Guid.Empty; // no guid for this base type
						// A malformed GUID string makes the constructor throw; the empty catch
						// then leaves the result as Guid.Empty.
						languageTemplateGuid = new Guid(guidString);
					}
				}
			}
			catch { }
			// An empty registry root, a missing key or value, or any exception all yield
			// Guid.Empty.
			return languageTemplateGuid;
		}

		public async Task<string> GetLanguagePropertyStringAsync(string baseProjectFactoryGuid, string propertyName) {
			await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
			string propertyString = null;

			try {
				// Resolves the template GUID through the LanguageTemplates mapping, then reads the
				// named value from that template's SilverlightProperties key.
				var languageTemplateGuid = await GetLanguageTemplateGuidAsync(baseProjectFactoryGuid);

				var registryRoot = await _package.GetRegistryRootAsync();
				if (!string.IsNullOrEmpty(registryRoot)) {
					// For template {X} under root R, the key read is
					// R\Projects\{X}\SilverlightProperties.
					var projectKey = registryRoot + "\\Projects\\" + languageTemplateGuid.ToString("B") + "\\SilverlightProperties";

					using (var key = Registry.LocalMachine.OpenSubKey(projectKey, false)) {
						if (key == null) {
							// failed, use failure code
							return propertyString;
						}
						// The as cast gives null for a value that is missing or not a string.
						propertyString = key.GetValue(propertyName) as string;
					}
				}
			}
			catch { }
			// Null is returned when the root is empty, the key is absent or any step throws.
			return propertyString;
		}

		public async Task<int> GetLanguagePropertyIntAsync(string baseProjectFactoryGuid, string propertyName) {
			await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
			var propertyValue = 0;
			try {
				var languageTemplateGuid = await GetLanguageTemplateGuidAsync(baseProjectFactoryGuid);

				var registryRoot = await _package.GetRegistryRootAsync();
				if (!string.IsNullOrEmpty(registryRoot)) {
					var projectKey = registryRoot + "\\Projects\\" + languageTemplateGuid.ToString("B") + "\\SilverlightProperties";

					using (var key = Registry.LocalMachine.OpenSubKey(projectKey, false)) {
						if (key == null) {
							// failed, use failure code
							return propertyValue;
						}
						// The direct cast works only for a REG_DWORD value. A missing value
						// unboxes null and throws, as does a string or QWORD value, and the catch
						// then leaves 0.
						propertyValue = (int)key.GetValue(propertyName);
					}
				}
			}
			catch { }
			// 0 stands for both a stored zero and any failure.
			return propertyValue;
		}

		public async Task<bool> GetLanguagePropertyBoolAsync(string baseProjectFactoryGuid, string propertyName) {
			await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
			int intValue = await GetLanguagePropertyIntAsync(baseProjectFactoryGuid, propertyName);
			// Any nonzero DWORD reads as true; a missing key, a missing value or a read failure
			// reads as false.
			return intValue != 0;
		}

		public async Task<Guid> GetLanguagePackageGuidAsync(string baseProjectFactoryGuid) {
			await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
			var packageGuid = Guid.Empty;
			try {
				var languageTemplateGuid = await GetLanguageTemplateGuidAsync(baseProjectFactoryGuid);

				var registryRoot = await _package.GetRegistryRootAsync();
				if (!string.IsNullOrEmpty(registryRoot)) {
					// Unlike the property helpers, this reads the Package value on the template's
					// own key, R\Projects\{X}, rather than on a subkey.
					string projectKey = registryRoot + "\\Projects\\" + languageTemplateGuid.ToString("B");

					using (var key = Registry.LocalMachine.OpenSubKey(projectKey, false)) {
						if (key == null) return Guid.Empty; // no guid for this base type
						string guidString = key.GetValue("Package") as string;
						if (string.IsNullOrEmpty(guidString)) return Guid.Empty; // no guid for this base type
						packageGuid = new Guid(guidString);
					}
				}
			}
			catch { }
			return packageGuid;
		}

		#region IVsProjectFlavorUpgradeViaFactory Members

		/// <summary>
		/// We need to keep track of projects we already upgraded.
		/// </summary>
		public bool WasProjectUpgraded(string filename) {
			// A linear, ordinal, case-insensitive scan, so paths that differ only in letter case
			// count as the same project.
			for (int i = 0; i < _projectsUpgraded.Count; i++)
				if (String.Compare(_projectsUpgraded[i], filename, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
			return false;
		}

		public void AddProjectToUpgradeList(string filename) {
			if (!WasProjectUpgraded(filename))
				_projectsUpgraded.Add(filename);
		}

		public void RemoveProjectFromUpgradeList(string filename) {
			// Only the first case-insensitive match is removed; the break also avoids indexing
			// past the item that RemoveAt shifted down.
			for (int i = 0; i < _projectsUpgraded.Count; i++) {
				if (String.Compare(_projectsUpgraded[i], filename, StringComparison.OrdinalIgnoreCase) == 0) {
					_projectsUpgraded.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Do the actual project file changes
		/// </summary>
		public int UpgradeProjectFlavor(
			string pszFileName,
			Shell.Interop.IVsUpgradeBuildPropertyStorage pUpgradeBuildPropStg,
			string pszProjFileXMLFragment,
			string pszUserFileXMLFragment,
			Shell.Interop.IVsUpgradeLogger pLogger,
			out int pUpgradeRequired,
			string[] pbstrUpgradedProjFileXMLFragment,
			string[] pbstrUpgradedUserFileXMLFragment,
			out Guid pguidNewProjectFactory) {

			ThreadHelper.ThrowIfNotOnUIThread(nameof(UpgradeProjectFlavor));

			pUpgradeRequired = 0;         // default no upgrade necessary
			pguidNewProjectFactory = Guid.Empty;    // do not upgrade project factory

			int hr;
			Array imports, conditions;
			// Imports and conditions come back as parallel arrays: conditions.GetValue(i) belongs
			// to imports.GetValue(i), and ReplaceImport relies on that pairing.
			hr = pUpgradeBuildPropStg.GetImports(out imports, out conditions);

			var projectName = System.IO.Path.GetFileNameWithoutExtension(pszFileName);

			// If GetImports fails, nothing is changed and its failure code is returned.
			if (NativeMethods.Succeeded(hr)) {
				for (int i = 0; i < imports.Length; i++) {
					string afterSlashVersionToken = null;
					string import = (string)imports.GetValue(i);
					string newImport = null;

					// The match is case-insensitive and must start after position 0, but Replace
					// is case-sensitive, so lowercase \v2.0\ is tried first, then \V2.0\. For
					// example, ...\Silverlight\v2.0\Microsoft.Silverlight.CSharp.targets becomes
					// ...\Silverlight\$(SilverlightVersion)\Microsoft.Silverlight.CSharp.targets.
					if (import.IndexOf(@"Silverlight\v2.0\Microsoft.Silverlight.", StringComparison.OrdinalIgnoreCase) > 0) {
						// This value is written as TargetFrameworkVersion once the import is
						// replaced.
						afterSlashVersionToken = "v5.0";
						if (!import.Contains(@"\v2.0\"))
							newImport = import.Replace(@"\V2.0\", @"\$(SilverlightVersion)\");
						else
							newImport = import.Replace(@"\v2.0\", @"\$(SilverlightVersion)\");
					} else if (import.IndexOf(@"Silverlight\v3.0\Microsoft.Silverlight.", StringComparison.OrdinalIgnoreCase) > 0) {
						// The same rewrite is applied to v3.0 imports.
						afterSlashVersionToken = "v5.0";
						if (!import.Contains(@"\v3.0\"))
							newImport = import.Replace(@"\V3.0\", @"\$(SilverlightVersion)\");
						else
							newImport = import.Replace(@"\v3.0\", @"\$(SilverlightVersion)\");
					} else if (import.IndexOf(@"Silverlight\v4.0\Microsoft.Silverlight.", StringComparison.OrdinalIgnoreCase) > 0) {
						// The same rewrite is applied to v4.0 imports.
						afterSlashVersionToken = "v5.0";
						if (!import.Contains(@"\v4.0\"))
							newImport = import.Replace(@"\V4.0\", @"\$(SilverlightVersion)\");
						else
							newImport = import.Replace(@"\v4.0\", @"\$(SilverlightVersion)\");
					}

					string tfvString = null;
					pUpgradeBuildPropStg.GetPropertyValue("TargetFrameworkVersion", null, (uint)_PersistStorageType.PST_PROJECT_FILE, out tfvString);
					if (!String.IsNullOrEmpty(tfvString)) {
						// The comparison is culture-sensitive. Any value sorting at or before
						// "v4.0", such as "v2.0" or "v3.0", is raised to "v5.0" and logged.
						if (string.Compare(tfvString, "v3.0") <= 0 || string.Compare(tfvString, "v4.0") <= 0) {
							pLogger.LogMessage((uint)__UPGRADELOGMESSAGESEVERITY.UPGLM_INFORMATIONAL, projectName, pszFileName,
								SR.GetString("Project_UpgradeTargetFrameworkVersion", "v5.0"));
							pUpgradeBuildPropStg.SetPropertyValue("TargetFrameworkVersion", null, (uint)_PersistStorageType.PST_PROJECT_FILE, "v5.0");
						}
					}

					if (afterSlashVersionToken != null) {
						pUpgradeRequired = 1;   //we found an import that we need to change, so we need upgrade

						// For example, $(MSBuildExtensionsPath)\X becomes
						// $(MSBuildExtensionsPath32)\X.
						newImport = newImport.Replace("$(MSBuildExtensionsPath)", "$(MSBuildExtensionsPath32)");

						pLogger.LogMessage((uint)__UPGRADELOGMESSAGESEVERITY.UPGLM_INFORMATIONAL, projectName, pszFileName,
							SR.GetString("Project_UpgradeImport", import, newImport));

						// The new import keeps the old import's condition. hr holds
						// ReplaceImport's result until later steps overwrite it.
						hr = pUpgradeBuildPropStg.ReplaceImport(import, (string)conditions.GetValue(i), newImport, (string)conditions.GetValue(i));

						// Sets TargetFrameworkVersion to v5.0 and TargetFrameworkIdentifier to
						// Silverlight, logging each change.
						pUpgradeBuildPropStg.SetPropertyValue("TargetFrameworkVersion", null, (uint)_PersistStorageType.PST_PROJECT_FILE, afterSlashVersionToken);
						pLogger.LogMessage((uint)__UPGRADELOGMESSAGESEVERITY.UPGLM_INFORMATIONAL, projectName, pszFileName,
							SR.GetString("Project_UpgradeTargetFrameworkVersion", afterSlashVersionToken));

						pUpgradeBuildPropStg.SetPropertyValue("TargetFrameworkIdentifier", null, (uint)_PersistStorageType.PST_PROJECT_FILE, "Silverlight");
						pLogger.LogMessage((uint)__UPGRADELOGMESSAGESEVERITY.UPGLM_INFORMATIONAL, projectName, pszFileName,
							SR.GetString("Project_UpgradeTargetFrameworkIdentifier", "Silverlight"));

						// SetPropertyValueEx needs IVsBuildPropertyStorage2. Without it the method
						// returns E_FAIL and the file is not added to the upgrade list.
						var props2 = pUpgradeBuildPropStg as IVsBuildPropertyStorage2;
						if (props2 != null) {
							// SilverlightVersion resolves to $(TargetFrameworkVersion), so the
							// rewritten import path resolves to \v5.0\ under the new setting.
							hr = props2.SetPropertyValueEx("SilverlightVersion", null, (uint)_PersistStorageType.PST_PROJECT_FILE, "$(TargetFrameworkVersion)");

							// Adds a conditional override: when MSBuildToolsVersion is 3.5,
							// TargetFrameworkVersion is v3.5.
							hr = props2.SetPropertyValueEx("TargetFrameworkVersion", "'$(MSBuildToolsVersion)' == '3.5'", (uint)_PersistStorageType.PST_PROJECT_FILE, "v3.5");

							// Once recorded here, WasProjectUpgraded reports the file, and a
							// cancel removes it again.
							AddProjectToUpgradeList(pszFileName);
						}
						else {
							hr = VSConstants.E_FAIL;
						}
						// Only the first matching import is rewritten per call.
						break;
					}
				}
			}

			// If no import matched, this is GetImports' code; otherwise it is the result of the
			// last SetPropertyValueEx, or E_FAIL.
			return hr;
		}

		/// <summary>
		/// Used for projects with no architecture flavor
		/// </summary>
		public int UpgradeProjectFlavor_CheckOnly(
			string pszFileName,
			Microsoft.VisualStudio.Shell.Interop.IVsUpgradeBuildPropertyStorage pUpgradeBuildPropStg,
			string pszProjFileXMLFragment,
			string pszUserFileXMLFragment,
			Shell.Interop.IVsUpgradeLogger pLogger,
			out int pUpgradeRequired,
			out Guid pguidNewProjectFactory) {

			ThreadHelper.ThrowIfNotOnUIThread(nameof(UpgradeProjectFlavor_CheckOnly));

			// Delegates to the object-typed overload, collapses its flag to 0 or 1, and returns
			// S_OK whatever the flag is.
			UpgradeProjectFlavor_CheckOnly(pszFileName, (object)pUpgradeBuildPropStg, pszProjFileXMLFragment, pszUserFileXMLFragment, pLogger, out uint upgrade, out pguidNewProjectFactory);
			pUpgradeRequired = upgrade == 0 ? 0 : 1;
			return VSConstants.S_OK;
		}

		/// <summary>
		/// Used for projects with no/any architecture flavor
		/// </summary>
		public void UpgradeProjectFlavor_CheckOnly(
			string pszFileName,
			object obj,
			string pszProjFileXMLFragment,
			string pszUserFileXMLFragment,
			Shell.Interop.IVsUpgradeLogger pLogger,
			out uint pUpgradeRequired,
			out Guid pguidNewProjectFactory) {

			ThreadHelper.ThrowIfNotOnUIThread(nameof(UpgradeProjectFlavor_CheckOnly));

			pUpgradeRequired = 0; // no upgrade necessary
			pguidNewProjectFactory = Guid.Empty; // do not upgrade project factory

			// obj can only be a Microsoft.VisualStudio.Shell.Interop.IVsUpgradeBuildPropertyStorage
			var props = (IVsUpgradeBuildPropertyStorage)obj;
			// A null argument skips every check and leaves no upgrade required.
			if (props != null) {
				string tfvString;
				props.GetPropertyValue("TargetFrameworkVersion", null, (uint)_PersistStorageType.PST_PROJECT_FILE, out tfvString);
				if (!String.IsNullOrEmpty(tfvString)) {
					// Any TargetFrameworkVersion sorting at or before v4.0 flags an upgrade
					// without looking at the imports.
					if (string.Compare(tfvString, "v3.0") <= 0 || string.Compare(tfvString, "v4.0") <= 0) {
						pUpgradeRequired = 0x20;
						return;
					}
				}

				Array imports, conditions;
				if (NativeMethods.Succeeded(props.GetImports(out imports, out conditions))) {
					// Each element is cast to string. The first v2.0, v3.0 or v4.0 Silverlight
					// import sets the flag and stops the scan.
					foreach (string import in imports) {
						if (import.IndexOf(@"Silverlight\v2.0\Microsoft.Silverlight.", StringComparison.OrdinalIgnoreCase) > 0 ||
							import.IndexOf(@"Silverlight\v3.0\Microsoft.Silverlight.", StringComparison.OrdinalIgnoreCase) > 0 ||
							import.IndexOf(@"Silverlight\v4.0\Microsoft.Silverlight.", StringComparison.OrdinalIgnoreCase) > 0) {
							pUpgradeRequired = 0x20;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// If TRUE is returned from UpgradeProjectFlavor_CheckOnly this method will be
		/// called if the project upgrade is cancelled on the final dialog.  Note the inners
		/// will be called in their own order, so any flavor that is called after this one
		/// can make its own decision about whether the inners should be called or not.
		/// </summary>
		public int OnUpgradeProjectFlavorCancelled(string pszFileName) {
			// Drops the file recorded by UpgradeProjectFlavor, so it no longer counts as upgraded.
			RemoveProjectFromUpgradeList(pszFileName);
			return VSConstants.S_OK;
		}
        #endregion
    }
}
