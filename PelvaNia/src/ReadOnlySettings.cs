/*
 * Exposes the application's default settings, read by name, through the plugin framework's
 * read-only interface.
 */
using Valletra.PluginFramework;

namespace PelvaNia
{
    class ReadOnlySettings : IReadOnlySettings
    {
        public object this[string property]
        {
            get { return PelvaNia.Properties.Settings.Default[property]; }
        }
    }
}
