/*
 * Holds the single elevated-permissions setting of an in-browser settings XML file, reads it from
 * a file or an element, and writes it back out. Load clears the state and passes the root element
 * to LoadFromXml. LoadFromXml walks down to InBrowserSettings.SecuritySettings, then to
 * SecuritySettings, and reads its ElevatedPermissions attribute. Write builds a new document from
 * the current value through CreateNewXml. Dirty is set when the value changes and cleared by
 * ClearSettings, LoadFromXml and Write.
 */
using System;
using System.Xml;

using Microsoft.VisualStudio;

namespace Microsoft.VisualStudio.Silverlight {
    internal class InBrowserSettingsFile {
        internal struct xmlDefinitions {
            public const string Root = "InBrowserSettings";
            public const string InBrowserSecuritySettings = "InBrowserSettings.SecuritySettings";
            public const string SecuritySettings = "SecuritySettings";
            public const string ElevatedPermissions = "ElevatedPermissions";
            public const string ElevRequired = "Required";
            public const string ElevNotRequired = "NotRequired";
        }

        private string _elevatedPermissions;

        public bool Dirty { get; set; }

        public string ElevatedPermissions {
            set {
                // Only a real change marks the object dirty. The comparison is case-sensitive, and
                // null counts as equal to null.
                if (String.Compare(_elevatedPermissions, value) != 0) {
                    _elevatedPermissions = value;
                    Dirty = true;
                }
            }

            get {
                return (_elevatedPermissions);
            }
        }

        public bool IsElevated {
            set {
                // Setting false writes NotRequired only when a value already exists. An unset
                // value therefore stays empty, and no settings elements are written for it.
                if (value == true) {
                    ElevatedPermissions = xmlDefinitions.ElevRequired;
                }
                else {
                    if (!string.IsNullOrEmpty (ElevatedPermissions)) {
                        ElevatedPermissions = xmlDefinitions.ElevNotRequired;
                    }
                }
            }
            get {
                // True only for an exact, case-sensitive match with Required.
                return !string.IsNullOrEmpty (ElevatedPermissions) && string.Compare (ElevatedPermissions, xmlDefinitions.ElevRequired) == 0;
            }
        }

        public void ClearSettings() {
            Dirty = false;
            // Sets the field directly so that clearing does not mark the object dirty.
            _elevatedPermissions = String.Empty;
        }

        public void Load(string filename) {
            ClearSettings();
            XmlDocument inBrowserDocument = new XmlDocument();
            inBrowserDocument.PreserveWhitespace = false;
            inBrowserDocument.Load(filename);

            XmlElement docElement = inBrowserDocument.DocumentElement;
            LoadFromXml(docElement);
        }
        public void LoadFromXml(XmlElement docElement) {
            // Only direct children of the given element are searched; the element's own name is
            // not checked.
            if (docElement == null)
                return;

            XmlElement inBrowserNode = GetNode(docElement, xmlDefinitions.InBrowserSecuritySettings, null, null);
            if (inBrowserNode != null)
            {
                XmlElement securityNode = GetNode(inBrowserNode, xmlDefinitions.SecuritySettings, null, null);
                if (securityNode != null)
                {
                    // GetAttribute returns an empty string when the attribute is missing.
                    ElevatedPermissions = securityNode.GetAttribute(xmlDefinitions.ElevatedPermissions);
                }

            }
            // Values read from XML are not edits, so the Dirty flag set by the setter is reset
            // here.
            Dirty = false;
        }

        public void Write(string filename) {
            XmlDocument document = CreateNewXml();
            XmlNodeReader reader = new XmlNodeReader(document);

            XmlTextWriter wr = new XmlTextWriter(filename, null);
            wr.Formatting = Formatting.Indented;
            // Copies the built document node by node into an indented file writer.
            while (!reader.EOF) {
                wr.WriteNode(reader, false);
            }
            wr.Flush();
            wr.Close();
            Dirty = false;
        }

        /// <summary>
        /// Returns the first direct child element with the given tag name, or null if there is
        /// none. When attrib is not null, the child must also have that attribute equal to
        /// attribValue.
        /// </summary>
        private XmlElement GetNode(XmlElement parent, string tagName, string attrib, string attribValue) {
            foreach (XmlNode node in parent.ChildNodes) {
                if (node is XmlElement && node.Name == tagName) {
                    if (attrib == null || (String.Compare(((XmlElement)(node)).GetAttribute(attrib), attribValue) == 0)) {
                        return node as XmlElement;
                    }
                }
            }
            return null;
        }

        private XmlDocument CreateNewXml() {
            XmlDocument inBrowserDocument = new XmlDocument();
            XmlElement root = CreateNewXml(inBrowserDocument, null);
            inBrowserDocument.AppendChild(root);
            return inBrowserDocument;
        }

        /// <summary>
        /// Returns the root element without attaching it; the caller must append it, as the private
        /// overload does. When the value is empty, the root has no children.
        /// </summary>
        public XmlElement CreateNewXml(XmlDocument inBrowserDocument, string nameSpace) {
            XmlElement inBrowserSettingsElement = inBrowserDocument.CreateElement(xmlDefinitions.Root, nameSpace);
            if (!string.IsNullOrEmpty(ElevatedPermissions)) {
                XmlElement securitySettings = inBrowserDocument.CreateElement(xmlDefinitions.InBrowserSecuritySettings, nameSpace);
                inBrowserSettingsElement.AppendChild(securitySettings);

                XmlElement securityProperties = inBrowserDocument.CreateElement(xmlDefinitions.SecuritySettings, nameSpace);
                securitySettings.AppendChild(securityProperties);

                securityProperties.SetAttribute(xmlDefinitions.ElevatedPermissions, ElevatedPermissions);
            }

            return inBrowserSettingsElement;
        }
    }
}
