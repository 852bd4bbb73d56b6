namespace ProtocolManager {
    partial class ProtocolSettings {
        public ProtocolSettings() {
        }
    }
}
