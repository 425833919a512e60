/*
 * Builds a throwaway source and target install for the tests. A unique temp folder holds each
 * product's main.cuix and folders, and a unique HKCU key per instance registers each product's
 * root folder, install folder and version. Tests run the migration either whole, through MainForm,
 * or one migrator at a time, then read back the saved target file or the target profile. The
 * assembly's tests run one at a time because Migrator.logger is static and shared.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.CustomMigrator;
using Autodesk.AutoCAD.Customization;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Autodesk.AutoCAD.ADMigrator.Tests
{
    /// <summary>
    /// A source and a target install in a temp folder, registered under a key of their own:
    /// main.cuix of each, the source profile P, the target's UserDataCache folders.
    /// </summary>
    internal sealed class Installs : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "admig-" + Guid.NewGuid().ToString("N"));
        public readonly string SourceKey;
        public readonly string TargetKey;
        private readonly string keyRoot;

        public Installs(string sourceMenuGroup = "", string targetMenuGroup = "")
        {
            // The key reuses the folder's unique name, so each instance's keys are its own and
            // Dispose can delete them all with one call.
            keyRoot = @"Software\ADMigratorTests\" + Path.GetFileName(Root);
            SourceKey = keyRoot + @"\Source";
            TargetKey = keyRoot + @"\Target";
            Register(SourceKey, Source(""), "23.0");
            // Migrate parses the target's 24.1 into major 24 and minor 1.
            Register(TargetKey, Target(""), "24.1");
            // Only the source profile key is created here; the target's is left for the migration
            // to create.
            Registry.CurrentUser.CreateSubKey(SourceKey + @"\Profiles\P\General").Dispose();
            Write(Source("Support/main.cuix"), Cuix(sourceMenuGroup));
            Write(Target("Support/main.cuix"), Cuix(targetMenuGroup));
            Directory.CreateDirectory(Target("Install/UserDataCache/Support/ToolPalette"));
            Directory.CreateDirectory(Target("Install/UserDataCache/Support/AuthorPalette"));
            // Runs through Migrate(Action) build no Migrator, so this gives them a log at the same
            // path the Migrator constructor would use.
            Migrator.logger = new LogXML(Target("MigrationLog.xml"));
        }

        private static void Register(string key, string root, string version)
        {
            using (RegistryKey product = Registry.CurrentUser.CreateSubKey(key))
            {
                product.SetValue("RoamableRootFolder", root.TrimEnd('/'));
                product.SetValue("InstallDir", Path.Combine(root, "Install"));
                product.SetValue("Version", version);
            }
        }

        public string Source(string path) { return Path.Combine(Root, "Source", path); }

        public string Target(string path) { return Path.Combine(Root, "Target", path); }

        public static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private static string Cuix(string menuGroup)
        {
            return "<CustomizationSection><MenuGroup>" + menuGroup + "</MenuGroup></CustomizationSection>";
        }

        public MainForm Start()
        {
            return new MainForm(new[] { SourceKey, TargetKey, "P" });
        }

        /// <summary>
        /// Runs the whole migration and returns the target's customization file.
        /// </summary>
        public XDocument Migrate()
        {
            using (MainForm form = Start())
            {
                form._Migrator.Migrate("P");
            }
            return XDocument.Load(Target("Support/main.cuix"));
        }

        /// <summary>
        /// Runs one migrator on the two customization files and returns the saved target.
        /// </summary>
        public XDocument Migrate(Action<CustomizationSection, CustomizationSection> migrate)
        {
            CustomizationSection target = new CustomizationSection(Target("Support/main.cuix"));
            // The target is loaded before the source and is the only file saved, so the source
            // file stays as written.
            migrate(new CustomizationSection(Source("Support/main.cuix")), target);
            target.Save();
            return XDocument.Load(Target("Support/main.cuix"));
        }

        public string ProfileValue(string name)
        {
            using (RegistryKey general = Registry.CurrentUser.OpenSubKey(TargetKey + @"\Profiles\P\General"))
            {
                // This throws if the migration never created the target profile key, since the key
                // is then null.
                return (string)general.GetValue(name);
            }
        }

        public void Dispose()
        {
            // With false, a key that is already gone raises no error.
            Registry.CurrentUser.DeleteSubKeyTree(keyRoot, false);
            Directory.Delete(Root, true);
        }

        /// <summary>
        /// The UIDs of the children of the element with that UID, joined by spaces.
        /// </summary>
        public static string Children(XDocument document, string uid)
        {
            // A child without a UID attribute adds an empty entry. An unknown uid throws, since
            // Element then gives null.
            return string.Join(" ", Element(document, uid).Elements().Select(each => (string)each.Attribute("UID")));
        }

        public static XElement Element(XDocument document, string uid)
        {
            return document.Descendants().FirstOrDefault(each => (string)each.Attribute("UID") == uid);
        }
    }
}
