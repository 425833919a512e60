/*
 * Runs whole migration jobs as the program does, each over a fresh Installs. The tests check the
 * target customization file, the target profile in the registry, the palette folders and the logs.
 * Some tests show the form and pump messages so that its start-up migration runs. The rest call
 * the form's Migrator directly through Installs.Migrate.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.AutoCAD.CustomMigrator;
using Xunit;

namespace Autodesk.AutoCAD.ADMigrator.Tests
{
    /// <summary>
    /// One test a job, run as the program runs it: MainForm and its Migrator.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Appending two hex digits completes the last group, so G + "a1" is a full GUID-shaped id.
        /// </summary>
        private const string G = "00000000-0000-0000-0000-0000000000";

        [Fact]
        public void StartShowsTheLogOfTheMigration()
        {
            using (Installs installs = new Installs("<Toolbars><Toolbar UID=\"TB_Mine\" UserModified=\"true\" /></Toolbars>"))
            using (MainForm form = installs.Start())
            {
                form.Show();
                // This lets the form handle the messages from Show, which is where the test
                // expects the migration to run and the log to appear in the form's first control.
                Application.DoEvents();
                string shown = form.Controls[0].Text;
                Assert.Contains("<MigrationLog>", shown);
                Assert.Contains("Processing source Item[TB_Mine]", shown);
                // The target starts with an empty menu group, so TB_Mine can only have come from
                // the source.
                Assert.NotNull(Installs.Element(XDocument.Load(installs.Target("Support/main.cuix")), "TB_Mine"));
            }
        }

        [Fact]
        public void StartShowsAndWritesAFailure()
        {
            using (Installs installs = new Installs())
            using (MainForm form = installs.Start())
            {
                // The file is broken after the form is built but before it is shown, so the
                // failure must come from the migration that runs on showing.
                File.WriteAllText(installs.Target("Support/main.cuix"), "not xml");
                form.Show();
                Application.DoEvents();
                Assert.Contains("XmlException", form.Controls[0].Text);
                Assert.Contains("XmlException", File.ReadAllText(installs.Target("MigrationLog.txt")));
            }
        }

        [Fact]
        public void ToolbarsAndWorkspacesAreMerged()
        {
            string source = "<MenuMacros><MenuMacro UID=\"M_Line\" /><MenuMacro UID=\"M_Mine\" /></MenuMacros><Toolbars>"
                + "<Toolbar UID=\"TB_Draw\" Name=\"My Draw\" UserModified=\"true\"><ToolbarButton UID=\"B_Line\" MacroID=\"M_Line\" /><ToolbarButton UID=\"B_Circle\" /></Toolbar>"
                + "<Toolbar UID=\"TB_Mine\" UserModified=\"true\"><ToolbarButton UID=\"B_Mine\" MacroID=\"M_Mine\" /></Toolbar></Toolbars>"
                + "<Workspaces><Workspace UID=\"WS\" UserModified=\"true\"><WSRibbonRoot><WSRibbonTabSourceReference TabId=\"TAB_Mine\" /></WSRibbonRoot></Workspace></Workspaces>";
            string target = "<MenuMacros><MenuMacro UID=\"M_Line\" /></MenuMacros><Toolbars>"
                + "<Toolbar UID=\"TB_Draw\" Name=\"Draw\"><ToolbarButton UID=\"B_Line\" MacroID=\"M_Line\" /><ToolbarButton UID=\"B_New\" Revision=\"InhouseSWD\" /><ToolbarButton UID=\"B_Circle\" /></Toolbar></Toolbars>"
                + "<Workspaces><Workspace UID=\"WS\"><WSRibbonRoot /></Workspace></Workspaces>";
            using (Installs installs = new Installs(source, target))
            {
                XDocument migrated = installs.Migrate();
                Assert.Equal("My Draw", (string)Installs.Element(migrated, "TB_Draw").Attribute("Name"));
                // The user's new name wins, while the release button B_New keeps its place after
                // B_Line.
                Assert.Equal("B_Line B_New B_Circle", Installs.Children(migrated, "TB_Draw"));
                Assert.Equal("B_Mine", Installs.Children(migrated, "TB_Mine"));
                // The macro M_Mine, which the target lacked, comes in with the button that uses
                // it.
                Assert.NotNull(Installs.Element(migrated, "M_Mine"));
                Assert.Equal("TAB_Mine", (string)migrated.Descendants("WSRibbonTabSourceReference").Single().Attribute("TabId"));
            }
        }

        [Fact]
        public void RibbonPanelsTabsAndSelectorsAreMerged()
        {
            // The target already holds the user's panel and tab UIDs as toolbars: the copies get
            // new UIDs and every reference follows them.
            string source = "<Workspaces><Workspace UID=\"WS\" UserModified=\"true\"><WSRibbonRoot><WSRibbonTabSourceReference TabId=\"U_Tab\"><WSRibbonPanelSourceReference PanelId=\"U_Panel\" /></WSRibbonTabSourceReference></WSRibbonRoot></Workspace></Workspaces>"
                + "<RibbonRoot><RibbonPanelSources><RibbonPanelSource UID=\"U_Panel\" UserModified=\"true\"><RibbonRow UID=\"U_Row\" /></RibbonPanelSource></RibbonPanelSources>"
                + "<RibbonTabSources><RibbonTabSource UID=\"U_Tab\" UserModified=\"true\"><RibbonPanelSourceReference UID=\"U_Ref\" PanelId=\"U_Panel\" /></RibbonTabSource></RibbonTabSources>"
                + "<RibbonTabSelectors><RibbonTabSelector UID=\"CTS_Mine\" Tabs=\"U_Tab\" UserModified=\"true\" /></RibbonTabSelectors></RibbonRoot>";
            string target = "<Toolbars><Toolbar UID=\"U_Panel\" /><Toolbar UID=\"U_Tab\" /></Toolbars><Workspaces><Workspace UID=\"WS\" /></Workspaces>"
                + "<RibbonRoot><RibbonTabSelectors><RibbonTabSelector UID=\"CTS_Deleted\" /><RibbonTabSelector UID=\"CTS_Release\" Revision=\"InhouseSWD\" /></RibbonTabSelectors></RibbonRoot>";
            using (Installs installs = new Installs(source, target))
            {
                XDocument migrated = installs.Migrate();
                string panel = (string)migrated.Descendants("RibbonPanelSource").Single().Attribute("UID");
                XElement tab = migrated.Descendants("RibbonTabSource").Single();
                Assert.NotEqual("U_Panel", panel);
                Assert.NotEqual("U_Tab", (string)tab.Attribute("UID"));
                // Every reference follows the new UIDs: the tab's panel reference, both workspace
                // references and the selector's tab list.
                Assert.Equal(panel, (string)tab.Element("RibbonPanelSourceReference").Attribute("PanelId"));
                Assert.Equal(panel, (string)migrated.Descendants("WSRibbonPanelSourceReference").Single().Attribute("PanelId"));
                Assert.Equal((string)tab.Attribute("UID"), (string)migrated.Descendants("WSRibbonTabSourceReference").Single().Attribute("TabId"));
                Assert.Equal((string)tab.Attribute("UID"), (string)Installs.Element(migrated, "CTS_Mine").Attribute("Tabs"));
                // CTS_Deleted goes because it is unchanged and not in the source, while the
                // release's CTS_Release stays.
                Assert.Null(Installs.Element(migrated, "CTS_Deleted"));
                Assert.NotNull(Installs.Element(migrated, "CTS_Release"));
            }
        }

        [Fact]
        public void ToolPalettesAreMerged()
        {
            using (Installs installs = new Installs())
            {
                string elsewhere = Path.Combine(installs.Root, "Elsewhere");
                // The source path lists the stock palette folder, then the same outside folder
                // twice.
                string paths = installs.Source("Support/ToolPalette") + ";" + elsewhere + ";" + elsewhere;
                using (Microsoft.Win32.RegistryKey general = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(installs.SourceKey + @"\Profiles\P\General"))
                {
                    general.SetValue("ToolPalettePath", paths);
                }
                // This catalog shares catalog ID a1 and palette ID b1 with the target's stock
                // catalog, so its user-modified palette must replace the stock one.
                Installs.Write(installs.Source("Support/ToolPalette/Stock.atc"), "<Catalog ID=\"" + G + "a1\"><Palette ID=\"" + G + "b1\" Name=\"Mine\" UserModified=\"true\" /></Catalog>");
                Installs.Write(Path.Combine(elsewhere, "Mine.atc"), "<Catalog ID=\"" + G + "a2\" UserModified=\"true\"><Palette ID=\"" + G + "b2\" /></Catalog>");
                Installs.Write(installs.Target("Install/UserDataCache/Support/ToolPalette/Stock.atc"), "<Catalog ID=\"" + G + "a1\"><Palette ID=\"" + G + "b1\" Name=\"Stock\" /></Catalog>");
                Installs.Write(installs.Target("Support/ToolPalette/Old.atc"), "<Catalog ID=\"" + G + "a3\" />");

                installs.Migrate();

                // The merged stock palette is written into Palettes, under its palette ID.
                string stock = File.ReadAllText(installs.Target("Support/ToolPalette/Palettes/" + G + "b1.atc"));
                Assert.Contains("Name=\"Mine\"", stock);
                string migrated = Path.Combine(installs.Target("support"), "Migrated ToolPalette 1");
                Assert.True(File.Exists(Path.Combine(migrated, "Mine.atc")));
                // Catalogs already in the target's ToolPalette folder are moved to
                // ToolPalette_Backup.
                Assert.True(File.Exists(installs.Target("Support/ToolPalette_Backup/Old.atc")));
                Assert.False(File.Exists(installs.Target("Support/ToolPalette/Old.atc")));
                // The new path holds the target's folder and a single migrated folder, so the
                // repeated entry is migrated only once. The exact string compare also fixes the
                // lowercase "support" in the migrated folder's path.
                Assert.Equal(installs.Target("Support/ToolPalette") + ";" + migrated, installs.ProfileValue("ToolPalettePath"));
            }
        }

        [Fact]
        public void WithoutAPlugInTheStandardMigratorRunsEveryScheme()
        {
            using (Installs installs = new Installs())
            {
                // This first checks that no vertical migration applies, so the run below takes the
                // standard path, which sets the author palette path.
                Assert.False(VerticalMigratorManager.GetManager().IsVerticalMigration);
                installs.Migrate();
                Assert.Equal(installs.Target("Support/AuthorPalette"), installs.ProfileValue("AuthorPalettePath"));
            }
        }

        [Fact]
        public void LogsAreWritten()
        {
            using (Installs installs = new Installs())
            {
                installs.Migrate();
                XDocument log = XDocument.Load(installs.Target("MigrationLog.xml"));
                XElement ribbon = log.Root.Elements("Section").Single(each => (string)each.Attribute("Name") == "Ribbon");
                // The ribbon entries go inside the Ribbon section, while the CustomFile Add entry
                // sits at the root, outside any section.
                Assert.Contains(ribbon.Elements("Info"), each => (string)each.Attribute("Category") == "XML" && each.Value == "Starting Ribbon Panel Root Migration.");
                Assert.Contains(log.Root.Elements("Add"), each => (string)each.Attribute("Category") == "CustomFile");

                // The helper's entry is expected in the same MigrationLog.xml, with the null and
                // the empty argument each shown as <Empty> in the last root Info entry.
                new CatalogLogHelper().LogMessage("[{0}][{1}]", null, string.Empty);
                Assert.Equal("[<Empty>][<Empty>]", XDocument.Load(installs.Target("MigrationLog.xml")).Root.Elements("Info").Last().Value);
            }
        }
    }
}
