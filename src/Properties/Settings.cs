/*
 * Adds an empty public constructor and two empty settings-changing and settings-saving handlers to
 * Settings, with missing-XML-comment warning 1591 suppressed around them.
 */
#pragma warning disable 1591

namespace Launcher1.Properties {
    
    
    internal sealed partial class Settings {
        
        public Settings() {
        }
        
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
    }
}

#pragma warning restore 1591
