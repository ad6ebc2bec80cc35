// Stand-in for the IDE's SDK: the property page frame (Microsoft.VisualStudio.Editors.PropertyPages) that src/ uses.
// VBPropPageBase is the page object the IDE creates; it makes the page control (a PropPageUserControlBase),
// hands it the objects whose properties the page shows, and applies the page on demand. The control reads
// each PropertyControlData's initial value from those objects and writes the changed ones back.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Editors.PropertyPages
{
    [Flags]
    public enum ControlDataFlags
    {
        None = 0,
        /// <summary>The value is written when the page is applied.</summary>
        DTBCommit = 0x1,
        UsesTextBoxTextAsUnevaluatedProperty = 0x2,
        DynamicDefault = 0x4,
    }

    /// <summary>
    /// One property shown by a page: its name on the page's objects, the control that shows it, and
    /// optional delegates that move the value between the property and the controls.
    /// </summary>
    public class PropertyControlData
    {
        /// <summary>Shows the value in the controls; returns false if it did not.</summary>
        public delegate bool SetDelegate(Control control, PropertyDescriptor prop, object value);

        /// <summary>Reads the value from the controls; returns false to leave the property unchanged.</summary>
        public delegate bool GetDelegate(Control control, PropertyDescriptor prop, ref object value);

        private readonly SetDelegate _setter;
        private readonly GetDelegate _getter;

        public PropertyControlData(uint id, string name, Control formControl, ControlDataFlags flags)
            : this(id, name, formControl, null, null, flags)
        {
        }

        public PropertyControlData(uint id, string name, Control formControl, SetDelegate setter, GetDelegate getter, ControlDataFlags flags)
        {
            DispId = id;
            PropertyName = name;
            FormControl = formControl;
            _setter = setter;
            _getter = getter;
            Flags = flags;
        }

        public uint DispId { get; }
        public string PropertyName { get; }
        public Control FormControl { get; }
        public ControlDataFlags Flags { get; }

        /// <summary>The value read from the first object when the page was initialized or refreshed.</summary>
        public object InitialValue { get; private set; }

        public bool IsDirty { get; internal set; }

        private PropertyDescriptor GetDescriptor(object obj)
        {
            return obj == null ? null : TypeDescriptor.GetProperties(obj)[PropertyName];
        }

        /// <summary>Reads the property from the first object and shows it.</summary>
        internal void InitPropertyValue(object[] objects)
        {
            object obj = objects != null && objects.Length > 0 ? objects[0] : null;
            PropertyDescriptor prop = GetDescriptor(obj);
            InitialValue = prop?.GetValue(obj);
            IsDirty = false;
            if (_setter != null)
            {
                _setter(FormControl, prop, InitialValue);
            }
            else if (FormControl != null)
            {
                FormControl.Text = Convert.ToString(InitialValue, System.Globalization.CultureInfo.InvariantCulture) ?? "";
            }
        }

        /// <summary>Writes the value shown by the controls to every object.</summary>
        internal void ApplyPropertyValue(object[] objects)
        {
            if (objects == null)
            {
                return;
            }
            foreach (object obj in objects)
            {
                PropertyDescriptor prop = GetDescriptor(obj);
                if (prop == null || prop.IsReadOnly)
                {
                    continue;
                }
                object value = null;
                if (_getter != null)
                {
                    if (!_getter(FormControl, prop, ref value))
                    {
                        continue;
                    }
                }
                else if (FormControl != null)
                {
                    value = FormControl.Text;
                }
                else
                {
                    continue;
                }
                if (value != null && !prop.PropertyType.IsInstanceOfType(value) && value is IConvertible)
                {
                    value = Convert.ChangeType(value, prop.PropertyType, System.Globalization.CultureInfo.InvariantCulture);
                }
                prop.SetValue(obj, value);
            }
            InitialValue = GetDescriptor(objects.Length > 0 ? objects[0] : null)?.GetValue(objects[0]);
            IsDirty = false;
        }
    }

    /// <summary>The control of a property page: holds the page's property controls.</summary>
    public class PropPageUserControlBase : UserControl
    {
        protected PropertyControlData[] m_ControlData;

        /// <summary>True while the page fills its controls, so change handlers do not mark it dirty.</summary>
        protected bool m_fInsideInit;

        private object[] _objects;

        protected virtual PropertyControlData[] ControlData
        {
            get { return m_ControlData ?? new PropertyControlData[0]; }
        }

        /// <summary>The project whose browse objects the page was given.</summary>
        public IVsHierarchy ProjectHierarchy { get; private set; }

        protected bool PageRequiresScaling { get; set; } = true;

        public bool IsDirty
        {
            get
            {
                foreach (PropertyControlData data in ControlData)
                {
                    if (data.IsDirty)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>Marks the page dirty when a property's text control changes.</summary>
        protected void AddChangeHandlers()
        {
            foreach (PropertyControlData data in ControlData)
            {
                if (data.FormControl is TextBoxBase textBox)
                {
                    uint dispId = data.DispId;
                    textBox.TextChanged += (sender, e) =>
                    {
                        if (!m_fInsideInit)
                        {
                            SetDirty(dispId, true);
                        }
                    };
                }
            }
        }

        protected void SetDirty(uint dispId, bool readyToApply)
        {
            foreach (PropertyControlData data in ControlData)
            {
                if (data.DispId == dispId)
                {
                    data.IsDirty = true;
                }
            }
        }

        protected PropertyControlData GetPropertyControlData(string propertyName)
        {
            foreach (PropertyControlData data in ControlData)
            {
                if (string.Equals(data.PropertyName, propertyName, StringComparison.Ordinal))
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>Reads every property again from the page's objects and shows it.</summary>
        protected void RefreshPropertyValues()
        {
            bool insideInit = m_fInsideInit;
            m_fInsideInit = true;
            try
            {
                foreach (PropertyControlData data in ControlData)
                {
                    data.InitPropertyValue(_objects);
                }
            }
            finally
            {
                m_fInsideInit = insideInit;
            }
        }

        protected virtual string GetF1HelpKeyword()
        {
            return null;
        }

        protected virtual void PostInitPage()
        {
        }

        protected virtual void OnPageActivated(bool activated)
        {
        }

        /// <summary>
        /// Gives the page the objects it edits (the project's browse objects) and fills the controls from them.
        /// </summary>
        public void SetObjects(object[] objects)
        {
            _objects = objects;
            ProjectHierarchy = null;
            if (objects != null)
            {
                foreach (object obj in objects)
                {
                    if (obj is IVsBrowseObject browseObject
                        && browseObject.GetProjectItem(out IVsHierarchy hierarchy, out uint itemid) >= 0)
                    {
                        ProjectHierarchy = hierarchy;
                        break;
                    }
                }
            }
            RefreshPropertyValues();
            PostInitPage();
        }

        public void Activate(bool activated)
        {
            OnPageActivated(activated);
        }

        /// <summary>Writes the changed properties to the page's objects.</summary>
        public void Apply()
        {
            foreach (PropertyControlData data in ControlData)
            {
                if (data.IsDirty)
                {
                    data.ApplyPropertyValue(_objects);
                }
            }
        }

        public string HelpKeyword
        {
            get { return GetF1HelpKeyword(); }
        }
    }

    /// <summary>The page object that the IDE creates by its class id; it makes and hosts the page control.</summary>
    public abstract class VBPropPageBase
    {
        private PropPageUserControlBase _page;
        private object[] _objects;

        protected abstract string Title { get; }

        protected abstract Type ControlType { get; }

        protected virtual Control CreateControl()
        {
            return (Control)Activator.CreateInstance(ControlType, true);
        }

        public string PageTitle
        {
            get { return Title; }
        }

        /// <summary>The page control while the page is active.</summary>
        public PropPageUserControlBase PageControl
        {
            get { return _page; }
        }

        public void SetObjects(object[] objects)
        {
            _objects = objects;
            _page?.SetObjects(objects);
        }

        /// <summary>Creates the page control, fills it from the objects and activates it.</summary>
        public Control Activate()
        {
            if (_page == null)
            {
                _page = (PropPageUserControlBase)CreateControl();
                _page.SetObjects(_objects);
            }
            _page.Activate(true);
            return _page;
        }

        public bool IsPageDirty()
        {
            return _page != null && _page.IsDirty;
        }

        public void Apply()
        {
            _page?.Apply();
        }

        public void Deactivate()
        {
            if (_page != null)
            {
                _page.Activate(false);
                _page.Dispose();
                _page = null;
            }
        }
    }
}
