// Stand-in for the CAD host's customization library: the element types that the migrators use,
// kept in a plain XML format of its own (see CustomizationSection).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.AutoCAD.Customization
{
    public enum Version { Unchanged, Modified, InhouseSWD }

    public enum ContainerCloneAction { Shallow, IncludeDependency }

    public interface ICustomizationContainer
    {
        CustomizationCollection ContainerCollection { get; }
    }

    public interface IReference
    {
        string MacroID { get; }
    }

    public abstract class ElementBase
    {
        public ElementBase Parent { get; internal set; }

        internal virtual CustomizationSection Section
        {
            get { return Parent == null ? null : Parent.Section; }
        }
    }

    public abstract class VersionableElement : ElementBase
    {
        internal bool userModified;

        public Version ModifiedRevision { get; set; }

        public bool UserModified()
        {
            return userModified;
        }
    }

    /// <summary>
    /// An element with a UID, its other attributes as properties and its child elements: the
    /// items of a container, or the parts of any other element.
    /// </summary>
    public class CustomizationElement : VersionableElement
    {
        internal Dictionary<string, string> Properties = new Dictionary<string, string>();
        internal CustomizationCollection Children;

        internal CustomizationElement()
        {
            Children = NewChildren();
        }

        public string ElementID { get; internal set; }

        internal virtual CustomizationCollection NewChildren()
        {
            return new CustomizationCollection(this);
        }

        internal string Get(string name)
        {
            string value;
            return Properties.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// Takes the source's properties and flags; keeps its own UID and parent. A container is
        /// left empty, any other element takes a copy of the source's parts.
        /// </summary>
        public void Replace(CustomizationElement source)
        {
            Properties = new Dictionary<string, string>(source.Properties);
            ModifiedRevision = source.ModifiedRevision;
            userModified = source.userModified;
            Children.Clear();
            if (!(this is ICustomizationContainer))
            {
                foreach (CustomizationElement part in source.Children)
                    Children.Add(part.Copy(this));
            }
        }

        /// <summary>
        /// A deep copy with the same UIDs, not yet in any collection.
        /// </summary>
        internal CustomizationElement Copy(ElementBase parent)
        {
            CustomizationElement copy = (CustomizationElement)MemberwiseClone();
            copy.Parent = parent;
            copy.Properties = new Dictionary<string, string>(Properties);
            copy.Children = copy.NewChildren();
            foreach (CustomizationElement child in Children)
                copy.Children.Add(child.Copy(copy));
            return copy;
        }

        internal IEnumerable<CustomizationElement> SelfAndDescendants()
        {
            yield return this;
            foreach (CustomizationElement child in Children)
            {
                foreach (CustomizationElement each in child.SelfAndDescendants())
                    yield return each;
            }
        }

        internal static CustomizationElement FromXml(XElement xml)
        {
            Type type = typeof(CustomizationElement).Assembly.GetType(typeof(ElementBase).Namespace + "." + xml.Name.LocalName, true);
            CustomizationElement element = (CustomizationElement)Activator.CreateInstance(type, true);
            foreach (XAttribute attribute in xml.Attributes())
            {
                string name = attribute.Name.LocalName;
                if (name == "UID")
                    element.ElementID = attribute.Value;
                else if (name == "Revision")
                    element.ModifiedRevision = (Version)Enum.Parse(typeof(Version), attribute.Value);
                else if (name == "UserModified")
                    element.userModified = bool.Parse(attribute.Value);
                else
                    element.Properties[name] = attribute.Value;
            }
            foreach (XElement child in xml.Elements())
                element.Children.Add(FromXml(child));
            return element;
        }

        internal XElement ToXml()
        {
            XElement xml = new XElement(GetType().Name);
            if (ElementID != null)
                xml.SetAttributeValue("UID", ElementID);
            if (ModifiedRevision != Version.Unchanged)
                xml.SetAttributeValue("Revision", ModifiedRevision);
            if (userModified)
                xml.SetAttributeValue("UserModified", "true");
            foreach (KeyValuePair<string, string> property in Properties)
                xml.SetAttributeValue(property.Key, property.Value);
            foreach (CustomizationElement child in Children)
                xml.Add(child.ToXml());
            return xml;
        }
    }

    public class MenuMacro : CustomizationElement
    {
    }

    public class Toolbar : CustomizationElement, ICustomizationContainer
    {
        public CustomizationCollection ContainerCollection { get { return Children; } }
    }

    public class ToolbarButton : CustomizationElement, IReference
    {
        public string MacroID { get { return Get("MacroID"); } }
    }

    public class Workspace : CustomizationElement
    {
        public WSRibbonRoot WorkspaceRibbonRoot { get { return Children.OfType<WSRibbonRoot>().FirstOrDefault(); } }
    }

    public class WSRibbonRoot : CustomizationElement
    {
        public CustomizationCollection WorkspaceTabs { get { return Children; } }
    }

    public class WSRibbonTabSourceReference : CustomizationElement
    {
        public string TabId
        {
            get { return Get("TabId"); }
            set { Properties["TabId"] = value; }
        }

        public CustomizationCollection Panels { get { return Children; } }
    }

    public class WSRibbonPanelSourceReference : CustomizationElement
    {
        public string PanelId
        {
            get { return Get("PanelId"); }
            set { Properties["PanelId"] = value; }
        }
    }

    public class RibbonItem : CustomizationElement
    {
        internal RibbonItem()
        {
        }

        internal override CustomizationCollection NewChildren()
        {
            return new RibbonItemCollection(this);
        }

        public RibbonItem MigrateClone(ElementBase parent, bool keepIds)
        {
            return (RibbonItem)Copy(parent);
        }

        public RibbonItemCollection Items { get { return (RibbonItemCollection)Children; } }

        public CustomizationCollection ContainerCollection { get { return Children; } }
    }

    public class RibbonPanelSource : RibbonItem, ICustomizationContainer
    {
    }

    public class RibbonRow : RibbonItem, ICustomizationContainer
    {
        internal RibbonRow()
        {
        }

        /// <summary>
        /// A new empty row with a new UID of the parent's section.
        /// </summary>
        public RibbonRow(ElementBase parent)
        {
            Parent = parent;
            ElementID = parent.Section.UIDTable.NewUID(this);
        }
    }

    public class RibbonRowPanel : RibbonItem, ICustomizationContainer
    {
    }

    public class RibbonSplitButton : RibbonItem, ICustomizationContainer
    {
    }

    public class RibbonTabSource : RibbonItem, ICustomizationContainer
    {
    }

    public class RibbonPanelBreak : RibbonItem
    {
    }

    public class RibbonCommandButton : RibbonItem, IReference
    {
        public string MacroID { get { return Get("MacroID"); } }
    }

    public class RibbonPanelSourceReference : RibbonItem
    {
        public string PanelId
        {
            get { return Get("PanelId"); }
            set { Properties["PanelId"] = value; }
        }
    }

    /// <summary>
    /// A contextual tab selector: the ids of its tabs, kept as a ';' list in the attribute Tabs.
    /// </summary>
    public class RibbonTabSelector : RibbonItem
    {
        public string RibbonSelectorTabs
        {
            get { return Get("Tabs") ?? string.Empty; }
            set { Properties["Tabs"] = value; }
        }

        public string[] Tabs
        {
            get { return RibbonSelectorTabs.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries); }
        }

        public void Remove(string tabId)
        {
            RibbonSelectorTabs = string.Join(";", Tabs.Where(id => id != tabId));
        }

        public void Append(string tabId)
        {
            RibbonSelectorTabs = string.Join(";", Tabs.Concat(new[] { tabId }));
        }
    }
}
