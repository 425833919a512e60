using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Autodesk.AutoCAD.CustomMigrator;
using Microsoft.Win32;

namespace Autodesk.AutoCAD.ADMigrator
{
    /// <summary>
    /// ToolPaletteMigrator- inherits from CatalogMigrator.
    /// It is lighter weight version of CatalogMigrator which is used to
    /// restore a scheme in the UserDataCache to its original location.
    /// </summary>
    public class ToolPaletteMigrator : CatalogMigrator
    {
        /// <summary>
        /// Profile Migrator instance
        /// </summary>
        protected ProfileMigrator ProfileMigrator { get; set; }

        /// <summary>
        /// This method performs migration of Tool Palette custom settings
        /// </summary>
        public virtual bool Migrate(string profileName, ProfileMigrator profileMigrator)
        {
            string[] schemeNames = GetSchemeNames();

            //
            //For Tool Palette, in the new structure, UserDataCache will
            //be treated as the target location. Bec of this, all the keys
            //and implementation in the case of Tool Palette is in terms of
            //source and target information. 
            //
            // Source means it is a location outside UserDataCache which
            // will be copied into UserDataCache.
            //
            // Target means the UserDataCache to which the files from
            // 'Source' shall be copied to.
            //

            ProfileMigrator = profileMigrator;

            //Clear all earlier backup information, since migration is like a new operation.
            TargetBackupInfo.Clear();

            foreach (string scheme in schemeNames)
            {
                string registryKeyName = scheme + "Path";
                string registryKeyNameInXML = "General\\" + registryKeyName;

                string sourceToolPaletteFileLocation = null;
                string sourceRegisteredToolsLocation = null;

                // The source profile key is opened read-only, and only inside this block. Both
                // source paths are read, expanded and adjusted before it is disposed.
                using (RegistryKey sourceProfileGeneralKey = Migrator.GetProfileGeneralRegKey(SourceProductInfo.m_regRootKey, profileName, false))
                {
                    // A missing registry value falls back to the default from the destination
                    // profile's rules. A null from GetDefaultPathFromProfile, when there is no
                    // profile or no rules, would make ToString throw here.
                    sourceToolPaletteFileLocation = GetSourcePaletteFileLocationFromRegistry(registryKeyName, registryKeyNameInXML, sourceToolPaletteFileLocation, sourceProfileGeneralKey);

                    sourceRegisteredToolsLocation = GetSourceRegisteredToolsPathFromRegistry(sourceRegisteredToolsLocation, sourceProfileGeneralKey);

                    FixUncIssue(ref sourceToolPaletteFileLocation); //Fix for Bug #288019

                }// using sourceProfileGeneralKey

                //Log the Source Locations.
                LogHelper.LogMessage("Source Palette location is {0}", sourceToolPaletteFileLocation);
                LogHelper.LogMessage("Source Registered Tools location is {0}", sourceRegisteredToolsLocation);

                List<string> targetToolPaletteFileLocations = new List<string>();
                List<string> targetToolPaletteFileLocationsInRegistry = new List<string>();

                if (!string.IsNullOrEmpty(sourceToolPaletteFileLocation))
                {
                    // The stored value is a ';'-separated list, and empty entries such as a
                    // trailing ';' are dropped.
                    string[] SourceLocations = sourceToolPaletteFileLocation.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string sourceLocation in SourceLocations)
                    {
                        string targetLocation = TranslateSourcePathToTargetPath(scheme, sourceLocation).PurgePath();
                        // PathMap is keyed by the purged source path.
                        // TranslateSourcePathToTargetPath reads this map to reuse targets and to
                        // pick unused "Migrated" folder names, so each entry must be added before
                        // the next source location is translated.
                        PathMap[sourceLocation.PurgePath()] = targetLocation;

                        LogHelper.LogMessage("The corresponding target location to source location \"{0}\" is: \"{1}\"", sourceLocation, targetLocation);

                        // The list is kept free of case-insensitive duplicates, so a folder is
                        // backed up and written to the registry only once.
                        if (!targetToolPaletteFileLocations.Contains(targetLocation, StringComparer.InvariantCultureIgnoreCase))
                        {
                            targetToolPaletteFileLocations.Add(targetLocation);
                        }
                    }

                }

                // The registry list is copied before the default location is appended. The default
                // folder is therefore restored on disk but is written to the registry only when a
                // source location already maps to it.
                targetToolPaletteFileLocationsInRegistry.AddRange(targetToolPaletteFileLocations);

                string defaultTargetLocation = GetTargetPaletteFileDefaultLocation(registryKeyNameInXML);
                defaultTargetLocation = TargetProductInfo.EnvVars.Expand(defaultTargetLocation);

                // The default location is always backed up and refilled from the cache, even when
                // no source location maps to it.
                if (!targetToolPaletteFileLocations.Contains(defaultTargetLocation, StringComparer.InvariantCultureIgnoreCase))
                {
                    LogHelper.LogMessage("The default target location is: \"{0}\"", defaultTargetLocation);
                    targetToolPaletteFileLocations.Add(defaultTargetLocation);
                }

                //Take a backup of Target Location        
                BackupTargetDirectory(targetToolPaletteFileLocations);

                // Each pass re-logs every entry in TargetBackupInfo, so backups recorded for an
                // earlier scheme are logged again.
                string LOG_BACKUP_DIR = LocalResources.GetString("LOG_FOLDER_COPY");

                foreach (var tbinfo in TargetBackupInfo.Values)
                {
                    if (tbinfo.BackupSucceeded && !string.IsNullOrEmpty(tbinfo.BackupLocation))
                    {
                        string message = string.Format(LOG_BACKUP_DIR, tbinfo.TargetLocation, tbinfo.BackupLocation);
                        LogHelper.Logger.LogXMLElement(LogOperation.Modify, LogCategory.DefaultApp, message);
                    }
                }

                //Replace the Target Location with the UserDataCache content.
                ReplaceDefaultPaletteFilesWithUserDataCache(scheme, defaultTargetLocation);

                //Migrate Tool Palette information.
                SchemeInfo srcSchemeInfo = new SchemeInfo(scheme, sourceToolPaletteFileLocation, sourceRegisteredToolsLocation, Path.Combine(Migrator.GetRoamableRootFolder(SourceProductInfo.m_regRootKey), "Support\\Shapes.atc"));
                SchemeInfo destSchemeInfo = new SchemeInfo(scheme, defaultTargetLocation, Path.Combine(Migrator.GetRoamableRootFolder(TargetProductInfo.m_regRootKey), "Support\\RegisteredTools"), Path.Combine(Migrator.GetRoamableRootFolder(TargetProductInfo.m_regRootKey), "Support\\Shapes.atc"));

                MigrateCore(srcSchemeInfo, destSchemeInfo);

                MigratePaletteLocationsInRegistry(scheme, profileName, registryKeyName, sourceToolPaletteFileLocation, targetToolPaletteFileLocationsInRegistry);

            }//for each scheme

