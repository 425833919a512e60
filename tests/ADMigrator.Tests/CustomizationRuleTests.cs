/*
 * Checks the merge rules of the toolbar and ribbon migrators. Each test runs one migrator over two
 * small customization files and compares the child UIDs of an element in the saved target, in
 * order. Each helper wraps the fragments in the collection element its migrator reads, and
 * disposes the temporary install afterwards.
 */
using System.Xml.Linq;
using Autodesk.AutoCAD.Customization;
using Xunit;

namespace Autodesk.AutoCAD.ADMigrator.Tests
{
    /// <summary>
    /// The rules the toolbar and ribbon migrators rest on.
    /// </summary>
    public class CustomizationRuleTests
    {
        private static XDocument MigrateToolbars(string source, string target)
        {
            // The target always defines macro M, so a source button with MacroID M finds its macro
            // there and one with Missing does not.
            using (Installs installs = new Installs("<Toolbars>" + source + "</Toolbars>", "<MenuMacros><MenuMacro UID=\"M\" /></MenuMacros><Toolbars>" + target + "</Toolbars>"))
            {
                return installs.Migrate((s, t) => new GenericUIElementMigrator(s, t).Migrate(s.MenuGroup.Toolbars, t.MenuGroup.Toolbars));
            }
        }

        private static XDocument MigrateRibbon(string source, string target)
        {
            using (Installs installs = new Installs("<RibbonRoot>" + source + "</RibbonRoot>", "<RibbonRoot>" + target + "</RibbonRoot>"))
            {
                return installs.Migrate((s, t) => new RibbonMigrator(s, t).Migrate());
            }
        }

        [Fact]
        public void AChangedContainerKeepsTheReleaseItemsAtTheirAnchors()
        {
            // N0 has no earlier sibling known to the source, N1 follows A; B is the release's own
            // version of a source item; X uses a macro the target lacks.
            XDocument migrated = MigrateToolbars(
                "<Toolbar UID=\"T\" UserModified=\"true\"><ToolbarButton UID=\"A\" MacroID=\"M\" /><ToolbarButton UID=\"B\" /><ToolbarButton UID=\"X\" MacroID=\"Missing\" /><ToolbarButton UID=\"U\" /></Toolbar>",
                "<Toolbar UID=\"T\"><ToolbarButton UID=\"N0\" Revision=\"InhouseSWD\" /><ToolbarButton UID=\"A\" MacroID=\"M\" /><ToolbarButton UID=\"N1\" Revision=\"InhouseSWD\" /><ToolbarButton UID=\"B\" Name=\"release\" Revision=\"InhouseSWD\" /></Toolbar>");
            // X is dropped because its macro is absent from the target, and U is appended. The
            // release buttons N0 and N1 stay before and after A, and B keeps the release's Name
            // rather than the source's.
            Assert.Equal("N0 A N1 B U", Installs.Children(migrated, "T"));
            Assert.Equal("release", (string)Installs.Element(migrated, "B").Attribute("Name"));
        }

        [Fact]
        public void AnUnchangedContainerTakesMovesAndRemovalsButKeepsReleaseItems()
        {
            XDocument migrated = MigrateToolbars(
                "<Toolbar UID=\"T\"><ToolbarButton UID=\"A\" /><ToolbarButton UID=\"C\" UserModified=\"true\" /><ToolbarButton UID=\"D\" UserModified=\"true\" /></Toolbar>",
                "<Toolbar UID=\"T\"><ToolbarButton UID=\"A\" /><ToolbarButton UID=\"X\" /><ToolbarButton UID=\"N\" Revision=\"InhouseSWD\" /></Toolbar><Toolbar UID=\"Other\"><ToolbarButton UID=\"D\" /></Toolbar>");
            // In this unchanged toolbar, X goes because the source lacks it, C is added, and D
            // moves in from Other, leaving Other empty. The release button N is kept last.
            Assert.Equal("A C D N", Installs.Children(migrated, "T"));
            Assert.Equal("", Installs.Children(migrated, "Other"));
        }

