// Stand-in for the CAD host's customization library: a customization file in a plain XML format
// of its own. Element name = class name, UID = ElementID, Revision = ModifiedRevision,
// UserModified="true", other attributes are properties, child elements are children:
// <CustomizationSection><MenuGroup> <MenuMacros/> <Toolbars/> <Workspaces/>
// <RibbonRoot> <RibbonPanelSources/> <RibbonTabSources/> <RibbonTabSelectors/> </RibbonRoot>
// </MenuGroup></CustomizationSection>
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.AutoCAD.Customization
{
    public class CustomizationSection
    {
        private readonly string fileName;
        private readonly XDocument document;

        public CustomizationSection(string fileName)
        {
            this.fileName = fileName;
            document = XDocument.Load(fileName);
            MenuGroup = new MenuGroup(this);
            UIDTable = new UIDTable(this);
            foreach (KeyValuePair<string, CustomizationCollection> each in MenuGroup.Collections())
            {
                XElement xml = Find(each.Key, false);
                if (xml != null)
                {
                    foreach (XElement child in xml.Elements())
                        each.Value.Add(CustomizationElement.FromXml(child));
                }
            }
        }

        public MenuGroup MenuGroup { get; private set; }

        public UIDTable UIDTable { get; private set; }

        /// <summary>
        /// Writes the collections back into the file it was loaded from.
        /// </summary>
        public void Save()
        {
            foreach (KeyValuePair<string, CustomizationCollection> each in MenuGroup.Collections())
            {
                XElement xml = Find(each.Key, true);
                xml.RemoveNodes();
                foreach (CustomizationElement element in each.Value)
                    xml.Add(element.ToXml());
            }
            document.Save(fileName);
        }

        /// <summary>
        /// The element at path below the MenuGroup element; a missing one is added when create is
        /// set, else null.
        /// </summary>
        private XElement Find(string path, bool create)
        {
            XElement xml = document.Root;
            foreach (string name in ("MenuGroup/" + path).Split('/'))
            {
                XElement child = xml.Element(name);
                if (child == null && create)
                    xml.Add(child = new XElement(name));
                if (child == null)
                    return null;
                xml = child;
            }
            return xml;
        }

        /// <summary>
        /// The element with that UID anywhere in the section, or null.
        /// </summary>
        public CustomizationElement getMenuObj(string elementID)
        {
            if (string.IsNullOrEmpty(elementID))
                return null;
            return MenuGroup.Collections().SelectMany(each => each.Value.Cast<CustomizationElement>())
                .SelectMany(element => element.SelfAndDescendants()).FirstOrDefault(each => each.ElementID == elementID);
        }

        public MenuMacro FindMenuMacro(string macroID)
        {
            int index = MenuGroup.MenuMacros.IndexOf(macroID);
            return index < 0 ? null : (MenuMacro)MenuGroup.MenuMacros[index];
        }
    }

    public class MenuGroup : ElementBase
    {
        private readonly CustomizationSection section;

        internal MenuGroup(CustomizationSection section)
        {
            this.section = section;
            MenuMacros = new CustomizationCollection(this);
            Toolbars = new MenuGroupItemsCollection(this);
            Workspaces = new MenuGroupItemsCollection(this);
            RibbonRoot = new RibbonRoot(this);
        }

        internal override CustomizationSection Section { get { return section; } }

        internal CustomizationCollection MenuMacros { get; private set; }

        public MenuGroupItemsCollection Toolbars { get; private set; }

        public MenuGroupItemsCollection Workspaces { get; private set; }

        public RibbonRoot RibbonRoot { get; private set; }

        /// <summary>
        /// Each collection of the section under its path below the MenuGroup element.
        /// </summary>
        internal IEnumerable<KeyValuePair<string, CustomizationCollection>> Collections()
        {
            yield return new KeyValuePair<string, CustomizationCollection>("MenuMacros", MenuMacros);
            yield return new KeyValuePair<string, CustomizationCollection>("Toolbars", Toolbars);
            yield return new KeyValuePair<string, CustomizationCollection>("Workspaces", Workspaces);
            yield return new KeyValuePair<string, CustomizationCollection>("RibbonRoot/RibbonPanelSources", RibbonRoot.RibbonPanelSources);
            yield return new KeyValuePair<string, CustomizationCollection>("RibbonRoot/RibbonTabSources", RibbonRoot.RibbonTabSources);
            yield return new KeyValuePair<string, CustomizationCollection>("RibbonRoot/RibbonTabSelectors", RibbonRoot.RibbonTabSelectors);
        }
    }

    public class RibbonRoot : ElementBase
    {
        internal RibbonRoot(MenuGroup parent)
        {
            Parent = parent;
            RibbonPanelSources = new RibbonPanelSourceCollection(this);
            RibbonTabSources = new RibbonTabSourceCollection(this);
            RibbonTabSelectors = new RibbonTabSelectorCollection(this);
        }

        public RibbonPanelSourceCollection RibbonPanelSources { get; private set; }

        public RibbonTabSourceCollection RibbonTabSources { get; private set; }

        public RibbonTabSelectorCollection RibbonTabSelectors { get; private set; }
    }

    /// <summary>
    /// Makes the UIDs that are new to the section and tells the listeners.
    /// </summary>
    public class UIDTable
    {
        private readonly CustomizationSection section;

        internal UIDTable(CustomizationSection section)
        {
            this.section = section;
        }

        public event Action<object, string> OnNewUIDGenerated;

        internal string NewUID(object item)
        {
            string id;
            do
            {
                id = "ID_" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();
            } while (section.getMenuObj(id) != null);
            if (OnNewUIDGenerated != null)
                OnNewUIDGenerated(item, id);
            return id;
        }
    }
}
