using System.Windows.Forms;

namespace Talromex.Forms
{
    /// <summary>The common base of the program's forms.</summary>
    public class BaseForm : Form
    {
    }
}
