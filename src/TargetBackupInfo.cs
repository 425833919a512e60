/*
 * Records a target location, where its backup went, and whether the backup succeeded or already
 * existed; new instances start empty and false.
 */
namespace Autodesk.AutoCAD.ADMigrator
{
    public class TargetBackupInfo
    {
        public string TargetLocation { get; set; }
        public string BackupLocation { get; set; }
        public bool BackupSucceeded { get; set; }
        public bool BackupAlreadyExists { get; set; }

        public TargetBackupInfo()
        {
            this.TargetLocation = string.Empty;
            this.BackupLocation = string.Empty;
            BackupAlreadyExists = false;
            BackupSucceeded = false;
        }
    }
}
