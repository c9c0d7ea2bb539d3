using System.Windows.Controls.Primitives;

namespace Valletra.WPF.Windows.Controls
{
    /// <summary>
    /// A pin that a click presses (IsChecked) and that stays pressed: a click on a pressed pin
    /// leaves it so, and only the owner releases it.
    /// </summary>
    public class PushPin : ToggleButton
    {
        protected override void OnToggle()
        {
            if (IsChecked != true)
            {
                base.OnToggle();
            }
        }

        /// <summary>
        /// Whether the pin may animate; set from the application's animation setting.
        /// </summary>
        public bool EnableAnimations { get; set; }
    }
}
