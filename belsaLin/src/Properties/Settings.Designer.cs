namespace belsaLin.Properties {
    /// <summary>
    ///   The user settings of the portal: the last selected tab and the settings of calsariaEXPLORER.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int lastSelectedTab {
            get {
                return ((int)(this["lastSelectedTab"]));
            }
            set {
                this["lastSelectedTab"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int selectedProtocols {
            get {
                return ((int)(this["selectedProtocols"]));
            }
            set {
                this["selectedProtocols"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int StdAddressStart {
            get {
                return ((int)(this["StdAddressStart"]));
            }
            set {
                this["StdAddressStart"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int StdAddressEnd {
            get {
                return ((int)(this["StdAddressEnd"]));
            }
            set {
                this["StdAddressEnd"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ExtAddressStart {
            get {
                return ((int)(this["ExtAddressStart"]));
            }
            set {
                this["ExtAddressStart"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ExtAddressEnd {
            get {
                return ((int)(this["ExtAddressEnd"]));
            }
            set {
                this["ExtAddressEnd"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TunneledWyDcpEnabled {
            get {
                return ((bool)(this["TunneledWyDcpEnabled"]));
            }
            set {
                this["TunneledWyDcpEnabled"] = value;
            }
        }
    }
}
