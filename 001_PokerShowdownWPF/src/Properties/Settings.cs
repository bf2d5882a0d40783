/*
 * Exposes one read-only connection string through a shared default settings instance. The value
 * comes from application configuration, and the attribute's DataDirectory-based path is the
 * fallback when no value is configured.
 */
namespace PokerShowdown_WPF.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.3.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the single instance so that property access through Default is
        /// synchronized across threads.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=|DataDirectory|\\PS_data.sdf")]
        public string Database1ConnectionString {
            get {
                // The indexer returns an object that must be cast. There is no setter, because
                // application-scoped settings are read-only at runtime.
                return ((string)(this["Database1ConnectionString"]));
            }
        }
    }
}
