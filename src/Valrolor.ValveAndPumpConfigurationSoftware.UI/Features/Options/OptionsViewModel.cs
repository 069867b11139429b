/*
 * Supplies one group of device options to a WPF view, with a converter that reads a string
 * parameter to choose which parameter manager and which option-group source each new
 * OptionsViewModel gets. The view model builds headline strings from the manager's options type
 * and revision number, and raises them again whenever that revision changes. It also keeps
 * FilteredOptionsGroups, a lock-synchronized collection rebuilt from the source function, which
 * lists either every group or only configured ones. Toggling the filter empties the list at once,
 * and a background thread refills it after a short delay. Importing copies chosen .mdlopt files
 * into a folder under common application data, then re-imports the device's own file if that file
 * was replaced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Import;
using Valrolor.Windows;
using OpenFileDialog=Microsoft.Win32.OpenFileDialog;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Options
{
    public class OptionsViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// The command fields start null and are created on first access in their property getters,
        /// so each command instance is then reused.
        /// </summary>
        private DelegateCommand<Window> _importModelOptionsCommand;
        private DelegateCommand<OptionsGroupEntry> _addDeviceParameterCommand;
        private DelegateCommand<OptionsGroupEntry> _removeDeviceParameterCommand;

        /// <summary>
        /// Passed to BindingOperations.EnableCollectionSynchronization, so bindings that read
        /// FilteredOptionsGroups take the same lock that UpdateFilteredOptionsGroups holds while
        /// rebuilding it from other threads.
        /// </summary>
        private object FilteredOptionsGroupsLock { get; } = new object();

        /// <summary>
        /// Starts true to match the initial ShowFilteredOptions value, so the first fill shows
        /// configured groups only.
        /// </summary>
        private bool _showOnlyConfiguredOptions = true;

        #endregion

        #region Properties
        /// <summary>
        /// Three states drive the filter: true lists only configured groups, false lists all
        /// groups, and null is the transition state in which the rebuilt list stays empty.
        /// </summary>
        public bool? ShowFilteredOptions { get; private set; } = true;

        public OptionsViewModel(IHydraulicDeviceModel deviceModel, OptionsParameterManager parameterManager, Func<IEnumerable<OptionsGroupBase>> optionsGroupsFunc)
        {
            DeviceModel = deviceModel;
            ParameterManager = parameterManager;
            // Only a RevisionNumber change is forwarded, because both headline strings embed that
            // revision as hex text.
            ParameterManager.PropertyChanged += (s, a) =>
                                            {
                                                if (a.PropertyName == nameof(ParameterManager.RevisionNumber))
                                                {
                                                    OnPropertyChanged(nameof(LeftHeadline));
                                                    OnPropertyChanged(nameof(RightHeadline));
                                                }
                                            };
            // This must be assigned before UpdateFilteredOptionsGroups runs below, because
            // OptionsGroups invokes this function.
            OptionsGroupsFunc = optionsGroupsFunc;

            FilteredOptionsGroups = new ObservableCollection<OptionsGroupBase>();
            // Lets WPF bindings read the collection while the background threads started by
            // ShowOnlyConfiguredOptions clear and refill it.
            BindingOperations.EnableCollectionSynchronization(FilteredOptionsGroups, FilteredOptionsGroupsLock);

            UpdateFilteredOptionsGroups();
        }

        /// <summary>
        /// Rebuilds FilteredOptionsGroups under the shared lock. ShowFilteredOptions is copied into
        /// a local once, so a concurrent change cannot switch the filter partway through the loop.
        /// For example, true keeps only groups with IsConfigured set, false keeps every group, and
        /// null leaves the list empty.
        /// </summary>
        private void UpdateFilteredOptionsGroups()
        {
            lock (FilteredOptionsGroupsLock)
            {
                FilteredOptionsGroups.Clear();

                bool? showFilteredOptions = ShowFilteredOptions;
                if(showFilteredOptions.HasValue)
                {
                    // The predicate `!show || IsConfigured` passes everything when show is false.
                    // ToList takes a snapshot of the source before any items are added.
                    OptionsGroups.Where(x => !showFilteredOptions.Value || x.IsConfigured).ToList().ForEach(x => FilteredOptionsGroups.Add(x));
                }
            }
        }

        #region Command ImportModelOptions
        /// <summary>
        /// The command can execute only when the current group source contains at least one
        /// MergedOptionsGroup. The dialog is owned by the application's main window, and the window
        /// passed as the parameter is only refocused afterwards.
        /// </summary>
        public DelegateCommand<Window> ImportModelOptionsCommand
        {
            get { return _importModelOptionsCommand ?? (_importModelOptionsCommand = new DelegateCommand<Window>(
                                                                                    window => OptionsGroups.OfType<MergedOptionsGroup>().Any(),
                                                                                    window =>
                                                                                    {
                                                                                        var openFileDialog = new OpenFileDialog
                                                                                        {
                                                                                            DefaultExt = "mdlopt",
                                                                                            Filter = "Model Option Files (*.mdlopt)|*.mdlopt",
                                                                                            Multiselect = true
                                                                                        };
                                                                                        if (openFileDialog.ShowDialog(App.CurrentApp.MainWindow) == true)
                                                                                        {
                                                                                            // Keeps only paths whose extension is .mdlopt in any
                                                                                            // letter case, because the comparison uses the
                                                                                            // lower-invariant extension.
                                                                                            ImportModelOptionFiles(openFileDialog.FileNames.Where(x => Path.GetExtension(x).ToLowerInvariant() == ".mdlopt").ToList());
                                                                                        }
                                                                                        // Runs whether or not the dialog was confirmed. A
                                                                                        // null window parameter is skipped.
                                                                                        window?.Focus();
                                                                                    }));
            }
        }
        #endregion

        #region Command AddDeviceParameter
        public DelegateCommand<OptionsGroupEntry> AddDeviceParameterCommand
        {
            // The entry to change arrives as the command parameter, and a null parameter does
            // nothing.
            get { return _addDeviceParameterCommand ?? (_addDeviceParameterCommand = new DelegateCommand<OptionsGroupEntry>(x => x?.AddDeviceParameter())); }
        }
        #endregion

        #region Command RemoveDeviceParameter
        public DelegateCommand<OptionsGroupEntry> RemoveDeviceParameterCommand
        {
            // Enabled only when the entry reports IsRemovable as true. A null entry yields false,
            // so it is disabled.
            get { return _removeDeviceParameterCommand ?? (_removeDeviceParameterCommand = new DelegateCommand<OptionsGroupEntry>(x => x?.IsRemovable == true, x => x?.RemoveDeviceParameter())); }
        }
        #endregion

        #region LeftHeadline
        /// <summary>
        /// Chooses a label from OptionsType and appends the revision as at least four uppercase hex
        /// digits, so 258 becomes "0x0102". When the manager has no revision parameter, "(not
        /// supported)" is appended instead.
        /// </summary>
        public string LeftHeadline
        {
            get
            {
                if (ParameterManager.OptionsType == OptionsType.MainBoardOptions )
                {
                    return "Mainboard Identification EEPROM " + (AreOptionsAvailable ? $"(revision: 0x{ParameterManager.RevisionNumber:X4})" : "(not supported)");
                }

                if ( ParameterManager.OptionsType == OptionsType.DaughterBoardOptions)
                {
                    return "Daughter board Identification EEPROM " + (AreOptionsAvailable ? $"(revision: 0x{ParameterManager.RevisionNumber:X4})" : "(not supported)");
                }

                if ( ParameterManager.OptionsType == OptionsType.ExtensionBoardOptions)
                {
                    return "Extension board Identification EEPROM " + (AreOptionsAvailable ? $"(revision: 0x{ParameterManager.RevisionNumber:X4})" : "(not supported)");
                }

                if (ParameterManager.OptionsType == OptionsType.MechanicOptions)
                {
                    return "Mechanical Options " + (AreOptionsAvailable ? $"(revision: 0x{ParameterManager.RevisionNumber:X4})" : "(not supported)");
                }

                // Any other OptionsType falls through to this line. It reads the revision from the
                // configuration's ValveOptionsParameterManager, which is the manager the converter
                // passes for the electronic, mechanical and software cases, while availability is
                // still judged from ParameterManager.
                return "Valve Options " + (AreOptionsAvailable ? $"(revision: 0x{DeviceConfiguration.ValveOptionsParameterManager.RevisionNumber:X4})" : "(not supported)");
            }
        }
        #endregion

        #region RightHeadline
        /// <summary>
        /// The four board and mechanic options types return an empty string here. Only the
        /// fallthrough types show a model-options revision.
        /// </summary>
        public string RightHeadline
        {
            get
            {
                if (ParameterManager.OptionsType == OptionsType.MainBoardOptions)
                {
                    return ("");
                }

                if (ParameterManager.OptionsType == OptionsType.DaughterBoardOptions)
                {
                    return ("");
                }

                if (ParameterManager.OptionsType == OptionsType.ExtensionBoardOptions)
                {
                    return ("");
                }

                if (ParameterManager.OptionsType == OptionsType.MechanicOptions)
                {
                    return ("");
                }

                // The revision comes from ModelOptionsParameterManager, while the "(not
                // supported)" check still uses ParameterManager.
                return "Model Options " + (AreOptionsAvailable ? $"(revision: 0x{DeviceConfiguration.ModelOptionsParameterManager.RevisionNumber:X4})" : "(not supported)");
            }
        }
        #endregion

        /// <summary>
        /// True when the manager has a revision device parameter. Both headlines switch to "(not
        /// supported)" when it does not.
        /// </summary>
        public bool AreOptionsAvailable => ParameterManager.RevisionDeviceParameter != null;
        public IHydraulicDeviceModel DeviceModel { get; }
        public IDeviceConfiguration DeviceConfiguration => DeviceModel.DeviceConfiguration;
        /// <summary>
        /// Re-invokes the source function on every read, so bindings see current groups after a
        /// change notification for OptionsGroups.
        /// </summary>
        public IEnumerable<OptionsGroupBase> OptionsGroups => OptionsGroupsFunc?.Invoke();
        public ObservableCollection<OptionsGroupBase> FilteredOptionsGroups { get; }
        public OptionsParameterManager ParameterManager { get; }
        private Func<IEnumerable<OptionsGroupBase>> OptionsGroupsFunc { get; }

        /// <summary>
        /// On a real change the setter raises a notification and sets ShowFilteredOptions to null.
        /// It then starts a thread that waits 250 ms, writes the chosen filter, and rebuilds the
        /// list. The notification and rebuild at the end of the setter normally run before that
        /// thread wakes, so the view shows an empty list first and the filtered list about 250 ms
        /// later.
        /// </summary>
        public bool ShowOnlyConfiguredOptions
        {
            get => _showOnlyConfiguredOptions;
            set
            {
                if (value != _showOnlyConfiguredOptions)
                {
                    _showOnlyConfiguredOptions = value;
                    OnPropertyChanged(nameof(ShowOnlyConfiguredOptions));

                    // Null makes the immediate rebuild below clear the list without adding
                    // anything.
                    ShowFilteredOptions = null;
                    if (value)
                    {
                        // Each thread writes the fixed value chosen when it was started. After
                        // quick repeated toggles, the thread that wakes last decides the final
                        // filter.
                        new Thread(() =>
                        {
                                Thread.Sleep(250);
                                ShowFilteredOptions = true;
                                // This notification and the rebuild that follows are raised from
                                // the worker thread, not the thread that ran the setter.
                                OnPropertyChanged(nameof(ShowFilteredOptions));
                                UpdateFilteredOptionsGroups();
                            }).Start();
                    }
                    else
                    {
                        new Thread(() =>
                        {
                                Thread.Sleep(250);
                                ShowFilteredOptions = false;
                                OnPropertyChanged(nameof(ShowFilteredOptions));
                                UpdateFilteredOptionsGroups();
                            }).Start();
                    }

                    OnPropertyChanged(nameof(ShowFilteredOptions));
                    UpdateFilteredOptionsGroups();
                }                
            }
        }
        #endregion

        #region Methods

        #region ImportModelOptionFiles
        /// <summary>
        /// Creates the repository folder if it is missing and works out this device's own file name
        /// from the "mandevnam" string parameter, with underscores replaced by hyphens. For
        /// example, a value "AB_12" gives "AB-12.mdlopt". Each existing source file is then copied
        /// in, subject to a revision check.
        /// </summary>
        private void ImportModelOptionFiles(IList<string> sourceFilePathList)
        {
            string repositoryDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Valrolor", "Valve and Pump Configuration Software", "ModelFiles");
            if (Directory.Exists(repositoryDirectoryPath) == false)
            {
                Directory.CreateDirectory(repositoryDirectoryPath);
            }

            // If the parameter is missing or is not a StringDeviceParameter, the value is "", so
            // the expected file name becomes just ".mdlopt".
            var partNumberStringParameter = (DeviceModel.DeviceShell.DeviceParameterList.Find("mandevnam") as StringDeviceParameter)?.Value ?? "";
            string deviceModelOptionsFilename = Path.Combine(repositoryDirectoryPath, partNumberStringParameter.Replace('_', '-') + ".mdlopt");

            bool isCurrentModelOptionFileChanged = false;
            foreach (string sourceFilePath in sourceFilePathList)
            {
                if (File.Exists(sourceFilePath))
                {
                    string filename = Path.GetFileName(sourceFilePath);
                    // Repository files are keyed by file name alone, so sources with the same name
                    // from different folders target the same destination.
                    string destinationFilePath = Path.Combine(repositoryDirectoryPath, filename);
                    if (File.Exists(destinationFilePath))
                    {
                        int? currentRevisionNumber = new ImportCommand(DeviceModel, false, false).ReadOptionsRevisionNumberFromFile("mdlopt", destinationFilePath);
                        int? newRevisionNumber = new ImportCommand(DeviceModel, false, false).ReadOptionsRevisionNumberFromFile("mdlopt", sourceFilePath);
                        // The file is skipped when the existing copy's revision cannot be read, or
                        // when it is higher than the new one. An unreadable new revision counts as
                        // 0. For example, existing 5 and new 3 means skip, existing 5 and new 5
                        // means replace, and existing 0 with an unreadable new revision means
                        // replace.
                        if (currentRevisionNumber.HasValue == false || (currentRevisionNumber > newRevisionNumber.GetValueOrDefault()))
                        {
                            continue;
                        }

                        // The old file is deleted first because File.Copy without the overwrite
                        // flag throws when the destination already exists.
                        File.Delete(destinationFilePath);
                    }

                    File.Copy(sourceFilePath, destinationFilePath);

                    // This is an ordinal, case-sensitive string comparison. Both paths share the
                    // same folder, so a match depends on the file name having exactly the same
                    // letter case as the expected name.
                    if (destinationFilePath == deviceModelOptionsFilename)
                    {
                        isCurrentModelOptionFileChanged = true;
                    }
                }
            }

            // A re-import happens only when the device's own file was replaced. Any exception from
            // the import or the notification is caught and ignored.
            if(isCurrentModelOptionFileChanged)
            {
                try
                {
                    new ImportCommand(DeviceModel, false, false).DirectImport(deviceModelOptionsFilename);
                    // Tells bindings to the OptionsGroups property to read the source function
                    // again.
                    OnPropertyChanged(nameof(OptionsGroups));
                }
                catch
                {
                }
            }
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Creates a new OptionsViewModel on each conversion of a HydraulicDeviceModel that has a
    /// DeviceConfiguration. The converter parameter selects the manager and group source. Anything
    /// else, or an unmatched parameter, returns null.
    /// </summary>
    [ValueConversion(typeof(HydraulicDeviceModel), typeof(OptionsViewModel))]
    public class OptionsViewModelConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is HydraulicDeviceModel deviceModel && deviceModel.DeviceConfiguration != null)
            {
                // The parameter is compared after ToString and ToLowerInvariant, so "MainBoard"
                // matches "mainboard".
                if (parameter?.ToString().ToLowerInvariant() == "electronic")
                {
                    // The electronic, mechanical and software cases share
                    // ValveOptionsParameterManager and differ only in the group source. Each
                    // lambda reads the configuration again whenever it is invoked.
                    return new OptionsViewModel(deviceModel, deviceModel.DeviceConfiguration.ValveOptionsParameterManager, () => deviceModel.DeviceConfiguration.ElectronicHardwareOptions);
                }

                if (parameter?.ToString().ToLowerInvariant() == "mechanical")
                {
                    return new OptionsViewModel(deviceModel, deviceModel.DeviceConfiguration.ValveOptionsParameterManager, () => deviceModel.DeviceConfiguration.MechanicalHardwareOptions);
                }

                if (parameter?.ToString().ToLowerInvariant() == "software")
                {
                    return new OptionsViewModel(deviceModel, deviceModel.DeviceConfiguration.ValveOptionsParameterManager, () => deviceModel.DeviceConfiguration.SoftwareOptions);
                }

                if (parameter?.ToString().ToLowerInvariant() == "mainboard")
                {
                    return new OptionsViewModel(deviceModel, deviceModel.DeviceConfiguration.MainBoardOptionsParameterManager, () => deviceModel.DeviceConfiguration.MainBoardOptions);
                }

                if (parameter?.ToString().ToLowerInvariant() == "daughter")
                {
                    return new OptionsViewModel(deviceModel, deviceModel.DeviceConfiguration.DaughterBoardOptionsParameterManager, () => deviceModel.DeviceConfiguration.DaughterBoardOptions);
                }
                
                if (parameter?.ToString().ToLowerInvariant() == "extension")
                {
                    return new OptionsViewModel(deviceModel, deviceModel.DeviceConfiguration.ExtensionBoardOptionsParameterManager,  () => deviceModel.DeviceConfiguration.ExtensionBoardOptions);
                }

                // Exact equality keeps "mechanic" distinct from "mechanical": the latter is
                // already handled above and uses a different manager.
                if (parameter?.ToString().ToLowerInvariant() == "mechanic")
                {
                    return new OptionsViewModel(deviceModel, deviceModel.DeviceConfiguration.MechanicOptionsParameterManager,  () => deviceModel.DeviceConfiguration.MechanicOptions);
                }
            }
            return null;
        }

        /// <summary>
        /// The conversion works one way only, so any attempt to convert back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
