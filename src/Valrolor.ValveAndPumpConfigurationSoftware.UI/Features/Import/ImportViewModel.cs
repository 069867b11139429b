/*
 * Backs the import dialog: the user picks a log or text file, chooses parameter groups and
 * override flags, then runs or cancels an import on a hydraulic device model through one
 * ImportCommand. Every option setter writes straight into ImportCommand and then calls Analyze
 * with the current path. Analyze's callback requeries commands, so ExecuteImportCommand's
 * CanExecute, which reads IsFileValid, follows each change. The chosen path and its directory are
 * kept in ApplicationSettings between sessions. IsExecuting blocks file selection and a second
 * start, and ImportOverlayWindow refuses to close while it is true.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Import;
using Valrolor.Windows;
using Microsoft.Win32;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Import
{
    public class ImportViewModel : ViewModelBase
    {
        /// <summary>
        /// True from the start of an import until the completion callback, CancelImportCommand or
        /// CloseCommand clears it.
        /// </summary>
        private bool _isExecuting = false;
        /// <summary>
        /// Null means not loaded yet; the FilePath getter then fills it from the stored settings.
        /// </summary>
        private string _filePath = null;

        /// <summary>
        /// Static, so every dialog instance shares it. It is enabled only for a non-null shell
        /// whose model is initialized and is a HydraulicDeviceModel, so the cast to
        /// IHydraulicDeviceModel for the window cannot yield null.
        /// </summary>
        public static DelegateCommand<DeviceShell> ShowImportOverlayWindowCommand { get; private set; }
        public DelegateCommand SelectFileCommand { get; private set; }
        public DelegateCommand<string> TextBoxCommitCommand { get; private set; }
        public DelegateCommand ExecuteImportCommand { get; private set; }
        public DelegateCommand CancelImportCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }

        static ImportViewModel()
        {
            ShowImportOverlayWindowCommand = new DelegateCommand<DeviceShell>(
                x => (x != null) && (x.DeviceModel != null) && (x.DeviceModel.State == DeviceModelState.Initialized) && (x.DeviceModel is HydraulicDeviceModel),
                x => ViewModelBase.ShowDialogWindow(new ImportOverlayWindow(x.DeviceModel as IHydraulicDeviceModel), App.CurrentApp.MainWindow));
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="ImportViewModel"/> Klasse.
        /// </summary>
        public ImportViewModel(IHydraulicDeviceModel deviceModel)
        {

            // Created before the commands and before any property is read, because all of them use
            // ImportCommand.
            this.ImportCommand = new ImportCommand(deviceModel, false, false);
            this.SelectFileCommand = new DelegateCommand(() => !this.IsExecuting, () =>
            {
                var dirPath = Directory.Exists(this.DirectoryName) ? this.DirectoryName : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                // The previous file name is offered only if it still exists in the chosen folder;
                // a stored path to a deleted file opens with an empty name.
                var fileName = Path.GetFileName(this.FilePath ?? "");
                if (File.Exists(Path.Combine(dirPath, fileName)) == false)
                {
                    fileName = "";
                }
                OpenFileDialog openFileDialog = new OpenFileDialog()
                {
                    DefaultExt="log",
                    Filter = "Log Files (*.log;*.txt)|*.log;*.txt|All files (*.*)|*.*",
                    Multiselect = false,
                    InitialDirectory = dirPath,
                    FileName = fileName,
                };

                // ShowDialog returns a nullable bool; null or false, as on cancel, leaves FilePath
                // unchanged.
                if (openFileDialog.ShowDialog().GetValueOrDefault())
                {
                    this.FilePath = openFileDialog.FileName;
                }
            });

            // Typed text goes through the FilePath setter, so it gets the same cleanup,
            // persistence and analysis as a picked file.
            this.TextBoxCommitCommand = new DelegateCommand<string>((filePath) => this.FilePath = filePath);


            this.ExecuteImportCommand = new DelegateCommand(() => !this.IsExecuting && this.ImportCommand.IsFileValid, () =>
            {
                // The guard repeats CanExecute, which Execute checks first.
                if (this.IsExecuting || (this.ImportCommand.IsFileValid == false))
                {
                    return;
                }
                this.IsExecuting = true;
                // IsExecuting is set before starting so a second click cannot start another run;
                // the callback clears it and requeries so the buttons re-enable.
                this.ImportCommand.Execute(() =>
                {
                    this.IsExecuting = false;
                    CommandManager.InvalidateRequerySuggested();
                });
            }); 
            // IsExecuting is cleared here directly instead of waiting for the completion callback.
            this.CancelImportCommand = new DelegateCommand(() => this.IsExecuting, () =>
            {
                ImportCommand.Cancel();
                this.IsExecuting = false;
        });

            // Cancelling and clearing IsExecuting before Close matters: the window's Closing
            // handler cancels the close while IsExecuting is true.
            this.CloseCommand = new DelegateCommand<Window>((x) =>
            {
                ImportCommand.Cancel();
                this.IsExecuting = false;
                x.Close();
            });
        }


        /// <summary>
        /// The three group getters OR in this flag, so changing it raises their change events too.
        /// Example: All set to true makes all three read true whatever their own flags hold.
        /// </summary>
        public bool ImportAllParameter
        {
            get { return ImportCommand.ImportAllParameter; }
            set
            {
                if (value != ImportCommand.ImportAllParameter)
                {
                    ImportCommand.ImportAllParameter= value;
                    OnPropertyChanged<ImportViewModel>(x => x.ImportAllParameter);
                    OnPropertyChanged<ImportViewModel>(x => x.ImportApplicationParameter);
                    OnPropertyChanged<ImportViewModel>(x => x.ImportCommunicationParameter);
                    OnPropertyChanged<ImportViewModel>(x => x.ImportManufacturerParameter);
                    ImportCommand.Analyze(FilePath, () => CommandManager.InvalidateRequerySuggested(), IgnoreWriteProtection);
                }
            }
        }
        public bool ImportApplicationParameter
        {
            get { return (ImportCommand.ImportApplicationParameter || ImportCommand.ImportAllParameter); }
            set
            {
                if (value != this.ImportApplicationParameter)
                {
                    // Clearing All comes first, or the getter would still read true through it.
                    // Example: All is true and the Application flag is false; unchecking
                    // Application clears All and leaves the flag false, so Application reads
                    // false. The other groups fall back to their own flags. That setter also runs
                    // Analyze, so Analyze runs twice here.
                    if (value == false)
                    {
                        ImportAllParameter = false;
                    }
                    ImportCommand.ImportApplicationParameter = value;
                    OnPropertyChanged<ImportViewModel>(x => x.ImportApplicationParameter);
                    ImportCommand.Analyze(FilePath, () => CommandManager.InvalidateRequerySuggested(), IgnoreWriteProtection);
                }
            }
        }
        public bool ImportCommunicationParameter
        {
            get { return (ImportCommand.ImportCommunicationParameter || ImportCommand.ImportAllParameter); }
            set
            {
                if (value != this.ImportCommunicationParameter)
                {
                    if (value == false)
                    {
                        ImportAllParameter = false;
                    }
                    ImportCommand.ImportCommunicationParameter = value;
                    OnPropertyChanged<ImportViewModel>(x => x.ImportCommunicationParameter);
                    ImportCommand.Analyze(FilePath, () => CommandManager.InvalidateRequerySuggested(), IgnoreWriteProtection);
                }
            }
        }
        public bool ImportManufacturerParameter
        {
            get { return (ImportCommand.ImportManufacturerParameter || ImportCommand.ImportAllParameter); }
            set
            {
                if (value != this.ImportManufacturerParameter)
                {
                    if (value == false)
                    {
                        ImportAllParameter = false;
                    }
                    ImportCommand.ImportManufacturerParameter = value;
                    OnPropertyChanged<ImportViewModel>(x => x.ImportManufacturerParameter);
                    ImportCommand.Analyze(FilePath, () => CommandManager.InvalidateRequerySuggested(), IgnoreWriteProtection);
                }
            }
        }

        /// <summary>
        /// Private setter, so only this class's commands start or end a run.
        /// </summary>
        public bool IsExecuting
        {
            get { return _isExecuting; }
            private set
            {
                if (value != _isExecuting)
                {
                    _isExecuting = value;
                    OnPropertyChanged<ImportViewModel>(x => x.IsExecuting);
                }
            }
        }
        public string FilePath
        {
            get
            {
                if (_filePath == null)
                {
                    // The stored path defaults to the saved directory plus a trailing backslash,
                    // with My Documents as the fallback for the directory check.
                    _filePath = FileSystemEx.EnsureDirectoryOfFilePathExists(
                            ApplicationSettings.Get<ImportViewModel, string>(this.DirectoryName + "\\", "FilePath"),
                            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
                    // Analysis runs only when the stored file still exists, so a stale setting
                    // leaves the import invalid until a new file is chosen.
                    if( File.Exists(_filePath))
                    {
                        ImportCommand.Analyze(_filePath, () => CommandManager.InvalidateRequerySuggested(), IgnoreWriteProtection);
                    }
                }
                return _filePath;
            }

            set
            {
                // Whitespace-only input counts as null. The comparison uses the raw value, before
                // characters are stripped.
                string ffilePath= ((value != null) && (value.Trim() == "")) ? null : value;
                if (ffilePath != _filePath)
                {
                    // Strips / * ? " < > | but keeps colon and backslash, so drive and UNC paths
                    // survive. Example: "C:\logs\a?.log" becomes "C:\logs\a.log".
                    _filePath = (ffilePath != null) ? Regex.Replace(ffilePath, @"[/*?""<>|]", string.Empty) : null;
                    // Only paths that pass isFilePathValid are saved and update DirectoryName;
                    // other paths are still shown and analyzed.
                    if( (_filePath != null) && isFilePathValid(_filePath))
                    {
                        this.DirectoryName = Path.GetDirectoryName(_filePath);
                        ApplicationSettings.Set<ImportViewModel, string>(_filePath, null, "FilePath");
                    }
                    OnPropertyChanged<ImportViewModel>(x => x.FilePath);
                    // Analysis runs even for a null or invalid path, so IsFileValid is refreshed
                    // and the execute button can turn off.
                    ImportCommand.Analyze(_filePath, () => CommandManager.InvalidateRequerySuggested(), IgnoreWriteProtection);
                }
            }

        }

        public bool IgnoreRefuseWriteFlag
        {
            get { return ImportCommand.IgnoreRefuseWriteFlag; }
            set
            {
                if (value != ImportCommand.IgnoreRefuseWriteFlag)
                {
                    ImportCommand.IgnoreRefuseWriteFlag= value;
                    OnPropertyChanged<ImportViewModel>(x => x.IgnoreRefuseWriteFlag);
                    // Changing this override can change what the file may write, so the file is
                    // analyzed again.
                    ImportCommand.Analyze(FilePath, () => CommandManager.InvalidateRequerySuggested(), IgnoreWriteProtection);
                }
            }
        }
        public bool IgnoreWriteProtection
        {
            get { return ImportCommand.IgnoreWriteProtection; }
            set
            {
                if (value != ImportCommand.IgnoreWriteProtection)
                {

                    ImportCommand.IgnoreWriteProtection= value;
                    OnPropertyChanged<ImportViewModel>(x => x.IgnoreWriteProtection);
                    // The new value is passed to Analyze explicitly, as well as being stored on
                    // the command.
                    ImportCommand.Analyze(FilePath, () => CommandManager.InvalidateRequerySuggested(), IgnoreWriteProtection);
                }
            }
        }

        /// <summary>
        /// The override checkboxes appear only for high enough user levels (the device layer knows
        /// no password-protected JTAG connection).
        /// </summary>
        public bool ShowIgnoreRefuseWriteFlagCheckBox => (MainViewModel.IsMinInUserLevelFwDeveloper);
        public bool ShowIgnoreWriteProtectionCheckBox => (MainViewModel.IsMinInUserLevelTeststand);

        public Devices.Features.Import.ImportCommand ImportCommand { get; }

        /// <summary>
        /// Reads the saved import directory, with My Documents as the default.
        /// </summary>
        private string DirectoryName
        {
            get { return ApplicationSettings.Get<ImportViewModel, string>(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DirectoryName"); }
            set { ApplicationSettings.Set<ImportViewModel,string>(value, null, "DirectoryName"); }
        }

        /// <summary>
        /// Null when there is no app, no main window, or its DataContext is not a MainViewModel.
        /// </summary>
        public MainViewModel MainViewModel => (App.CurrentApp?.MainWindow?.DataContext as MainViewModel);

        private static bool isFilePathValid(string filePath)
        {
            // Needs a non-empty file name and folder, a drive-letter or UNC form, and an existing
            // root; any exception counts as invalid. Example: "C:\data\x.log" passes if C:\
            // exists, "data\x.log" fails the pattern, and "C:\data\" has no file name.
            try 
            {
                var fileName = Path.GetFileName(filePath);
                var folder = Path.GetDirectoryName(filePath);
                var directoryInfo = new DirectoryInfo(filePath);
                var pathRoot = directoryInfo.Root;
                return (string.IsNullOrEmpty(fileName) == false) && (string.IsNullOrEmpty(folder) == false) &&
                        ((Regex.IsMatch(filePath, @"^[a-zA-Z]\:\\.*") || filePath.StartsWith(@"\\"))) && Directory.Exists(Path.GetPathRoot(filePath));
            }
            catch
            {
                return (false);
            }
        }
    }
}
