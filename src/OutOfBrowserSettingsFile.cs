/*
 * Holds the settings of an out-of-browser settings XML document in fields, loads them from a file
 * or element, and writes them back as indented XML. Load clears every setting and then hands the
 * root element to LoadFromXml, which finds each wrapper element and its child by exact tag name
 * and assigns values through the property setters. Each setter raises Dirty only when the value
 * actually changes; ClearSettings, the end of LoadFromXml and Write reset it. Write builds a fresh
 * document with CreateNewXml and streams it to the file; CreateNewXml leaves out attributes and
 * elements whose values are empty or out of range.
 */
using System;
using System.Xml;

namespace Microsoft.VisualStudio.Silverlight
{
    /// <summary>
    /// Reads and writes the settings of an OutOfBrowserSettings.xml document
    /// </summary>
    internal class OutOfBrowserSettingsFile
    {
        /// <summary>
        /// Element names, attribute names and fixed attribute values used when reading and writing.
        /// The dotted names are the wrapper elements around each section. Icon16 through Icon128
        /// are the exact Size attribute values that GetNode matches, so a file written as "16, 16"
        /// would not match.
        /// </summary>
        internal struct xmlDefinitions
        {
            public const string Root = "OutOfBrowserSettings";
            public const string ShortName = "ShortName";
            public const string GPUAccel = "EnableGPUAcceleration";
            public const string Icons = "OutOfBrowserSettings.Icons";
            public const string Blurb = "OutOfBrowserSettings.Blurb";
            public const string OOBWindowSettings = "OutOfBrowserSettings.WindowSettings";
            public const string OOBSecuritySettings = "OutOfBrowserSettings.SecuritySettings";
            public const string Icon = "Icon";

            public const string WindowSettings = "WindowSettings";
            public const string SecuritySettings = "SecuritySettings";
            
            public const string Title = "Title";
            public const string Height = "Height";
            public const string Width = "Width";
            public const string Size = "Size";
            public const string Icon16 = "16,16";
            public const string Icon32 = "32,32";
            public const string Icon48 = "48,48";
            public const string Icon128 = "128,128";
            public const string ElevatedPermissions = "ElevatedPermissions";
            public const string ShowInstallMenuItem = "ShowInstallMenuItem";

            /// <summary>
            /// Values that IsElevated writes to ElevatedPermissions; only ElevRequired counts as
            /// elevated when read back.
            /// </summary>
            public const string ElevRequired = "Required";
            public const string ElevNotRequired = "NotRequired";

            /// <summary>
            /// Manual and CenterScreen are the values that UseManualWindowLocation writes to
            /// WindowStartupLocation.
            /// </summary>
            public const string WindowStartupLocation = "WindowStartupLocation";
            public const string Top = "Top";
            public const string Left = "Left";
            public const string Manual = "Manual";
            public const string CenterScreen = "CenterScreen";

            public const string WindowStyle = "WindowStyle";
            public const string WindowStyleNone = "None";
            public const string WindowStyleSBW = "SingleBorderWindow";
            public const string WindowStyleBRCW = "BorderlessRoundCornersWindow";
        }

        private string _title;
        private string _shortName;
        private string _description;
        private string _icon16x16;
        private string _icon32x32;
        private string _icon48x48;
        private string _icon128x128;
        /// <summary>
        /// A height or width of 0 means unset; CreateNewXml writes these only when they are greater
        /// than 0.
        /// </summary>
        private int _Height;
        private int _Width;
        /// <summary>
        /// -1 marks Top and Left as unset; CreateNewXml writes them only when they are 0 or more,
        /// and ClearSettings restores -1.
        /// </summary>
        private int _Top = -1;
        private int _Left = -1;
        private string _WindowStartupLocation;
        private string _WindowStyle;
        private bool _GPUAcceleration;

        private string _elevatedPermissions;
        /// <summary>
        /// Defaults to true, which matches LoadFromXml: only an explicit "False" attribute turns
        /// the menu item off.
        /// </summary>
        private bool _ShowInstallMenuItem = true;

