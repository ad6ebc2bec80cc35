// The IDE stand-in's own part: the MSBuild project file of the base C#/VB project, read and written
// with System.Xml (properties, items with metadata, imports, and the per-user ".user" file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace IdeStandIn
{
    public class MSBuildFile
    {
        public static readonly XNamespace MSBuildNs = "http://schemas.microsoft.com/developer/msbuild/2003";

        public string FullPath { get; private set; }
        public XDocument Project { get; private set; }
        public XDocument User { get; private set; }
        XNamespace ns;

        public MSBuildFile(string path)
        {
            FullPath = Path.GetFullPath(path);
            Project = XDocument.Load(FullPath);
            ns = Project.Root.Name.Namespace;
            string user = FullPath + ".user";
            User = File.Exists(user) ? XDocument.Load(user) : new XDocument(new XElement(ns + "Project"));
        }

        public string Directory { get { return Path.GetDirectoryName(FullPath); } }

        public void Save()
        {
            Project.Save(FullPath);
            if (User.Root.HasElements)
                User.Save(FullPath + ".user");
        }

        XDocument Doc(bool user) { return user ? User : Project; }

        /// <summary>
        /// The group's Condition is not evaluated, unlike MSBuild. A null configuration matches
        /// only groups without a condition. Otherwise a group matches when its condition text
        /// contains a quote followed by the configuration name, ignoring case. For example, "Debug"
        /// matches " '$(Configuration)|$(Platform)' == 'Debug|AnyCPU' ".
        /// </summary>
        static bool GroupMatches(XElement group, string config)
        {
            var condition = (string)group.Attribute("Condition");
            if (string.IsNullOrEmpty(condition))
                return true;
            return config != null && condition.IndexOf("'" + config, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        IEnumerable<XElement> PropertyElements(string name, string config, bool user)
        {
            return Doc(user).Root.Elements(ns + "PropertyGroup")
                .Where(g => GroupMatches(g, config))
                .SelectMany(g => g.Elements(ns + name));
        }

        /// <summary>The last definition that applies to the configuration wins, as in MSBuild; null when none.</summary>
        public string GetProperty(string name, string config, bool user)
        {
            // Unlike MSBuild evaluation, a property that carries its own Condition is skipped
            // rather than evaluated. Only this file's groups are read, not imported files, and the
            // value comes back raw, with any $(...) left unexpanded.
            var element = PropertyElements(name, config, user).Where(p => p.Attribute("Condition") == null).LastOrDefault();
            return element == null ? null : element.Value;
        }

        public void SetProperty(string name, string config, bool user, string value)
        {
            var element = PropertyElements(name, config, user).Where(p => p.Attribute("Condition") == null).LastOrDefault();
            if (element == null)
            {
                element = new XElement(ns + name);
                PropertyGroup(config, user).Add(element);
            }
            element.Value = value ?? "";
        }

        /// <summary>Sets a property that carries its own condition, adding it when no property has that condition.</summary>
        public void SetConditionalProperty(string name, string condition, string value)
        {
            var element = PropertyElements(name, null, false).FirstOrDefault(p => (string)p.Attribute("Condition") == condition);
            if (element == null)
            {
                element = new XElement(ns + name, new XAttribute("Condition", condition));
                PropertyGroup(null, false).Add(element);
            }
            element.Value = value ?? "";
        }

        XElement PropertyGroup(string config, bool user)
        {
            var root = Doc(user).Root;
            // The group is chosen by the same text match as GroupMatches, not by evaluating its
            // condition. When none fits, a new group is placed after the last PropertyGroup, or
            // first in the root when there is none.
            var group = root.Elements(ns + "PropertyGroup").FirstOrDefault(g =>
                config == null ? g.Attribute("Condition") == null : ((string)g.Attribute("Condition") ?? "").IndexOf("'" + config, StringComparison.OrdinalIgnoreCase) >= 0);
            if (group == null)
            {
                group = new XElement(ns + "PropertyGroup");
                if (config != null)
                    group.SetAttributeValue("Condition", " '$(Configuration)|$(Platform)' == '" + config + "' ");
                var after = root.Elements(ns + "PropertyGroup").LastOrDefault();
                if (after != null) after.AddAfterSelf(group); else root.AddFirst(group);
            }
            return group;
        }

        public IEnumerable<XElement> Items
        {
            get { return Project.Root.Elements(ns + "ItemGroup").Elements(); }
        }

        public XElement FindItem(string include)
        {
            return Items.FirstOrDefault(i => string.Equals((string)i.Attribute("Include"), include, StringComparison.OrdinalIgnoreCase));
        }

        public XElement AddItem(string itemType, string include)
        {
            var group = Project.Root.Elements(ns + "ItemGroup").FirstOrDefault(g => g.Elements(ns + itemType).Any());
            if (group == null)
            {
                group = new XElement(ns + "ItemGroup");
                var after = Project.Root.Elements(ns + "ItemGroup").LastOrDefault() ?? Project.Root.Elements(ns + "PropertyGroup").LastOrDefault();
                if (after != null) after.AddAfterSelf(group); else Project.Root.Add(group);
            }
            var item = new XElement(ns + itemType, new XAttribute("Include", include));
            group.Add(item);
            return item;
        }

        public string GetMetadata(XElement item, string name)
        {
            var element = item.Element(ns + name);
            return element == null ? null : element.Value;
        }

        public void SetMetadata(XElement item, string name, string value)
        {
            var element = item.Element(ns + name);
            if (string.IsNullOrEmpty(value))
            {
                if (element != null) element.Remove();
            }
            else if (element == null)
                item.Add(new XElement(ns + name, value));
            else
                element.Value = value;
        }

        /// <summary>Changes an item's type (its build action), keeping its Include and metadata.</summary>
        public XElement SetItemType(XElement item, string itemType)
        {
            if (item.Name.LocalName == itemType)
                return item;
            var moved = new XElement(ns + itemType, item.Attributes(), item.Elements());
            item.Remove();
            var added = AddItem(itemType, (string)moved.Attribute("Include"));
            added.ReplaceWith(moved);
            return moved;
        }

        public IEnumerable<XElement> Imports
        {
            get { return Project.Root.Elements(ns + "Import"); }
        }

        public bool ReplaceImport(string oldProject, string oldCondition, string newProject, string newCondition)
        {
            var import = Imports.FirstOrDefault(i => (string)i.Attribute("Project") == oldProject && ((string)i.Attribute("Condition") ?? "") == (oldCondition ?? ""));
            if (import == null)
                return false;
            import.SetAttributeValue("Project", newProject);
            import.SetAttributeValue("Condition", string.IsNullOrEmpty(newCondition) ? null : newCondition);
            return true;
        }

        /// <summary>The XML fragment kept for a flavor under ProjectExtensions/VisualStudio/FlavorProperties.</summary>
        public string GetFlavorData(Guid flavor, bool user)
        {
            var element = FlavorProperties(flavor, user, false);
            return element == null ? null : string.Concat(element.Nodes().Select(n => n.ToString()));
        }

        public void SetFlavorData(Guid flavor, bool user, string xml)
        {
            var element = FlavorProperties(flavor, user, true);
            element.RemoveNodes();
            if (!string.IsNullOrEmpty(xml))
                element.Add(XElement.Parse("<r>" + xml + "</r>").Nodes());
            ApplyNamespace(element);
        }

        void ApplyNamespace(XElement element)
        {
            foreach (var e in element.Descendants())
                if (e.Name.Namespace == XNamespace.None)
                    e.Name = ns + e.Name.LocalName;
        }

        XElement FlavorProperties(Guid flavor, bool user, bool create)
        {
            var root = Doc(user).Root;
            string guid = flavor.ToString("B").ToUpperInvariant();
            var found = root.Elements(ns + "ProjectExtensions").Elements(ns + "VisualStudio").Elements(ns + "FlavorProperties")
                .FirstOrDefault(e => string.Equals((string)e.Attribute("GUID"), guid, StringComparison.OrdinalIgnoreCase));
            if (found != null || !create)
                return found;
            var extensions = root.Element(ns + "ProjectExtensions");
            if (extensions == null) root.Add(extensions = new XElement(ns + "ProjectExtensions"));
            var vs = extensions.Element(ns + "VisualStudio");
            if (vs == null) extensions.Add(vs = new XElement(ns + "VisualStudio"));
            found = new XElement(ns + "FlavorProperties", new XAttribute("GUID", guid));
            vs.Add(found);
            return found;
        }
    }
}
