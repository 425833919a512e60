// Stand-in for the CAD host's customization library: the element collections.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Customization
{
    /// <summary>
    /// The children of one owner. Adding sets the element's parent and leaves it in any other
    /// collection that holds it.
    /// </summary>
    public class CustomizationCollection : IEnumerable
    {
        private readonly List<CustomizationElement> items = new List<CustomizationElement>();
        private readonly ElementBase owner;

        internal CustomizationCollection(ElementBase owner)
        {
            this.owner = owner;
        }

        public int Count { get { return items.Count; } }

        public CustomizationElement this[int index] { get { return items[index]; } }

        /// <summary>
        /// Enumerates a snapshot, so the collection may change while it is walked.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return items.ToArray().GetEnumerator();
        }

        public void Add(CustomizationElement element)
        {
            Insert(items.Count, element);
        }

        public void Insert(int index, CustomizationElement element)
        {
            element.Parent = owner;
            items.Insert(index, element);
        }

        public bool Contains(CustomizationElement element)
        {
            return items.Contains(element);
        }

        public int IndexOf(CustomizationElement element)
        {
            return items.IndexOf(element);
        }

        /// <summary>
        /// The index of the first element with that UID; -1 for a null or empty UID.
        /// </summary>
        public int IndexOf(string elementID)
        {
            if (string.IsNullOrEmpty(elementID))
                return -1;
            return items.FindIndex(each => each.ElementID == elementID);
        }

        public void Remove(CustomizationElement element)
        {
            if (items.Remove(element) && element.Parent == owner)
                element.Parent = null;
        }

        public void RemoveAt(int index)
        {
            Remove(items[index]);
        }

        public void Clear()
        {
            foreach (CustomizationElement element in items.ToArray())
                Remove(element);
        }

        /// <summary>
        /// Puts replacement in existing's place and detaches existing.
        /// </summary>
        public void Replace(CustomizationElement existing, CustomizationElement replacement)
        {
            int index = items.IndexOf(existing);
            if (index < 0)
                return;
            Remove(existing);
            Insert(index, replacement);
        }

        /// <summary>
        /// Inserts a copy of source and its descendants before insertBefore, or at the end. A UID
        /// the target section already holds is replaced by a new one; with IncludeDependency the
        /// macros that the copies use and the target lacks are copied too.
        /// </summary>
        public CustomizationElement Clone(CustomizationElement source, CustomizationElement insertBefore, ref ContainerCloneAction action)
        {
            CustomizationSection section = owner.Section;
            CustomizationSection sourceSection = source.Section;
            CustomizationElement copy = source.Copy(owner);
            foreach (CustomizationElement each in copy.SelfAndDescendants())
            {
                if (!string.IsNullOrEmpty(each.ElementID) && section.getMenuObj(each.ElementID) != null)
                    each.ElementID = section.UIDTable.NewUID(each);
                IReference reference = each as IReference;
                if (action == ContainerCloneAction.IncludeDependency && reference != null && sourceSection != null
                    && reference.MacroID != null && section.FindMenuMacro(reference.MacroID) == null)
                {
                    MenuMacro macro = sourceSection.FindMenuMacro(reference.MacroID);
                    if (macro != null)
                        section.MenuGroup.MenuMacros.Add(macro.Copy(null));
                }
            }
            int index = insertBefore == null ? -1 : items.IndexOf(insertBefore);
            Insert(index < 0 ? items.Count : index, copy);
            return copy;
        }
    }

    public class MenuGroupItemsCollection : CustomizationCollection
    {
        internal MenuGroupItemsCollection(ElementBase owner) : base(owner)
        {
        }
    }

    public class RibbonItemsCollectionBase : CustomizationCollection
    {
        internal RibbonItemsCollectionBase(ElementBase owner) : base(owner)
        {
        }
    }

    public class RibbonItemCollection : RibbonItemsCollectionBase
    {
        internal RibbonItemCollection(ElementBase owner) : base(owner)
        {
        }

        public new RibbonItem this[int index] { get { return (RibbonItem)base[index]; } }
    }

    public class RibbonPanelSourceCollection : RibbonItemsCollectionBase
    {
        internal RibbonPanelSourceCollection(ElementBase owner) : base(owner)
        {
        }
    }

    public class RibbonTabSourceCollection : RibbonItemsCollectionBase
    {
        internal RibbonTabSourceCollection(ElementBase owner) : base(owner)
        {
        }
    }

    public class RibbonTabSelectorCollection : RibbonItemsCollectionBase
    {
        internal RibbonTabSelectorCollection(ElementBase owner) : base(owner)
        {
        }

        public new RibbonTabSelector this[int index] { get { return (RibbonTabSelector)base[index]; } }
    }
}
