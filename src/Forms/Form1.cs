/*
 * Plain form shell whose constructor builds the window through InitializeComponent and whose
 * Dispose releases the component container.
 */
using System.Windows.Forms;

namespace Talromex.Forms
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
