/*
 * View model for a dialog that exports a hydraulic device model to a .log file. FilePath holds the
 * central state: its setter strips some characters, validates the path, saves it and its directory
 * through ApplicationSettings, and recomputes FileExists, FileSelected and OverrideExistingFile.
 * Those flags decide whether ExecuteExportCommand can run. Executing sets IsExecuting and passes
 * the path to an ExportCommand, whose completion callback clears IsExecuting and rereads the file
 * flags. Cancel and Close both cancel that export.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Export;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Export
{
    public class ExportViewModel : ViewModelBase
    {
        #region Public Properties

        /// <summary>
        /// Created once in the static constructor. It can run only for a non-null shell whose
        /// DeviceModel is an initialized HydraulicDeviceModel.
        /// </summary>
        public static DelegateCommand<DeviceShell> ShowExportOverlayWindowCommand { get; private set; }

        public DelegateCommand SelectFileCommand { get; private set; }

        public DelegateCommand<string> TextBoxCommitCommand { get; private set; }

        public DelegateCommand ExecuteExportCommand { get; private set; }

        public DelegateCommand CancelExportCommand { get; private set; }

        public DelegateCommand<Window> CloseCommand { get; private set; }

        public bool IsExecuting
        {
            get { return _isExecuting; }
            private set
            {
                if (value != _isExecuting)
                {
                    _isExecuting = value;
                    OnPropertyChanged<ExportViewModel>(x => x.IsExecuting);
                }
            }
        }

        public bool FileExists
        {
            get { return _fileExists; }
            private set
            {
                if (value != _fileExists)
                {
                    _fileExists = value;
                    OnPropertyChanged<ExportViewModel>(x => x.FileExists);
                }
            }
        }

        public bool FileSelected
        {
            get { return _fileSelected; }
            private set
            {
                if (value != _fileSelected)
                {
                    _fileSelected = value;
                    OnPropertyChanged<ExportViewModel>(x => x.FileSelected);
                }
            }
        }

        public bool OverrideExistingFile
        {
            get { return _overrideExistingFile; }
            set
            {
                if (value != _overrideExistingFile)
                {
                    _overrideExistingFile = value;
                    OnPropertyChanged<ExportViewModel>(x => x.OverrideExistingFile);

                    // Switching override on also resets the export command. Switching it off only
                    // raises the change notification.
                    if (value == true)
                    {
                        ExportCommand?.Reset();
                    }
                }
            }
        }

        public string FilePath
        {
            get
            {
                if (_filePath == null)
                {
                    // The first read loads the stored path, which defaults to DirectoryName plus a
                    // trailing backslash, and passes it through EnsureDirectoryOfFilePathExists
                    // with My Documents as the fallback.
                    _filePath = ApplicationSettings.Get<ExportViewModel, string>(DirectoryName + @"\").EnsureDirectoryOfFilePathExists(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));

                    FileExists = File.Exists(_filePath);
                    // For the default "...\Documents\" value, GetFileName returns "", so
                    // FileSelected stays false until a file name is given.
                    FileSelected = string.IsNullOrEmpty(Path.GetFileName(_filePath)) == false;

                    // Override starts on only when no file exists, so an existing file has to be
                    // confirmed first.
                    OverrideExistingFile = FileExists == false;
                }

                return _filePath;
            }
            set
            {
                // Null or whitespace-only input becomes null. Any other input is kept untrimmed,
                // so " a.log" stays " a.log".
                string filePath = (value != null) == true ? (value.Trim() == "" ? null : value) : null;

                if (filePath != _filePath)
                {
                    // The flags are reset first, so an invalid path ends with FileSelected false
                    // and override on.
                    FileExists = false;
                    FileSelected = false;
                    OverrideExistingFile = true;

                    // Removes / * ? " < > | but keeps backslash and colon, so drive and UNC
                    // prefixes survive. For example, "C:\logs\a?.log" becomes "C:\logs\a.log".
                    _filePath = (filePath != null) == true ? Regex.Replace(filePath, @"[/*?""<>|]", string.Empty) : null;

                    if (_filePath != null)
                    {
                        // Only a valid absolute path updates the stored directory and path. A bare
                        // name such as "a.log" stays in _filePath only, and FullFilePath later
                        // joins it to DirectoryName.
                        if (isFilePathValid(_filePath) == true)
                        {
                            DirectoryName = Path.GetDirectoryName(_filePath);
                            FileSelected = string.IsNullOrEmpty(Path.GetFileName(_filePath)) == false;

                            ApplicationSettings.Set<ExportViewModel, string>(_filePath);
                        }

                        // Existence is checked even for invalid paths; File.Exists resolves a
                        // relative name against the current working directory.
                        FileExists = File.Exists(_filePath);
                        OverrideExistingFile = FileExists == false;
                    }

                    OnPropertyChanged<ExportViewModel>(x => x.FilePath);
                }
            }
        }

        #endregion Public Properties

        #region Private Properties

        private string FullFilePath
        {
            get
            {
                string path = FilePath;

                // A value with no directory part is combined with DirectoryName. For example,
                // "a.log" with DirectoryName "D:\logs" gives "D:\logs\a.log".
                if (string.IsNullOrEmpty(path) == false && string.IsNullOrEmpty(Path.GetDirectoryName(path)) == true)
                {
                    path = Path.Combine(DirectoryName, path);
                }

                return path;
            }
        }

        #endregion Private Properties


        public ExportCommand ExportCommand { get; }

        static ExportViewModel()
        {
            ShowExportOverlayWindowCommand = new DelegateCommand<DeviceShell>(x => x != null && x.DeviceModel != null && x.DeviceModel.State == DeviceModelState.Initialized && x.DeviceModel is HydraulicDeviceModel, x => ShowDialogWindow(new ExportOverlayWindow(x.DeviceModel as IHydraulicDeviceModel), App.CurrentApp.MainWindow));
        }

        public ExportViewModel(IHydraulicDeviceModel deviceModel)
        {
            ExportCommand = new Devices.Features.Export.ExportCommand(deviceModel);

            // Disabled while exporting. The dialog is filtered to .log and opens in the stored
            // directory with the current file name.
            SelectFileCommand = new DelegateCommand(() => !IsExecuting, () =>
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.DefaultExt = "log";
                dialog.Filter = "(*.log)|*.log";
                dialog.InitialDirectory = DirectoryName;
                dialog.FileName = getCurrentFileName();

                if (dialog.ShowDialog() == true)
                {
                    FilePath = dialog.FileName;
                    // A file chosen in the SaveFileDialog counts as overwrite consent, because
                    // that dialog asks to confirm overwriting by default.
                    OverrideExistingFile = true;
                }
            });

            TextBoxCommitCommand = new DelegateCommand<string>(x =>
            {
                // Committing from the text box stores the typed path and then tries to start the
                // export at once.
                FilePath = x;

                ExecuteExportCommand.Execute(null);
            });

            // Export can run only when no export is running, the full path is non-empty and has a
            // file name, FileSelected is true, and either the file is new or override is on.
            ExecuteExportCommand = new DelegateCommand(() => IsExecuting == false && string.IsNullOrEmpty(FullFilePath) == false && FileSelected == true && string.IsNullOrEmpty(Path.GetFileName(FullFilePath)) == false && (FileExists == false || OverrideExistingFile == true), () =>
            {
                // Ensure the filepath is up to date (e.g. in case the user has entered it manually in the TextBox and hadn't press Enter key)
                FilePath = FullFilePath;

                // The checks repeat part of CanExecute, which Execute checks first.
                if (IsExecuting == false && string.IsNullOrEmpty(FilePath) == false && (FileExists == false || OverrideExistingFile == true))
                {
                    // Setting this before starting turns off the select and export commands for
                    // the duration of the export.
                    IsExecuting = true;

                    // The callback rereads the file from disk, so a file that was just written
                    // needs override again. InvalidateRequerySuggested makes WPF re-evaluate
                    // CanExecute, since the callback may not follow any user input.
                    ExportCommand.Execute(FilePath, () =>
                    {
                        IsExecuting = false;

                        FileExists = File.Exists(FilePath);
                        FileSelected = string.IsNullOrEmpty(Path.GetFileName(FilePath)) == false;
                        OverrideExistingFile = FileExists == false;
                        CommandManager.InvalidateRequerySuggested();
                    });
                }
            });

            CancelExportCommand = new DelegateCommand(() => IsExecuting == true, () =>
            {
                // IsExecuting is cleared right away instead of waiting for a completion callback.
                ExportCommand.Cancel();

                IsExecuting = false;
                FileExists = false;
            });

            CloseCommand = new DelegateCommand<Window>(x =>
            {
                // Any running export is cancelled before the given window is closed.
                ExportCommand.Cancel();

                IsExecuting = false;

                x.Close();
            });
        }

        private string DirectoryName
        {
            // Reads the stored directory, with My Documents as the default, and passes it through
            // EnsureDirectoryExists with My Documents as the fallback.
            get { return ApplicationSettings.Get<ExportViewModel, string>(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)).EnsureDirectoryExists(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)); }
            set { ApplicationSettings.Set<ExportViewModel, string>(value); }
        }

        private string getCurrentFileName()
        {
            // Returns the file name only for a valid full path. Otherwise it returns "", and any
            // exception also gives "".
            try
            {
                if (isFilePathValid(FullFilePath) == true)
                {
                    return Path.GetFileName(FullFilePath ?? "");
                }
            }
            catch { }

            return "";
        }

        private static bool isFilePathValid(string filePath)
        {
            try
            {
                string fileName = Path.GetFileName(filePath);
                string directoryName = Path.GetDirectoryName(filePath);

                DirectoryInfo directoryInfo = new DirectoryInfo(filePath);
                DirectoryInfo directoryInfoRoot = directoryInfo.Root;

                // A path is valid when it has a file name and a directory part, starts with "X:\"
                // or "\\", and its root exists. For example, "C:\logs\a.log" is valid when C:\
                // exists, while "a.log" and "C:a.log" are not. Any exception gives false.
                return string.IsNullOrEmpty(fileName) == false && string.IsNullOrEmpty(directoryName) == false && (Regex.IsMatch(filePath, @"^[a-zA-Z]\:\\.*") == true || filePath.StartsWith(@"\\") == true) && Directory.Exists(Path.GetPathRoot(filePath)) == true;
            }
            catch { }

            return false;
        }

        private bool _isExecuting = false;
        private bool _fileExists = false;
        private bool _fileSelected = false;
        private bool _overrideExistingFile = false;
        private string _filePath;
    }
}
