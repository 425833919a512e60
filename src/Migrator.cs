/*
 * Merges one product's customization and tool palettes into another's, both found through values
 * under their HKCU keys. The constructor records both keys and points the shared static logger at
 * the target's roamable folder. Migrate then works in a fixed order. First it passes the version
 * to the catalog code. Then it merges toolbars and workspaces, merges the ribbon, and updates
 * workspace ribbon references. It saves the target main.cuix once, and only then migrates palettes
 * for the profile.
 */
using System;
using System.IO;
using Autodesk.AutoCAD.ADMigrator;
using Autodesk.AutoCAD.Customization;
using Microsoft.Win32;

namespace Autodesk.AutoCAD.CustomMigrator
{
    /// <summary>
    /// Migrates the customization file and the tool palettes of a profile from the source product
    /// to the target product, both named by their registry key under HKCU.
    /// </summary>
    public class Migrator
    {
        /// <summary>
        /// This field is static and each constructor replaces it, so the most recently built
        /// Migrator decides where every later entry is written.
        /// </summary>
        public static ILogXML logger;

        public ProductInfo SourceProdInfo;
        private ProductInfo m_destProductInfo;

        public Migrator(string sourceRegRootKey, string destRegRootKey)
        {
            this.SourceProdInfo = new ProductInfo(sourceRegRootKey);
            this.m_destProductInfo = new ProductInfo(destRegRootKey);
            logger = new LogXML(Path.Combine(GetRoamableRootFolder(destRegRootKey), "MigrationLog.xml"));
        }

        public ProductInfo destProductInfo()
        {
            return m_destProductInfo;
        }

        /// <summary>
        /// HKCU\&lt;root&gt;\Profiles\&lt;profile&gt;\General; created when writable.
        /// </summary>
        public static RegistryKey GetProfileGeneralRegKey(string regRootKey, string profileName, bool writable)
        {
            string keyName = regRootKey + @"\Profiles\" + profileName + @"\General";
            // The writable form creates any missing keys on the path, while the read-only form
            // gives null when the key is absent. The caller owns the key and must dispose it.
            return writable ? Registry.CurrentUser.CreateSubKey(keyName) : Registry.CurrentUser.OpenSubKey(keyName);
        }

        public static string GetRoamableRootFolder(string regRootKey)
        {
            return GetProductValue(regRootKey, "RoamableRootFolder");
        }

        public static string GetAppInstallDir(string regRootKey)
        {
            return GetProductValue(regRootKey, "InstallDir");
        }

        private static string GetProductValue(string regRootKey, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regRootKey))
            {
                // This gives null both when the product key is missing and when the value is not a
                // string, such as a DWORD.
                return key == null ? null : key.GetValue(name) as string;
            }
        }

        public void Migrate(string profileName)
        {
            // A Version such as "24.1" gives major 24 and minor 1. A missing value, or one without
            // a dot, throws here before either file is opened.
            string[] version = GetProductValue(m_destProductInfo.m_regRootKey, "Version").Split('.');
            CatalogMigrator.SetVersionInfo(int.Parse(version[0]), int.Parse(version[1]));

            CustomizationSection source = new CustomizationSection(Path.Combine(GetRoamableRootFolder(SourceProdInfo.m_regRootKey), "Support", "main.cuix"));
            CustomizationSection target = new CustomizationSection(Path.Combine(GetRoamableRootFolder(m_destProductInfo.m_regRootKey), "Support", "main.cuix"));
            GenericUIElementMigrator elementMigrator = new GenericUIElementMigrator(source, target);
            elementMigrator.Migrate(source.MenuGroup.Toolbars, target.MenuGroup.Toolbars);
            elementMigrator.Migrate(source.MenuGroup.Workspaces, target.MenuGroup.Workspaces);
            RibbonMigrator ribbonMigrator = new RibbonMigrator(source, target);
            ribbonMigrator.Migrate();
            // This runs after the ribbon merge, over every target workspace, including those just
            // merged from the source.
            foreach (Workspace workspace in target.MenuGroup.Workspaces)
            {
                ribbonMigrator.UpdateWorkspaceRibbonRefIDs(workspace.WorkspaceRibbonRoot);
            }
            target.Save();

            VerticalMigratorManager manager = VerticalMigratorManager.GetManager();
            ToolPaletteMigrator toolPaletteMigrator = null;
            // With no vertical plug-in, the standard migrator runs. A vertical that supports
            // palettes uses its own migrator, or the standard one if it gives none. Any other
            // vertical skips palettes.
            if (!manager.IsVerticalMigration)
            {
                toolPaletteMigrator = new ToolPaletteMigrator();
            }
            else if (manager.SupportToolPaletteMigration)
            {
                toolPaletteMigrator = manager.GetToolPaletteMigrator() ?? new ToolPaletteMigrator();
            }
            if (toolPaletteMigrator != null)
            {
                string profileFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MigrationProfile.xml");
                toolPaletteMigrator.Migrate(profileName, new ProfileMigrator(profileFile));
            }
        }
    }
}
