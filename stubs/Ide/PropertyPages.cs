// The IDE stand-in's own part: the project properties window. It lists the project's property pages by the class
// IDs that the project names (VSHPROPID_PropertyPagesCLSIDList), creates the page by its class ID from the loaded
// packages, hands it the project's browse object with the packages' extenders merged in, shows it in a frame and
// applies it on OK when it is dirty; OK saves the project in any case, as the IDE saves a project that a page changed.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Editors.PropertyPages;
using Microsoft.VisualStudio.Shell.Interop;

namespace IdeStandIn
{
    public partial class Ide
    {
        /// <summary>Shows the project's page whose title starts with the given text; false when there is none.</summary>
        public bool ShowPropertyPage(IVsHierarchy project, string title)
        {
            object list;
            ErrorHandler.ThrowOnFailure(project.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID2.VSHPROPID_PropertyPagesCLSIDList, out list));
            var page = ((string)list).Split(';').Select(CreatePage).FirstOrDefault(p => p != null && p.PageTitle.StartsWith(title, StringComparison.OrdinalIgnoreCase));
            if (page == null)
                return false;
            page.SetObjects(new object[] { new ExtendedBrowseObject(this, project) });
            using (var frame = new Form { Text = page.PageTitle, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink })
            {
                var control = page.Activate();
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Top = control.Bottom + 8, Left = 8 };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Top = ok.Top, Left = ok.Right + 8 };
                frame.Controls.AddRange(new Control[] { control, ok, cancel });
                frame.AcceptButton = ok;
                frame.CancelButton = cancel;
                if (frame.ShowDialog() == DialogResult.OK)
                {
                    if (page.IsPageDirty())
                    {
                        page.Apply();
                        Print("applied the {0} page", page.PageTitle);
                    }
                    Solution.SaveSolutionElement(0, project, 0);
                }
                page.Deactivate();
            }
            return true;
        }

        /// <summary>Creates a page by its class ID, as COM would, from the assemblies of the loaded packages.</summary>
        VBPropPageBase CreatePage(string clsid)
        {
            Guid guid;
            if (!Guid.TryParse(clsid, out guid))
                return null;
            var type = _packages.Values.Select(p => p.GetType().Assembly).Distinct().SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.GUID == guid && typeof(VBPropPageBase).IsAssignableFrom(t));
            return type == null ? null : (VBPropPageBase)Activator.CreateInstance(type, true);
        }
    }

    /// <summary>The project's browse object as the IDE hands it to a page: the project, with the extenders' properties.</summary>
    public class ExtendedBrowseObject : CustomTypeDescriptor, IVsBrowseObject
    {
        readonly IVsHierarchy _project;
        readonly object _extender;

        public ExtendedBrowseObject(Ide ide, IVsHierarchy project)
        {
            _project = project;
            _extender = ide.ProjectExtender(project);
        }

        public override PropertyDescriptorCollection GetProperties() { return TypeDescriptor.GetProperties(_extender); }
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes) { return TypeDescriptor.GetProperties(_extender); }
        public override object GetPropertyOwner(PropertyDescriptor pd) { return _extender; }

        public int GetProjectItem(out IVsHierarchy pHier, out uint pitemid)
        {
            pHier = _project;
            pitemid = VSConstants.VSITEMID_ROOT;
            return VSConstants.S_OK;
        }
    }
}
