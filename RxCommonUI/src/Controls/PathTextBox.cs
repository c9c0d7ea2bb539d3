using System.Windows.Controls;

namespace Valletra.WPF.Windows.Controls
{
    /// <summary>
    /// Shows a path chosen through a browse button; the user does not type into it.
    /// </summary>
    public class PathTextBox : TextBox
    {
        public PathTextBox()
        {
            IsReadOnly = true;
        }
    }
}
