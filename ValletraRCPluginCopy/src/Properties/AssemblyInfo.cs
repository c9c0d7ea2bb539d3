using Valletra.PluginFramework;
using Valletra.RCPlugin.Copy;

// Plugin.Load looks for this attribute to find the plugin class of the assembly.
[assembly: PluginClassType(typeof(MyPlugin))]
