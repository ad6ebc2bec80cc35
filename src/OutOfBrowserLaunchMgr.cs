using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Web.Silverlight;
using Microsoft.VisualStudio.Shell;

namespace Microsoft.VisualStudio.Silverlight
{
	/// <summary>
	/// This autonomous class abstracts access to info we may need
	/// reading, managing, updating the Silverlight OOB cache info
	/// </summary>
	internal class OutOfBrowserLaunchMgr
	{
        public string OfflineApplicationName
        {
            get
            {
                return "application.xap";
            }
        }

		private readonly SLProject _slProject;

		public OutOfBrowserLaunchMgr(SLProject slProject)
		{
			_slProject = slProject;
		}

		/// <summary>
		/// Given the specified vb project, get info for the corresponding
		/// out of browser app.
		/// </summary>
		/// <param name="projectName">Name of VB project whose out of browser info is needed or null for local project.</param>
		/// <param name="urlOfXapFile">(out) XapUrl of VB project.</param>
		/// <returns>true if found xap info for projectName.</returns>
		public bool GetOfflineXapUrlFromConsumingProject(string projectName, out string urlOfXapFile)
		{
			ThreadHelper.ThrowIfNotOnUIThread(nameof(GetOfflineXapUrlFromConsumingProject));

			urlOfXapFile = null;

			// A null, empty or matching name means the local project; its own xap in the output
			// folder is used without checking that the file exists.
			if (string.IsNullOrEmpty(projectName) || string.Compare(projectName, _slProject.ProjectName, StringComparison.OrdinalIgnoreCase) == 0)
			{
				// Try this project first
				urlOfXapFile = "file:///" + Path.Combine(_slProject.OutputDirectory, _slProject.XapFilename).Replace('\\', '/');
				return true;
			}

			List<IVsSilverlightProjectConsumer2> consumerList = ThreadHelper.JoinableTaskFactory.Run(async () => await GetProjectsConsumingOurXapAsync(projectName));
			// Only an unambiguous match is used; zero or several consumers with the same name
			// return false.
			if (consumerList.Count == 1)
			{
				uint outputCount;
				consumerList[0].CountOfSilverlightOutputs(out outputCount);
				// The first output whose info can be read wins, even if it references a different
				// project.
				for (uint idx = 0; idx < outputCount; idx++)
				{
					string xapUrl;
					bool noLaunch;
					string referencingHierarchy;
					// we ignore the noLaunch flag and search for webapp that can be debugged
					if (NativeMethods.Succeeded(consumerList[0].GetSilverlightOutputInfo(idx, out xapUrl, out noLaunch, out referencingHierarchy)))
					{
						urlOfXapFile = xapUrl;
						return true;
					}
				}
			}
			return false;
		}

