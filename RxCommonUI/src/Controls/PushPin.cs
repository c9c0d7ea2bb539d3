using System.Windows.Controls.Primitives;

namespace Valletra.WPF.Windows.Controls
{
    /// <summary>
    /// A pin that stays pressed (IsChecked) until clicked again.
    /// </summary>
    public class PushPin : ToggleButton
    {
        /// <summary>
        /// Whether the pin may animate; set from the application's animation setting.
        /// </summary>
        public bool EnableAnimations { get; set; }
    }
}