            return true;

        }

        /// <summary>
        /// Update sourceToolPaletteFileLocation's header.
        /// </summary>
        protected virtual void FixUncIssue(ref string sourceToolPaletteFileLocation)
        {
            // Rewrites ";\" to ";\\" so a UNC entry after the first one regains its double leading
            // slash. This is skipped when any ";\\" is already present, so a list mixing both
            // forms is left as it is.
            if (sourceToolPaletteFileLocation.Contains(";\\") && (!sourceToolPaletteFileLocation.Contains(";\\\\")))
            {
                sourceToolPaletteFileLocation = sourceToolPaletteFileLocation.Replace(";\\", ";\\\\");
            }
        }

        /// <summary>
        /// Gets source registered tools location path from registry.
        /// </summary>
        protected virtual string GetSourceRegisteredToolsPathFromRegistry(string sourceRegisteredToolsLocation, RegistryKey profileGeneralKey)
        {

            sourceRegisteredToolsLocation = profileGeneralKey.GetValue("RegisteredToolsPath", GetDefaultPathFromProfile("General\\RegisteredToolsPath")).ToString().Expand(SourceProductInfo);
            return sourceRegisteredToolsLocation;
        }

        /// <summary>
        /// Gets source palette file location path from registry.
        /// </summary>
        protected virtual string GetSourcePaletteFileLocationFromRegistry(string registryKeyName, string registryKeyNameInXML, string sourceToolPaletteFileLocation, RegistryKey profileGeneralKey)
        {
            sourceToolPaletteFileLocation = profileGeneralKey.GetValue(registryKeyName, GetDefaultPathFromProfile(registryKeyNameInXML)).ToString().Expand(SourceProductInfo);
            return sourceToolPaletteFileLocation;
        }

