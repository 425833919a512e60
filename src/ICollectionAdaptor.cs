/*
 * Declares how a collection of customization elements is enumerated and how a source element is
 * cloned into it.
 */
using System.Collections.Generic;

namespace Autodesk.AutoCAD.ADMigrator
{
    internal interface ICollectionAdaptor
    {
        System.Collections.IEnumerator GetEnumerator();

        /// <summary>
        /// The clone can be placed before insertBefore, and action is passed by reference so an
        /// implementation can read or change it.
        /// </summary>
        Autodesk.AutoCAD.Customization.CustomizationElement Clone(
                                                    Autodesk.AutoCAD.Customization.CustomizationElement source, 
                                                    Autodesk.AutoCAD.Customization.CustomizationElement insertBefore, 
                                                    ref Autodesk.AutoCAD.Customization.ContainerCloneAction action);
    }
}