        /// <summary>
        /// Indicates whether the OutOfBrowserSetting.XML file has been modified since the last save.
        /// </summary>
        public bool Dirty
        {
            // Set by any property setter that changes a value; cleared by ClearSettings, at the
            // end of LoadFromXml, and after Write finishes.
            get;
            set;
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                // String.Compare treats null as less than any string, so a change from null to an
                // empty string still counts as a change and sets Dirty. For example, the first
                // ClearSettings on a new instance turns the null title into "" and sets Dirty,
                // which ClearSettings then resets.
                if (String.Compare(_title, value) != 0)
                {
                    _title = value;
                    Dirty = true;
                }
            }
        }

        /// <summary>
        /// GPUAcceleration setting
        /// </summary>
        public bool GPUAcceleration
        {
            get
            {
                return _GPUAcceleration;
            }
            set
            {
                if (_GPUAcceleration != value)
                {
                    _GPUAcceleration = value;
                    Dirty = true;
                }
            }
        }

        /// <summary>
        /// ShowInstallMenuItem setting.
        /// </summary>
        public bool ShowInstallMenuItem
        {
            get
            {
                return _ShowInstallMenuItem;
            }
            set
            {
                if (_ShowInstallMenuItem != value)
                {
                    _ShowInstallMenuItem = value;
                    Dirty = true;
                }
            }
        }

        public int Height
        {
            get
            {
                return _Height;
            }
            set
            {
                if (_Height != value)
                {
                    _Height = value;
                    Dirty = true;
                }
            }
        }

        public int Width
        {
            get
            {
                return _Width;
            }
            set
            {
                if (_Width != value)
                {
                    _Width = value;
                    Dirty = true;
                }
            }
        }

        public int Top
        {
            get
            {
                return _Top;
            }
            set
            {
                if (_Top != value)
                {
                    _Top = value;
                    Dirty = true;
                }
            }
        }

        public int Left
        {
            get
            {
                return _Left;
            }
            set
            {
                if (_Left != value)
                {
                    _Left = value;
                    Dirty = true;
                }
            }
        }

        /// <summary>
        /// ShortName setting.
        /// </summary>
        public string ShortName
        {
            get
            {
                return _shortName;
            }
            set
            {
                if (String.Compare(_shortName, value) != 0)
                {
                    _shortName = value;
                    Dirty = true;
                }
            }
        }

