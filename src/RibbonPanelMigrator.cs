using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Customization;

namespace Autodesk.AutoCAD.ADMigrator
{
	/// <summary>
	/// Migrates the .NET ribbon panels.
	/// </summary>
	internal class RibbonPanelMigrator : AbstractCUIMigrator
	{
		/// <summary>
		/// Maps a source element ID to the ID of the copy made for it in the target. Shared with
		/// the caller, so entries added here are visible outside this class.
		/// </summary>
		private Dictionary<string, string> UIDMap { get; set; }

		/// <summary>
		/// Migrates the .NET ribbon panels.
		/// </summary>
		/// <param name="sourceCUIx">The source cuix.</param>
		/// <param name="targetCUIx">The target cuix.</param>
		public RibbonPanelMigrator(CustomizationSection sourceCUIx, CustomizationSection targetCUIx, Dictionary<string, string> uidMap)
			: base(sourceCUIx, targetCUIx)
		{
			this.UIDMap = uidMap;
		}

		/// <summary>
		/// Migrates this instance.
		/// </summary>
		public void Migrate()
		{
			// Only panel sources are walked from the root. Rows, buttons and sub-panels are
			// reached through the panels that contain them.
			MigratePanelRoot(SourceCS.MenuGroup.RibbonRoot.RibbonPanelSources, TargetCS.MenuGroup.RibbonRoot.RibbonPanelSources);
		}

		/// <summary>
		/// Dispatches the specified source item.
		/// </summary>
		/// <param name="sourceItem">The source item.</param>
		/// <param name="targetItem">The target item.</param>
		private void Dispatch(ElementBase sourceItem, ElementBase targetItem)
		{
			//typecheck.
			if (!sourceItem.IsSameTypeAs(targetItem))
				return;

			if (sourceItem.IsPanel() || sourceItem.IsSubPanel())
				MigratePanel(sourceItem.AsRibbonItem(), targetItem.AsRibbonItem());
			else if (sourceItem.IsSplitButton())
				MigrateSplitButton(sourceItem.AsSplitButton(), targetItem.AsSplitButton());
			else
				MigrateSingleItem(sourceItem.AsRibbonItem(), targetItem.AsRibbonItem());
		}

		/// <summary>
		/// Migrates the panel root.
		/// </summary>
		/// <param name="sourcePanelRoot">The source panel root.</param>
		/// <param name="targetPanelRoot">The target panel root.</param>
		private void MigratePanelRoot(RibbonPanelSourceCollection sourcePanelRoot, RibbonPanelSourceCollection targetPanelRoot)
		{
			this.LogHelper.LogMessage("Starting Ribbon Panel Root Migration.");
			foreach (RibbonPanelSource sourcePanel in sourcePanelRoot)
			{
				this.LogHelper.LogMessage("Processing source Panel[{0}].", sourcePanel.ElementID);
				// An unmodified panel is not even searched for in the target, so the stock panel
				// of the new release stays as it is.
				if (!sourcePanel.DeepCheckModifications())
				{
					this.LogHelper.LogMessage("Panel[{0}] was skipped because it wasn't modified by the user.", sourcePanel.ElementID);
					continue;
				}

				RibbonPanelSource targetPanel = FindItemInTargetContainer(sourcePanel, targetPanelRoot) as RibbonPanelSource;
				if (targetPanel != null)
				{
					this.LogHelper.LogMessage("Target panel[{0}] was found, migrating panel.", targetPanel.ElementID);
					MigratePanel(sourcePanel, targetPanel);
				}
				else
				{
					this.LogHelper.LogMessage("Target panel is missing, deep copy source panel[{0}] to target.", sourcePanel.ElementID);
					// The panel has no match by ID, so the whole user panel is copied. Its new ID
					// is recorded so later references can be redirected to it.
					CustomizationElement clonedElement = DeepCopySourceItem(sourcePanel, null, targetPanelRoot.ToAdaptor());
					if (MigUtil.Verify(clonedElement != null))
						this.UIDMap.Add(sourcePanel.ElementID, clonedElement.ElementID);
				}
			}

			// Purge runs after all panels are migrated, so copies just added already exist and are
			// not taken for deleted items.
			Purge(targetPanelRoot);
		}

