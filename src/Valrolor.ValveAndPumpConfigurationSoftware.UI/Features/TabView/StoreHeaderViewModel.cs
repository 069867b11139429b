/*
 * Builds a view model from a device model so a user can write header data to a device's boards and
 * read back the board versions. A one-way converter creates it from a bound IDeviceModel. The
 * constructor wires two commands: Step1Command writes one record to the "pareep" parameter and
 * then runs a boot loader save, and Step2Command writes three records to "pareepopt" in a chain.
 * The PCB types offered depend on the selected hardware location, and extra extension-board types
 * are kept in application settings as one delimited string. The two version properties follow the
 * "hdwver" and "pbkver" parameters through their PropertyChanged events, so each re-read shows up
 * there.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Data;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView
{
    /// <summary>
    /// Each Convert call builds a new view model from the bound value; because of the 'as' cast, a
    /// value that is not an IDeviceModel reaches the constructor as null.
    /// </summary>
    [ValueConversion(typeof(IDeviceModel), typeof(StoreHeaderViewModel))]
    public class StoreHeaderViewModelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new StoreHeaderViewModel(value as IDeviceModel);
        }

        /// <summary>
        /// One-way only: a binding that tries to write back gets NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


    public class StoreHeaderViewModel : NotifyPropertyChangedItem
    {
        #region Fields

        /// <summary>
        /// Static, so every instance shares these three entries; each Value is the key used by
        /// updatePcbTypes and is written as the first field of the records both commands send.
        /// </summary>
        private static readonly IList<HardwareLocation> _hardwareLocations = new[]
        {
            new HardwareLocation(0, "Mainboard"),
            new HardwareLocation(1, "Daughter board"),
            new HardwareLocation(2, "Extension board"),
        };

        /// <summary>
        /// Set only by the PropertyChanged handlers on the hdwver and pbkver parameters, never
        /// directly by a read call.
        /// </summary>
        private string _currentMainboardVersion;
        private string _currentDaughterBoardVersion;
        /// <summary>
        /// Input fields for the add-PCB-type popup, checked and stored by
        /// ExecuteAddExtensionBoardPcbTypeCommand.
        /// </summary>
        private string _newExtensionBoardPcbTypeValue;
        private string _newExtensionBoardPcbTypeDescription;
        private string _errorMessage;

        /// <summary>
        /// Initial values for the three fields Step2Command writes.
        /// </summary>
        private string _selectedSerialNumber = "1";
        private string _selectedHardwareRevision = "A";
        private string _selectedVariantNumber = "110";

        /// <summary>
        /// Initial values for the last two fields Step1Command writes.
        /// </summary>
        private int _selectedHeaderRevision = 1;
        private int _selectedDataRevision = 1;

        /// <summary>
        /// Both stay null until first read; the getters then fall back to the first list entry.
        /// </summary>
        private HardwareLocation _selectedHardwareLocation;
        private PcbType _selectedPcbType;

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// The order matters: HardwareLocations and PcbTypes must exist before updatePcbTypes,
        /// which reads the location and clears and refills the collection.
        /// </summary>
        public StoreHeaderViewModel(IDeviceModel deviceModel)
        {
            DeviceModel = deviceModel;

            HardwareLocations = _hardwareLocations;
            PcbTypes = new ObservableCollection<PcbType>();

            // With no location chosen yet, SelectedHardwareLocation falls back to Mainboard (0),
            // so the list starts with the three mainboard types and "CB18856" selected.
            updatePcbTypes();

            Step1Command = new DelegateCommand
            (
                () =>
                {
                    // If the model is not an IHydraulicDeviceModel or has no state machine, the ?.
                    // chain gives null, which equals none of the four states, so the command stops
                    // with the error.
                    if (((DeviceModel as IHydraulicDeviceModel)?.StateMachine?.CurrentState != StateMachineState.Init) &&
                        ((DeviceModel as IHydraulicDeviceModel)?.StateMachine?.CurrentState != StateMachineState.NotReady) &&
                        ((DeviceModel as IHydraulicDeviceModel)?.StateMachine?.CurrentState != StateMachineState.Fault) &&
                        ((DeviceModel as IHydraulicDeviceModel)?.StateMachine?.CurrentState != StateMachineState.FaultHold))
                    {
                        ErrorMessage = "This command must only be executed while the device is in the state 'Init', 'NotReady', 'Fault' or 'FaultHold'";
                        return;
                    }

                    // Runs only if "pareep" exists and is a StringDeviceParameter; otherwise only
                    // the error message is set.
                    if (DeviceModel.DeviceShell.DeviceParameterList.Find("pareep") is StringDeviceParameter parameter)
                    {
                        // The write runs in the callback passed to ChangeAccessLevel, after the
                        // access level is raised to Level3.
                        DeviceModel.AccessLevelMonitor.ChangeAccessLevel(AccessLevel.Level3, () =>
                        {
                            // Basically this piece of code is run in its own thread.
                            // The 'new Thread' here is for safety only as all the code used here are blocking anyway.
                            new Thread(() =>
                            {
                                // Example: Mainboard, "CB18856", header 1, data 1 gives
                                // "0;CB18856;1;1;", with a trailing ';'.
                                parameter.SetWriteLock($"{SelectedHardwareLocation.Value};{SelectedPcbType.Value};{SelectedHeaderRevision};{SelectedDataRevision};");

                                // The boot loader save starts only from this write's callback, so
                                // it runs after the write.
                                DeviceModel.DeviceShell.Write(parameter, parameter.ToByteArray(), true, true, true, true, true, null, 
                                    x =>
                                    {
                                        // Basically this piece of code is run in its own thread.
                                        // The 'new Thread' here is for safety only as all the code used here are blocking anyway.
                                        new Thread(() =>
                                        {
                                            // Of the three callbacks, the first re-reads both
                                            // versions, the second clears ErrorMessage, and the
                                            // third joins the strings it receives into
                                            // ErrorMessage with CRLF between them.
                                            new BootLoaderCommand(DeviceModel.DeviceShell, BootLoaderCommandSpecifier.Save).Execute(
                                                () =>
                                                {
                                                    updateMainboardVersion();
                                                    updateDaughterBoardVersion();
                                                },
                                                y =>
                                                {
                                                    ErrorMessage = "";
                                                },
                                                y =>
                                                {
                                                    ErrorMessage = string.Join("\r\n", y);
                                                });

                                        }).Start();
                                    });

                            }).Start();
                        });
                    }
                    else
                    {
                        ErrorMessage = "Parameter 'pareep' does not exist";
                    }
                });

            // Unlike Step1, this command has no state-machine check and runs no save command.
            Step2Command = new DelegateCommand
            (
                () =>
                {
                    if (DeviceModel.DeviceShell.DeviceParameterList.Find("pareepopt") is StringDeviceParameter parameter)
                    {
                        DeviceModel.AccessLevelMonitor.ChangeAccessLevel(AccessLevel.Level3, () =>
                        {
                            // With the defaults and Mainboard, the three writes send "0;0;1;",
                            // "0;1;A;" and "0;2;110;" in turn; the second field picks serial
                            // number, hardware revision or variant.
                            parameter.SetWriteLock($"{SelectedHardwareLocation.Value};0;{SelectedSerialNumber};");
                            DeviceModel.DeviceShell.Write(parameter, parameter.ToByteArray(), true, true, true, true, true, null,
                                x =>
                                {
                                    // Each later write is started from the previous write's
                                    // callback, because all three reuse the same parameter object
                                    // and must go out in order.
                                    parameter.SetWriteLock($"{SelectedHardwareLocation.Value};1;{SelectedHardwareRevision};");
                                    DeviceModel.DeviceShell.Write(parameter, parameter.ToByteArray(), true, true, true, true, true, null,
                                        y =>
                                        {
                                            parameter.SetWriteLock($"{SelectedHardwareLocation.Value};2;{SelectedVariantNumber};");
                                            DeviceModel.DeviceShell.Write(parameter, parameter.ToByteArray(), true, true, true, true, true, null,
                                                z =>
                                                {
                                                    // Both versions are re-read only after the third
                                                    // write.
                                                    updateMainboardVersion();
                                                    updateDaughterBoardVersion();
                                                });
                                        });
                                });
                        });
                    }
                    else
                    {
                        ErrorMessage = "Parameter 'pareepopt' does not exist";
                    }
                });

            // Only hides the popup; the text typed so far stays in the two properties.
            CancelAddExtensionBoardPcbTypeCommand = new DelegateCommand<PopupControl>(x => x.Show = false);

            ExecuteAddExtensionBoardPcbTypeCommand = new DelegateCommand<PopupControl>(x =>
            {
                // A fresh list parsed from the settings string, so the change is based on the
                // current stored value.
                var pcbTypes = AdditionalExtensionBoardPcbTypes;
                // Neither text may contain ';', which separates stored entries, and the value may
                // not contain '-', which ends it.
                if ((NewExtensionBoardPcbTypeValue ?? "").IndexOfAny(new[] { ';', '-' }) >= 0 ||
                    (NewExtensionBoardPcbTypeDescription ?? "").IndexOf(';') >= 0)
                {
                    ErrorMessage = "PCB type value must not contain ';' or '-', description must not contain ';'";
                    return;
                }
                // A null value or description passes the check as "" and is stored as an empty
                // text.
                pcbTypes.Add(new PcbType(NewExtensionBoardPcbTypeValue, NewExtensionBoardPcbTypeDescription));
                // Assigning the list back writes the whole joined string to settings; appending
                // alone would not store anything.
                AdditionalExtensionBoardPcbTypes = pcbTypes;

                x.Show = false;
            });

            // The result is null when "hdwver" is missing or is not a StringDeviceParameter, and
            // then no handler is attached.
            HdwverParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("hdwver") as StringDeviceParameter;
            if (HdwverParameter != null)
            {
                // Any property change on the parameter copies its Value, so the result of every
                // later read reaches the UI.
                HdwverParameter.PropertyChanged += (s, a) =>
                {
                    CurrentMainboardVersion = HdwverParameter.Value;
                };
            }

            PbkverParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("pbkver") as StringDeviceParameter;
            if (PbkverParameter != null)
            {
                PbkverParameter.PropertyChanged += (s, a) =>
                {
                    CurrentDaughterBoardVersion = PbkverParameter.Value;
                };
            }

            // These reads fill the version properties through the handlers above, not through a
            // return value.
            updateMainboardVersion();
            updateDaughterBoardVersion();
        }

        #endregion

        #region Properties

        public IDeviceModel DeviceModel { get; }

        /// <summary>
        /// PcbTypes is filled for each of the three locations, so First finds an entry once
        /// updatePcbTypes has run.
        /// </summary>
        public PcbType SelectedPcbType
        {
            get => _selectedPcbType ?? (_selectedPcbType = PcbTypes.First());
            set
            {
                if (value != _selectedPcbType)
                {
                    _selectedPcbType = value;
                    OnPropertyChanged<StoreHeaderViewModel>(x => x.SelectedPcbType);
                }
            }
        }

        /// <summary>
        /// The three strings go into the Step2 records as typed, with no validation.
        /// </summary>
        public string SelectedSerialNumber
        {
            get => _selectedSerialNumber;
            set
            {
                if (value != _selectedSerialNumber)
                {
                    _selectedSerialNumber = value;
                    OnPropertyChanged<StoreHeaderViewModel>(x => x.SelectedSerialNumber);
                }
            }
        }

        public string SelectedHardwareRevision
        {
            get => _selectedHardwareRevision;
            set
            {
                if (value != _selectedHardwareRevision)
                {
                    _selectedHardwareRevision = value;
                    OnPropertyChanged<StoreHeaderViewModel>(x => x.SelectedHardwareRevision);
                }
            }
        }

        public string SelectedVariantNumber
        {
            get => _selectedVariantNumber;
            set
            {
                if (value != _selectedVariantNumber)
                {
                    _selectedVariantNumber = value;
                    OnPropertyChanged<StoreHeaderViewModel>(x => x.SelectedVariantNumber);
                }
            }
        }

        /// <summary>
        /// Written only by the hdwver handler; CurrentDaughterBoardVersion is written the same way
        /// by the pbkver handler.
        /// </summary>
        public string CurrentMainboardVersion
        {
            get => _currentMainboardVersion;
            private set
            {
                if (value != _currentMainboardVersion)
                {
                    _currentMainboardVersion = value;
                    OnPropertyChanged<StoreHeaderViewModel>(x => x.CurrentMainboardVersion);
                }
            }
        }

        public string CurrentDaughterBoardVersion
        {
            get => _currentDaughterBoardVersion;
            private set
            {
                if (value != _currentDaughterBoardVersion)
                {
                    _currentDaughterBoardVersion = value;
                    OnPropertyChanged<StoreHeaderViewModel>(x => x.CurrentDaughterBoardVersion);
                }
            }
        }

        public string NewExtensionBoardPcbTypeValue
        {
            get => _newExtensionBoardPcbTypeValue;
            set
            {
                if (value != _newExtensionBoardPcbTypeValue)
                {
                    _newExtensionBoardPcbTypeValue = value;
                    OnPropertyChanged<StoreHeaderViewModel>(x => x.NewExtensionBoardPcbTypeValue);
                }
            }
        }

        public string NewExtensionBoardPcbTypeDescription
        {
            get => _newExtensionBoardPcbTypeDescription;
            set
            {
                if (value != _newExtensionBoardPcbTypeDescription)
                {
                    _newExtensionBoardPcbTypeDescription = value;
                    OnPropertyChanged<StoreHeaderViewModel>(x => x.NewExtensionBoardPcbTypeDescription);
                }
            }
        }

        /// <summary>
        /// Set by the command checks and failures; only Step1's save callback clears it, so an
        /// earlier message stays until then.
        /// </summary>
        public string ErrorMessage
        {
            get => _errorMessage;
            private set
            {
                if (value != _errorMessage)
                {
                    _errorMessage = value;
                    OnPropertyChanged<StoreHeaderViewModel>(x => x.ErrorMessage);
                }
            }
        }

        /// <summary>
        /// These integers are written as the third and fourth fields of the Step1 record.
        /// </summary>
        public int SelectedHeaderRevision
        {
            get => _selectedHeaderRevision;
            set
            {
                if (value != _selectedHeaderRevision)
                {
                    _selectedHeaderRevision = value;
                    OnPropertyChanged<StoreHeaderViewModel>(x => x.SelectedHeaderRevision);
                }
            }
        }

        public int SelectedDataRevision
        {
            get => _selectedDataRevision;
            set
            {
                if (value != _selectedDataRevision)
                {
                    _selectedDataRevision = value;
                    OnPropertyChanged<StoreHeaderViewModel>(x => x.SelectedDataRevision);
                }
            }
        }

        /// <summary>
        /// A change of location rebuilds PcbTypes and resets SelectedPcbType to that location's
        /// first type.
        /// </summary>
        public HardwareLocation SelectedHardwareLocation
        {
            get => _selectedHardwareLocation ?? (_selectedHardwareLocation = HardwareLocations.First());
            set
            {
                if (value != _selectedHardwareLocation)
                {
                    _selectedHardwareLocation = value;
                    OnPropertyChanged<StoreHeaderViewModel>(x => x.SelectedHardwareLocation);

                    updatePcbTypes();
                }
            }
        }


        /// <summary>
        /// Null when the device has no "hdwver" string parameter; PbkverParameter works the same
        /// way for "pbkver".
        /// </summary>
        public StringDeviceParameter HdwverParameter { get; }

        public StringDeviceParameter PbkverParameter { get; }

        public DelegateCommand Step1Command { get; private set; }

        public DelegateCommand Step2Command { get; private set; }

        public DelegateCommand<PopupControl> CancelAddExtensionBoardPcbTypeCommand { get; private set; }

        public DelegateCommand<PopupControl> ExecuteAddExtensionBoardPcbTypeCommand { get; private set; }

        /// <summary>
        /// Refers to the shared static array, not a copy.
        /// </summary>
        public IList<HardwareLocation> HardwareLocations { get; }

        /// <summary>
        /// An ObservableCollection, so bound lists follow the Clear and Add calls in
        /// updatePcbTypes.
        /// </summary>
        public ObservableCollection<PcbType> PcbTypes { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Rebuilds the PCB type list for the current location and then selects its first entry.
        /// Only the extension board (2) also gets the types stored in settings, appended after the
        /// two built-in ones.
        /// </summary>
        private void updatePcbTypes()
        {
            PcbTypes.Clear();

            switch (SelectedHardwareLocation.Value)
            {
                case 0: // Mainboard
                    PcbTypes.Add(new PcbType("CB18856", "NVCE1 old"));
                    PcbTypes.Add(new PcbType("CC20352", "NVCE1 current"));
                    PcbTypes.Add(new PcbType("CB77958", "NVCE2"));
                    break;

                case 1: // Daughter board
                    PcbTypes.Add(new PcbType("CB21512", "Daughter board"));
                    break;

                case 2: // Extension board
                    PcbTypes.Add(new PcbType("CB87131", "Powerlink"));
                    PcbTypes.Add(new PcbType("CB83103", "Varan"));

                    // The settings string is read and parsed again on each rebuild.
                    AdditionalExtensionBoardPcbTypes.ForEach(x => PcbTypes.Add(x));

                    break;
            }

            // This goes through the property setter, so bindings are notified whenever the
            // selection object changes.
            SelectedPcbType = PcbTypes.First();
        }

        List<PcbType> AdditionalExtensionBoardPcbTypes
        {
            // E.g. "CX1-Foo;CX2-Bar" gives two types; an empty setting gives none. An entry with
            // no '-' throws on reading. The description is everything after the first '-'.
            get => ApplicationSettings.Get<StoreHeaderViewModel, string>("", "AdditionalExtensionBoardPcbTypes")
                .Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => new PcbType(x.Split(new[] { '-' }, 2)[0], x.Split(new[] { '-' }, 2)[1])).ToList();

            // Writes each type as "Value-Description", joined with ';', under the same key the
            // getter reads, and passes updatePcbTypes to ApplicationSettings.Set.
            set => ApplicationSettings.Set<StoreHeaderViewModel, string>
            (
                string.Join(";", value.Select(x => $"{x.Value}-{x.Description}")),
                updatePcbTypes,
                "AdditionalExtensionBoardPcbTypes"
            );
        }

        /// <summary>
        /// Only starts a read; the new value arrives through the handler attached to
        /// HdwverParameter in the constructor.
        /// </summary>
        private void updateMainboardVersion()
        {
            DeviceModel.DeviceShell.Read(HdwverParameter, true, true, true, null, null, null, null);
        }

        /// <summary>
        /// Only starts a read; the new value arrives through the handler attached to
        /// PbkverParameter in the constructor.
        /// </summary>
        private void updateDaughterBoardVersion()
        {
            DeviceModel.DeviceShell.Read(PbkverParameter, true, true, true, null, null, null, null);
        }

        #endregion

        /// <summary>
        /// An immutable pair of a numeric location key and a display name; ToString gives, for
        /// example, "Daughter board (1)".
        /// </summary>
        public class HardwareLocation
        {
            #region Construction and Destruction

            public HardwareLocation(int value, string name)
            {
                Value = value;
                Name = name;
            }

            #endregion

            #region Properties

            public int Value { get; }

            public string Name { get; }

            #endregion

            #region Object Overrides

            public override string ToString()
            {
                return $"{Name} ({Value})";
            }

            #endregion

        }

        /// <summary>
        /// An immutable pair of the value written to the device and a display description; ToString
        /// gives, for example, "CB21512 (Daughter board)". It defines no equality, so the
        /// SelectedPcbType setter compares references.
        /// </summary>
        public class PcbType
        {
            #region Construction and Destruction

            public PcbType(string value, string description)
            {
                Value = value;
                Description = description;
            }

            #endregion

            #region Properties

            public string Value { get; }

            public string Description { get; }

            #endregion

            #region Object Overrides

            public override string ToString()
            {
                return $"{Value} ({Description})";
            }

            #endregion
        }

    }
}
