using Valletra.PluginFramework;

namespace PelvaNia
{
    /// <summary>
    /// The application's own tasks, added to the plugin manager by App at start-up like a plugin
    /// found in the Plugins folder.
    /// </summary>
    public partial class AppPlugin : Plugin
    {
        public AppPlugin()
        {
            InitializeComponent();
        }
    }
}
