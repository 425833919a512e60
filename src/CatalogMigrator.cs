/*
 * Migrates user-modified tool palette catalogs from a source scheme into a target scheme.
 * MigrateCore starts GDI+, loads and indexes both schemes into two CatalogHelper instances, and
 * passes their palette catalog sets to MigrateCatalogSet. MigrateCatalogSet maps each file-based
 * source catalog to a target file through PathMap, then either merges it into the target item with
 * the same ID or clones it, and saves the result. The merge walks the tree: MigrateCatalogItem
 * copies properties and places modified children, and PurgeCatalogItem drops unmodified target
 * children that have no source counterpart. PathMap and TargetBackupInfo must be filled before
 * MigrateCore runs, because both are read during the catalog loop.
 */
using Autodesk.AutoCAD.CustomMigrator;
using Autodesk.AutoCAD.Windows.ToolPalette;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.AutoCAD.ADMigrator
{
    /// <summary>
    /// Holds per-migration state in instance collections; the version pair is static and shared by
    /// every instance.
    /// </summary>
    public abstract class CatalogMigrator
    {
        /// <summary>
        /// Compared with each target item's revision in IsTargetItemUpdatedBySWD. Until
        /// SetVersionInfo is called, both values are 0.
        /// </summary>
        public static int MajorVersion { get; protected set; }
        public static int MinorVersion { get; protected set; }
        /// <summary>
        /// Stores the version here and also hands it to CatalogHelper, so both stay in step. Call
        /// it before migrating, or the zero defaults make any item with revision 0.0 count as
        /// updated.
        /// </summary>
        public static void SetVersionInfo(int majorVersion, int minorVersion)
        {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
            CatalogHelper.SetMajorMinorVersion(majorVersion, minorVersion);
        }

        /// <summary>
        /// A new helper is created on each MigrateCore call and disposed when that call ends. Other
        /// methods may use these helpers only while MigrateCatalogSet is running.
        /// </summary>
        CatalogHelper SourceHelper { get; set; }
        CatalogHelper TargetHelper { get; set; }

        protected CatalogLogHelper LogHelper { get; set; }

        /// <summary>
        /// The key is a source folder in PurgePath form, and the value is its target folder.
        /// MigrateCatalogSet looks it up with Path.GetDirectoryName(source).PurgePath() and no
        /// lowercasing, so keys must be stored in exactly that form.
        /// </summary>
        protected Dictionary<string, string> PathMap { get; set; }

        /// <summary>
        /// Source catalog file paths that were already saved, kept across calls so that each file
        /// is written once. A path is added only after a successful save, so a catalog whose save
        /// failed is tried again on a later call.
        /// </summary>
        protected List<string> MigrateCatalogPaths { get; set; }

        /// <summary>
        /// Only creates empty collections; a caller or derived class must add the path mappings and
        /// backup entries.
        /// </summary>
        public CatalogMigrator()
        {
            LogHelper = new CatalogLogHelper();
            TargetBackupInfo = new Dictionary<string, TargetBackupInfo>();

            PathMap = new Dictionary<string, string>();
            MigrateCatalogPaths = new List<string>();
        }

        /// <summary>
        /// Dictionary of target folders and their backup info
        /// key: target location, value: backup info
        /// </summary>
        protected Dictionary<string, TargetBackupInfo> TargetBackupInfo { get; set; }

        /// <summary>
        /// Normalizes the path the same way AddTargetBackupInfo does (PurgePath, then ToLower), so
        /// the lookup ignores case. A folder that was never registered throws KeyNotFoundException
        /// from the indexer.
        /// </summary>
        protected bool IsTargetBackupFailed(string strTargetLocation)
        {
            string key = strTargetLocation.PurgePath().ToLower();
            return !TargetBackupInfo[key].BackupSucceeded;
        }

        /// <summary>
        /// Rewrites info.TargetLocation to the normalized key before storing it. For example,
        /// "C:\Data" and "c:\data" become the same key, so the second one is logged, rejected with
        /// false, and the first entry is kept.
        /// </summary>
        protected bool AddTargetBackupInfo(TargetBackupInfo info)
        {
            info.TargetLocation = info.TargetLocation.PurgePath().ToLower();
            if (TargetBackupInfo.ContainsKey(info.TargetLocation))
            {
                LogHelper.LogMessage("Palette Locations contain duplicated folders: {0}", info.TargetLocation);
                return false;
            }
            else
            {
                TargetBackupInfo.Add(info.TargetLocation, info);
                return true;
            }
        }

        /// <summary>
        /// Read through the application's main form on each access, so that form and its migrator
        /// must exist.
        /// </summary>
        protected ProductInfo SourceProductInfo
        {
            get
            {
                return MainForm._theForm._Migrator.SourceProdInfo;
            }
        }

        /// <summary>
        /// Like SourceProductInfo, this is fetched from the main form's migrator each time it is
        /// read.
        /// </summary>
        protected ProductInfo TargetProductInfo
        {
            get 
            { 
                return MainForm._theForm._Migrator.destProductInfo(); 
            }
        }

        /// <summary>
        /// GDI+ must be up before the catalogs load. The helpers and the GDI initializer are
        /// disposed together when the using block ends, so catalog work must finish inside it.
        /// Loading failures are not caught here; a GDI failure or a failed save returns false.
        /// </summary>
        protected virtual bool MigrateCore(SchemeInfo sourceInfo, SchemeInfo targetInfo)
        {
            using (DisposableContainer disposableContainer = new DisposableContainer())
            {
                GdiplusInitializer gdiInitializer = new GdiplusInitializer();
                disposableContainer.AddDisposableObject(gdiInitializer);
                if (!gdiInitializer.InitializeGdiplus())
                {
                    LogHelper.LogMessage("GDI Initialization failed.");
                    return false;
                }
                LogHelper.LogMessage("GDI was successfully initialized.");

                SourceHelper = new CatalogHelper();
                TargetHelper = new CatalogHelper();
                disposableContainer.AddDisposableObject(SourceHelper);
                disposableContainer.AddDisposableObject(TargetHelper);

                // If a scheme fails to load, the exception leaves the using block, which still
                // disposes the helpers and GDI+.
                SourceHelper.LoadSheme(sourceInfo);
                LogHelper.LogMessage("Source Scheme was successfully loaded.");

                TargetHelper.LoadSheme(targetInfo);
                LogHelper.LogMessage("Target scheme was successfully loaded.");

                // Both schemes are indexed after loading and before MigrateCatalogSet, which is
                // the first code here to call GetItemByID on either helper.
                SourceHelper.IndexCatalogs();
                TargetHelper.IndexCatalogs();

                // Only the palette catalog set is migrated. A false result means at least one save
                // failed; the other catalogs were still processed.
                if (!MigrateCatalogSet(SourceHelper.Scheme.GetCatalogSet(CatalogTypeFlags.Palette), TargetHelper.Scheme.GetCatalogSet(CatalogTypeFlags.Palette)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true as soon as the item itself is flagged. With bDeepCheck, it searches the
        /// descendants depth-first and stops at the first flagged one; without it, children are
        /// ignored.
        /// </summary>
        protected virtual bool IsSourceItemModifiedByUser(CatalogItem sourceItem, bool bDeepCheck)
        {
            if (sourceItem.IsUserModified())
            {
                return true;
            }
            else
            {
                if (bDeepCheck)
                {
                    if (sourceItem.HasChildren)
                    {
                        int iChild = 0;
                        for (; iChild < sourceItem.ChildCount; iChild++)
                        {
                            if (IsSourceItemModifiedByUser(sourceItem.GetChild(iChild), bDeepCheck))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// An item counts as updated when its revision's major and minor match the static version;
        /// the build number is ignored. For example, with 24.1 set, a revision of 24.1.300 is true,
        /// while 24.0.5 is false unless a descendant matches under bDeepCheck.
        /// </summary>
        protected virtual bool IsTargetItemUpdatedBySWD(CatalogItem targetItem, bool bDeepCheck)
        {
            bool bUpdated = false;

            // Get its revision, Check whether this item has been modified by Software Delivery
            int iMajor, iMinor, iBuild;
            targetItem.GetRevision(out iMajor, out iMinor, out iBuild);
            if (MajorVersion == iMajor && MinorVersion == iMinor)
            {
                bUpdated = true;
            }
            else
            {
                if (bDeepCheck)
                {
                    if (targetItem.HasChildren)
                    {
                        int iChild = 0;
                        for (; iChild < targetItem.ChildCount; iChild++)
                        {
                            if (IsTargetItemUpdatedBySWD(targetItem.GetChild(iChild), bDeepCheck))
                            {
                                bUpdated = true;
                                break;
                            }
                        }
                    }
                }
            }

            return bUpdated;
        }

        // Return whether the item has been modified by user or by software delivery
        protected virtual bool IsItemModified(CatalogItem item, bool bDeepCheck)
        {
            // Both tests are applied to the one item passed in. PurgeCatalogItem passes a target
            // child, so that child is kept when either its user flag or its revision matches.
            if (IsSourceItemModifiedByUser(item, bDeepCheck))
            {
                return true;
            }

            if (IsTargetItemUpdatedBySWD(item, bDeepCheck))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each source catalog goes through validation, a file-URL check, a check against
        /// already-migrated paths, and a PathMap lookup before it is merged or cloned. A save
        /// failure clears the result but does not stop the loop.
        /// </summary>
        protected virtual bool MigrateCatalogSet(CatalogSet sourceCatalogSet, CatalogSet targetCatalogSet)
        {
            bool bSuccess = true;

            foreach (CatalogItem sourceChildItem in sourceCatalogSet.Catalogs)
            {
                SourceHelper.CurrentCatalogItem = sourceChildItem;

                // 2. Check whether the item is valid
                if (!SourceHelper.ValidateItem(sourceChildItem, true))
                {
                    LogHelper.LogMessage("Source item[{0}] was skipped because it is not valid.", sourceChildItem.ID);
                    continue;
                }

                // 3.Get the paths of its source/target catalog
                Uri sourceUrl = sourceChildItem.Url;
                bool bSourceIsFile = false;
                string strSourcePath = string.Empty;
                string strTargetPath = string.Empty;

                // A catalog with a null Url and one with a non-file URI are both skipped.
                bSourceIsFile = null != sourceUrl && sourceUrl.IsFile;
                if (!bSourceIsFile)
                {
                    LogHelper.LogMessage("Source Catalog[{0}] was skipped because it is not stored in a local file: {1}", sourceChildItem.ID, sourceUrl);
                    continue;
                }

                strSourcePath = sourceUrl.LocalPath;
                LogHelper.LogMessage("Source path: \"{0}\"", strSourcePath);

                bool bSourcePathMigrated = MigrateCatalogPaths.Contains(strSourcePath);
                if (bSourcePathMigrated)
                {
                    LogHelper.LogMessage("Source Catalog[{0}] was skipped becuase it has already been migrated.", sourceChildItem.ID);
                    continue;
                }

                // A source folder with no PathMap entry is skipped.
                bool bPathMapContains = PathMap.ContainsKey(Path.GetDirectoryName(strSourcePath).PurgePath());
                if (!MigUtil.Verify(bPathMapContains))
                {
                    continue;
                }
                
                // The target keeps the source file name under the mapped folder. If PathMap maps
                // the purged form of C:\Src to D:\Dst, then C:\Src\Tools.xtp becomes
                // D:\Dst\Tools.xtp.
                strTargetPath = Path.Combine(PathMap[Path.GetDirectoryName(strSourcePath).PurgePath()], Path.GetFileName(strSourcePath));
                LogHelper.LogMessage("The target path: \"{0}\"", strTargetPath);

                // 4. Compare source item with target item
                CatalogItem targetChildItem = TargetHelper.GetItemByID(sourceChildItem.ID, true);
                // When a target with the same ID exists, it is merged only if the source tree has
                // user changes. Otherwise it is still saved unchanged below, unless its folder's
                // backup failed.
                if (null != targetChildItem)
                {
                    LogHelper.LogMessage("The corresponding target item was found by ID[{0}].", targetChildItem.ID);
                    TargetHelper.CurrentCatalogItem = targetChildItem;

                    if (IsSourceItemModifiedByUser(sourceChildItem, true))
                    {
                        LogHelper.LogMessage("Source item[{0}] was modified by user.", sourceChildItem.ID);
                        // Merging runs before purging, so children inserted by the merge already
                        // have source counterparts and are not purged.
                        MigrateCatalogItem(sourceChildItem, targetChildItem);
                        PurgeCatalogItem(sourceChildItem, targetChildItem);
                    }

                    // This check comes after the in-memory merge, so a failed backup skips only
                    // the save. If the folder was never registered, this call throws.
                    if (IsTargetBackupFailed(Path.GetDirectoryName(strTargetPath)))
                    {
                        LogHelper.LogMessage("Target folder [{0}] was not successfully backup, so we shouldn't resave the files.", strTargetPath);
                        continue;
                    }
                }
                else
                {
                    // With no matching target and no user changes, there is nothing to write.
                    if (!IsSourceItemModifiedByUser(sourceChildItem, true))
                    {
                        LogHelper.LogMessage("Source item[{0}] was skipped because it is not modified by user.", sourceChildItem.ID);
                        continue;
                    }
                    else
                    {
                        LogHelper.LogMessage("The corresponding target item was not found by ID[{0}].", sourceChildItem.ID);
                        if (IsTargetBackupFailed(Path.GetDirectoryName(strTargetPath)))
                        {
                            LogHelper.LogError("Target folder is not successfully backup.");
                            continue;
                        }

                        // The whole source catalog is cloned and saved as a new target file.
                        targetChildItem = sourceChildItem.Clone(true, true);
                        LogHelper.LogMessage("Source item [{0}] was deep cloned.", sourceChildItem.ID);
                    }
                }

                // 5. Save target catalog
                if (null != targetChildItem)
                {
                    try
                    {
                        string strDir = Path.GetDirectoryName(strTargetPath);
                        // Creates the target folder first, so the save does not fail on a folder
                        // that is missing.
                        if (!Directory.Exists(strDir))
                        {
                            Directory.CreateDirectory(strDir);
                        }

                        Uri targetUri = new Uri("file:///" + strTargetPath);
                        Util.ConvertToLinks(targetChildItem, CatalogItemType.Palette, "Palettes");
                        targetChildItem.Save(targetUri, SaveFlags.UpdateVersion | SaveFlags.AvoidOverwrite | SaveFlags.RemoveUnusedEmbeddedFile);

                        // Recorded only after Save returns, which stops a later call from saving
                        // this source again.
                        MigrateCatalogPaths.Add(strSourcePath);
                        LogHelper.LogMessage("Target Catalog[{0}] was successfully saved to \"{1}\".", targetChildItem.ID, strTargetPath);
                    }
                    catch (Exception)
                    {
                        // The error is logged and the result cleared, but the loop goes on with
                        // the remaining catalogs.
                        LogHelper.LogError(LocalResources.GetString(LocalResources.Resources.ERROR_SAVE_CATALOG), strTargetPath);
                        LogHelper.LogException(LocalResources.GetString(LocalResources.Resources.ERROR_SAVE_CATALOG), strTargetPath);
                        bSuccess = false;
                    }
                }
            }//foreach

            return bSuccess;
        }

        /// <summary>
        /// Walks the target children backwards because DeleteChild shifts the later indices. Invalid
        /// children are neither purged nor walked.
        /// </summary>
        protected virtual void PurgeCatalogItem(CatalogItem sourceItem, CatalogItem targetItem)
        {
            if (!targetItem.HasChildren)
            {
                return;
            }

            for (int i = targetItem.ChildCount - 1; i >= 0; i--)
            {
                CatalogItem targetChild = targetItem.GetChild(i);
                // The counterpart is looked up by ID in the whole source scheme, not only among
                // sourceItem's children.
                CatalogItem sourceChild = SourceHelper.GetItemByID(targetChild.ID, true);

                if (!TargetHelper.ValidateItem(targetChild, true))
                {
                    continue;
                }

                // A target child missing from the source is deleted only if neither IsItemModified
                // test holds; otherwise it is kept as is.
                if (null == sourceChild)
                {
                    if (!IsItemModified(targetChild, true))
                    {
                        LogHelper.LogMessage("The target item [{0}] was purged.", targetChild.ID);
                        targetItem.DeleteChild(targetChild);
                        targetChild = null;
                    }
                }
                else
                {
                    // Children that exist in both schemes are purged recursively.
                    PurgeCatalogItem(sourceChild, targetChild);
                }
            }
        }

        /// <summary>
        /// Deletes every file that the catalog tree references and skips files that no longer
        /// exist. It stops at the first failed delete and returns false; files removed before that
        /// stay removed.
        /// </summary>
        private bool DeleteSourceCatalog(CatalogItem sourceItem)
        {
            List<string> sourceFileList = new List<string>();
            GetSourceFileList(sourceItem, sourceFileList);
            foreach (string strPath in sourceFileList)
            {
                if (File.Exists(strPath))
                {
                    try
                    {
                        File.Delete(strPath);
                        LogHelper.LogMessage("File \"{0}\" was deleted.", strPath);
                    }
                    catch (Exception)
                    {
                        LogHelper.LogMessage(LocalResources.GetString(LocalResources.Resources.ERROR_FILE_ACCESS_DENIED), strPath);
                        return false;
                    }
                }
            }//foreach string

            return true;
        }

        /// <summary>
        /// A pre-order walk that adds each item's local file path. Duplicates are dropped ignoring
        /// case, so a file shared by several items is listed once.
        /// </summary>
        private void GetSourceFileList(CatalogItem sourceItem, IList<string> fileList)
        {
            Uri sourceUrl = sourceItem.Url;
            if (null != sourceUrl && sourceUrl.IsFile)
            {
                string strPath = sourceUrl.LocalPath;
                if (!fileList.Contains(strPath, StringComparer.InvariantCultureIgnoreCase))
                {
                    fileList.Add(sourceItem.Url.LocalPath);
                }
            }

            if (sourceItem.HasChildren)
            {
                int iChild = 0;
                for (; iChild < sourceItem.ChildCount; iChild++)
                {
                    GetSourceFileList(sourceItem.GetChild(iChild), fileList);
                }
            }
        }

        protected virtual void MigrateCatalogItem(CatalogItem sourceItem, CatalogItem targetItem)
        {
            // Copy properties for itself
            CopyProperties(sourceItem, targetItem);

            // Copy properties for its dependencies
            MigrateDependencies(sourceItem, targetItem);

            // Traverse its children.
            if (sourceItem.HasChildren)
            {
                for (int i = 0; i < sourceItem.ChildCount; i++)
                {
                    CatalogItem sourceChild = sourceItem.GetChild(i);
                    // This uses a shallow validation, unlike the top-level check in
                    // MigrateCatalogSet.
                    if ( !SourceHelper.ValidateItem(sourceChild, false) )
                    {
                        LogHelper.LogMessage("Source item[{0}] was skipped because it is not valid.", sourceChild.ID);
                        continue;
                    }

                    // Only children whose subtree has user changes are merged; unmodified children
                    // are left untouched.
                    if (IsSourceItemModifiedByUser(sourceChild, true))
                    {
                        // to find the "counterpart" item of current item, and use recursive.
                        CatalogItem targetChild = TargetHelper.GetItemByID(sourceChild.ID, false);
                        if (null != targetChild)
                        {
                            LogHelper.LogMessage("The correspondig target {0}[{1}] was found.", targetChild.GetType().Name, targetChild.ID);

                            // A child moves under targetItem only when the child itself is
                            // flagged. If only its descendants changed, it stays in its current
                            // target parent but is still walked below.
                            if (IsSourceItemModifiedByUser(sourceChild, false))
                            {
                                // Move to target child"s position to keep the order
                                if (targetChild.Parent != targetItem)
                                {
                                    targetChild.Parent.DetachChild(targetChild);
                                    // Reuses the source index i, clamped to the target's children,
                                    // to keep the source order under the new parent.
                                    targetItem.InsertChild(Math.Min(i, targetItem.ChildCount), targetChild);
                                }
                            }
                            else
                            {
                                LogHelper.LogMessage("Source item [{0}] wasn't modified by user, so skip it.", sourceItem.ID);
                            }
                        }
                        else
                        {
                            LogHelper.LogMessage("{0}[{1}] was not found in target.", sourceItem.GetType().Name, sourceItem.ID);

                            // A missing child is cloned from the source; its own modified children
                            // are then handled by the recursive call below.
                            targetChild = sourceChild.Clone(false, true);

                            // Keeps the source order by inserting before the nearest later source
                            // sibling that already exists in the target. For example, with source
                            // A,B,C and target A,C, B finds C at k=1 and goes in at 1, giving
                            // A,B,C. If no later sibling is found, B is appended.
                            int iInsertPos = -1;
                            for (int j = i + 1; j < sourceItem.ChildCount; j++)
                            {
                                for (int k = 0; k < targetItem.ChildCount; k++)
                                {
                                    if (targetItem.GetChild(k).ID == sourceItem.GetChild(j).ID)
                                    {
                                        iInsertPos = k;
                                        break;
                                    }
                                }

                                if (iInsertPos != -1)
                                {
                                    break;
                                }
                            }

                            if (iInsertPos != -1)
                            {
                                targetItem.InsertChild(iInsertPos, targetChild);
                            }
                            else
                            {
                                targetItem.AddChild(targetChild);
                            }

                            LogHelper.LogMessage("Target item [{0}] was added to the catalog set.", targetItem.ID);
                        }

                        // Traverse its children
                        MigrateCatalogItem(sourceChild, targetChild);
                    }
                }
            }
        }
        /// <summary>
        /// Copies only when the source subtree has user changes. The second argument is true only
        /// when the two items share an ID, which is false for items merged across different IDs.
        /// </summary>
        protected virtual void CopyProperties(CatalogItem sourceItem, CatalogItem targetItem)
        {
            // Copy all the properties
            if (IsSourceItemModifiedByUser(sourceItem, true))
            {
                targetItem.CopyFrom(sourceItem, (sourceItem.ID == targetItem.ID));
                LogHelper.LogMessage("Properties are copied from source item[{0}] to target item[{1}]", sourceItem.ID, targetItem.ID);
            }
        }

        /// <summary>
        /// Hook for derived classes; it runs after CopyProperties and before the children are
        /// walked.
        /// </summary>
        protected virtual void MigrateDependencies(CatalogItem sourceItem, CatalogItem targetItem)
        { 
            // Nothing to do here; derived classes fill this in.
        }

        /// <summary>
        /// Encodes the path with the source product's environment variables and expands it with the
        /// target's. A path under a folder named by a source variable therefore ends up under the
        /// folder that variable names in the target.
        /// </summary>
        protected virtual string TranslateSourcePathToTargetPath(string schemeName, string sourcePath)
        {
            return TargetProductInfo.EnvVars.Expand(SourceProductInfo.EnvVars.Encode(sourcePath));
        }

        /// <summary>
        /// Builds &lt;install dir&gt;\UserDataCache\Support\&lt;schemeName&gt; from the target
        /// product's registry root. For example, install dir X and scheme S give
        /// X\UserDataCache\Support\S. It returns an empty string when no install dir is found.
        /// </summary>
        protected string GetUserDataCacheTPFolder(string schemeName)
        {
            string strUserDataCache = Migrator.GetAppInstallDir(TargetProductInfo.m_regRootKey);
            if (!string.IsNullOrEmpty(strUserDataCache))
            {
                return Path.Combine(strUserDataCache, @"UserDataCache\Support\" + schemeName);
            }

            return string.Empty;
        }
    }
}
