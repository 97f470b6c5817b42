using System.Drawing;
using System.Windows.Forms;

namespace zalmeTro
{
    /// <summary>
    /// The form that the program's windows derive from.
    /// </summary>
    internal class BaseForm : Form
    {
        /// <summary>
        /// The colour of a flat button under the mouse.
        /// </summary>
        internal static readonly Color FlatOverColor = Color.DarkGoldenrod;
    }
}