		/// <summary>
		/// Migrates the panel.
		/// </summary>
		/// <param name="sourcePanel">The source panel.</param>
		/// <param name="targetPanel">The target panel.</param>
		private void MigratePanel(RibbonItem sourcePanel, RibbonItem targetPanel)
		{
			// Properties go first, because ReplaceProperties backs up and restores the target's
			// children. Run later, it would disturb the sorted rows.
			ReplaceProperties(sourcePanel, targetPanel);
			// The target rows are put in source order before rows are matched. Index matching then
			// compares rows in the same positions.
			SortRows(sourcePanel.AsRibbonItemCollection(), targetPanel.AsRibbonItemCollection());
			RowMatchingStrategy strategy = DecideRowMatchingStrategy(sourcePanel, targetPanel);
			RibbonRowIndex index = new RibbonRowIndex();
			foreach (RibbonItem sourceRow in sourcePanel.AsContainer())
			{
				this.LogHelper.LogMessage("Processing source Row[{0}] in Panel[{1}].", sourceRow.ElementID, sourcePanel.ElementID);
				if (sourceRow.IsPanelBreak())
				{
					// Rows after the break are counted from zero again. Index becomes 0 on the
					// next increment, relative to the break.
					index.IsAbovePanelBreak = false;
					index.ResetIndex();
					this.LogHelper.LogMessage("Skiping Panel Break[{0}].", sourceRow.ElementID);
					continue;
				}

				// The increment happens before the modification check, so unmodified rows still
				// use up an index position.
				index.Index++;

				if (!sourceRow.DeepCheckModifications())
				{
					this.LogHelper.LogMessage("Source Row[{0}] skipped because it is not modified by user.", sourceRow.ElementID);
					continue;
				}

				RibbonRow targetRow = DetermineTargetRow(sourceRow, targetPanel, index, strategy);
				MigrateRow(sourceRow.AsRow(), targetRow);
			}

			{
				CustomizationCollection rows = targetPanel.AsContainer();
				// The loop goes backwards, so RemoveAt does not shift rows that have not been
				// checked yet.
				for (int i = rows.Count - 1; i >= 0; i--)
				{
					RibbonItem row = rows[i].AsRibbonItem();
					// A row can be left empty after its items are moved to other rows. Empty rows
					// are dropped instead of being kept as blank space.
					if (row.IsRow() && row.AsRow().Items.Count <= 0)
					{
						this.LogHelper.LogMessage("Empty row found with ID={0}; removed by migrator.", row.ElementID);
						rows.RemoveAt(i);
					}
				}
			}
		}

		/// <summary>
		/// Matched target rows and panel breaks are added in source order. Whatever is left
		/// unmatched is put back after them by RestoreContainerItems. Each backup item is taken at
		/// most once.
		/// </summary>
		private void SortRows(RibbonItemCollection sourcePanel, RibbonItemCollection targetPanel)
		{
			RibbonContainerBackuper containerBackuper = new RibbonContainerBackuper();
			containerBackuper.BackupContainerItems(targetPanel);
			targetPanel.Clear();

			for (int j = 0; j < sourcePanel.Count; j++)
			{
				RibbonItem sourceItem = sourcePanel[j];
				for (int i = 0; i < containerBackuper.Count; i++)
				{
					bool match = false;
					if (sourceItem.IsRow())
					{
						//if we are going to sort, there is no need to guess whether we should match the row by ID or index.
						match = (containerBackuper[i].ElementID == sourceItem.ElementID);
					}
					else if (sourceItem is RibbonPanelBreak)
						match = (containerBackuper[i] is RibbonPanelBreak);
					if (match)
					{
						targetPanel.Add(containerBackuper[i]);
						containerBackuper.RemoveAt(i);
						break;
					}
				}
			}
			containerBackuper.RestoreContainerItems(targetPanel);
		}

		/// <summary>
		/// ID matching is used only when every source row, including panel breaks, has a same-ID
		/// counterpart in the target. One miss switches the whole panel to positional matching.
		/// </summary>
		private RowMatchingStrategy DecideRowMatchingStrategy(RibbonItem sourcePanel, RibbonItem targetPanel)
		{
			
			foreach (RibbonItem sourceRow in sourcePanel.AsContainer())
			{
				RibbonItem targetRow = FindItemInTargetContainer(sourceRow, targetPanel.AsContainer());
				if (targetRow == null)
					return RowMatchingStrategy.Row_Index_Match;
			}
			return RowMatchingStrategy.Row_ID_Match;
		}

