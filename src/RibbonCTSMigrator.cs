/*
 * Brings ribbon tab selectors from a source customization section into a target section, then
 * removes target selectors that have no source counterpart. Migrate first runs the base collection
 * migration over both collections and only afterwards prunes the target.
 */
using Autodesk.AutoCAD.Customization;

namespace Autodesk.AutoCAD.ADMigrator
{
  class RibbonCTSMigrator : AbstractCUIMigrator
  {
    public RibbonCTSMigrator(CustomizationSection sourceCUIx, CustomizationSection targetCUIx) : 
            base(sourceCUIx, targetCUIx)
    {
    }

    public void Migrate()
    {
      LogHelper.LogMessage("Starting Ribbon CTS Migration.");
      RibbonTabSelectorCollection sourceCTSes = SourceCS.MenuGroup.RibbonRoot.RibbonTabSelectors;
      RibbonTabSelectorCollection targetCTSes = TargetCS.MenuGroup.RibbonRoot.RibbonTabSelectors;

      //Migrate CTS added by user.
      MigrateCollection(sourceCTSes.ToAdaptor(), targetCTSes.ToAdaptor());

      //Delete CTS those were deleted by user.
      for (int targetIndex = targetCTSes.Count - 1; targetIndex >= 0; targetIndex--)
      {
        RibbonTabSelector target = targetCTSes[targetIndex];

        // A selector is removed only when both checks pass: IsInHouseSWDModified is false for it,
        // and no source item has its ElementID.
        if (!IsInHouseSWDModified(target) && !SourceItemExists(target.ElementID))
        {
          LogHelper.LogMessage("The source Item[{0}] was not found in source, and must have been deleted by the user. Removing {0} from target.", target.ElementID);
          // The loop runs from the last index down, so RemoveAt shifts only entries already
          // visited. With three selectors, removing index 2 leaves indexes 0 and 1 valid.
          targetCTSes.RemoveAt(targetIndex);
        }
      }
    }

    //ribbon tab selector only has one property, so just override the base copy method.
    protected override void MigrateSingleItem(CustomizationElement sourceItem, CustomizationElement targetItem)
    {
      RibbonTabSelector sourceCTS = sourceItem as RibbonTabSelector;
      RibbonTabSelector targetCTS = targetItem as RibbonTabSelector;

      LogHelper.LogMessage("Copy property \"RibbonTabSelector.Tabs\" value from source CTS[{0}] to target CTS[{1}].", sourceCTS.ElementID, targetCTS.ElementID);
      // The target's whole RibbonSelectorTabs value is replaced by the source's, not merged with
      // it.
      targetCTS.RibbonSelectorTabs = sourceCTS.RibbonSelectorTabs;
    }
  }
}
