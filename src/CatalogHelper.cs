/*
 * Loads a tool palette scheme's catalog sets from a SchemeInfo, then indexes the items of each
 * regular catalog by lowercase ID for lookup and duplicate checks. LoadSheme must succeed before
 * IndexCatalogs, and IndexCatalogs must run before GetItemByID or ValidateItem read the tables it
 * fills. Lookups cover either CurrentCatalogItem, which the caller sets, or every indexed catalog.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Windows.ToolPalette;
using Autodesk.AutoCAD.CustomMigrator;

namespace Autodesk.AutoCAD.ADMigrator {
    public class CatalogHelper : System.IDisposable
    {
        /// <summary>
        /// Maps each catalog to a dictionary from lowercase item ID to item.
        /// </summary>
        public class GuidHashTable : System.Collections.Generic.Dictionary<CatalogItem, System.Collections.Generic.Dictionary<string, CatalogItem>>
        { }
        /// <summary>
        /// Reads the local scheme's settings before changing the host version, then applies them
        /// again.
        /// </summary>
        public static void SetMajorMinorVersion(int majorVer, int minorVer)
        {
            var settings = AcTcSettings.LocalScheme;
            Util.SetHostInfo(majorVer, minorVer, false);
            Util.SetSettings(settings);
        }
        public Scheme Scheme
        {
            get;
            set;
        }


        protected CatalogHelper.GuidHashTable GuidTable
        {
            get;
            set;
        }

        /// <summary>
        /// Per catalog, keeps the last duplicate of each ID that occurs more than once, while
        /// GuidTable keeps the first.
        /// </summary>
        protected CatalogHelper.GuidHashTable ConflictedGuidTable
        {
            get;
            set;
        }

        public CatalogItem CurrentCatalogItem
        {
            get;
            set;
        }

        protected CatalogLogHelper LogHelper = new CatalogLogHelper();
        public CatalogHelper()
        {
            this.GuidTable = new CatalogHelper.GuidHashTable();
            this.ConflictedGuidTable = new CatalogHelper.GuidHashTable();
            this.CurrentCatalogItem = null;
        }
        /// <summary>
        /// Returns false for null or when loading throws; if loading the sets throws, Scheme still
        /// holds the new scheme, so Dispose still unloads it.
        /// </summary>
        public bool LoadSheme(SchemeInfo si)
        {
            if (si == null)
            {
                return false;
            }
            try
            {
                this.Scheme = new Scheme(si.SchemeName);
                this.LoadCatalogSets(this.Scheme, si);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        public void Dispose()
        {
            if (null != Scheme)
            {
                // Unloading precedes disposal; clearing the reference makes a second Dispose do
                // nothing.
                this.Scheme.UnloadCatalogs();
                Scheme.Dispose();
                Scheme = null;
            }
        }

        /// <summary>
        /// Loads shape, stock tool, then regular catalogs, skipping any set whose path is null or
        /// empty.
        /// </summary>
        private void LoadCatalogSets(Autodesk.AutoCAD.Windows.ToolPalette.Scheme sheme, SchemeInfo si)
        {
            string shapeCatalogFile = si.ShapeCatalogFile;
            if (!string.IsNullOrEmpty(shapeCatalogFile))
            {
                CatalogSet set = sheme.GetCatalogSet(CatalogTypeFlags.ShapeCatalog);
                LoadCatalogSet(set, shapeCatalogFile);
            }
            string stockToolCatalogPath = si.StockToolCatalogPath;
            if (!string.IsNullOrEmpty(stockToolCatalogPath))
            {
                CatalogSet set = sheme.GetCatalogSet(CatalogTypeFlags.StockTool);
                LoadCatalogSet(set, stockToolCatalogPath);
            }
            string catalogPath = si.CatalogPath;
            if (!string.IsNullOrEmpty(catalogPath))
            {
                CatalogSet set = sheme.GetCatalogSet(CatalogTypeFlags.Catalog);
                LoadCatalogSet(set, catalogPath);
            }
        }
        private void LoadCatalogSet(CatalogSet set, string strSetPath)
        {
            if (null != set)
            {
                set.CatalogPath = strSetPath;
                set.LoadCatalogs();
            }
        }
        public void IndexCatalogs()
        {
            // Only regular catalogs are indexed, each with its own dictionaries, so one ID in two
            // catalogs is no conflict. Re-running replaces existing entries.
            CatalogSet catalogset = Scheme.GetCatalogSet(CatalogTypeFlags.Catalog);
            foreach (CatalogItem catalogItem in catalogset.Catalogs)
            {
                Dictionary<string, CatalogItem> dictGuids = new Dictionary<string, CatalogItem>();
                Dictionary<string, CatalogItem> dictConflictGuids = new Dictionary<string, CatalogItem>();

                IndexCatalogItems(catalogItem, dictGuids, dictConflictGuids);

                GuidTable[catalogItem] = dictGuids;
                ConflictedGuidTable[catalogItem] = dictConflictGuids;
            }
        }

        /// <summary>
        /// Visits the item, then its children depth-first in index order. For IDs met as A, B, A,
        /// guidTable holds the first A and B, and conflictedGuidTable holds the second A; a third A
        /// would replace it there.
        /// </summary>
        private void IndexCatalogItems(CatalogItem item, Dictionary<string, CatalogItem> guidTable, Dictionary<string, CatalogItem> conflictedGuidTable)
        {
            if (guidTable.ContainsKey(item.ID.ToLowerString()))
            {
                LogHelper.LogMessage("Another item with the same ID[{0}] already exists.", item.ID);
                conflictedGuidTable[item.ID.ToLowerString()] = item;
            }
            else
            {
                guidTable.Add(item.ID.ToLowerString(), item);
            }
            if (item.HasChildren)
            {
                for (int i = 0; i < item.ChildCount; i++)
                {
                    CatalogItem subItem = item.GetChild(i);
                    IndexCatalogItems(subItem, guidTable, conflictedGuidTable);
                }
            }
        }

        /// <summary>
        /// Globally, returns the first match in the table's enumeration order, or null. Otherwise
        /// only CurrentCatalogItem's entries are searched; it must be an indexed catalog, or the
        /// indexer throws KeyNotFoundException (ArgumentNullException if null).
        /// </summary>
        public Autodesk.AutoCAD.Windows.ToolPalette.CatalogItem GetItemByID(System.Guid id, bool bGlobally)
        {
            if (bGlobally)
            {
                Autodesk.AutoCAD.Windows.ToolPalette.CatalogItem catalogitem = null;
                foreach (Dictionary<string, Autodesk.AutoCAD.Windows.ToolPalette.CatalogItem> current in GuidTable.Values)
                {
                    if (current.TryGetValue(id.ToLowerString(), out catalogitem))
                    {
                        return catalogitem;
                    }
                }
                return null;
            }
            CatalogItem result = null;
            GuidTable[CurrentCatalogItem].TryGetValue(id.ToLowerString(), out result);
            return result;
        }

        /// <summary>
        /// Returns false when the ID is duplicated in scope, which rejects the first occurrence
        /// too, because conflicts are keyed by ID alone.
        /// </summary>
        public bool ValidateItem(Autodesk.AutoCAD.Windows.ToolPalette.CatalogItem item, bool bGlobally)
        {
            string sGuid = item.ID.ToLowerString();
            if (bGlobally)
            {
                foreach (Dictionary<string, Autodesk.AutoCAD.Windows.ToolPalette.CatalogItem> current in ConflictedGuidTable.Values)
                {
                    if (current.ContainsKey(sGuid))
                    {
                        return false;
                    }
                }
                return true;
            }
            return !ConflictedGuidTable[CurrentCatalogItem].ContainsKey(sGuid);
        }

    }
}
