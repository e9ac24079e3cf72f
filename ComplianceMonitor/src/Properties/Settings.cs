namespace ComplianceMonitor.Properties {
    
    // Mono reads no <userSettings> from the exe.config: a deployment can give the (encrypted) SharedKey
    // in the environment variable COMPLIANCEMONITOR_SHAREDKEY instead.
    internal sealed partial class Settings {
        
        public Settings() {
            this.SettingsLoaded += this.SettingsLoadedEventHandler;
        }
        
        private void SettingsLoadedEventHandler(object sender, global::System.Configuration.SettingsLoadedEventArgs e) {
            string sharedKey = global::System.Environment.GetEnvironmentVariable("COMPLIANCEMONITOR_SHAREDKEY");
            if (!string.IsNullOrEmpty(sharedKey)) {
                this["SharedKey"] = sharedKey;
            }
        }
    }
}