        /// <summary>
        /// Migrate palette file locations in registry.
        /// </summary>
        protected virtual void MigratePaletteLocationsInRegistry(string schemeName, string profileName, string registryKeyName, string sourceLocations, List<string> targetLocations)
        {
            //Update the registry to point to new location.
            using (RegistryKey destinationProfileGeneralRegKey = Migrator.GetProfileGeneralRegKey(TargetProductInfo.m_regRootKey, profileName, true))
            {
                StringBuilder targetLocationsListInRegistryForm = new StringBuilder();

                foreach (string targetLocation in targetLocations)
                {
                    try
                    {
                        if (!Directory.Exists(targetLocation))
                        {
                            Directory.CreateDirectory(targetLocation);
                        }
                    }
                    catch (Exception ex)
                    {
                        //Do not throw. Log and continue. Palette will get created in next session.
                        LogHelper.LogException("Ignorable exception when creating target directory {0} : {1}", targetLocation, ex.ToString());
                    }

                    // The path is added even if creating the directory failed, because the palette
                    // can still be created there in a later session.
                    targetLocationsListInRegistryForm.Append(targetLocation + ";");
                }

                // Joins the entries as "A;B" with no trailing separator. An empty list writes an
                // empty value.
                string targetLocationPath = targetLocationsListInRegistryForm.ToString().TrimEnd(new char[] { ';' });

                destinationProfileGeneralRegKey.SetValue(registryKeyName, targetLocationPath);

                LogHelper.Logger.LogXMLElement(LogOperation.Add, LogCategory.CustomFile, string.Format(LocalResources.GetString("TOOLPALETTE_MIGRATED"), schemeName, sourceLocations, targetLocationPath));
            }//using profileGeneralKey

        }

        /// <summary>
        /// Replace default palette locations with files from UserData Cache.
        /// </summary>
        protected virtual void ReplaceDefaultPaletteFilesWithUserDataCache(string schemeName, string targetToolPaletteLocation)
        {
            //Take a backup is done before calling this method.

            //Easiest way to restore is to delete current contents and copy UserDataCache content there.
            if (Directory.Exists(targetToolPaletteLocation))
            {
                // A folder that failed to back up is left as it is, so its content is not lost.
                if (IsTargetBackupFailed(targetToolPaletteLocation))
                {
                    return;
                }
                Directory.Delete(targetToolPaletteLocation, true);
            }

            //Copy UserDataCache content there.
            RecursivelyCopyDirectory(GetUserDataCacheTPFolder(schemeName), targetToolPaletteLocation);

        }

        /// <summary>
        /// Gets scheme names - Overridable for derived classes
        /// </summary>
        protected virtual string[] GetSchemeNames()
        {
            string[] schemeNames = { "ToolPalette", "AuthorPalette" };
            return schemeNames;
        }

