namespace Autodesk.AutoCAD.ADMigrator
{
    /// <summary>
    /// Monitors whether a CatalogSet has been modified.
    /// </summary>
    public class CatalogModificationsMonitor
    {
        /// <summary>
        /// Indicates whether the monitored CatalogSet has changes.
        /// </summary>
        public bool HasChanges { get; set; }

        public CatalogModificationsMonitor()
        {
            Reset();
        }

        /// <summary>
        /// Resets the monitor state as if the CatalogSet wasn't modified.
        /// </summary>
        public void Reset()
        {
            HasChanges = false;
        }

        /// <summary>
        /// Seting the monitored CatalogSet as modified.
        /// </summary>
        public void NotifyChange()
        {
            HasChanges = true;
        }
    }
}
