/*
 * Copies menu-group items from one customization section to another by wrapping both item
 * collections and handing them to the base class's MigrateCollection.
 */
using Autodesk.AutoCAD.Customization;

namespace Autodesk.AutoCAD.ADMigrator
{
    internal class GenericUIElementMigrator : AbstractCUIMigrator
    {
        public GenericUIElementMigrator(CustomizationSection sourceCUIx, CustomizationSection targetCUIx) 
            :base(sourceCUIx,targetCUIx)
        {
        }

        public void Migrate(MenuGroupItemsCollection sourceCollection, MenuGroupItemsCollection targetCollection)
        {
            // Both collections go through ToAdaptor, whose result MigrateCollection takes.
            MigrateCollection(sourceCollection.ToAdaptor(), targetCollection.ToAdaptor());
        }
    }
}
