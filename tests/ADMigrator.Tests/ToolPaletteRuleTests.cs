/*
 * Tests the tool palette migration rules in three ways: small subclasses that expose protected
 * members, inline catalog XML written into a temporary source and target install, and direct calls
 * to the helpers. Merge writes a source and a target Stock.atc, runs one catalog merge and reads
 * back the saved tool IDs as space-separated suffixes. Each expectation can then be read as an
 * order of items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.CustomMigrator;
using Autodesk.AutoCAD.Windows.ToolPalette;
using Xunit;

namespace Autodesk.AutoCAD.ADMigrator.Tests
{
    /// <summary>
    /// The rules the tool palette migration rests on, and the small helpers it uses.
    /// </summary>
    public class ToolPaletteRuleTests
    {
        /// <summary>
        /// Every catalog and tool ID is this prefix plus two characters supplied by the test, so
        /// Merge can strip it by length and compare short suffixes.
        /// </summary>
        private const string G = "00000000-0000-0000-0000-0000000000";

        private class CatalogMerge : CatalogMigrator
        {
            public void Run(string sourceFolder, string targetFolder, bool backedUp)
            {
                // The path map and backup record must be in place before MigrateCore runs. The
                // backedUp flag recorded here decides whether the merge is saved, as
                // AFailedBackupStopsTheSave shows.
                PathMap[sourceFolder] = targetFolder;
                AddTargetBackupInfo(new TargetBackupInfo { TargetLocation = targetFolder, BackupSucceeded = backedUp });
                MigrateCore(new SchemeInfo("ToolPalette", sourceFolder, null, null), new SchemeInfo("ToolPalette", targetFolder, null, null));
            }
        }

        private class PaletteRules : ToolPaletteMigrator
        {
            public string Fix(string locations)
            {
                FixUncIssue(ref locations);
                return locations;
            }

            public string DefaultPath(string profileFile, string key)
            {
                // ProfileMigrator is assigned first because GetDefaultPathFromProfile reads its
                // rules from it.
                ProfileMigrator = new ProfileMigrator(profileFile);
                return GetDefaultPathFromProfile(key);
            }
        }

        /// <summary>
        /// A catalog of tools; each tool is its ID's last two digits and any other attributes.
        /// </summary>
        private static string Tools(string id, params string[] tools)
        {
            // Each tool string must supply the ID's closing quote itself. For example, b0 followed
            // by a quote and UserModified="true" becomes a Tool whose ID ends in b0 and whose
            // UserModified attribute is true.
            return "<Catalog ID=\"" + G + id + "\">" + string.Concat(tools.Select(each => "<Tool ID=\"" + G + each + " />")) + "</Catalog>";
        }

        private static string Merge(string source, string target, bool backedUp)
        {
            using (Installs installs = new Installs())
            {
                Installs.Write(installs.Source("Stock.atc"), source);
                Installs.Write(installs.Target("Stock.atc"), target);
                // SetVersionInfo is static and must be called before the merge; 24.1 is the
                // version the Revision attributes in the first test are weighed against.
                CatalogMigrator.SetVersionInfo(24, 1);
                new CatalogMerge().Run(installs.Source(""), installs.Target(""), backedUp);
                XElement saved = XDocument.Load(installs.Target("Stock.atc")).Root;
                // Only the direct children of the saved root are read, in document order.
                return string.Join(" ", saved.Elements().Select(each => ((string)each.Attribute("ID")).Substring(G.Length)));
            }
        }

        [Fact]
        public void MergeInsertsBeforeTheNextKnownSiblingAndPurgesOnlyUntouchedItems()
        {
            string merged = Merge(
                Tools("a1", "b1\"", "b0\" UserModified=\"true\"", "b2\""),
                Tools("a1", "b5\" Revision=\"24.1.7\"", "b1\"", "b2\"", "b6\" Revision=\"24.0.1\"", "b8\" Revision=\"23.1.0\"", "b7\" UserModified=\"true\""),
                true);
            // b0 is user-modified and only in the source, so it goes in before b2, its next
            // sibling that is also in the target. b6 (24.0.1) and b8 (23.1.0) are dropped, while
            // b5 at revision 24.1.7 and the user-modified b7 stay.
            Assert.Equal("b5 b1 b0 b2 b7", merged);
        }

        [Fact]
        public void AFailedBackupStopsTheSave()
        {
            // With backedUp false the target keeps only b1, and the user-modified b0 is not added.
            Assert.Equal("b1", Merge(Tools("a1", "b1\"", "b0\" UserModified=\"true\""), Tools("a1", "b1\""), false));
        }

        [Fact]
        public void AFailedBackupKeepsTheDefaultFolder()
        {
            using (Installs installs = new Installs())
            {
                Installs.Write(installs.Target("Support/ToolPalette/Old.atc"), Tools("a3"));
                // A file in the place where the backup folder would go makes the backup fail, so
                // the old catalog must still be in the default folder after Migrate.
                Installs.Write(installs.Target("Support/ToolPalette_Backup"), "a file in the backup's place");
                installs.Migrate();
                Assert.True(File.Exists(installs.Target("Support/ToolPalette/Old.atc")));
            }
        }

        [Fact]
        public void DuplicatedIDsAreNotValid()
        {
            using (Installs installs = new Installs())
            using (CatalogHelper helper = new CatalogHelper())
            {
                Installs.Write(installs.Source("Support/ToolPalette/Stock.atc"), Tools("a1", "b1\"", "b1\"", "b2\""));
                // The second location does not exist, yet the scheme still loads.
                Assert.True(helper.LoadSheme(new SchemeInfo("ToolPalette", installs.Source("Support/ToolPalette") + ";" + installs.Source("Missing"), null, installs.Source("Shapes.atc"))));
                helper.IndexCatalogs();
                CatalogItem catalog = helper.Scheme.GetCatalogSet(CatalogTypeFlags.Palette).Catalogs.Single();
                // Children 0 and 1 share the ID ending in b1, so the first is rejected while b2 at
                // index 2 passes.
                Assert.False(helper.ValidateItem(catalog.GetChild(0), true));
                Assert.True(helper.ValidateItem(catalog.GetChild(2), true));
            }
        }

        [Fact]
        public void BackupKeepsAnExistingBackupAndSkipsFoldersOutsideSupport()
        {
            using (Installs installs = new Installs())
            using (MainForm form = installs.Start())
            {
                string folder = installs.Target("Support/ToolPalette");
                string outside = installs.Target("Outside");
                Installs.Write(Path.Combine(folder, "New.atc"), "<Catalog />");
                Installs.Write(folder + "_Backup/Old.atc", "<Catalog />");
                Installs.Write(Path.Combine(outside, "Mine.atc"), "<Catalog />");
                new ToolPaletteMigrator().BackupTargetDirectory(new List<string> { folder, outside });
                // The existing backup keeps only Old.atc, New.atc is not copied into it, and the
                // original folder is removed.
                Assert.Equal(new[] { "Old.atc" }, Directory.GetFiles(folder + "_Backup").Select(Path.GetFileName));
                Assert.False(Directory.Exists(folder));
                // The folder outside Support is skipped and its file stays.
                Assert.True(File.Exists(Path.Combine(outside, "Mine.atc")));
            }
        }

        [Fact]
        public void UncPathsAfterTheFirstRegainTheirDoubleSlash()
        {
            // When the first entry is UNC, the second entry's single leading backslash becomes
            // two. Entries that already have two, and the third entry \c, are left as given.
            Assert.Equal(@"\\a\x;\\b\y", new PaletteRules().Fix(@"\\a\x;\b\y"));
            Assert.Equal(@"\\a\x;\\b\y;\c", new PaletteRules().Fix(@"\\a\x;\\b\y;\c"));
        }

        [Fact]
        public void TheDefaultPathIsNullWithoutRulesAndEmptyWithoutAMatch()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "<MigrationAppProfile />");
                // A profile with no TransRule gives null, while a rule for another key gives an
                // empty string.
                Assert.Null(new PaletteRules().DefaultPath(file, @"General\ToolPalettePath"));
                File.WriteAllText(file, "<MigrationAppProfile><TransRule SrcRegKey=\"General\\Other\" DefaultLocation=\"x\" /></MigrationAppProfile>");
                Assert.Equal(string.Empty, new PaletteRules().DefaultPath(file, @"General\ToolPalettePath"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void DeleteFileIsTrueWhenTheFileIsGone()
        {
            string file = Path.GetTempFileName();
            Assert.True(MigUtil.DeleteFile(file, true));
            Assert.False(File.Exists(file));
            // The second call finds no file and still returns true.
            Assert.True(MigUtil.DeleteFile(file, true));
        }

        private class Counted : IDisposable
        {
            /// <summary>
            /// Counts Dispose calls so the test can detect a repeat.
            /// </summary>
            public int Count;

            public void Dispose()
            {
                Count++;
            }
        }

        [Fact]
        public void EachObjectIsDisposedOnce()
        {
            Counted counted = new Counted();
            DisposableContainer container = new DisposableContainer();
            container.AddDisposableObject(counted);
            // The same object added twice and a null entry must cause neither a second Dispose nor
            // an exception, even when the container itself is disposed twice.
            container.AddDisposableObject(counted);
            container.AddDisposableObject(null);
            container.Dispose();
            container.Dispose();
            Assert.Equal(1, counted.Count);
        }
    }
}
