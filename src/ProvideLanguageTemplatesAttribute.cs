/*
 * A registration attribute that links a language's project type to the flavored project type it
 * describes. Register first writes one value under the project factory's LanguageTemplates key,
 * named by the language GUID and holding the flavored project GUID. It then creates the flavored
 * project's own key with its description, owning package, template language and template group,
 * plus a SilverlightProperties subkey of per-language settings. Every value comes straight from a
 * constructor argument except ShowOnlySpecifiedTemplates, which is always 0.
 */
using System;
using System.Globalization;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Context = Microsoft.VisualStudio.Shell.RegistrationAttribute.RegistrationContext;

namespace Microsoft.VisualStudio.Silverlight
{
	/// <summary>
	/// AllowMultiple lets one package class carry one instance per language, and Inherited applies
	/// the attribute to derived classes when attributes are read with inheritance.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	internal sealed class ProvideLanguageTemplatesAttribute : RegistrationAttribute
	{
		private readonly string _projectFactory;
		private readonly string _languageProjectGuid;
		private readonly string _languageName;
		private readonly string _languageGuid;
		private readonly string _description;
		private readonly string _templateGroup;
		private readonly string _aspNetLanguage;
		private readonly string _codeFileExtension;
		private readonly string _defaultProjectTemplate;
		private readonly string _languageDisplayString;
		private readonly string _propertyPagesToRemove;
		private readonly string _rootIcon;
		private readonly string _templateFolder;
		private readonly string _silverlightProjectGuid;

		/// <summary>
		/// The arguments are stored unchanged and not validated; the GUID strings go into key names
		/// and values exactly as passed.
		/// </summary>
		public ProvideLanguageTemplatesAttribute(string projectFactory, string languageGuid, string silverlightProjectGuid, string description, string languageName, string languageProjectGuid, string templateGroup, string aspNetLanguage, string codeFileExtension, string defaultProjectTemplate, string languageDisplayString, string propertyPagesToRemove, string rootIcon, string templateFolder)
		{

			// language guid is always csharp or vb guid ex: "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"
			// Silverlight project guid is what we are registering - "{A1591282-1198-4647-A2B1-27E5FF5F6F3B}"
			_projectFactory = projectFactory;
			_languageGuid = languageGuid;
			_silverlightProjectGuid = silverlightProjectGuid;

			// package name for project guid - csharp or vb packages
			_description = description;

			// package name for language
			_languageName = languageName;

			// this is the guid for the language package (csharp or vb)
			_languageProjectGuid = languageProjectGuid;

			// template group we are registering for
			_templateGroup = templateGroup;

			_aspNetLanguage = aspNetLanguage;
			_codeFileExtension = codeFileExtension;
			_defaultProjectTemplate = defaultProjectTemplate;
			_languageDisplayString = languageDisplayString;
			_propertyPagesToRemove = propertyPagesToRemove;
			_rootIcon = rootIcon;
			_templateFolder = templateFolder;
		}

		public override void Register(Context context)
		{
			// InvariantCulture keeps the key path the same whatever the machine's culture settings
			// are.
			string languageTemplatesKey = string.Format(CultureInfo.InvariantCulture, @"Projects\{0}\LanguageTemplates", _projectFactory);
			using (var key = context.CreateKey(languageTemplatesKey))
			{
				// add the key registration that is required for project language guids to be located.
				key.SetValue(_languageGuid, _silverlightProjectGuid);
			}

			var projectKey = string.Format(CultureInfo.InvariantCulture, @"Projects\{0}", _silverlightProjectGuid);
			using (var key = context.CreateKey(projectKey))
			{
				// A null value name writes the key's default value.
				key.SetValue(null, _description);
				key.SetValue("Package", _languageProjectGuid);
				key.SetValue("Language(VsTemplate)", _languageName);
				key.SetValue("ShowOnlySpecifiedTemplates(VsTemplate)", 0);
				key.SetValue("TemplateGroupIDs(VsTemplate)", _templateGroup);
				// Seven per-language strings are copied into this subkey exactly as they were
				// passed to the constructor.
				using (var subKey = key.CreateSubkey("SilverlightProperties"))
				{
					subKey.SetValue("AspNetLanguage", _aspNetLanguage);
					subKey.SetValue("CodeFileExtension", _codeFileExtension);
					subKey.SetValue("DefaultProjectTemplate", _defaultProjectTemplate);
					subKey.SetValue("LanguageDisplayString", _languageDisplayString);
					subKey.SetValue("PropertyPagesToRemove", _propertyPagesToRemove);
					subKey.SetValue("RootIcon", _rootIcon);
					subKey.SetValue("TemplateFolder", _templateFolder);
				}
			}
		}

		/// <summary>
		/// Writes and deletes nothing, so the keys created by Register are not removed here.
		/// </summary>
		public override void Unregister(Context context)
		{
			// nothing required
		}
	}
}
