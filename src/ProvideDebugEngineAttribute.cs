/*
 * A registration attribute that writes a debug engine entry under AD7Metrics\Engine\{id} when the
 * package is registered. The entry holds the given friendly name as its default value, a fixed set
 * of capability flags and class IDs, and an IncompatibleList subkey of engine GUIDs. Register also
 * lists the same id under ExceptionAssistant\KnownEngines. Unregister does nothing.
 */
using System;
using Microsoft.VisualStudio.Shell;
using Context = Microsoft.VisualStudio.Shell.RegistrationAttribute.RegistrationContext;

namespace Microsoft.VisualStudio.Silverlight
{
    ///<summary>
    ///This attribute registers the Silverlight debug engine
    ///</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    internal class ProvideDebugEngineAttribute : RegistrationAttribute
    {
        /// <summary>
        /// Appended to both key paths exactly as passed; it is not formatted or validated.
        /// </summary>
        private readonly string _id; //guid
		private readonly string _name; //friendly name

        public ProvideDebugEngineAttribute(string name, string id)
        {
            _name = name;
            _id = id;
        }

        public override void Register(Context context)
        {  
            // CreateKey resolves this path relative to the registration context's root, not as an
            // absolute registry path.
            var debugKey = "AD7Metrics\\Engine\\" + _id;
			using (var key = context.CreateKey(debugKey))
			{
				// An empty value name sets the key's default value.
				key.SetValue("", _name);
				key.SetValue("AlwaysLoadProgramProviderLocal", 0);
				key.SetValue("Attach", 1);
				key.SetValue("AutoSelectPriority", 11);
				key.SetValue("CallstackBP", 1);
				key.SetValue("CLSID", "{7386310B-D5CB-4369-9BDD-609B3F103914}");
				key.SetValue("ConditionalBP", 1);
				key.SetValue("DataBP", 0);
				key.SetValue("Disassembly", 1);
				key.SetValue("Embedded", 0);
				key.SetValue("ENC", 1);
				key.SetValue("EngineCanWatchProcess", 0);
				key.SetValue("Exceptions", 1);
				key.SetValue("FunctionBP", 1);
				key.SetValue("HitCountBP", 1);
				key.SetValue("Interop", 0);
				key.SetValue("JITDebug", 0);
				key.SetValue("Name", "Silverlight");
				key.SetValue("PortSupplier", "{708C1ECA-FF48-11D2-904F-00C04FA302A1}");
				key.SetValue("ProgramProvider", "{7386310B-D5CB-4369-9BDD-609B3F103914}");
				key.SetValue("Registers", 1);
				key.SetValue("RemoteDebugging", 1);
				key.SetValue("Runtime", "{6FEF44D0-39E7-4C77-BE8E-C9F8CF988630}");
				key.SetValue("SetNextStatement", 1);
				key.SetValue("SqlClr", 0);
				key.SetValue("SuspendThread", 1);

				using (var subKey = key.CreateSubkey("IncompatibleList"))
				{
					subKey.SetValue("GUID_WorkflowDebugEngine", "{6589AE11-3B51-494A-AC77-91DA1B53F35A}");
					subKey.SetValue("guidCOMPlusNativeEng", "{92EF0900-2251-11D2-B72E-0000F87572EF}");
					subKey.SetValue("guidCOMPlusOnlyEng", "{449EC4CC-30D2-4032-9256-EE18EB41B62B}");
					subKey.SetValue("guidNativeOnlyEng", "{3B476D35-A401-11D2-AAD4-00C04F990171}");
					subKey.SetValue("guidScriptEng", "{F200A7E7-DEA5-11D0-B854-00A0244A1DE2}");
				}
			}

			var exceptionKey = "ExceptionAssistant\\KnownEngines\\" + _id;
			// Writes the same id and friendly name a second time, under the exception assistant's
			// known engines.
			using (var key = context.CreateKey(exceptionKey))
			{
				key.SetValue("", _name);
			}
        }

        public override void Unregister(Context context)
        {
            // Inherited classes can override this method to 
            // add custom unregistration tasks.
        }
    }
}