        /// <summary>
        /// Gets the target palette default file location path.
        /// </summary>
        protected virtual string GetTargetPaletteFileDefaultLocation(string registryKeyNameInXML)
        {
            string defaultTargetLocation = GetDefaultPathFromProfile(registryKeyNameInXML);

            // An empty default is passed on unchanged. MigUtil.Verify only flags it.
            if (MigUtil.Verify(!string.IsNullOrEmpty(defaultTargetLocation)))
            {
                defaultTargetLocation = defaultTargetLocation.PurgePath();
            }

            return defaultTargetLocation;
        }

        /// <summary>
        /// Creates a backup of the target directory
        /// </summary>
        /// <param name="locationsToBackup">Target locations to back up</param>
        public virtual void BackupTargetDirectory(List<string> locationsToBackup)
        {
            foreach (string targetLocation in locationsToBackup)
            {
                TargetBackupInfo tbinfo = new TargetBackupInfo();
                tbinfo.TargetLocation = targetLocation;

                //Only backup the files which are under Support folder. No other files or folders.
                string roamableRootFolder = Migrator.GetRoamableRootFolder(TargetProductInfo.m_regRootKey);
                string supportFolder = System.IO.Path.Combine(roamableRootFolder, "Support");

                // Only folders under the target Support folder are backed up and deleted. Other
                // folders are skipped without recording backup info.
                if (!MigUtil.Verify(targetLocation.StartsWith(supportFolder, StringComparison.InvariantCultureIgnoreCase)))
                {
                    //This should not happen. Something is wrong if it has happened.
                    //But ignoarable
                    tbinfo.BackupAlreadyExists = false;
                    tbinfo.BackupSucceeded = false;
                    continue;
                }

                // A missing folder needs no backup and counts as success.
                if (!Directory.Exists(targetLocation))
                {
                    tbinfo.BackupAlreadyExists = false;
                    tbinfo.BackupSucceeded = true;

                    AddTargetBackupInfo(tbinfo);

                    continue;
                }

                // Get the paths
                tbinfo.BackupLocation = targetLocation.PurgePath() + "_Backup";

                try
                {
                    // An existing "_Backup" folder is kept as the first backup. The current
                    // content is not copied over it, but the target is still deleted below.
                    if (Directory.Exists(tbinfo.BackupLocation))
                    {
                        tbinfo.BackupAlreadyExists = true;
                        tbinfo.BackupSucceeded = true;

                        AddTargetBackupInfo(tbinfo);
                    }
                    else
                    {
                        RecursivelyCopyDirectory(targetLocation, tbinfo.BackupLocation);

                        tbinfo.BackupSucceeded = true;
                    }

                    // The target is emptied only after a backup exists, so
                    // ReplaceDefaultPaletteFilesWithUserDataCache can copy into it afresh.
                    Directory.Delete(targetLocation, true);

                }
                catch (Exception ex)
                {
                    tbinfo.BackupSucceeded = false;

                    Type exType = ex.GetType();
                    // The types are compared exactly, so subclasses of IOException such as
                    // PathTooLongException are rethrown. DirectoryNotFoundException is itself an
                    // IOException subclass, which is why it is listed separately.
                    if (exType == typeof(IOException) || exType == typeof(UnauthorizedAccessException) || exType == typeof(DirectoryNotFoundException))
                    {
                        // Leaving the loop through continue still runs the finally block, so the
                        // failed attempt is recorded.
                        continue; //Ignorable Exception
                    }

                    throw;
                }
                finally
                {
                    // The finally block runs on every path through the try. An entry that already
                    // exists is therefore passed to AddTargetBackupInfo twice.
                    AddTargetBackupInfo(tbinfo);
                }

            }//foreach
        }