		private void ReplaceProperties(RibbonItem sourceContainer, RibbonItem targetContainer)
		{
			if (sourceContainer.UserModified())
			{
				RibbonContainerBackuper containerBackuper = new RibbonContainerBackuper();
				containerBackuper.BackupContainerItems(targetContainer.AsContainer());
				// Replace copies the source's properties and children onto the target. The
				// target's original children are backed up first and restored afterwards, so only
				// properties change.
				targetContainer.Replace(sourceContainer);
				containerBackuper.RestoreContainerItems(targetContainer.AsContainer());
				this.LogHelper.LogMessage("Properties copied from source container[{0}] to target container[{1}].", sourceContainer.ElementID, targetContainer.ElementID);
			}
		}

		/// <summary>
		/// Determines the target row given the source row and target panel.
		/// </summary>
		/// <param name="sourceRow">The source row.</param>
		/// <param name="targetPanel">The target panel.</param>
		/// <param name="index">The index of the source row in the source panel</param>
		/// <returns>The target row.</returns>
		private RibbonRow DetermineTargetRow(RibbonItem sourceRow, RibbonItem targetPanel, RibbonRowIndex index, RowMatchingStrategy strategy)
		{
			RibbonRow targetRow = null;
			if (strategy == RowMatchingStrategy.Row_ID_Match)
			{
				targetRow = FindItemInTargetContainer(sourceRow, targetPanel.AsContainer()) as RibbonRow;
				if (targetRow != null)
				{
					this.LogHelper.LogMessage("Target row[{0}] was found by ID match.", targetRow.ElementID);
					return targetRow;
				}
			}

			// Falls back to position even under the ID strategy when the ID is not found.
			targetRow = GetRowByIndex(targetPanel, index);
			if (targetRow != null)
			{
				this.LogHelper.LogMessage("Target row[{0}] was found by Index match.", targetRow.ElementID);
				return targetRow;
			}

			targetRow = new RibbonRow(targetPanel);
			// A new row above the break is inserted at the source row's index, e.g. Index 2 gives
			// position 2. Below the break it is appended at the end.
			if (index.IsAbovePanelBreak)
			{
				targetPanel.AsRibbonItemCollection().Insert(index.Index, targetRow);
			}
			else
			{
				targetPanel.AsRibbonItemCollection().Add(targetRow);
			}
			this.LogHelper.LogMessage("A new row[{0}] was created and it will be used as the target row.", targetRow.ElementID);

			return targetRow;
		}

