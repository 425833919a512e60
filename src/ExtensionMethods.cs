using System;
using Autodesk.AutoCAD.Customization;

namespace Autodesk.AutoCAD.ADMigrator {
    /// <summary>
    /// Casts, type checks and a recursive change test over customization elements, so callers avoid
    /// repeating as and is checks.
    /// </summary>
    internal static class ExtensionMethods {

        /// <summary>
        /// Convert a MenuGroupItemsCollection into the adaptor object.
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        public static ICollectionAdaptor ToAdaptor(this MenuGroupItemsCollection collection) {
            return new MenuGroupItemCollectionAdaptor(collection);
        }

        /// <summary>
        /// Convert a RibbonItemsCollection into the adaptor object.
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        public static ICollectionAdaptor ToAdaptor(this RibbonItemsCollectionBase collection) {
            return new RibbonItemsCollectionAdaptor(collection);
        }

        /// <summary>
        /// Test the string is equal to this string
        /// </summary>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool IsEqualNoCase(this string left, string right) {
            // Ordinal comparison ignoring case, so culture plays no part. Throws if left is null,
            // while a null right gives false.
            return left.Equals(right, StringComparison.OrdinalIgnoreCase);
        }

        #region Cast APIs for ElementBase

        /// <summary>
        /// Convert the element object to ICustomizationContainer type.
        /// The container collection contains the child object(s).
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static CustomizationCollection AsContainer(this ElementBase element) {
            ICustomizationContainer container = element as ICustomizationContainer;
            // Returns null both for non-containers and for containers whose child collection is
            // null.
            if (container != null && container.ContainerCollection != null) {
                return container.ContainerCollection;
            }
            return null;
        }

        /// <summary>
        /// Tests the element if it is RibbonItemCollection, and return that.
        /// </summary>
        /// <param name="element"></param>
        /// <returns>RibbonItemCollection if element is hte object, or null</returns>
        public static RibbonItemCollection AsRibbonItemCollection(this ElementBase element) {
            CustomizationCollection container = element.AsContainer();
            // Null when the element is not a container or its child collection is of another type.
            return container as RibbonItemCollection;
        }

        /// <summary>
        /// Each As helper below returns null for elements of any other type.
        /// </summary>
        public static RibbonItem AsRibbonItem(this ElementBase element) {
            return element as RibbonItem;
        }

        public static RibbonPanelSource AsPanel(this ElementBase element) {
            return element as RibbonPanelSource;
        }
        public static RibbonSplitButton AsSplitButton(this ElementBase element) {
            return element as RibbonSplitButton;
        }
 
        public static RibbonRow AsRow(this ElementBase element) {
            return element as RibbonRow;
        }

        public static RibbonRowPanel AsSubPanel(this ElementBase element) {
            return element as RibbonRowPanel;
        }

        #endregion

        #region Type check APIs for ElementBase

        /// <summary>
        /// The element is container object.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static bool IsContainer(this ElementBase element) {
            // True even when the container's child collection is null, so AsContainer may still
            // return null.
            return element is ICustomizationContainer;
        }

        public static bool IsRibbonItem(this ElementBase element) {
            return element is RibbonItem;
        }

        public static bool IsSplitButton(this ElementBase element) {
            return element is RibbonSplitButton;
        }

        public static bool IsPanel(this ElementBase element) {
            return element is RibbonPanelSource;
        }

        public static bool IsRow(this ElementBase element) {
            return element is RibbonRow;
        }

        public static bool IsPanelBreak(this ElementBase element) {
            return element is RibbonPanelBreak;
        }

        public static bool IsSubPanel(this ElementBase element) {
            return element is RibbonRowPanel;
        }

        #endregion

        #region Type EqualTo APIs for object

        /// <summary>
        /// Returns true if both objects have the same runtime type
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static bool IsSameTypeAs(this object element, Object another) {
            // Needs an exact runtime type match, so a subclass does not match its base. Throws if
            // either argument is null.
            return element.GetType() == another.GetType();
        }
        #endregion

        #region Modification engine

        /// <summary>
        /// Returns true if any elements under among this has Merged or Modified,
        /// otherwise returns false.
        /// This runs recusion till to the last element, so using this carefully.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static bool DeepCheckModifications(this VersionableElement element) {
            // if OutOfDate or UserModified, returns true
            if (element.UserModified() || element.ModifiedRevision == Autodesk.AutoCAD.Customization.Version.Modified) {
                // A change on this element settles the answer without visiting any child.
                return true;
            }

            // is this container? if yes, check childrens
            if (element.AsContainer() != null) {
                // Depth first, and stops at the first changed descendant, so the cost depends on
                // where the change lies.
                foreach (var each in element.AsContainer()) {
                    // Children that are not VersionableElement are skipped and never count as
                    // changes.
                    VersionableElement child = each as VersionableElement;
                    if (child != null) {
                        if (child.DeepCheckModifications()) {
                            return true;
                        }
                    }
                }
            }
            // Reached only when neither this element nor any versionable descendant is changed.
            return false;
        }
        #endregion
    }
}