        /// <summary>
        /// Description setting.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (String.Compare(_description, value) != 0)
                {
                    _description = value;
                    Dirty = true;
                }
            }
        }

        /// <summary>
        /// 16x16 icon
        /// </summary>
        public string Icon16x16
        {
            get
            {
                return _icon16x16;
            }
            set
            {
                if (String.Compare(_icon16x16, value) != 0)
                {
                    _icon16x16 = value;
                    Dirty = true;
                }
            }
        }

        /// <summary>
        /// 32x32 icon
        /// </summary>
        public string Icon32x32
        {
            get
            {
                return _icon32x32;
            }
            set
            {
                if (String.Compare(_icon32x32, value) != 0)
                {
                    _icon32x32 = value;
                    Dirty = true;
                }
            }
        }

        /// <summary>
        /// 48x48 icon
        /// </summary>
        public string Icon48x48
        {
            get
            {
                return _icon48x48;
            }
            set
            {
                if (String.Compare(_icon48x48, value) != 0)
                {
                    _icon48x48 = value;
                    Dirty = true;
                }
            }
        }

        /// <summary>
        /// 128x128 icon
        /// </summary>
        public string Icon128x128
        {
            get
            {
                return _icon128x128;
            }
            set
            {
                if (String.Compare(_icon128x128, value) != 0)
                {
                    _icon128x128 = value;
                    Dirty = true;
                }
            }
        }

        /// <summary>
        /// ElevatedPermissions setting exposed as string
        /// </summary>
        public string ElevatedPermissions
        {
            get
            {
                return _elevatedPermissions;
            }
            set
            {
                if (String.Compare(_elevatedPermissions, value) != 0)
                {
                    _elevatedPermissions = value;
                    Dirty = true;
                }
            }
        }

        /// <summary>
        /// ElevatedPermissions setting exposed as bool
        /// </summary>
        public bool IsElevated
        {
            get
            {
                // True only for the exact text "Required". "NotRequired", any other text, an empty
                // string or null all read as false.
                return (!String.IsNullOrEmpty(ElevatedPermissions) && String.Compare(ElevatedPermissions, xmlDefinitions.ElevRequired) == 0);
            }
            set
            {
                if (value)
                {
                    this.ElevatedPermissions = xmlDefinitions.ElevRequired;
                }
                else
                {
                    // Clearing the flag leaves an empty value alone, so no security section is
                    // written. A value that was already set becomes "NotRequired", so CreateNewXml
                    // still writes the security section.
                    if (!String.IsNullOrEmpty(ElevatedPermissions))
                    {
                        this.ElevatedPermissions = xmlDefinitions.ElevNotRequired;
                    }
                }
            }
        }

        /// <summary>
        /// WindowStartLocation setting
        /// </summary>
        public string WindowStartupLocation
        {
            get
            {
                return _WindowStartupLocation;
            }
            set
            {
                if (String.Compare(_WindowStartupLocation, value) != 0)
                {
                    _WindowStartupLocation = value;
                    Dirty = true;
                }
            }
        }

        /// <summary>
        /// Window Style Setting
        /// </summary>
        public string WindowStyle
        {
            get
            {
                return _WindowStyle;
            }
            set
            {
                if (String.Compare(_WindowStyle, value) != 0)
                {
                    _WindowStyle = value;
                    Dirty = true;
                }
            }
        }

        /// <summary>
        /// UseManualWindowLocation settings exposed as bool
        /// </summary>
        public bool UseManualWindowLocation
        {
            get
            {
                // True only when the location is exactly "Manual"; "CenterScreen", an empty string
                // or any other text reads as false.
                return (!String.IsNullOrEmpty(WindowStartupLocation) && String.Compare(WindowStartupLocation, xmlDefinitions.Manual) == 0);
            }
            set
            {
                if (value)
                {
                    this.WindowStartupLocation = xmlDefinitions.Manual;
                }
                else
                {
                    // As with IsElevated, turning this off keeps an empty location empty and
                    // replaces any set value with "CenterScreen".
                    if (!String.IsNullOrEmpty(WindowStartupLocation))
                    {
                        this.WindowStartupLocation = xmlDefinitions.CenterScreen;
                    }
                }
            }
        }

        /// <summary>
        /// Clears all the OutOfBrowser settings.
        /// </summary>
        public void ClearSettings()
        {
            // These assignments go through the setters and may set Dirty. The Dirty = false below
            // resets it.
            Title = String.Empty;
            ShortName = String.Empty;
            Description = String.Empty;
            Icon16x16 = String.Empty;
            Icon32x32 = String.Empty;
            Icon48x48 = String.Empty;
            Icon128x128 = String.Empty;
            Height = 0;
            Width = 0;
            Top = -1;
            Left = -1;
            GPUAcceleration = false;
            ShowInstallMenuItem = true;
            Dirty = false;

            // These three fields are assigned directly, after Dirty has been reset, so clearing
            // them does not mark the settings as changed.
            _elevatedPermissions = String.Empty;
            _WindowStartupLocation = String.Empty;
            _WindowStyle = String.Empty;
        }

        public void Load(string filename)
        {
            // Clearing first means any value missing from the file ends up at its default rather
            // than keeping an earlier value. LoadFromXml called on its own does not clear, so a
            // missing section there keeps its previous values.
            ClearSettings();

            XmlDocument reader = new XmlDocument();
            reader.PreserveWhitespace = false;
            // Throws if the file cannot be read or is not well-formed XML. The settings are
            // already cleared at that point, and the exception reaches the caller.
            reader.Load(filename);
            XmlElement docElement = reader.DocumentElement;

            LoadFromXml(docElement);
        }

        public void LoadFromXml(XmlElement docElement)
        {
            // A null element returns at once, leaving every setting and Dirty unchanged.
            if (docElement == null)
            {
                return;
            }

            //
            // Read GPUAccel and ShowInstallMenuItem and ShortName attributes off the OutOfBrowserSettings element
            //
            this.GPUAcceleration = String.Compare(docElement.GetAttribute(xmlDefinitions.GPUAccel), bool.TrueString, true) == 0;
            // GetAttribute returns an empty string when the attribute is absent. GPUAcceleration
            // becomes true only for "True" in any letter case. ShowInstallMenuItem becomes false
            // only for "False" in any letter case, so an absent attribute or any other text gives
            // true.
            this.ShowInstallMenuItem = String.Compare(docElement.GetAttribute(xmlDefinitions.ShowInstallMenuItem), bool.FalseString, true) != 0;
            // An absent ShortName attribute sets an empty string.
            this.ShortName = docElement.GetAttribute(xmlDefinitions.ShortName);

            //
            // Blurb
            //
            XmlElement blurb = GetNode(docElement, xmlDefinitions.Blurb, null, null);
            // GetNode searches only direct children and returns the first match. The blurb text is
            // trimmed, so surrounding whitespace does not count as part of the description.
            if (blurb != null)
            {
                this.Description = blurb.InnerText.Trim();
            }

            //
            // WindowSettings
            //
            XmlElement windowSettings = GetNode(docElement, xmlDefinitions.OOBWindowSettings, null, null);
            if (windowSettings != null)
            {
                // The attributes are on the WindowSettings child inside the wrapper, not on the
                // wrapper itself.
                XmlElement node = GetNode(windowSettings, xmlDefinitions.WindowSettings, null, null);
                if (node != null)
                {
                    this.Title = node.GetAttribute(xmlDefinitions.Title);

                    int nVal;
                    // When an attribute is absent or is not an integer, TryParse fails and the
                    // current value is kept (0, or -1 for Top and Left, after Load). A negative
                    // value is accepted: Top="-5" is stored, but CreateNewXml would later leave it
                    // out because it is below 0.
                    if (Int32.TryParse(node.GetAttribute(xmlDefinitions.Height), out nVal))
                    {
                        this.Height = nVal;
                    }

                    if (Int32.TryParse(node.GetAttribute(xmlDefinitions.Width), out nVal))
                    {
                        this.Width = nVal;
                    }

                    if (Int32.TryParse(node.GetAttribute(xmlDefinitions.Top), out nVal))
                    {
                        this.Top = nVal;
                    }

                    if (Int32.TryParse(node.GetAttribute(xmlDefinitions.Left), out nVal))
                    {
                        this.Left = nVal;
                    }

                    // Absent attributes give empty strings, so these values are not written back
                    // unless the file had them.
                    this.WindowStartupLocation = node.GetAttribute(xmlDefinitions.WindowStartupLocation);
                    this.WindowStyle = node.GetAttribute(xmlDefinitions.WindowStyle);
                }
            }
            //
            // SecuritySettings
            //
            XmlElement securitySettings = GetNode(docElement, xmlDefinitions.OOBSecuritySettings, null, null);
            if (securitySettings != null)
            {
                XmlElement node = GetNode(securitySettings, xmlDefinitions.SecuritySettings, null, null);
                if (node != null)
                {
                    // Stored as written in the file. IsElevated interprets it, and only "Required"
                    // counts as elevated.
                    this.ElevatedPermissions = node.GetAttribute(xmlDefinitions.ElevatedPermissions);
                }
            }

            //
            // Icons
            //
            XmlElement icons = GetNode(docElement, xmlDefinitions.Icons, null, null);
            if (icons != null)
            {
                // Each icon is the first Icon child whose Size attribute equals the given text
                // exactly. Sizes that are not found leave that icon empty.
                XmlElement node = GetNode(icons, xmlDefinitions.Icon, xmlDefinitions.Size, xmlDefinitions.Icon16);
                if (node != null)
                {
                    this.Icon16x16 = node.InnerText.Trim();
                }

                node = GetNode(icons, xmlDefinitions.Icon, xmlDefinitions.Size, xmlDefinitions.Icon32);
                if (node != null)
                {
                    this.Icon32x32 = node.InnerText.Trim();
                }

                node = GetNode(icons, xmlDefinitions.Icon, xmlDefinitions.Size, xmlDefinitions.Icon48);
                if (node != null)
                {
                    this.Icon48x48 = node.InnerText.Trim();
                }

                node = GetNode(icons, xmlDefinitions.Icon, xmlDefinitions.Size, xmlDefinitions.Icon128);
                if (node != null)
                {
                    this.Icon128x128 = node.InnerText.Trim();
                }
            }

            // The load has ended, clear the Dirty bit
            Dirty = false;
        }

        /// <summary>
        /// Each call writes a completely new document, so content in the existing file that this
        /// class does not model is not kept.
        /// </summary>
        public void Write(string filename)
        {
            XmlNodeReader xr = new XmlNodeReader(CreateNewXml());
            // With a null encoding, XmlTextWriter writes UTF-8. Opening the file creates it or
            // replaces an existing file.
            XmlTextWriter tw = new XmlTextWriter(filename, null);
            tw.Formatting = Formatting.Indented;

            // WriteNode copies the reader's current node and moves past it, so this loop copies
            // top-level nodes until the reader reaches the end.
            while (!xr.EOF)
            {
                tw.WriteNode(xr, false);
            }
            tw.Flush();
            tw.Close();
            // Reached only if writing and closing did not throw, so a failed write leaves Dirty as
            // it was.
            Dirty = false;
        }

        /// <summary>
        /// Returns the XmlElement child of the specified node with the specified attributes.
        /// </summary>
        private XmlElement GetNode(XmlElement parent, string tagName, string attrib, string attribValue)
        {
            // Compares the element's qualified Name, prefix included, with the tag exactly. When
            // attrib is null, the first element with that tag is returned whatever its attributes;
            // otherwise its attrib value must equal attribValue.
            foreach (XmlNode child in parent.ChildNodes)
            {
                if ((child is XmlElement) && (child.Name == tagName))
                {
                    if (attrib == null || String.Compare(((XmlElement)child).GetAttribute(attrib), attribValue) == 0)
                    {
                        return child as XmlElement;
                    }
                }
            }
            return null;
        }

        private XmlDocument CreateNewXml()
        {
            var doc = new XmlDocument();
            // Passes a null namespace, so the standalone file's elements are in no namespace.
            var root = CreateNewXml(doc, null);
            doc.AppendChild(root);
            return doc;
        }

        /// <summary>
        /// Creates XML from the model available in the control properties.
        /// </summary>
        public XmlElement CreateNewXml(XmlDocument outOfBrowserDocument, string nameSpace)
        {
            // All child elements are created with the same nameSpace, so a caller can build this
            // element inside another document and namespace.
            XmlElement node = outOfBrowserDocument.CreateElement(xmlDefinitions.Root, nameSpace);

            // GPUAcceleration and ShowInstallMenuItem are written only together with a non-empty
            // ShortName. Without a ShortName, reloading gives GPUAcceleration false and
            // ShowInstallMenuItem true, whatever they were before.
            if (!String.IsNullOrEmpty(ShortName))
            {
                node.SetAttribute(xmlDefinitions.ShortName, ShortName); 
                // bool.ToString gives "True" or "False", which LoadFromXml compares without regard
                // to letter case.
                node.SetAttribute(xmlDefinitions.GPUAccel, GPUAcceleration.ToString());
                node.SetAttribute(xmlDefinitions.ShowInstallMenuItem, ShowInstallMenuItem.ToString());
            }

            if (!String.IsNullOrEmpty(Description))
            {
                XmlElement blurb = outOfBrowserDocument.CreateElement(xmlDefinitions.Blurb, nameSpace);
                blurb.InnerText = Description;
                node.AppendChild(blurb);
            }

            // WindowSettings
            XmlElement windowSettingsWrapper = outOfBrowserDocument.CreateElement(xmlDefinitions.OOBWindowSettings, nameSpace);
            // The window settings wrapper, its child and the Title attribute are always written,
            // even when every window value is unset.
            node.AppendChild(windowSettingsWrapper);

            XmlElement windowSettings = outOfBrowserDocument.CreateElement(xmlDefinitions.WindowSettings, nameSpace);
            windowSettingsWrapper.AppendChild(windowSettings);
            windowSettings.SetAttribute(xmlDefinitions.Title, Title);

            // A value of 0 or less is left out, so it reads back as 0.
            if (Height > 0)
            {
                windowSettings.SetAttribute(xmlDefinitions.Height, Height.ToString());
            }

            if (Width > 0)
            {
                windowSettings.SetAttribute(xmlDefinitions.Width, Width.ToString());
            }

            // A value of 0 is written; only negative values such as the -1 default are left out.
            if (Top >= 0)
            {
                windowSettings.SetAttribute(xmlDefinitions.Top, Top.ToString());
            }

            if (Left >= 0)
            {
                windowSettings.SetAttribute(xmlDefinitions.Left, Left.ToString());
            }

            if (!String.IsNullOrEmpty(WindowStartupLocation))
            {
                windowSettings.SetAttribute(xmlDefinitions.WindowStartupLocation, WindowStartupLocation);
            }

            if (!String.IsNullOrEmpty(WindowStyle))
            {
                windowSettings.SetAttribute(xmlDefinitions.WindowStyle, WindowStyle);
            }

            // SecuritySettings
            if (!String.IsNullOrEmpty(ElevatedPermissions))
            {
                XmlElement securitySettingsWrapper = outOfBrowserDocument.CreateElement(xmlDefinitions.OOBSecuritySettings, nameSpace);
                node.AppendChild(securitySettingsWrapper);

                XmlElement securitySettings = outOfBrowserDocument.CreateElement(xmlDefinitions.SecuritySettings, nameSpace);
                securitySettingsWrapper.AppendChild(securitySettings);
                securitySettings.SetAttribute(xmlDefinitions.ElevatedPermissions, ElevatedPermissions);
            }

            // Icons
            XmlElement iconsNode = outOfBrowserDocument.CreateElement(xmlDefinitions.Icons, nameSpace);
            // The Icons wrapper is always written, and it may end up with no Icon children.
            node.AppendChild(iconsNode);

            AddIconNode(iconsNode, xmlDefinitions.Icon16, Icon16x16, nameSpace);
            AddIconNode(iconsNode, xmlDefinitions.Icon32, Icon32x32, nameSpace);
            AddIconNode(iconsNode, xmlDefinitions.Icon48, Icon48x48, nameSpace);
            AddIconNode(iconsNode, xmlDefinitions.Icon128, Icon128x128, nameSpace);

            return node;
        }

        /// <summary>
        /// Helper function to add the specified icon to the icons section.
        /// </summary>
        private void AddIconNode(XmlElement parent, string size, string iconValue, string nameSpace)
        {
            // Empty or null icon paths produce no element, so unset sizes are left out of the
            // file.
            if (!String.IsNullOrEmpty(iconValue))
            {
                // Uses the parent's owner document, so the new element belongs to the same
                // document it is appended to.
                XmlElement node = parent.OwnerDocument.CreateElement(xmlDefinitions.Icon, nameSpace);
                node.SetAttribute(xmlDefinitions.Size, size);
                node.InnerText = iconValue;
                parent.AppendChild(node);
            }
        }

    }
}
