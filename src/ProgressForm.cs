/*
 * A window with only a label and no control box or icon, built by InitializeComponent.
 */
using System.Windows.Forms;

namespace Autodesk.AutoCAD.ADMigrator
{
    public partial class ProgressForm : Form
    {
        public ProgressForm()
        {
            InitializeComponent();
        }

    }
}
