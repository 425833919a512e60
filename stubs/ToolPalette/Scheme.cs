// Stand-in for the CAD host's tool palette library: schemes, catalog sets and the library's
// settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.AutoCAD.Windows.ToolPalette
{
    [Flags]
    public enum CatalogTypeFlags { Catalog = 1, Palette = 2, StockTool = 4, ShapeCatalog = 8 }

    /// <summary>
    /// One set each for shapes and stock tools; Catalog and Palette name the same set, the
    /// palette catalogs.
    /// </summary>
    public class Scheme : IDisposable
    {
        private readonly CatalogSet catalogs = new CatalogSet();
        private readonly CatalogSet stockTools = new CatalogSet();
        private readonly CatalogSet shapes = new CatalogSet();

        public Scheme(string name)
        {
        }

        public CatalogSet GetCatalogSet(CatalogTypeFlags type)
        {
            if (type == CatalogTypeFlags.StockTool)
                return stockTools;
            return type == CatalogTypeFlags.ShapeCatalog ? shapes : catalogs;
        }

        public void UnloadCatalogs()
        {
            foreach (CatalogSet set in new[] { catalogs, stockTools, shapes })
                set.Catalogs.Clear();
        }

        public void Dispose()
        {
            UnloadCatalogs();
        }
    }

    public class CatalogSet
    {
        public CatalogSet()
        {
            Catalogs = new List<CatalogItem>();
        }

        /// <summary>
        /// A catalog file, a folder of them or a ';' list of both.
        /// </summary>
        public string CatalogPath { get; set; }

        public List<CatalogItem> Catalogs { get; private set; }

        /// <summary>
        /// Loads each file and each .atc file directly in each folder; what doesn't exist is
        /// skipped.
        /// </summary>
        public void LoadCatalogs()
        {
            foreach (string path in (CatalogPath ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                IEnumerable<string> files = Directory.Exists(path) ? Directory.GetFiles(path, "*.atc").OrderBy(each => each, StringComparer.Ordinal) : new[] { path }.Where(File.Exists);
                foreach (string file in files)
                    Catalogs.Add(CatalogItem.Load(file));
            }
        }
    }

    public class AcTcSettings
    {
        public static AcTcSettings LocalScheme { get; } = new AcTcSettings();
    }

    public static class Util
    {
        internal static int MajorVersion;
        internal static int MinorVersion;
        internal static AcTcSettings Settings;

        /// <summary>
        /// The version that SaveFlags.UpdateVersion stamps.
        /// </summary>
        public static void SetHostInfo(int majorVersion, int minorVersion, bool unused)
        {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }

        public static void SetSettings(AcTcSettings settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// Marks each palette under item to be saved as a link into folder, under the file name
        /// it was linked from, else its ID.
        /// </summary>
        public static void ConvertToLinks(CatalogItem item, CatalogItemType type, string folder)
        {
            for (int i = 0; i < item.ChildCount; i++)
            {
                CatalogItem child = item.GetChild(i);
                if (child is Palette)
                    child.Link = folder + "/" + (child.Link != null ? Path.GetFileName(child.Link) : child.ID + ".atc");
                else
                    ConvertToLinks(child, type, folder);
            }
        }
    }
}
