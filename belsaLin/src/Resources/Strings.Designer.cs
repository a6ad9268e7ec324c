namespace belsaLin.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Strings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("belsaLin.Resources.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Not installed.
        /// </summary>
        internal static string btnStartTextNotInstall {
            get {
                return ResourceManager.GetString("btnStartTextNotInstall", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Select the target folder.
        /// </summary>
        internal static string lbTargetFolder {
            get {
                return ResourceManager.GetString("lbTargetFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The repository could not be reached.
        /// </summary>
        internal static string lblConnectionError {
            get {
                return ResourceManager.GetString("lblConnectionError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Downloading....
        /// </summary>
        internal static string lblDownload {
            get {
                return ResourceManager.GetString("lblDownload", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Download in progress....
        /// </summary>
        internal static string lblDownloadInProgress {
            get {
                return ResourceManager.GetString("lblDownloadInProgress", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to New calsariaSOFT version available.
        /// </summary>
        internal static string lblInfoNewCalsariaSOFTVersion {
            get {
                return ResourceManager.GetString("lblInfoNewCalsariaSOFTVersion", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to License expired.
        /// </summary>
        internal static string lblLicenseExpired {
            get {
                return ResourceManager.GetString("lblLicenseExpired", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No valid license.
        /// </summary>
        internal static string lblLicenseNotValid {
            get {
                return ResourceManager.GetString("lblLicenseNotValid", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unlimited.
        /// </summary>
        internal static string lblLicenseStateDurationUnlimited {
            get {
                return ResourceManager.GetString("lblLicenseStateDurationUnlimited", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to License valid.
        /// </summary>
        internal static string lblLicenseStateValid {
            get {
                return ResourceManager.GetString("lblLicenseStateValid", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to New version available:.
        /// </summary>
        internal static string lblNewVersionAvailable {
            get {
                return ResourceManager.GetString("lblNewVersionAvailable", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Available to install:.
        /// </summary>
        internal static string lblNewVersionAvailableToInstall {
            get {
                return ResourceManager.GetString("lblNewVersionAvailableToInstall", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reading information....
        /// </summary>
        internal static string lblReadingInformations {
            get {
                return ResourceManager.GetString("lblReadingInformations", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Versions (alpha/beta/rc/release).
        /// </summary>
        internal static string versionsTitlePrivate {
            get {
                return ResourceManager.GetString("versionsTitlePrivate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Versions.
        /// </summary>
        internal static string versionsTitlePublic {
            get {
                return ResourceManager.GetString("versionsTitlePublic", resourceCulture);
            }
        }
    }
}
