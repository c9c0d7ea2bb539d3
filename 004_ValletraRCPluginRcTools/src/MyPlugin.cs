using System.Windows;
using Sonic.PluginFramework;

namespace Valletra.RCPlugin.RcTools
{
    /// <summary>
    /// Interaction logic for MyPlugin.xaml
    /// </summary>
    public partial class MyPlugin : Plugin
    {
        public MyPlugin()
            :base()
        {
            // Loads the markup from MyPlugin.xaml; must run before the plugin is used.
            InitializeComponent();
        }
    }

}