        /// <summary>
        /// Given the specified vb project, get info for the corresponding
        /// out of browser app.
        /// </summary>
        /// <param name="projectName">Name of VB project whose out of browser info is needed or null for local project.</param>
        /// <param name="urlOfXapFile">(out) XapUrl of VB project.</param>
        /// <param name="applicationID">(out) The OOB loader's ID for the OOB offline application corresponding to VB project.</param>
        /// <param name="offlineFolder">(out) The folder where the OOB loader is currently storing the OOB offline application corresponding to VB project.</param>
        /// <returns>true if found xap info for projectName.</returns>
        public bool GetOfflineXapInfo(string projectName, out string urlOfXapFile, out string applicationID, out string offlineFolder)
		{
			ThreadHelper.ThrowIfNotOnUIThread(nameof(GetOfflineXapInfo));

			urlOfXapFile = null;
			applicationID = null;
			offlineFolder = null;

			// Unlike the consumer lookup, the local case requires the xap to already be registered
			// in the offline cache.
			if (string.IsNullOrEmpty(projectName))
			{
				string xapUrl = "file:///" + Path.Combine(_slProject.OutputDirectory, _slProject.XapFilename).Replace('\\', '/');
				if (GetOfflineApplicationInfo(xapUrl, out string appID, out string appFolder))
				{
					urlOfXapFile = xapUrl;
					applicationID = appID;
					offlineFolder = appFolder;
					return true;
				}
			}
			else
			{
				List<IVsSilverlightProjectConsumer2> consumerList = ThreadHelper.JoinableTaskFactory.Run(async () => await GetProjectsConsumingOurXapAsync(projectName));
				// Only a single consumer is searched; each of its outputs is tried until one has
				// an entry in the offline cache.
				if (consumerList.Count == 1)
				{
					uint outputCount;
					consumerList[0].CountOfSilverlightOutputs(out outputCount);
					for (uint idx = 0; idx < outputCount; idx++)
					{
						string xapUrl;
						bool noLaunch;
						string referencingHierarchy;
						// we ignore the noLaunch flag and search for webapp that can be debugged
						if (NativeMethods.Succeeded(consumerList[0].GetSilverlightOutputInfo(idx, out xapUrl, out noLaunch, out referencingHierarchy)))
						{
							// We have the xap url for the hosting web application
							// Now find the offline application folder and offline application id
							if (GetOfflineApplicationInfo(xapUrl, out string appID, out string appFolder))
							{
								urlOfXapFile = xapUrl;
								applicationID = appID;
								offlineFolder = appFolder;
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Look up application folder and Id in OOB loader cache, given url of xap file
		/// </summary>
		/// <param name="xapUrl">Url of xap file.</param>
		/// <param name="appID">(out) OOB offline application Id</param>
		/// <param name="offlineFolder">(out) OOB offline application Folder</param>
		/// <returns>true if offline info found</returns>
		protected bool GetOfflineApplicationInfo(string xapUrl, out string appID, out string offlineFolder)
		{
			ThreadHelper.ThrowIfNotOnUIThread(nameof(GetOfflineApplicationInfo));

			appID = null;
			offlineFolder = null;
			StreamReader sr = null;
			try
			{
				// Given a xap Url, find corresponding application Id in OOB loader's index
				Uri xapUri = new Uri(xapUrl);
				string host = xapUri.IsFile ? "localhost" : xapUri.Host;
				// The index is one Unicode text file per host under "Index", named after the host;
				// file-based xaps use "localhost". Any failure here, such as a malformed url or a
				// missing index file, is swallowed and reported as false.
				sr = new StreamReader(Path.Combine(GetSilverlightOfflineIndexFolder(), @"Index\") + host, Encoding.Unicode);
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					int index = line.IndexOf('\t');
					// Lines need a tab that is not the last character; lines without an id and url
					// pair are skipped.
					if (index != -1 && (index < line.Length - 1))
					{
						string availableID = line.Substring(0, index).Trim();
						string availableXapUri = line.Substring(index + 1).Trim();
						// Comparison uses the normalized absolute uri, so casing and escaping
						// differences in the caller's url do not prevent a match.
						if (string.Compare(xapUri.AbsoluteUri, availableXapUri, StringComparison.OrdinalIgnoreCase) == 0)
						{
							// The cache id is the index id with the host appended, e.g. id "123"
							// for a file xap gives "123.localhost", which is also the folder name.
							appID = availableID + '.' + host;
							offlineFolder = Path.Combine(GetSilverlightOfflineAppFolder(), appID);
							return true;
						}
					}
				}
			}
			catch
			{
				// ignore
			}
			finally
			{
				if (sr != null)
				{
					sr.Close();
				}
			}
			return false;
		}

		public async System.Threading.Tasks.Task<List<IVsSilverlightProjectConsumer2>> GetProjectsConsumingOurXapAsync(string projectName)
		{
			// The solution and hierarchy interfaces used below must be called on the main thread.
			await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

			List<IVsSilverlightProjectConsumer2> consumerList = new List<IVsSilverlightProjectConsumer2>();
			IVsSolution uiSolution = await _slProject.GetServiceAsync<IVsSolution>();
			if (uiSolution != null)
			{
				Guid slProjectGuid = _slProject.RootHierarchyItem.GetProjectIdGuid();

				// Find SL client projects that reference this SL web application and supports the IVsSilverlightConsumer2
				Guid projectType = Guid.Empty;
				uiSolution.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION, ref projectType, out IEnumHierarchies enumHier);
				if (enumHier != null)
				{
					IVsHierarchy[] arrayHier = new IVsHierarchy[1];
					// Hierarchies are fetched one at a time; the loop ends when Next reports no
					// more items or a non-zero result.
					while (enumHier.Next(1, arrayHier, out uint fetched) == 0 && fetched > 0)
					{
						// With a project name, only the project with that name (case-insensitive)
						// is examined; with none, every loaded project is.
						if (!string.IsNullOrEmpty(projectName))
						{
							if (string.Compare(new VsHierarchyItem(arrayHier[0]).Name, projectName, StringComparison.OrdinalIgnoreCase) != 0)
							{
								continue; 
							}
						}
						// Obtain IVsSilverlightProjectConsumer2 if it exists.
						// This is supported by the web projects, e.g. ASP.NET website,
						// ASP.NET web application and SL web application. So we need to check
						// each project in solution that is referencing this SL project
						if (arrayHier[0] is IVsSilverlightProjectConsumer2 iSlPrjConsumer)
						{
							// that supports the interface
							iSlPrjConsumer.CountOfSilverlightOutputs(out uint count);
							for (uint i = 0; i < count; i++)
							{
								string bstrSilverlightOutputUrl;
								bool fLaunchPickedOnce;
								string bstrGuidProjRef;
								if (NativeMethods.Succeeded(iSlPrjConsumer.GetSilverlightOutputInfo(i, out bstrSilverlightOutputUrl, out fLaunchPickedOnce, out bstrGuidProjRef)))
								{
									// A consumer is matched by the project guid it reports for the
									// output, so renaming a project does not affect matching.
									Guid projGuid = new Guid(bstrGuidProjRef);

									// if the consumer is referencing this project
									if (slProjectGuid.CompareTo(projGuid) == 0)
									{
										consumerList.Add(iSlPrjConsumer);
										// Each consumer is added at most once, even if several of
										// its outputs reference this project.
										break; // inner loop
									}
								}
							}
						}
					}
				}
			}
			return consumerList;
		}

		/// <summary>
		/// Look up sllauncher.exe through registry
		/// </summary>
		/// <returns>sllauncher.exe full pathname</returns>
		public string GetSLLauncherExe()
		{
			// The path is cached after the first lookup even when the file does not exist at the
			// fallback location, so callers still need to check it.
			if (string.IsNullOrEmpty(_slLauncherExe))
			{
				// Find Program File (x86) folder
				string progFilesX86Folder = SLUtil.GetProgramFilesX86();
				// Silverlight 4 Path
				_slLauncherExe = Path.Combine(progFilesX86Folder, @"Microsoft Silverlight\SLLauncher.exe");
				if (!File.Exists(_slLauncherExe))
				{
					// Silverlight 5 RC path
					_slLauncherExe = Path.Combine(SLPackage.GetSilverlightRuntimeInstallLocation(out bool bIs64BitOSOut), @"sllauncher.exe");
				}
			}
			return _slLauncherExe;
		}

		public string GetLauncherCmdLineForAppid(string appID, bool isDebugging)
		{
			if (isDebugging)
			{
				// The launcher takes the application id followed by an optional "debug" argument,
				// e.g. "123.localhost debug".
				return appID + " debug";
			}
			else
			{
				return appID;
			}
		}

		public string GetLauncherCmdLine(string xapPath, string originUrl, bool isDebugging)
		{
			// Paths and urls are wrapped in double quotes so spaces survive; a value containing a
			// quote would break the command line.
			string commandLine = "/overwrite /emulate:\"" + xapPath + "\" /origin:\"" + originUrl + "\"";
			if (isDebugging)
			{
				commandLine += " debug";
			}
			return commandLine;
		}

		/// <summary>
		/// Computed once and cached for the lifetime of this object; later OS or folder changes are
		/// not picked up.
		/// </summary>
		public string GetSilverlightOfflineIndexFolder()
		{
			if (_offlineIndexFolder == null)
			{
				if (Environment.OSVersion.Version.Major >= 6)
				{
					// Vista, Win2008, Win7, Win2008 R2, we always run it in low integrity level
					_offlineIndexFolder = Path.Combine(SLUtil.GetLocalLowFolder(),  @"Microsoft\Silverlight\OutOfBrowser");
				}
				else
				{
					_offlineIndexFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),  @"Microsoft\Silverlight\OutOfBrowser");
				}
			}
			return _offlineIndexFolder;
		}

		public string GetSilverlightOfflineAppFolder()
		{
			ThreadHelper.ThrowIfNotOnUIThread(nameof(GetSilverlightOfflineAppFolder));

			// The app folder depends on whether the app is elevated, while the index folder does
			// not, so the two can differ on Windows 6.0 and later.
			if (Environment.OSVersion.Version.Major >= 6 && !_slProject.IsElevatedOutOfBrowserApp)
			{
				// Vista, Win2008, Win7, Win2008 R2, non-elevated apps run in Low integrity level
				return Path.Combine(SLUtil.GetLocalLowFolder(), @"Microsoft\Silverlight\OutOfBrowser");
			}
			else
			{
				// Downlevel OSes and elevated apps
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),  @"Microsoft\Silverlight\OutOfBrowser");
			}
		}

		private string _offlineIndexFolder;
		private string _slLauncherExe;
	}
}
