/*
 * A WPF window with no behavior beyond loading its XAML-defined content.
 */
namespace PelvaNia
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    public partial class UEIPLearnMore : Window
    {
        public UEIPLearnMore()
        {
            // Builds the XAML-defined controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
