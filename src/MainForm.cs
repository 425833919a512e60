using System;
using System.IO;
using System.Windows.Forms;
using Autodesk.AutoCAD.ADMigrator;

namespace Autodesk.AutoCAD.CustomMigrator
{
    /// <summary>
    /// Runs the migration when it is shown, then shows the XML log.
    /// </summary>
    public partial class MainForm : Form
    {
        public static MainForm _theForm;
        public Migrator _Migrator;
        private readonly string m_profileName;

        /// <summary>
        /// args: source product registry key, target product registry key, profile name.
        /// </summary>
        public MainForm(string[] args)
        {
            InitializeComponent();
            _theForm = this;
            this._Migrator = new Migrator(args[0], args[1]);
            this.m_profileName = args[2];
        }

        /// <summary>
        /// Appends a line to MigrationLog.txt beside the XML log.
        /// </summary>
        public static void Log2File(string text)
        {
            string logFile = Path.ChangeExtension(((LogXML)Migrator.logger).FileName, ".txt");
            File.AppendAllText(logFile, text + Environment.NewLine);
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            ProgressForm progressForm = new ProgressForm();
            try
            {
                progressForm.Show(this);
                progressForm.Refresh();
                this._Migrator.Migrate(this.m_profileName);
                this.m_logTextBox.Text = File.ReadAllText(((LogXML)Migrator.logger).FileName);
            }
            catch (Exception ex)
            {
                Log2File(ex.ToString());
                this.m_logTextBox.Text = ex.ToString();
            }
            finally
            {
                progressForm.Close();
            }
        }
    }
}
