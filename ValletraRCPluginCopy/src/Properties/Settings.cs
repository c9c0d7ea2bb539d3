/*
 * Extends the Settings class with a public constructor and two empty settings-event handlers.
 */
namespace Valletra.RCPlugin.Copy.Properties {
    
    internal sealed partial class Settings {
        
        public Settings() {
        }
        
        /// <summary>
        /// The body is empty, so this handler neither alters nor cancels a change.
        /// </summary>
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
    }
}
