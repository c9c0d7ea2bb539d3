using Valletra.PluginFramework;

[assembly: PluginClassType(typeof(RcAudio.MyPlugin))]

namespace RcAudio
{
	/// <summary>
	/// Interaction logic for MyPlugin.xaml
	/// </summary>
	public partial class MyPlugin : Plugin
	{
		public MyPlugin()
		{
			// Loads the markup from MyPlugin.xaml, which declares the plugin's task.
			InitializeComponent();
		}
	}
}