        [Fact]
        public void RowsAreMatchedByIndexWithOrWithoutAPanelBreakAndEmptyRowsAreDropped()
        {
            XDocument migrated = MigrateRibbon(
                "<RibbonPanelSources><RibbonPanelSource UID=\"P\"><RibbonRow UID=\"R1\"><RibbonCommandButton UID=\"B1\" /></RibbonRow><RibbonPanelBreak UID=\"PB\" />"
                + "<RibbonRow UID=\"R2\"><RibbonCommandButton UID=\"Mine\" UserModified=\"true\" /></RibbonRow></RibbonPanelSource></RibbonPanelSources>",
                "<RibbonPanelSources><RibbonPanelSource UID=\"P\"><RibbonRow UID=\"R1\"><RibbonCommandButton UID=\"B1\" /></RibbonRow><RibbonPanelBreak UID=\"PB\" />"
                + "<RibbonRow UID=\"Other\"><RibbonCommandButton UID=\"Stock\" Revision=\"Modified\" /></RibbonRow><RibbonRow UID=\"Empty\" /></RibbonPanelSource></RibbonPanelSources>");
            // R2, the row after the break, is matched to the second target row, Other, even though
            // their UIDs differ, so Mine joins it after Stock. The unmatched Empty row is dropped.
            Assert.Equal("R1 PB Other", Installs.Children(migrated, "P"));
            Assert.Equal("Stock Mine", Installs.Children(migrated, "Other"));

            migrated = MigrateRibbon(
                "<RibbonPanelSources><RibbonPanelSource UID=\"P\"><RibbonRow UID=\"R1\"><RibbonCommandButton UID=\"Mine\" UserModified=\"true\" /></RibbonRow></RibbonPanelSource></RibbonPanelSources>",
                "<RibbonPanelSources><RibbonPanelSource UID=\"P\"><RibbonRow UID=\"Other\"><RibbonCommandButton UID=\"Stock\" Revision=\"Modified\" /></RibbonRow></RibbonPanelSource></RibbonPanelSources>");
            // Without a break, the first rows are matched the same way, by position.
            Assert.Equal("Other", Installs.Children(migrated, "P"));
            Assert.Equal("Stock Mine", Installs.Children(migrated, "Other"));
        }

        [Fact]
        public void PurgeRemovesOnlyUnchangedDeletedItemsAndContainersOnceEmpty()
        {
            XDocument migrated = MigrateRibbon(
                "<RibbonPanelSources><RibbonPanelSource UID=\"P\"><RibbonRow UID=\"R\"><RibbonCommandButton UID=\"A\" /></RibbonRow></RibbonPanelSource></RibbonPanelSources>",
                "<RibbonPanelSources><RibbonPanelSource UID=\"P\"><RibbonRow UID=\"R\"><RibbonCommandButton UID=\"A\" /><RibbonCommandButton UID=\"Deleted\" />"
                + "<RibbonCommandButton UID=\"Changed\" UserModified=\"true\" />"
                + "<RibbonSplitButton UID=\"Emptied\" Revision=\"Modified\"><RibbonCommandButton UID=\"E1\" /></RibbonSplitButton>"
                + "<RibbonSplitButton UID=\"Kept\" Revision=\"Modified\"><RibbonCommandButton UID=\"K1\" UserModified=\"true\" /><RibbonCommandButton UID=\"K2\" /></RibbonSplitButton>"
                + "</RibbonRow></RibbonPanelSource><RibbonPanelSource UID=\"ReleasePanel\" /></RibbonPanelSources>");
            // Deleted goes because it is unchanged and absent from the source, and Changed stays
            // because the user modified it. Emptied loses E1 and, now empty, goes too, while Kept
            // keeps only its user-modified K1.
            Assert.Equal("A Changed Kept", Installs.Children(migrated, "R"));
            Assert.Equal("K1", Installs.Children(migrated, "Kept"));
            // A panel source that the purge did not empty is kept, even though it started empty.
            Assert.NotNull(Installs.Element(migrated, "ReleasePanel"));
        }
    }
}
