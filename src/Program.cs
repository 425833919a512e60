/*
 * Entry point: with fewer than three arguments it shows the usage and exits. Otherwise it hands
 * the whole argument array, extra arguments included, to MainForm on the STA thread that Windows
 * Forms needs.
 */
using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.CustomMigrator;

namespace Autodesk.AutoCAD.ADMigrator
{
    static class Program
    {
        /// <summary>
        /// ADMigrator.exe &lt;source product key&gt; &lt;target product key&gt; &lt;profile name&gt;
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                MessageBox.Show("Usage: ADMigrator.exe <source product registry key> <target product registry key> <profile name>", "ADMigrator");
                return;
            }
            Application.Run(new MainForm(args));
        }
    }
}