		private void MigrateRow(RibbonRow sourceRow, RibbonRow targetRow)
		{
			this.LogHelper.LogMessage("Migrating source Row[{0}] to target Row[{1}].", sourceRow.ElementID, targetRow.ElementID);
			
			ReplaceProperties(sourceRow, targetRow);

			for(int i = 0 ; i < sourceRow.Items.Count; i++)
			{
				RibbonItem sourceItem = sourceRow.Items[i];
				bool sourceItemModified = sourceItem.DeepCheckModifications();
				this.LogHelper.LogMessage("Processing source Item[{0}] in source Row[{1}].", sourceItem.ElementID, sourceRow.ElementID);

				// The lookup covers the whole target by ID, not just this row, so an item the user
				// moved between rows can be found and moved again.
				RibbonItem targetItem = FindItemInTarget(sourceItem.ElementID) as RibbonItem;
				if (targetItem != null && !targetItem.IsSameTypeAs(sourceItem))
				{
					this.LogHelper.LogMessage("The source Item[{0}] and targetItem[{1}] don't have the same type: {2}, {3}.The target item is not the one we expected. Set it to null.",
						sourceItem.ElementID, targetItem.ElementID, sourceItem.GetType().Name, targetItem.GetType().Name);
					targetItem = null;
				}

				// A match on an ID we generated during this migration is a copy we made, not the
				// stock counterpart.
				if (targetItem != null && GeneratedNewUIDs.Contains(targetItem.ElementID))
				{
					this.LogHelper.LogMessage("The target Item[{0}] are generated by us, so it is not the one we expected. Set target item to null.", targetItem.ElementID);
					targetItem = null;//we got the target item by element id, but the item has been generated by us.
				}

				CustomizationElement insertBefore = null;
				// The anchor is the first later sibling already in the target row. This keeps the
				// item's relative order; if there is none, it is appended.
				for (int j = i + 1; j < sourceRow.Items.Count; j++)
				{
					RibbonItem possibleInsertBefore = sourceRow.AsContainer()[j].AsRibbonItem();
					if (possibleInsertBefore != null && !string.IsNullOrEmpty(possibleInsertBefore.ElementID) && !GeneratedNewUIDs.Contains(possibleInsertBefore.ElementID))
					{
						insertBefore = FindItemInTargetContainer(possibleInsertBefore, targetRow.AsContainer());
						if (insertBefore != null)
							break;
					}
				}

				if (targetItem == null)
				{
					if (sourceItemModified)
					{
						// Children are removed during the clone so only the item itself is copied.
						// Dispatch below then migrates the children one by one.
						CustomizationCollection sourceContainer = sourceItem.AsContainer();
						RibbonContainerBackuper containerBackuper = new RibbonContainerBackuper();
						if (sourceContainer != null)
						{
							containerBackuper.BackupContainerItems(sourceContainer);
							sourceContainer.Clear();
						}

						try
						{
							ContainerCloneAction action = ContainerCloneAction.Shallow;
							targetItem = targetRow.AsRibbonItemCollection().Clone(sourceItem, insertBefore, ref action) as RibbonItem;
							this.LogHelper.LogMessage("Target item[{0}] was not found; performing shallow copy of source item[{1}].", sourceItem.ElementID, sourceItem.ElementID);
						}
						finally
						{
							// The finally block restores the source's children even if Clone
							// throws, so the source tree is never left stripped.
							if (sourceContainer != null)
								containerBackuper.RestoreContainerItems(sourceContainer);
						}
					}
					else
					{
						this.LogHelper.LogMessage("Target item[{0}] was not found, and source item[{1}] was not modified by the user;" + 
							"it must have been removed by Autodesk. And it is not being copied to target.", sourceItem.ElementID, sourceItem.ElementID);
					}

				}
				else if (!targetRow.Items.Contains(targetItem) && sourceRow.UserModified())
				{
					// Items are moved only when the user changed the source row. Otherwise the new
					// release's placement is kept.
					targetItem.Parent.AsRibbonItemCollection().Remove(targetItem);
					int index = -1;
					if (insertBefore != null)
					{
						index = targetRow.AsRibbonItemCollection().IndexOf(insertBefore.ElementID);
						if (index > targetRow.Items.Count)
							index = targetRow.Items.Count;
					}
					if (-1 != index)
					{
						targetRow.Items.Insert(index, targetItem);
					}
					else
					{
						targetRow.Items.Add(targetItem);
					}
					this.LogHelper.LogMessage("Target item[{0}] moved to the same location as the source item[{1}].", targetItem.ElementID, sourceItem.ElementID);
				}

				// A null targetItem reaches Dispatch only when the source was modified and cloning
				// returned null.
				if (sourceItemModified)
					Dispatch(sourceItem, targetItem);
				else
					this.LogHelper.LogMessage("Source Item[{0}] isn't modified by user, so skip it.", sourceItem.ElementID);
			}
		}

		private void MigrateSplitButton(RibbonSplitButton sourceSplitButton, RibbonSplitButton targetSplitButton)
		{
			ReplaceProperties(sourceSplitButton, targetSplitButton);
			MigrateContainer(sourceSplitButton, targetSplitButton);
		}

		private void Purge(RibbonItemsCollectionBase items)
		{
			// The loop runs backwards because RemoveAt happens inside it.
			for (int i = items.Count - 1; i >= 0; i--)
			{
				RibbonItem item = items[i] as RibbonItem;
				if (!MigUtil.Verify(item != null))
					continue;

				//dangerous to remove EMPTY panel
				if (!string.IsNullOrEmpty(item.ElementID))
				{
					if (!SourceItemExists(item.ElementID))
					{
						//don't delete panels.
						if (!item.IsPanel())
						{
							if (!item.DeepCheckModifications())
							{
								this.LogHelper.LogMessage("The {0}[{1}] was not found in source, and must have been deleted by the user. Removing {0} from target", item.GetType().Name, item.ElementID);
								items.RemoveAt(i);
							}
							//only remove the container if it is empty. 
							//the child elements are usually not modified. So the DeepCheckModification is pretty much meaningless here.
							//For example, all the child buttons are not modified; the parent SB is removed by user. But we don't have a way to know the SB item is removed.
							//so we can only rely on the fact that the SB is now have no child; so it must have been removed. we need to remove it from target.
							else if (item.IsContainer())
							{
								Purge(item.AsRibbonItemCollection());
								// A container is removed only once purging leaves it with no
								// children.
								if (item.AsContainer().Count <= 0)
									items.RemoveAt(i);
							}
						}
					}
					else if (item.IsContainer())
					{
						Purge(item.AsRibbonItemCollection());
					}

				}
			}
		}

