namespace Autodesk.AutoCAD.ADMigrator
{
    static class ExtensionMethods
    {
        /// <summary>
        /// Adapts the collection so generic migration routines can accept it.
        /// </summary>
        public static GenericCUIElementCollection ToAdaptor(this Autodesk.AutoCAD.Customization.MenuGroupItemsCollection menuGroupItemCollection)    
        {
            return new GenericCUIElementCollection(menuGroupItemCollection);
        }

    }

}
