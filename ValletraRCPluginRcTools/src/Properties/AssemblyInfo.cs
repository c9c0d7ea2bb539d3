using Valletra.PluginFramework;
using Valletra.RCPlugin.RcTools;

// Plugin.Load looks for this attribute to find the plugin class of the assembly.
[assembly: PluginClassType(typeof(MyPlugin))]
