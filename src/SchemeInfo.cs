/*
 * Carries a scheme name and three catalog locations for CatalogHelper.LoadSheme; a null or empty
 * path makes that catalog set be skipped.
 */
namespace Autodesk.AutoCAD.ADMigrator {
    public class SchemeInfo
    {
        public string SchemeName { get; set; }
        public string CatalogPath { get; set; }
        public string StockToolCatalogPath { get; set; }
        public string ShapeCatalogFile { get; set; }
        public SchemeInfo(string schemeName, string catalogPath, string stockToolCatalogPath, string shapeCatalogFile)
        {
            this.SchemeName = schemeName;
            this.CatalogPath = catalogPath;
            this.StockToolCatalogPath = stockToolCatalogPath;
            this.ShapeCatalogFile = shapeCatalogFile;
        }
    }
}
