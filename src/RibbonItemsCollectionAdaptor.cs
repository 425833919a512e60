/*
 * Wraps a RibbonItemsCollectionBase behind ICollectionAdaptor and passes enumeration and cloning
 * through unchanged, so ribbon and menu group collections can be handled through one interface.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.Customization;
using System.Collections;

namespace Autodesk.AutoCAD.ADMigrator {
    internal class RibbonItemsCollectionAdaptor : ICollectionAdaptor {
        private RibbonItemsCollectionBase Adaptee { get; set; }

        public RibbonItemsCollectionAdaptor(RibbonItemsCollectionBase collection) {
            Adaptee = collection;
        }

        #region ICollectionAdaptor Members

        public IEnumerator GetEnumerator() {
            return Adaptee.GetEnumerator();
        }

        /// <summary>
        /// All three arguments are passed on as given; action goes by reference, so any update the
        /// collection makes returns to the caller.
        /// </summary>
        public CustomizationElement Clone(CustomizationElement source, CustomizationElement insertBefore, ref ContainerCloneAction action) {
            return Adaptee.Clone(source, insertBefore, ref action);
        }
        #endregion
    }
}
