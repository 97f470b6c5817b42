using System.Windows.Forms;

namespace zalmeTro.Controls
{
    /// <summary>
    /// A button drawn flat.
    /// </summary>
    internal class FlatButton : Button
    {
        internal FlatButton()
        {
            FlatStyle = FlatStyle.Flat;
        }
    }
}
