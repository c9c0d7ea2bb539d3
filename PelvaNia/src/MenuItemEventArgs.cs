/*
 * Bundles a 3D visual, an untyped data object and a boolean flag with routed-event data, so one
 * argument object hands all three to a routed event's handlers.
 */
using System.Windows;
using System.Windows.Media.Media3D;

namespace PelvaNia
{
    public class MenuItemEventArgs : RoutedEventArgs
    {
        public ModelVisual3D Visual
        {
            get { return _visual; }
            set { _visual = value; }
        }

        /// <summary>
        /// Untyped, so handlers must cast it to whatever type the raiser stored; it stays null
        /// unless set.
        /// </summary>
        public object MenuItemData
        {
            get { return _menuItemData; }
            set { _menuItemData = value; }
        }

        public bool Reverse
        {
            get { return _reverse; }
            set { _reverse = value; }
        }

        private ModelVisual3D _visual;
        private object _menuItemData;
        private bool _reverse;
    }
}
