/*
 * Backs a WPF dialog that exports the device's data logger records to a .dat file. A path comes
 * from a save dialog or a committed text box and goes through the FilePath setter, which cleans
 * and checks it and updates the FileExists, FileSelected and OverrideExistingFile flags that the
 * export command's guard reads. Valid paths and their directory are stored through
 * ApplicationSettings, so the path can be read back when the dialog is shown again. The export
 * runs on a BackgroundWorker while IsExecuting and _exportRunning gate the commands, and on
 * completion the window either shows an error or closes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DataLogger;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.DataLogger
{
    public class DataLoggerExportViewModel : NotifyPropertyChangedItem
    {
        /// <summary>
        /// Reuses the parent's device model and measurement counter, so the exporter is built once,
        /// with the counter value at construction time.
        /// </summary>
        public DataLoggerExportViewModel(DataLoggerViewModel parentViewModel)
        {
            DeviceModel = parentViewModel.DeviceModel;
            ParentViewModel = parentViewModel;
            DataLoggerDataExport = new DataLoggerDataExport(DeviceModel.DataLogger, ParentViewModel.MeasurementCounter);

            SelectFileCommand = new DelegateCommand(() => !IsExecuting, () =>
                {
                    var saveFileDialog = new SaveFileDialog
                    {
                        DefaultExt = "dat",
                        Filter = "(*.dat)|*.dat",
                        InitialDirectory = DirectoryName,
                        FileName = Path.GetFileName(FilePath ?? "")
                    };

                    if (saveFileDialog.ShowDialog() == true)
                    {
                        // Assigning FilePath sets OverrideExistingFile to false for an existing
                        // file, so the next line must come after it; the save dialog has already
                        // asked about overwriting.
                        FilePath = saveFileDialog.FileName;
                        OverrideExistingFile = true;
                    }
                }
            );
            TextBoxCommitCommand = new DelegateCommand<string>(x =>
                {
                    FilePath = x;
                    // The export starts only if the command's guard passes for the new path;
                    // otherwise only the path changes.
                    ExecuteExportCommand.Execute(null);
                }
            );

            // Enabled only with a non-empty file name and no other export running. For example,
            // "C:\data\" has no file name, so it stays disabled; an existing "C:\data\log.dat"
            // also needs OverrideExistingFile.
            ExecuteExportCommand = new DelegateCommand<Window>(x => !IsExecuting && !_exportRunning && !string.IsNullOrEmpty(FilePath) && FileSelected && !string.IsNullOrEmpty(Path.GetFileName(FilePath)) && (!FileExists || OverrideExistingFile),
                x =>
                {
                    // Part of CanExecute, which Execute checks first, repeated here.
                    if (!IsExecuting && !_exportRunning && !string.IsNullOrEmpty(FilePath) && (!FileExists || OverrideExistingFile))
                    {
                        ErrorMessage = null;
                        IsExecuting = true;
                        // Kept apart from IsExecuting: cancel and close clear IsExecuting, but
                        // this flag stays true until the worker completes, so a second export
                        // cannot start over a running one.
                        _exportRunning = true;

                        // Use background worker to keep the UI for the cancel button
                        using (var backgroundWorker = new BackgroundWorker())
                        {
                            // Runs on a pool thread; the callback's value becomes the worker
                            // result, and any non-null value is treated as an error message.
                            backgroundWorker.DoWork += (s, a) =>
                                DataLoggerDataExport.Export(FilePath, DeviceModel.DataLogger.CurrentRecord, y => a.Result = y);

                            backgroundWorker.RunWorkerCompleted += (s, a) =>
                                {
                                    // Raised through the worker on the UI thread, so bindings can
                                    // be updated here; the counter increases whether or not the
                                    // export failed.
                                    ParentViewModel.MeasurementCounter++;
                                    _exportRunning = false;
                                    IsExecuting = false;

                                    if (a.Result != null)
                                    {
                                        ErrorMessage = a.Result.ToString();
                                        // The flags changed outside any command, so the buttons
                                        // are asked to re-query their CanExecute state.
                                        CommandManager.InvalidateRequerySuggested();
                                    }
                                    else
                                    {
                                        // Closes only on success, and only if a window was passed
                                        // as the command parameter.
                                        x?.Close();
                                    }
                                };

                            backgroundWorker.RunWorkerAsync();
                        }
                    }
                }
            );
            // Clears only IsExecuting and does not stop Export itself; _exportRunning still blocks
            // a new export until the worker completes.
            CancelExportCommand = new DelegateCommand(() => IsExecuting, () => IsExecuting = false);
            CloseCommand = new DelegateCommand<Window>(x =>
                {
                    IsExecuting = false;
                    x.Close();
                }
            );
        }

        public DelegateCommand SelectFileCommand { get; private set; }
        public DelegateCommand<string> TextBoxCommitCommand { get; private set; }
        public DelegateCommand<Window> ExecuteExportCommand { get; private set; }
        public DelegateCommand CancelExportCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }

        private bool _exportRunning;

        /// <summary>
        /// This and the later property setters raise PropertyChanged only when the value actually
        /// changes.
        /// </summary>
        private bool _isExecuting;
        public bool IsExecuting
        {
            get { return _isExecuting; }
            private set
            {
                if (value != _isExecuting)
                {
                    _isExecuting = value;
                    OnPropertyChanged<DataLoggerExportViewModel>(x => x.IsExecuting);
                }
            }
        }

        private bool _fileExists;
        public bool FileExists
        {
            get { return _fileExists; }
            private set
            {
                if (value != _fileExists)
                {
                    _fileExists = value;
                    OnPropertyChanged<DataLoggerExportViewModel>(x => x.FileExists);
                }
            }
        }

        private bool _fileSelected;
        public bool FileSelected
        {
            get { return _fileSelected; }
            private set
            {
                if (value != _fileSelected)
                {
                    _fileSelected = value;
                    OnPropertyChanged<DataLoggerExportViewModel>(x => x.FileSelected);
                }
            }
        }

        private bool _overrideExistingFile;
        public bool OverrideExistingFile
        {
            get { return _overrideExistingFile; }
            set
            {
                if (value != _overrideExistingFile)
                {
                    _overrideExistingFile = value;
                    OnPropertyChanged<DataLoggerExportViewModel>(x => x.OverrideExistingFile);
                }
            }
        }

        private string _filePath;
        public string FilePath
        {
            get
            {
                // Loads lazily: after Initialize clears the field, the next read fetches the
                // stored path, passing the saved directory plus a backslash as the other argument.
                // If a directory-only value comes back, the file name is empty and FileSelected is
                // false.
                if (_filePath == null)
                {
                    _filePath = ApplicationSettings.Get<DataLoggerExportViewModel, string>(DirectoryName + @"\", "FilePath").EnsureDirectoryOfFilePathExists(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));

                    FileExists = File.Exists(_filePath);
                    FileSelected = !string.IsNullOrEmpty(Path.GetFileName(_filePath));
                    // An existing file is not overwritten until the user opts in.
                    OverrideExistingFile = !FileExists;
                }

                return _filePath;
            }

            set
            {
                // Whitespace-only input counts as no path.
                var newValue = value == null || value.Trim() == "" ? null : value;
                if (newValue != _filePath)
                {
                    // The flags are reset first, so a null path ends with no file selected and
                    // override on.
                    FileExists = false;
                    FileSelected = false;
                    OverrideExistingFile = true;
                    // Strips / * ? " < > | but keeps backslashes and colons; for example
                    // "C:\log?.dat" becomes "C:\log.dat".
                    _filePath = newValue == null ? null : Regex.Replace(newValue, @"[/*?""<>|]", string.Empty);

                    if (_filePath != null)
                    {
                        // Only valid paths are saved and move the remembered directory; an invalid
                        // path is still held in _filePath, and its flags are still set.
                        if (isFilePathValid(_filePath))
                        {
                            DirectoryName = Path.GetDirectoryName(_filePath);
                            ApplicationSettings.Set<DataLoggerExportViewModel, string>(_filePath, null);
                        }

                        FileExists = File.Exists(_filePath);
                        FileSelected = !string.IsNullOrEmpty(Path.GetFileName(_filePath));
                        OverrideExistingFile = !FileExists;
                    }

                    OnPropertyChanged<DataLoggerExportViewModel>(x => x.FilePath);
                }
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            private set
            {
                if (value != _errorMessage)
                {
                    _errorMessage = value;
                    OnPropertyChanged<DataLoggerExportViewModel>(x => x.ErrorMessage);
                }
            }
        }

        private DataLoggerDataExport _dataLoggerDataExport;
        public DataLoggerDataExport DataLoggerDataExport
        {
            get { return _dataLoggerDataExport; }
            set
            {
                if (value != _dataLoggerDataExport)
                {
                    _dataLoggerDataExport = value;
                    OnPropertyChanged<DataLoggerExportViewModel>(x => x.DataLoggerDataExport);
                }
            }
        }

        public IHydraulicDeviceModel DeviceModel { get; }
        private DataLoggerViewModel ParentViewModel { get; }

        private string DirectoryName
        {
            get
            {
                // Reads the remembered directory from the settings, with My Documents passed both
                // as the other settings argument and to EnsureDirectoryExists.
                return ApplicationSettings.Get<DataLoggerExportViewModel, string>(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "DirectoryName").EnsureDirectoryExists(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            }

            set { ApplicationSettings.Set<DataLoggerExportViewModel, string>(value, null); }
        }

        /// <summary>
        /// Call before each showing; FilePath raises no change here, so the stored path is read
        /// back on the next get.
        /// </summary>
        public void Initialize()
        {
            ErrorMessage = null;
            _filePath = null;
        }

        /// <summary>
        /// Needs a file name, a directory part, a drive-letter start such as "D:\" or a "\\"
        /// network start, and an existing root. So "log.dat" fails, and "D:\x\log.dat" passes only
        /// if D:\ exists; any exception counts as invalid.
        /// </summary>
        private static bool isFilePathValid(string filePath)
        {
            try
            {
                var fileName = Path.GetFileName(filePath);
                var directoryName = Path.GetDirectoryName(filePath);
                var directoryInfo = new DirectoryInfo(filePath);
                var fullPath = directoryInfo.Root;
                var success = !string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(directoryName) &&
                              (Regex.IsMatch(filePath, @"^[a-zA-Z]\:\\.*") || filePath.StartsWith(@"\\")) &&
                              Directory.Exists(Path.GetPathRoot(filePath));
                return success;
            }
            catch
            {
                return false;
            }
        }
    }
}
