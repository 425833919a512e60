namespace Autodesk.AutoCAD.ADMigrator
{
  using Autodesk.AutoCAD.Customization;
  using System;
  using System.Collections;
  using System.Collections.Generic;

  /// <summary>
  /// The abstract class of CUIMigrator. It declares all the basic operations in data migration and provides the implementation in the derived classes.
  /// </summary>
  ///
  internal abstract class AbstractCUIMigrator
  {
    /// <summary>
    /// The helper class for doing log for the migration.
    /// </summary>
    ///
    protected CUIMigratorLogHelper LogHelper { get; set; }

    /// <summary>
    /// Gets or sets the source cui customization section. It is from the old installation directory.
    /// </summary>
    /// <value>The source cs.</value>
    /// 
    protected CustomizationSection SourceCS { get; set; }

    /// <summary>
    /// Gets or sets the target cui customization section. It is in the user's appdata directory.
    /// </summary>
    /// <value>The target cs.</value>
    /// 
    protected CustomizationSection TargetCS { get; set; }

    /// <summary>
    /// Gets or sets the generated new UIDs during the migration. 
    /// </summary>
    /// <value>The generated new UI ds.</value>
    ///
    protected List<string> GeneratedNewUIDs { get;  set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="AbstractCUIMigrator"/> class.
    /// </summary>
    /// <param name="sourceCS">The source CS.</param>
    /// <param name="targetCS">The target CS.</param>
    /// 
    public AbstractCUIMigrator(CustomizationSection sourceCS, CustomizationSection targetCS)
    {
      SourceCS = sourceCS;
      TargetCS = targetCS;
      LogHelper = new CUIMigratorLogHelper();

      // Every UID the target table generates from here on is recorded, so that MigrateCollection
      // can tell a freshly generated ID apart from an item that really existed in the target.
      GeneratedNewUIDs = new List<string>();
      // With a null target the handler is not attached and the list stays empty, but the later
      // methods still dereference TargetCS.
      if (targetCS != null)
      {
        targetCS.UIDTable.OnNewUIDGenerated += (object item, string id) =>
        {
          GeneratedNewUIDs.Add(id);
        };
      }
    }

    /// <summary>
    /// decides whether to make it in target section based on the source item that may have a macro reference.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>true or false.</returns>
    /// 
    protected bool HasValidMacroReferenceInTarget(CustomizationElement item)
    {
      IReference reference = item as IReference;
      // An item that is not an IReference, or whose MacroID is null, counts as valid; only a macro
      // ID that cannot be resolved in the target rejects the item.
      if (reference != null && reference.MacroID != null)
      {
        MenuMacro macro = TargetCS.FindMenuMacro(reference.MacroID);
        if (macro == null)
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Finds the item in target section.
    /// </summary>
    /// <param name="elementID">The element ID.</param>
    /// <returns>The item in target section.</returns>
    /// 
    protected CustomizationElement FindItemInTarget(string elementID)
    {
      return TargetCS.getMenuObj(elementID) as CustomizationElement;
    }

    /// <summary>
    /// Sees if the source item exists by its id.
    /// </summary>
    /// <param name="elementID">The element ID.</param>
    /// <returns>true or false.</returns>
    /// 
    protected bool SourceItemExists(string elementID)
    {
      return (null != SourceCS.getMenuObj(elementID));
    }

    /// <summary>
    /// Find new added items and user-modified items in target, so that AcCui must know it.
    /// </summary>
    /// <param name="sourceCollection">The source collection.</param>
    /// <param name="targetCollection">The target collection.</param>
    /// <returns>A collection of the element locations.</returns>
    /// 
    protected SortedList FindNewItems(CustomizationCollection sourceCollection, CustomizationCollection targetCollection)
    {
      // Keyed by the element's index in the target collection, so enumerating the result inserts
      // items in ascending target order.
      SortedList list = new SortedList();
      foreach (CustomizationElement element in targetCollection)
      {
        // -1 when the target element has no counterpart in the source, which is what triggers the
        // anchor search below.
        int index = sourceCollection.IndexOf(element.ElementID);
        if (IsInHouseSWDModified(element))
        {
          // new added or user modified, record the insert position
          CustElementLocation location = new CustElementLocation(element);
          // Elements without an ElementID are located by reference instead of by ID.
          int indexInTarget = -1;
          if (!string.IsNullOrEmpty(element.ElementID))
          {
            indexInTarget = targetCollection.IndexOf(element.ElementID);
          }
          else
          {
            indexInTarget = targetCollection.IndexOf(element);
          }

          if (index < 0)
          {
            // not found in source
            CustomizationElement foundItem = null;
            int offset = 0;  // prev index of the unfound one
            // Walks backwards to the nearest earlier sibling that also exists in the source and
            // anchors on it. Example: an item at target index 5 whose sibling at 3 is in the
            // source gives offset 2, so it is later inserted two places after that sibling.
            while (index < 0)
            {
              offset++;
              if ((indexInTarget - offset) < 0)
              {
                break;
              }

              foundItem = targetCollection[indexInTarget - offset];
              if (foundItem != null && foundItem.ElementID != null)
              {
                // found in source, so it can be used for insert
                index = sourceCollection.IndexOf(foundItem.ElementID);
              }
            }

            if (index > -1)
            {
              location.insertAfter = sourceCollection[index];
              location.offset = offset;
            }
            else
            {
              // No earlier sibling is known to the source, so the absolute target index is kept as
              // the insert position.
              location.offset = indexInTarget;
            }
          }
          else
          {
            // The element exists in the source, so its position is restored by ID replacement
            // instead of an offset.
            location.offset = 0;
          }

          try
          {
            // SortedList rejects a duplicate key; the first location recorded for an index is kept
            // and later ones are dropped.
            list.Add(indexInTarget, location);
          }
          catch (ArgumentException)
          {
          }
        }
      }

      return list;
    }

    /// <summary>
    /// Determines whether [is user modified] [the specified item].
    /// </summary>
    /// <param name="sourceItem">The item.</param>
    /// <returns>
    ///   <c>true</c> if [is user modified] [the specified item]; otherwise, <c>false</c>.
    /// </returns>
    /// 
    protected virtual bool IsUserModified(CustomizationElement sourceItem)
    {
      return sourceItem.UserModified();
    }

    /// <summary>
    /// Determines whether [is in house SWD modified] [the specified target item].
    /// </summary>
    /// <param name="targetItem">The target item.</param>
    /// <returns>
    ///   <c>true</c> if [is in house SWD modified] [the specified target item]; otherwise, <c>false</c>.
    /// </returns>
    ///
    protected virtual bool IsInHouseSWDModified(CustomizationElement targetItem)
    {
      return (targetItem.ModifiedRevision == Autodesk.AutoCAD.Customization.Version.InhouseSWD);
    }

    /// <summary>
    /// Migrates the content of a CUI principle element collection such as toolbars, menus, menu groups.
    /// The elements in a CUI partial menu are not included.
    /// </summary>
    /// <param name="sourceCollection">The source collection.</param>
    /// <param name="targetCollection">The target collection.</param>
    /// 
    protected virtual void MigrateCollection(ICollectionAdaptor sourceCollection, ICollectionAdaptor targetCollection)
    {
      LogHelper.LogMessage("Start migrating a collection of items.");
      foreach (CustomizationElement item in sourceCollection)
      {
        LogHelper.LogMessage("Processing source Item[{0}].", item.ElementID);

        CustomizationElement matchingItem = FindItemInTarget(item.ElementID);

        if (matchingItem != null)
        {
          // An ID match of a different element type is treated as no match, so the source item is
          // handled as missing.
          if (!matchingItem.IsSameTypeAs(item))
          {
            LogHelper.LogMessage("The source Item[{0}] and targetItem[{1}] don't have the same type: {2}, {3}.The target item is not the one we expected. Set target item to null.", item.ElementID, matchingItem.ElementID, item.GetType().Name, matchingItem.GetType().Name);
            matchingItem = null;
          }
        }

        if (matchingItem != null)
        {
          // A target item whose ID was generated during this migration is not a real counterpart
          // of the source item.
          if (GeneratedNewUIDs.Contains(matchingItem.ElementID))
          {
            LogHelper.LogMessage("The target Item[{0}] are generated by us, so it is not the one we expected. Set target item to null.", matchingItem.ElementID);
            matchingItem = null;
          }
        }

        if (matchingItem == null)
        {
          // An unmatched source item is copied only if the user modified it; an unmodified one is
          // dropped.
          if (IsUserModified(item))
          {
            LogHelper.LogMessage("Target Item[{0}] wasn't found.", item.ElementID);
            DeepCopySourceItem(item, null, targetCollection);
          }
          continue;
        }

        // Both items are already known to share a type by this point, so this check only guards
        // against IsSameTypeAs being asymmetric.
        if (!MigUtil.Verify(item.IsSameTypeAs(matchingItem)))
        {
          LogHelper.LogMessage("The source Item[{0}] and targetItem[{1}] don't have the same type: {2}, {3}.Skip the source item.", item.ElementID, matchingItem.ElementID, item.GetType().Name, matchingItem.GetType().Name);
          continue;
        }

        // Containers are always passed to MigrateContainer, even when unmodified, so that reorders
        // and removals of their children are carried over.
        if (item.IsContainer())
        {
          LogHelper.LogMessage("Source container[{0}] is modified by user, so migrate it with the target container[{1}].", item.ElementID, matchingItem.ElementID);
          MigrateContainer(item, matchingItem);
        } 
        else if (IsUserModified(item))
        {
          // migrate a single item
          LogHelper.LogMessage("Source Item[{0}] is modified by user, so migrate it with the target item[{1}].", item.ElementID, matchingItem.ElementID);
          MigrateSingleItem(item, matchingItem);
        }
      }
    }

    /// <summary>
    /// Migrates the content of a container item like Toolbar Item, Screen, Ribbon Panel, Slide Library and etc.
    /// </summary>
    /// <param name="sourceItem">The source item.</param>
    /// <param name="targetItem">The target item.</param>
    /// 
    protected virtual void MigrateContainer(CustomizationElement sourceItem, CustomizationElement targetItem)
    {
      int indexInTarget = -1;
      CustomizationCollection container = sourceItem.AsContainer();
      CustomizationCollection targetContainer = targetItem.AsContainer();

      if (IsUserModified(sourceItem))
      {
        // Must run before Replace, because afterwards the target's own additions can no longer be
        // told apart from the source children.
        SortedList newAddedInTarget = FindNewItems(container, targetContainer);
        targetItem.Replace(sourceItem);  // replace target item with the source item first
        foreach (CustomizationElement childItem in container) // append all source children to the overwritten target
        {
          if (HasValidMacroReferenceInTarget(childItem))
          {
            if (childItem.IsRibbonItem())
            {
              // RibbonItem must be cloned, if directly added into the target container, it will point to its found new
              // defined source parent, not the container will be changed. So treated as new item. This is different from SDU.
              // If is in house SWD, item's parent can't be changed, so it will be deleted. bug 189565
              RibbonItem clonedItem = (RibbonItem)childItem.AsRibbonItem().MigrateClone(targetItem, true);
              targetContainer.Add(clonedItem);
            }
            else
            {
              targetContainer.Add(childItem);
            }
          }
        }

        if (newAddedInTarget.Count > 0)
        {
          // Runs after the source children are appended, so anchor lookups by insertAfter see the
          // final list of source items.
          IDictionaryEnumerator enumerator = newAddedInTarget.GetEnumerator();
          while (enumerator.MoveNext())
          {
            CustElementLocation location = enumerator.Value as CustElementLocation;
            if (location != null)
            {
              indexInTarget = targetContainer.IndexOf(location.CustElement.ElementID);
              if (indexInTarget > -1)
              {
                // possibility of user modified source (may not catch it, but D+C intended to)
                CustomizationElement existingInTarget = targetContainer[indexInTarget];
                // An entry already present is replaced with the target's version unless the
                // present copy carries user changes, which take priority.
                if (!existingInTarget.UserModified())
                {
                  targetContainer.Replace(existingInTarget, location.CustElement);
                }
              }
              else
              {
                if (location.insertAfter == null)
                {
                  indexInTarget = location.offset;
                }
                else
                {
                  indexInTarget = targetContainer.IndexOf(location.insertAfter.ElementID);
                  indexInTarget += location.offset;
                }
                // Clamped to the range 0 to Count so that a stale offset appends or prepends
                // instead of throwing.
                indexInTarget = System.Math.Max(0, System.Math.Min(indexInTarget, targetContainer.Count));
                targetContainer.Insert(indexInTarget, location.CustElement);
              }
            }
          }
        }
      }
      else
      {
        // update reorder changes
        foreach (CustomizationElement childItem in container)
        {
          if (HasValidMacroReferenceInTarget(childItem))
          {
            CustomizationElement matchingChild = FindItemInTarget(childItem.ElementID);
            if (matchingChild != null)
            {
              if (!MigUtil.Verify(matchingChild.IsSameTypeAs(childItem))) // bug 186173
              {
                LogHelper.LogMessage("The source Item[{0}] and targetItem[{1}] don't have the same type: {2}, {3}.The target item is not the one we expected. Set it to null.", sourceItem.ElementID, targetItem.ElementID, sourceItem.GetType().Name, targetItem.GetType().Name);
                matchingChild = null;
              }
            }

            if (matchingChild != null)
            {
              // reorder; checked before Replace, which takes matchingChild out of targetContainer
              bool isChildMoved = !targetContainer.Contains(matchingChild);
              if (IsUserModified(childItem))
              {
                targetContainer.Replace(matchingChild, childItem);
              }
              if (isChildMoved && IsUserModified(childItem))
              {
                // Uses the source position clamped to the target size. Example: source index 7 in
                // a target of 4 children inserts at 4, the end.
                indexInTarget = container.IndexOf(childItem.ElementID);
                indexInTarget = System.Math.Max(0, System.Math.Min(indexInTarget, targetContainer.Count));
                ICustomizationContainer parent = matchingChild.Parent as ICustomizationContainer;
                if (parent != null)
                {
                  // The child is detached from its old parent before insertion, so it is not left
                  // under both parents.
                  parent.ContainerCollection.Remove(matchingChild);  // remove matchingChild from its old parent first 
                  targetContainer.Insert(indexInTarget, childItem);
                }
              }
            }
            else
            {
              if (childItem.ElementID != null && IsUserModified(childItem))
              {
                indexInTarget = container.IndexOf(childItem.ElementID);
                indexInTarget = System.Math.Max(0, System.Math.Min(indexInTarget, targetContainer.Count));
                targetContainer.Insert(indexInTarget, childItem);
              }
            }
          }
        }

        // remove from the target if ever existed but have been removed from source.
        ArrayList itemsToBeRemoved = new ArrayList();
        for (int i = 0; i < targetContainer.Count; i++)
        {
          CustomizationElement targetChild = targetContainer[i];
          // Only children with an ID, absent from the source and not added by the new release are
          // removed, so the release's own additions survive.
          if (targetChild.ElementID != null &&
               container.IndexOf(targetChild.ElementID) < 0 &&
               !IsInHouseSWDModified(targetChild))
          { //bug 179618, only remove non in house user menus
            itemsToBeRemoved.Add(targetContainer[i]); // defer removal
          }
        }
        foreach (CustomizationElement itemToBeRemoved in itemsToBeRemoved)
        {
          // Looked up again by ID because earlier removals shift the indexes.
          int offset = targetContainer.IndexOf(itemToBeRemoved.ElementID);
          if (offset >= 0)
          {
            targetContainer.RemoveAt(offset);
          }
        }
      }
    }

    /// <summary>
    /// Migrates the content of the single item.
    /// </summary>
    /// <param name="sourceItem">The source item.</param>
    /// <param name="targetItem">The target item.</param>
    /// 
    protected virtual void MigrateSingleItem(CustomizationElement sourceItem, CustomizationElement targetItem)
    {
      if (sourceItem.UserModified())
      {
        targetItem.Replace(sourceItem);
        LogHelper.LogMessage("Target item[{0}]'s properties are replaced by the source item[{1}]'s properties.", targetItem.ElementID, sourceItem.ElementID);
      }
    }

    /// <summary>
    /// Deeply clone the source collection to the target and add to the insert position in target.
    /// </summary>
    /// <param name="sourceItem">The source item.</param>
    /// <param name="insertBefore">The insert position in target container.</param>
    /// <param name="targetContainer">The target container.</param>
    /// 
    protected virtual CustomizationElement DeepCopySourceItem(CustomizationElement sourceItem, CustomizationElement insertBefore, ICollectionAdaptor targetContainer)
    {
      ContainerCloneAction action = ContainerCloneAction.IncludeDependency;
      // IncludeDependency copies the item together with what it depends on. The ref argument can
      // return the action that was actually applied.
      CustomizationElement cloneItem = targetContainer.Clone(sourceItem, insertBefore, ref action);
      // Clone IDs are recorded here as well as by the UID event, so a later source item is never
      // matched to a clone.
      this.GeneratedNewUIDs.Add(cloneItem.ElementID);
      LogHelper.LogMessage("Source Item[{0}] is deep cloned and copied to target container and the ID is [{1}].", sourceItem.ElementID, cloneItem.ElementID);
      return cloneItem;
    }
  }
}
