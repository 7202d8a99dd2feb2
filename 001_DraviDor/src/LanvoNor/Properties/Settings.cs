namespace LanvoNor.Properties {
    
    
    /// <summary>
    /// The update service address. It is application-scoped: the default below can be replaced in
    /// the program's config file (section applicationSettings/LanvoNor.Properties.Settings) or, at
    /// run time, through the indexer before a VersionQuery is made.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://lorsarix.example/webservices/VersionQuery.asmx")]
        public string LanvoNor_net_lorsarix_webservices_VersionQuery {
            get {
                return ((string)(this["LanvoNor_net_lorsarix_webservices_VersionQuery"]));
            }
        }
    }
}
