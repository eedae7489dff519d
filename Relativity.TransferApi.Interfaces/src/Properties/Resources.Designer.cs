namespace Relativity.TransferApi.Interfaces.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    ///   The texts are in Resources.resx beside this file.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Relativity.TransferApi.Interfaces.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string DirectorySymlinkDeadLoopDetected {
            get {
                return ResourceManager.GetString("DirectorySymlinkDeadLoopDetected", resourceCulture);
            }
        }
        
        internal static string InvalidPathCharactersException {
            get {
                return ResourceManager.GetString("InvalidPathCharactersException", resourceCulture);
            }
        }
        
        internal static string PathConflictException {
            get {
                return ResourceManager.GetString("PathConflictException", resourceCulture);
            }
        }
        
        internal static string PathDoesNotExistException {
            get {
                return ResourceManager.GetString("PathDoesNotExistException", resourceCulture);
            }
        }
        
        internal static string TransferCancelled {
            get {
                return ResourceManager.GetString("TransferCancelled", resourceCulture);
            }
        }
        
        internal static string TransferCompleted {
            get {
                return ResourceManager.GetString("TransferCompleted", resourceCulture);
            }
        }
        
        internal static string TransferCompletedWithWarnings {
            get {
                return ResourceManager.GetString("TransferCompletedWithWarnings", resourceCulture);
            }
        }
        
        internal static string TransferFailed {
            get {
                return ResourceManager.GetString("TransferFailed", resourceCulture);
            }
        }
        
        internal static string TransferInProgress {
            get {
                return ResourceManager.GetString("TransferInProgress", resourceCulture);
            }
        }
    }
}
