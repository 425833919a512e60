/*
 * Migrates ribbon tabs by passing both tab collections, as adaptors, to the base collection
 * migration, which calls back into the overrides here. For both modification checks, a tab counts
 * as modified when the tab itself or any of its panel references passes the base check. When a
 * source tab is deep-copied, its panel references are detached first, so only the tab itself is
 * copied. The new ID is then recorded in the shared UID map and in the generated-ID set.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Customization;

namespace Autodesk.AutoCAD.ADMigrator
{
	/// <summary>
	/// Migrate the ribbon tab root.
	/// </summary>
	internal class RibbonTabMigrator : AbstractCUIMigrator
	{
		private Dictionary<string, string> UIDMap { get; set; }

		/// <summary>
		/// Migrate the ribbon tab root.
		/// </summary>
		/// <param name="sourceCUIx">The source cuix.</param>
		/// <param name="targetCUIx">The target cuix.</param>
		public RibbonTabMigrator(CustomizationSection sourceCUIx, CustomizationSection targetCUIx, Dictionary<string, string> uidMap)
			: base(sourceCUIx, targetCUIx)
		{
			this.UIDMap = uidMap;
		}

		/// <summary>
		/// Migrates this instance.
		/// </summary>
		public void Migrate()
		{
			this.LogHelper.LogMessage("Starting Ribbon Tab Root Migration.");
			ICollectionAdaptor sourceTabRoot = SourceCS.MenuGroup.RibbonRoot.RibbonTabSources.ToAdaptor();
			ICollectionAdaptor targetTabRoot = TargetCS.MenuGroup.RibbonRoot.RibbonTabSources.ToAdaptor();
			MigrateCollection(sourceTabRoot, targetTabRoot);
		}

		protected virtual bool IsTabModified(RibbonTabSource tab, Predicate<CustomizationElement> predicate)
		{
			if (predicate(tab))
				return true;

			foreach (RibbonPanelSourceReference panelRef in tab.Items)
			{
				if (IsPanelRefModified(panelRef, predicate))
					return true;
			}

			return false;
		}

		protected virtual bool IsPanelRefModified(RibbonPanelSourceReference panelRef, Predicate<CustomizationElement> predicate)
		{
			return predicate(panelRef);
		}

		private bool IsTabOrPanelRefModified(CustomizationElement item, Predicate<CustomizationElement> predicate)
		{
			RibbonTabSource tab = item as RibbonTabSource;
			if (tab != null)
			{
				return IsTabModified(tab, predicate);
			}

			RibbonPanelSourceReference panelRef = item as RibbonPanelSourceReference;
			if (panelRef != null)
			{
				return IsPanelRefModified(panelRef, predicate);
			}

			// Elements that are neither tabs nor panel references fall through to here, so both
			// overrides report them as unmodified whatever the base checks would say.
			return false;

		}

		protected override bool IsInHouseSWDModified(CustomizationElement item)
		{
			return IsTabOrPanelRefModified(item, base.IsInHouseSWDModified);
		}

		protected override bool IsUserModified(CustomizationElement item)
		{
			return IsTabOrPanelRefModified(item, base.IsUserModified);
		}

		protected override CustomizationElement DeepCopySourceItem(CustomizationElement sourceItem, CustomizationElement insertBefore, ICollectionAdaptor targetContainer)
		{
			RibbonTabSource sourceTab = sourceItem as RibbonTabSource;

			// Emptying the source tab before the base deep copy means the copy carries the tab's
			// own properties but none of its panel references.
			RibbonContainerBackuper backuper = new RibbonContainerBackuper();
			backuper.BackupContainerItems(sourceTab.ContainerCollection);
			sourceTab.ContainerCollection.Clear();
			RibbonTabSource targetTab = base.DeepCopySourceItem(sourceItem, insertBefore, targetContainer) as RibbonTabSource;
			// Dictionary.Add throws on a duplicate key, so each source tab ID can be deep-copied
			// only once per shared map.
			UIDMap.Add(sourceItem.ElementID, targetTab.ElementID);
			GeneratedNewUIDs.Add(targetTab.ElementID);
			backuper.RestoreContainerItems(sourceTab.ContainerCollection);
			backuper.RestoreContainerItems(targetTab.ContainerCollection);
			return targetTab;
		}
	}
}
