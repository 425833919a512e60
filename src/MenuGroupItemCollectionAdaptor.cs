/*
 * Lets a MenuGroupItemsCollection be used through ICollectionAdaptor by passing enumeration and
 * cloning to the wrapped collection, so callers can handle it the same way as ribbon collections.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.Customization;
using System.Collections;

namespace Autodesk.AutoCAD.ADMigrator {
    internal class MenuGroupItemCollectionAdaptor : ICollectionAdaptor {
        private MenuGroupItemsCollection Adaptee { get; set; }

        public MenuGroupItemCollectionAdaptor(MenuGroupItemsCollection container) {
            Adaptee = container;
        }

        public IEnumerator GetEnumerator() {
            return Adaptee.GetEnumerator();
        }

        /// <summary>
        /// Action goes by reference, so any change the collection makes to it reaches the caller.
        /// </summary>
        public CustomizationElement Clone(CustomizationElement source, CustomizationElement insertBefore, ref ContainerCloneAction action) {
            return Adaptee.Clone(source, insertBefore, ref action);
        }
    }
}
