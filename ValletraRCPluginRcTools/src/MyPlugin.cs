using System;
using System.Windows;
using Valletra.PluginFramework;

namespace Valletra.RCPlugin.RcTools
{
    /// <summary>
    /// Interaction logic for MyPlugin.xaml
    /// </summary>
    public partial class MyPlugin : Plugin
    {
        static ResourceDictionary _Resources = null;

        public MyPlugin()
            :base()
        {
            // Loads the markup from MyPlugin.xaml; must run before the plugin is used.
            InitializeComponent();
        }

        /// <summary>
        /// Merges the plugin's strings and drive list into the application resources once, where the
        /// screens, DiscTaskHelper.LoadString and TrackInfo look them up. Each screen calls this before its
        /// InitializeComponent, since a screen may be created without MyPlugin when PluginMgr
        /// reads its task list from the cache.
        /// </summary>
        internal static void LoadResources()
        {
            if (_Resources == null)
            {
                _Resources = (ResourceDictionary)Application.LoadComponent(new Uri("/ValletraRCPluginRcTools;component/src/PluginResources.xaml", UriKind.Relative));
                Application.Current.Resources.MergedDictionaries.Add(_Resources);
            }
        }
    }

}