        /// <summary>
        /// Recursively copies all files and directories from one directory to another
        /// </summary>
        /// <param name="source">Source directory</param>
        /// <param name="target">Target directory</param>
        protected virtual void RecursivelyCopyDirectory(string source, string target)
        {
            Directory.CreateDirectory(target);

            //Copy files
            foreach (string sourcePath in Directory.GetFiles(source))
            {
                string fileName = Path.GetFileName(sourcePath);
                string sourceFile = Path.Combine(source, fileName);
                string targetFile = Path.Combine(target, fileName);

                // File.Copy does not overwrite, so it throws if a file with this name already
                // exists in the target. Callers pass a target that is new or has just been
                // deleted.
                File.Copy(sourceFile, targetFile);

                // Log file copy
                string LOG_FILE_COPY = LocalResources.GetString("LOG_FILE_COPY");
                string message = string.Format(LOG_FILE_COPY, sourceFile, targetFile);
                LogHelper.Logger.LogXMLElement(LogOperation.Modify, LogCategory.DefaultApp, message);

                if ((File.GetAttributes(targetFile) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                {
                    // Read-only is cleared on the copy so that a later Directory.Delete of this
                    // folder, for example a repeated restore, can remove it.
                    System.IO.File.SetAttributes(targetFile, File.GetAttributes(targetFile) ^ System.IO.FileAttributes.ReadOnly);
                }

            }

            //Copy Directories
            foreach (string directory in Directory.GetDirectories(source))
            {
                string dirName = Path.GetFileName(directory);
                string sourceDir = Path.Combine(source, dirName);
                string targetDir = Path.Combine(target, dirName);

                //This traverses into Tools Content folder too.
                RecursivelyCopyDirectory(sourceDir, targetDir);
            }
        }

        protected virtual string GetDefaultPathFromProfile(string regKey)
        {
            // Returns null when there is no destination profile or no rules, and an empty string
            // when no rule matches the key. Callers treat these two results differently.
            if (ProfileMigrator.DestProfile == null || ProfileMigrator.DestProfile.TransRule == null)
            {
                return null;
            }

            foreach (MigrationAppProfileTransRule r in ProfileMigrator.DestProfile.TransRule)
            {
                if (r.DefaultLocation != null && r.SrcRegKey.IsEqualNoCase(regKey))
                {
                    return r.DefaultLocation;
                }
            }

            return string.Empty;
        }

        protected override string TranslateSourcePathToTargetPath(string schemeName, string sourcePath)
        {
            string translatedPath = base.TranslateSourcePathToTargetPath(schemeName, sourcePath);

            string roamableRootFolder = Migrator.GetRoamableRootFolder(TargetProductInfo.m_regRootKey);
            string supportFolder = Path.Combine(roamableRootFolder, @"support");

            sourcePath = sourcePath.PurgePath();
            // A source path seen before returns its earlier target, so the same source folder
            // listed twice maps to one place and does not use up another numbered folder.
            if (PathMap.ContainsKey(sourcePath))
            {
                return PathMap[sourcePath];
            }
            else if (!translatedPath.IsEqualNoCase(sourcePath) && translatedPath.StartsWith(supportFolder, StringComparison.InvariantCultureIgnoreCase))
            {
                return translatedPath;
            }

            //Source Path was not under Roamable roots.

            string lastFolderName = Path.GetFileName(sourcePath.PurgePath());

            if (string.IsNullOrEmpty(lastFolderName))
            {
                lastFolderName = string.Empty;
            }

            string defaultFolderName = string.Format("Migrated {0}", schemeName);

            // Tries "Migrated <scheme> 1" to "Migrated <scheme> 98" under the target Support
            // folder and takes the first name no earlier source is mapped to. With 98 taken, it
            // returns an empty string, which the caller still purges, records in PathMap and
            // writes to the registry.
            for (int counter = 1; counter < 99; counter++)
            {
                translatedPath = Path.Combine(supportFolder, string.Format("{0} {1}", defaultFolderName, counter.ToString()));
                if (!PathMap.Values.Contains(translatedPath, StringComparer.InvariantCultureIgnoreCase))
                {
                    return translatedPath;
                }
            }

            return string.Empty;
        }

    }
}
