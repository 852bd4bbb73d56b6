/*
 * Completes the partial settings class with a public constructor and two setting event handlers,
 * all with empty bodies.
 */
namespace Meltazo.Encoders.ProtocolManager {
    
    
    internal sealed partial class ProtocolSettings {
        public ProtocolSettings() {
        }
		
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
    }
}
