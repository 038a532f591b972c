namespace Leap.Timesheet.ObjectModel {
    
    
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
        [global::System.Configuration.DefaultSettingValueAttribute("2009-11-20")]
        public string LACVersionDate {
            get {
                return ((string)(this["LACVersionDate"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<LEAP_Accounting_to_Documents>\r\n  <Open_Matter>\r\n    <Code_Unique>[Unique]</Code_" +
            "Unique>\r\n  </Open_Matter>\r\n</LEAP_Accounting_to_Documents>")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string LEAPDocMatterXmlTemplate {
            get {
                return ((string)(this["LEAPDocMatterXmlTemplate"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<LEAP_Docs_Data_v1>\r\n  <TS_Perform_Action_on_Matter>\r\n    <LAC_Code_Unique>[Unique" +
            "]</LAC_Code_Unique>\r\n    <Action_Type>[Action]</Action_Type>\r\n  </TS_Perform_" +
            "Action_on_Matter>\r\n</LEAP_Docs_Data_v1>\r\n")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string LEAPAccMatterXmlTemplate {
            get {
                return ((string)(this["LEAPAccMatterXmlTemplate"]));
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("<LEAP_Docs_Data_v1>\r\n<Time_Fees_Analysis>\r\n<LAC_Staff_Code_Unique>[Staff]</LAC_S" +
            "taff_Code_Unique>\r\n</Time_Fees_Analysis>\r\n</LEAP_Docs_Data_v1>\r\n")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string LEAPAccountingTimeFeeAnalysisTemplate {
            get {
                return ((string)(this["LEAPAccountingTimeFeeAnalysisTemplate"]));
            }
        }
    }
}
