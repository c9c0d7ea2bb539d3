/*
 * Plugin entry class whose constructor builds its XAML-defined content and whose Settings property
 * exposes the plugin's default application settings object through ISettingsProvider.
 */
using System.Windows;
using System.Windows.Controls;
using Valletra.PluginFramework;
using RCEngineLib;
using System.Configuration;
using Valletra.RCPlugin.Copy.Properties;

namespace Valletra.RCPlugin.Copy
{
    /// <summary>
    /// Interaction logic for MyPlugin.xaml
    /// </summary>
    public partial class MyPlugin : Plugin , ISettingsProvider
    {
        public MyPlugin()
        {
            InitializeComponent();
        }

        public ApplicationSettingsBase Settings
        {
            get { return Valletra.RCPlugin.Copy.Properties.Settings.Default; }
        }
    }
}