		/// <summary>
		/// Finds the item in target container.
		/// </summary>
		/// <param name="sourceItem">The source item.</param>
		/// <param name="targetContainer">The target container.</param>
		/// <returns></returns>
		private RibbonItem FindItemInTargetContainer(RibbonItem sourceItem, CustomizationCollection targetContainer)
		{
			return FindItemInTargetContainer(sourceItem.ElementID, targetContainer);
		}

		private RibbonItem FindItemInTargetContainer(string sourceElementID, CustomizationCollection targetContainer)
		{
			if (!MigUtil.Verify(targetContainer != null))
				return null;

			foreach (RibbonItem targetItem in targetContainer)
			{
				// IDs are compared without regard to case.
				if (targetItem.ElementID.IsEqualNoCase(sourceElementID))
				{
					return targetItem;
				}
			}
			return null;
		}

		private static RibbonRow GetRowByIndex(RibbonItem panel, RibbonRowIndex rowIndex)
		{
			// The sentinel picks the row just before the panel break. If a panel has no break, the
			// index becomes -1, which this code does not guard.
			if (rowIndex == RibbonRowIndex.LastRowAbovePanel)
			{
				if (panel.IsPanel())
				{
					int panelBreakIndex = GetPanelBreakIndex(panel.AsPanel());
					return panel.AsContainer()[panelBreakIndex - 1].AsRow();
				}
				else
				{
					int elementCount = panel.AsContainer().Count;
					if (elementCount == 0)
						return null;
					else
						return (panel.AsContainer()[elementCount - 1] as RibbonRow);
				}
			}

			int indexStart = 0;
			int indexEnd = panel.AsContainer().Count;
			if (rowIndex.IsAbovePanelBreak)//make sure the searching range is correct.
			{
				if (panel.IsPanel())
				{
					// A panel with no break keeps the whole panel as the range.
					int panelBreakIndex = GetPanelBreakIndex(panel.AsPanel());
					if (panelBreakIndex >= 0)
						indexEnd = panelBreakIndex;
				}
			}
			else
			{
				//proceed to After the panel break.
				indexStart = GetPanelBreakIndex(panel.AsPanel()) + 1;
			}
			// An Index of -1 means no row has been counted yet, and can select the break itself or
			// the slot before the start.
			if (indexStart + rowIndex.Index < indexEnd)
			{
				return panel.AsContainer()[indexStart + rowIndex.Index].AsRow();
			}
			return null;
		}

		private static int GetPanelBreakIndex(RibbonPanelSource panel)
		{
			for (int i = 0; i < panel.Items.Count; i++)
			{
				if (panel.Items[i].IsPanelBreak())
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Stores the index of a row in a panel.
		/// Due to the existence of panel breaks, the position of a row cannot be expressed as a simple index.
		/// </summary>
		class RibbonRowIndex
		{
			/// <summary>
			/// Index int.MaxValue only marks this instance as a sentinel. GetRowByIndex checks it
			/// by reference, never as a real position.
			/// </summary>
			internal static RibbonRowIndex LastRowAbovePanel { get; private set; }
			static RibbonRowIndex()
			{
				LastRowAbovePanel = new RibbonRowIndex();
				LastRowAbovePanel.Index = int.MaxValue;
				LastRowAbovePanel.IsAbovePanelBreak = true;
			}
			/// <summary>
			/// Determines whether the row is before or after the panel break.
			/// </summary>
			/// <value>
			///   <c>true</c> if this instance is above panel break; otherwise, <c>false</c>.
			/// </value>
			internal bool IsAbovePanelBreak { get; set; }

			/// <summary>
			/// Gets or sets the index of the row between the panel breaks.
			/// </summary>
			/// <value>The index.</value>
			internal int Index { get; set; }

			/// <summary>
			/// -1 is the state before the first row in a section, and after each panel break.
			/// </summary>
			internal bool IsInvalidIndex { get { return Index == -1; } }

			/// <summary>
			/// Initializes a new instance of the <see cref="RibbonRowIndex"/> class.
			/// </summary>
			public RibbonRowIndex()
			{
				IsAbovePanelBreak = true;
				ResetIndex();
			}

			/// <summary>
			/// Resets the index.
			/// </summary>
			internal void ResetIndex()
			{
				Index = -1;
			}
		}

		enum RowMatchingStrategy
		{
			Row_ID_Match,
			Row_Index_Match
		}
	}

}
