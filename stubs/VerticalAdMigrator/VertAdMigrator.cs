// Stand-in for a vertical product's plug-in: VerticalAdMigrator.dll beside ADMigrator.exe supplies
// a tool palette migrator of its own.
using Autodesk.AutoCAD.ADMigrator;

namespace VerticalAdMigrator
{
    public class VertAdMigrator
    {
        public static bool SupportToolPaletteMigration()
        {
            return true;
        }

        public static ToolPaletteMigrator GetToolPaletteMigrator()
        {
            return new VerticalToolPaletteMigrator();
        }
    }

    /// <summary>
    /// Migrates the ToolPalette scheme only.
    /// </summary>
    public class VerticalToolPaletteMigrator : ToolPaletteMigrator
    {
        protected override string[] GetSchemeNames()
        {
            return new[] { "ToolPalette" };
        }
    }
}
