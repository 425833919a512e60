namespace Autodesk.AutoCAD.ADMigrator
{
  using Autodesk.AutoCAD.Customization;
  using System.Collections.Generic;

  /// <summary>
  /// Backuper for ribbon container.
  /// </summary>
  /// 
  internal class RibbonContainerBackuper : List<RibbonItem>
  {
    /// <summary>
    /// Backup target container items.
    /// </summary>
    /// <param name="container">The container.</param>
    /// 
    public void BackupContainerItems(CustomizationCollection container)
    {
      // The cast assumes every child is a RibbonItem; any other element throws
      // InvalidCastException.
      foreach (RibbonItem item in container)
      {
        base.Add(item);
      }
    }

    /// <summary>
    /// Restores the container items.
    /// </summary>
    /// <param name="container">The container.</param>
    /// 
    public void RestoreContainerItems(CustomizationCollection container)
    {
      // Items are appended in backup order after anything the container already holds, so
      // restoring twice duplicates them.
      foreach (RibbonItem item in this)
      {
        container.Add(item);
      }
    }
  }
}
