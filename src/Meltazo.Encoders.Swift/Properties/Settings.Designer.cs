namespace Meltazo.Encoders.Swift {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0" +
        ".0")]
    internal sealed partial class Swift : global::System.Configuration.ApplicationSettingsBase {
        
        private static Swift defaultInstance = ((Swift)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Swift())));
        
        public static Swift Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.9")]
        public double SafetyMargin {
            get {
                return ((double)(this["SafetyMargin"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.6")]
        public double AcidLowPassFilter3 {
            get {
                return ((double)(this["AcidLowPassFilter3"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.1")]
        public double AcidLowPassFilter2 {
            get {
                return ((double)(this["AcidLowPassFilter2"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2.2")]
        public double AcidLowPassFilter1 {
            get {
                return ((double)(this["AcidLowPassFilter1"]));
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public double ScalePitch {
            get {
                return ((double)(this["ScalePitch"]));
            }
        }
    }
}
