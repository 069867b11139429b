namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Export.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((Resources.resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Export.Properties.Resources" +
                            "", typeof(Resources).Assembly);
                    Resources.resourceMan = temp;
                }
                return Resources.resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return Resources.resourceCulture;
            }
            set {
                Resources.resourceCulture = value;
            }
        }
        
        public static string ExportCommand_BeginListOfOccurredErrors {
            get {
                return ResourceManager.GetString("ExportCommand_BeginListOfOccurredErrors", resourceCulture);
            }
        }
        
        public static string ExportCommand_CancelMessage {
            get {
                return ResourceManager.GetString("ExportCommand_CancelMessage", resourceCulture);
            }
        }
        
        public static string ExportCommand_EndListOfOccurredErrors {
            get {
                return ResourceManager.GetString("ExportCommand_EndListOfOccurredErrors", resourceCulture);
            }
        }
        
        public static string ExportCommand_FileAccessErrorMessage {
            get {
                return ResourceManager.GetString("ExportCommand_FileAccessErrorMessage", resourceCulture);
            }
        }
        
        public static string ExportCommand_FinishedWithError {
            get {
                return ResourceManager.GetString("ExportCommand_FinishedWithError", resourceCulture);
            }
        }
        
        public static string ExportCommand_FinishedWithNoError {
            get {
                return ResourceManager.GetString("ExportCommand_FinishedWithNoError", resourceCulture);
            }
        }
        
        public static string ExportCommand_GenericErrorMessage {
            get {
                return ResourceManager.GetString("ExportCommand_GenericErrorMessage", resourceCulture);
            }
        }
        
        public static string ExportCommand_Loading {
            get {
                return ResourceManager.GetString("ExportCommand_Loading", resourceCulture);
            }
        }
        
        public static string ExportCommand_LoadingDone {
            get {
                return ResourceManager.GetString("ExportCommand_LoadingDone", resourceCulture);
            }
        }
        
        public static string LogFileExport_DirectoryDoesNotExistMessage {
            get {
                return ResourceManager.GetString("LogFileExport_DirectoryDoesNotExistMessage", resourceCulture);
            }
        }
        
        public static string LogFileExport_ExportCompletedMessage {
            get {
                return ResourceManager.GetString("LogFileExport_ExportCompletedMessage", resourceCulture);
            }
        }
        
        public static string LogFileExport_ExportStartedCompletedMessage {
            get {
                return ResourceManager.GetString("LogFileExport_ExportStartedCompletedMessage", resourceCulture);
            }
        }
        
        public static string LogFileExport_ExportStartedMessage {
            get {
                return ResourceManager.GetString("LogFileExport_ExportStartedMessage", resourceCulture);
            }
        }
        
        public static string LogFileExport_GenericErrorMessage {
            get {
                return ResourceManager.GetString("LogFileExport_GenericErrorMessage", resourceCulture);
            }
        }
        
        public static string LogFileExport_InvalidPathMessage {
            get {
                return ResourceManager.GetString("LogFileExport_InvalidPathMessage", resourceCulture);
            }
        }
        
        public static string LogFileExport_NumberOfExportableDeviceParameterMessage {
            get {
                return ResourceManager.GetString("LogFileExport_NumberOfExportableDeviceParameterMessage", resourceCulture);
            }
        }
        
        public static string LogFileExport_ReadErrorMessage {
            get {
                return ResourceManager.GetString("LogFileExport_ReadErrorMessage", resourceCulture);
            }
        }
    }
}
