/*
 * Backs the overlay window that edits one set of process data objects (PDOs): it offers commands
 * to build a list of mappable device parameters, map them into PDO slots, change how many slots
 * are in use, and remove mappings. The drag-and-drop and mapping commands are static and shared by
 * every instance. They reach the owning view model through the item they receive, going from
 * mapping view model to process data object view model to this class, and obey its ReadOnly and
 * IsValidationModeOn flags. Changes to mappings run on a BackgroundWorker, which sets
 * IsUpdateActive on the owning process data object view model while it runs. When the work
 * completes, CommandManager re-evaluates every CanExecute. The converter at the end creates one
 * instance per binding from a HydraulicDeviceModel and a string that names the bus and direction.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ParameterList;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.PdoConfiguration.Properties;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Services;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.PdoConfiguration
{
    /// <summary>
    /// View-Model for the <see cref="PdoConfigurationOverlayWindow"/>.
    /// </summary>
    public class PdoConfigurationViewModel : ViewModelBase
    {



        #region Fields

        /// <summary>
        /// Backing field for IsUpdateActive; it is changed only through that setter, which raises
        /// PropertyChanged only when the value really changes.
        /// </summary>
        private bool _isUpdateActive;

        #endregion


        #region Constructors

        /// <summary>
        /// Static constructor.
        /// </summary>
        static PdoConfigurationViewModel()
        {
            // Populate the commands
            AddMappableDeviceParameterCommand = new DelegateCommand<DragDropServiceDropEventArgs>(
                x => (x.DragItem is DeviceParameter) && (x.DropItem is PdoConfigurationViewModel) && (!(x.DropItem as PdoConfigurationViewModel).ReadOnly) &&
                     ((x.DropItem as PdoConfigurationViewModel).ProcessDataObjects?.MappableDeviceParameterList?.Items?.Contains(x.DragItem as DeviceParameter) == false),
                x =>
                {
                    // Execute repeats the type and read-only tests of CanExecute, which Execute
                    // checks first; the duplicate test is done only in CanExecute.
                    if ((x.DragItem is DeviceParameter) && (x.DropItem is PdoConfigurationViewModel) && (!(x.DropItem as PdoConfigurationViewModel).ReadOnly))
                        (x.DropItem as PdoConfigurationViewModel).ProcessDataObjects.MappableDeviceParameterList.AddDeviceParameter(x.DragItem as DeviceParameter);
                });
            // The drop target here is a ProcessDataObjectMappingViewModel, meaning one PDO slot,
            // whereas AddMappableDeviceParameterCommand expects the PdoConfigurationViewModel
            // itself as the drop target.
            MapDeviceParameterDropCommand = new DelegateCommand<DragDropServiceDropEventArgs>(mapDeviceParameterCanExecute, mapDeviceParameterExecuted);
            // The help window is created by a factory lambda and shown with the application's main
            // window as its owner.
            ShowPdoConfigurationHelpOverlayWindowCommand = new DelegateCommand(
                () => ViewModelBase.ShowWindow(() => new PdoConfigurationHelpOverlayWindow(), App.CurrentApp.MainWindow, true));

            // Takes either a mapping view model, which sets the slot count up to and including
            // that mapping, or a process data object view model, which sets the count to zero.
            ChangeNumberOfMappedApplicationObjectsCommand = new DelegateCommand<ViewModelBase>(changeNumberOfMappedApplicationObjectsCanExecute, changeNumberOfMappedApplicationObjectsExecuted);
            // Removes the parameter mapped into one slot; the rules for when this is allowed are
            // in removeDeviceParameterMappingCanExecute.
            RemoveDeviceParameterMappingCommand = new DelegateCommand<ProcessDataObjectMappingViewModel>(
                    removeDeviceParameterMappingCanExecute,
                    removeDeviceParameterMappingExecuted);
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PdoConfigurationViewModel(IProcessDataObjects processDataObjects)
        {
            // Populate the remaining commands
            RemoveMappableDeviceParameterCommand = new DelegateCommand<DeviceParameter>(
                x => ((x != null) && (this.ProcessDataObjects != null) && (this.ProcessDataObjects.MappableDeviceParameterList != null) && (this.ProcessDataObjects.MappableDeviceParameterList.Items != null) && (this.ProcessDataObjects.MappableDeviceParameterList.Items.Contains(x))),
                x => { if (this.ProcessDataObjects.MappableDeviceParameterList.Items.Contains(x)) this.ProcessDataObjects.MappableDeviceParameterList.RemoveDeviceParameter(x); });

            // Created per instance rather than statically, because the parameter list context
            // depends on this instance's ProcessDataObjects; it is disabled for read-only
            // (Powerlink) sets.
            SearchCommand = new DelegateCommand<MainViewModel>(
                x => { return !this.ReadOnly; },
                x =>
                {
                    // Default is kept when ProcessDataObjects is null or is none of the eight
                    // listed types; the tests run in order and the first type that matches wins.
                    ParameterListContext parameterListContext = ParameterListContext.Default;
                    if (this.ProcessDataObjects is CanOpenReceiveProcessDataObjects)
                    {
                        parameterListContext = ParameterListContext.CanOpenRpdoConfiguration;
                    }
                    else if (this.ProcessDataObjects is LocalCanOpenReceiveProcessDataObjects)
                    {
                        parameterListContext = ParameterListContext.LocalCanOpenRpdoConfiguration;
                    }
                    else if (this.ProcessDataObjects is EtherCatReceiveProcessDataObjects)
                    {
                        parameterListContext = ParameterListContext.EtherCatRpdoConfiguration;
                    }
                    else if (this.ProcessDataObjects is PowerlinkReceiveProcessDataObjects)
                    {
                        parameterListContext = ParameterListContext.PowerlinkRpdoConfiguration;
                    }
                    else if (this.ProcessDataObjects is CanOpenTransmitProcessDataObjects)
                    {
                        parameterListContext = ParameterListContext.CanOpenTpdoConfiguration;
                    }
                    else if (this.ProcessDataObjects is LocalCanOpenTransmitProcessDataObjects)
                    {
                        parameterListContext = ParameterListContext.LocalCanOpenTpdoConfiguration;
                    }
                    else if (this.ProcessDataObjects is EtherCatTransmitProcessDataObjects)
                    {
                        parameterListContext = ParameterListContext.EtherCatTpdoConfiguration;
                    }
                    else if (this.ProcessDataObjects is PowerlinkTransmitProcessDataObjects)
                    {
                        parameterListContext = ParameterListContext.PowerlinkTpdoConfiguration;
                    }

                    // The context is written into the MainViewModel argument before the shared
                    // ShowParameterListWindowCommand runs, so the parameter list window opens with
                    // this bus and direction as its context.
                    x.ParameterListContext = parameterListContext;
                    ParameterListViewModel.ShowParameterListWindowCommand.Execute(x);
                });

            // Store view model parameters
            this.ProcessDataObjects = processDataObjects;
        }

        #endregion




        #region Commands
        /// <summary>
        /// Gets the command that adds a dropped device parameter to the mappable device parameter list.
        /// </summary>
        public static DelegateCommand<DragDropServiceDropEventArgs> AddMappableDeviceParameterCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the command that maps a dropped device parameter to a process data object mapping.
        /// </summary>
        public static DelegateCommand<DragDropServiceDropEventArgs> MapDeviceParameterDropCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the command that shows the <see cref="PdoConfigurationHelpOverlayWindow"/>.
        /// </summary>
        public static DelegateCommand ShowPdoConfigurationHelpOverlayWindowCommand
        {
            get;
            private set;
        }

        public static DelegateCommand<ViewModelBase> ChangeNumberOfMappedApplicationObjectsCommand
        {
            get;
            private set;
        }

        public static DelegateCommand<ProcessDataObjectMappingViewModel> RemoveDeviceParameterMappingCommand
        {
            get;
            private set;
        }


        public DelegateCommand<MainViewModel> SearchCommand
        {
            get;
            private set;
        }


        /// <summary>
        /// Gets the command that removes a device parameter from the mappable device parameter list.
        /// </summary>
        public DelegateCommand<DeviceParameter> RemoveMappableDeviceParameterCommand
        {
            get;
            private set;
        }
        #endregion




        #region Variables & Properties

        /// <summary>
        /// Gets value whether the ReadOnly is on or off
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                // True only for Powerlink receive or transmit sets; a null ProcessDataObjects
                // gives false, so that case is editable.
                return (this.ProcessDataObjects is PowerlinkReceiveProcessDataObjects) ||
                (this.ProcessDataObjects is PowerlinkTransmitProcessDataObjects);
            }
        }

        /// <summary>
        /// Gets value whether the help is shown or not.
        /// </summary>
        public bool ShowHelp
        {
            get
            {
                // Always the inverse of ReadOnly and ShowPowerlinkNotes, so help is hidden exactly
                // when the Powerlink notes are shown.
                return (!(this.ProcessDataObjects is PowerlinkReceiveProcessDataObjects) &&
                (!(this.ProcessDataObjects is PowerlinkTransmitProcessDataObjects)));
            }
        }

        /// <summary>
        /// Gets value whether the Powerlink notes are shown or not.
        /// </summary>
        public bool ShowPowerlinkNotes
        {
            get
            {
                return (this.ProcessDataObjects is PowerlinkReceiveProcessDataObjects) ||
                (this.ProcessDataObjects is PowerlinkTransmitProcessDataObjects);
            }
        }

        /// <summary>
        /// Gets value whether the notes area is shown expanded or collapsed.
        /// </summary>
        public bool IsNotesAreaExpanded
        {
            // Not kept in a field: it is read from ApplicationSettings with a default of true, and
            // the setter passes a callback that raises PropertyChanged.
            get { return ApplicationSettings.Get<PdoConfigurationViewModel, bool>(true); }
            set
            {
                ApplicationSettings.Set<PdoConfigurationViewModel, bool>(value, () => this.OnPropertyChanged<PdoConfigurationViewModel>(x => x.IsNotesAreaExpanded));
            }
        }

        /// <summary>
        /// Gets or sets value whether the validation mode is on or off.
        /// </summary>
        public bool IsValidationModeOn
        {
            // Stored like IsNotesAreaExpanded; when true, the mapping and remove commands apply
            // the extra checks (mappable flags, byte size, last-used slot), and the value is also
            // passed to MapApplicationObject.
            get { return ApplicationSettings.Get<PdoConfigurationViewModel, bool>(true); }
            set
            {
                ApplicationSettings.Set<PdoConfigurationViewModel, bool>(value, () => this.OnPropertyChanged<PdoConfigurationViewModel>(x => x.IsValidationModeOn));
            }
        }

        /// <summary>
        /// Gets or sets value that to be used for signaling that there is an active update in progress.
        /// </summary>
        public bool IsUpdateActive
        {
            get
            {
                return _isUpdateActive;
            }

            set
            {
                // Skipping equal values avoids needless PropertyChanged events and the binding
                // updates they trigger.
                if (value != _isUpdateActive)
                {
                    _isUpdateActive = value;

                    this.OnPropertyChanged<PdoConfigurationViewModel>(x => x.IsUpdateActive);
                }
            }
        }

        /// <summary>
        /// Gets or sets value whether the data area is shown expanded or collapsed.
        /// </summary>
        public bool IsDataAreaExpanded
        {
            get { return ApplicationSettings.Get<PdoConfigurationViewModel, bool>(true); }
            set
            {
                ApplicationSettings.Set<PdoConfigurationViewModel, bool>(value, () => this.OnPropertyChanged<PdoConfigurationViewModel>(x => x.IsDataAreaExpanded));
            }
        }

        /// <summary>
        /// Gets the title of the parent Overlay Window.
        /// </summary>
        public string Title
        {
            get
            {
                if (this.ProcessDataObjects != null)
                {
                    // Only the receive and transmit types have their own title; any other Type, or
                    // a null ProcessDataObjects, falls through to the general title below.
                    switch (this.ProcessDataObjects.Type)
                    {
                        case ProcessDataObjectType.ReceiveProcessDataObject:
                            { return Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.PdoConfiguration.Properties.Resources.PdoConfigurationOverlayWindow_ReceivePdoTitle; }

                        case ProcessDataObjectType.TransmitProcessDataObject:
                            { return Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.PdoConfiguration.Properties.Resources.PdoConfigurationOverlayWindow_TransmitPdoTitle; }

                        default:
                            { break; }
                    }
                }

                return Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.PdoConfiguration.Properties.Resources.PdoConfigurationOverlayWindow_Title;
            }
        }

        /// <summary>
        /// Gets the <see cref="ProcessDataObjects"/> collection.
        /// </summary>
        public IProcessDataObjects ProcessDataObjects
        {
            // Assigned only in the constructor and never replaced; it may be null when the
            // converter gets a value that is not a HydraulicDeviceModel.
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the selected <see cref="ProcessDataObjectMappingViewModel"/>.
        /// </summary>
        public ProcessDataObjectMappingViewModel SelectedProcessDataObjectMappingViewModel
        {
            // Plain auto-property: setting it from code raises no PropertyChanged, so bindings do
            // not see changes made outside the view.
            get;
            set;
        }

        #endregion




        #region Methods

        /// <summary>
        /// A drop is accepted only when a DeviceParameter is dragged onto a
        /// ProcessDataObjectMappingViewModel whose owning configuration is not read-only. With
        /// validation off, nothing more is checked; with validation on, the parameter must be
        /// mappable, the slot must be mappable, and the new total size must still fit in the PDO.
        /// </summary>
        private static bool mapDeviceParameterCanExecute(DragDropServiceDropEventArgs args)
        {
            DeviceParameter source = args.DragItem as DeviceParameter;

            if (source != null)
            {
                ProcessDataObjectMappingViewModel destination = args.DropItem as ProcessDataObjectMappingViewModel;

                if (destination != null)
                {
                    // The read-only flag comes from the configuration view model that owns the
                    // target slot, reached through its process data object view model.
                    if (destination.ProcessDataObjectViewModel.PdoConfigurationViewModel.ReadOnly)
                    {
                        return false;
                    }

                    // Validate the device parameter being dragged and dropped
                    if (destination.ProcessDataObjectViewModel.PdoConfigurationViewModel.IsValidationModeOn)
                    {
                        if (!source.IsCanOpenPdoMappable)
                        {
                            return false;
                        }

                        if (!destination.IsMappable)
                        {
                            return false;
                        }

                        if (destination.ProcessDataObjectViewModel.ProcessDataObject != null)
                        {
                            // Sums the sizes of the slots that already hold a parameter, then
                            // removes the target slot's own size if it is occupied, because the
                            // dropped parameter replaces it, and adds the size of the new
                            // parameter.
                            Int32 byteSize = 0;

                            IProcessDataObject ProcessDataObject = destination.ProcessDataObjectViewModel.ProcessDataObject;

                            foreach (IProcessDataObjectMapping item in ProcessDataObject.Mappings)
                            {
                                if (item.ApplicationObjectDeviceParameter != null)
                                {
                                    byteSize += item.ByteSize;
                                }
                            }

                            // Example with MaxByteSize 8 and occupied slots of 4, 2 and 2 bytes
                            // (total 8): dropping a 2-byte parameter onto one of the 2-byte slots
                            // gives 8 − 2 + 2 = 8, which is allowed; dropping it onto an empty
                            // slot gives 8 − 0 + 2 = 10 > 8, which is refused.
                            if (((byteSize - (destination.ProcessDataObjectMapping.ApplicationObjectDeviceParameter != null ? destination.ProcessDataObjectMapping.ByteSize : 0)) + CanOpenProcessDataObjectMapping.CalcByteSize(source)) > ProcessDataObject.MaxByteSize)
                            {
                                return false;
                            }
                        }
                    }

                    return true;
                }
            }

            // Reached when the dragged item is not a DeviceParameter or the drop target is not a
            // slot view model.
            return false;
        }

        /// <summary>
        /// Repeats only the type and read-only checks of the CanExecute method; the validation
        /// rules are applied by MapApplicationObject through the IsValidationModeOn value passed to
        /// it.
        /// </summary>
        private static void mapDeviceParameterExecuted(DragDropServiceDropEventArgs args)
        {
            DeviceParameter deviceParameter = args.DragItem as DeviceParameter;
            if (deviceParameter != null)
            {
                ProcessDataObjectMappingViewModel processDataObjectMappingViewModel = args.DropItem as ProcessDataObjectMappingViewModel;

                if (processDataObjectMappingViewModel != null)
                {
                    if (processDataObjectMappingViewModel.ProcessDataObjectViewModel.PdoConfigurationViewModel.ReadOnly)
                    {
                        return;
                    }

                    // Set on the calling UI thread before the worker starts; RunWorkerCompleted
                    // resets it, and BackgroundWorker raises that event on the thread that started
                    // the worker when a synchronization context such as the WPF dispatcher exists.
                    processDataObjectMappingViewModel.ProcessDataObjectViewModel.IsUpdateActive = true;

                    using (BackgroundWorker bgw = new BackgroundWorker())
                    {
                        bgw.DoWork += new DoWorkEventHandler((s, a) =>
                        {
                            if (processDataObjectMappingViewModel.ProcessDataObjectMapping != null)
                            {
                                // Runs on the worker thread and writes a static context string on
                                // DeviceParameterErrorDecorationService, which the other mapping
                                // commands overwrite with their own value.
                                DeviceParameterErrorDecorationService.CurrentContext = "MapPdoDeviceParamerter";
                                processDataObjectMappingViewModel.ProcessDataObjectViewModel.ProcessDataObject.MapApplicationObject(deviceParameter, processDataObjectMappingViewModel.ProcessDataObjectMapping, processDataObjectMappingViewModel.ProcessDataObjectViewModel.PdoConfigurationViewModel.IsValidationModeOn);
                            }
                        });

                        bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, a) =>
                        {
                            processDataObjectMappingViewModel.ProcessDataObjectViewModel.IsUpdateActive = false;

                            // Mapping changes alter slot sizes and which slot is last used without
                            // any UI input, so every command's CanExecute must be evaluated again.
                            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                        });

                        bgw.RunWorkerAsync();
                    }
                }
            }
        }

        /// <summary>
        /// A slot is accepted unless its configuration is read-only or, with validation on, the
        /// slot has a mapping but no parameter or is out of the maximum byte size. A
        /// ProcessDataObjectViewModel is always accepted with no further test; any other type is
        /// refused.
        /// </summary>
        private static bool changeNumberOfMappedApplicationObjectsCanExecute(ViewModelBase viewModel)
        {
            if (viewModel is ProcessDataObjectMappingViewModel)
            {
                var processDataObjectMappingViewModel = viewModel as ProcessDataObjectMappingViewModel;

                // Check readonly
                if (processDataObjectMappingViewModel.ProcessDataObjectViewModel.PdoConfigurationViewModel.ReadOnly)
                {
                    return false;
                }

                // Check active validation
                if (processDataObjectMappingViewModel.ProcessDataObjectViewModel.PdoConfigurationViewModel.IsValidationModeOn)
                {
                    if (processDataObjectMappingViewModel.ProcessDataObjectMapping != null)
                    {
                        if ((processDataObjectMappingViewModel.ProcessDataObjectMapping.ApplicationObjectDeviceParameter == null) || processDataObjectMappingViewModel.IsOutOfMaxByteSize)
                        {
                            return false;
                        }
                    }
                }

                return true; // Everything is fine
            }

            if (viewModel is ProcessDataObjectViewModel)
                return true;        // Everything is fine

            return false;
        }

        private static void changeNumberOfMappedApplicationObjectsExecuted(ViewModelBase viewModel)
        {
            if (viewModel is ProcessDataObjectMappingViewModel)
            {

                var processDataObjectMappingViewModel = viewModel as ProcessDataObjectMappingViewModel;

                if (processDataObjectMappingViewModel != null)
                {
                    if (processDataObjectMappingViewModel.ProcessDataObjectViewModel != null)
                    {
                        processDataObjectMappingViewModel.ProcessDataObjectViewModel.IsUpdateActive = true;

                        using (BackgroundWorker bgw = new BackgroundWorker())
                        {
                            bgw.DoWork += new DoWorkEventHandler((s, a) =>
                            {
                                if (processDataObjectMappingViewModel.ProcessDataObjectViewModel.ProcessDataObject != null)
                                {
                                    // The count starts at 1 and grows for each mapping before the
                                    // chosen one, giving its 1-based position: if it is the third
                                    // mapping, the loop adds 1 twice and then stops, giving 3. If
                                    // the mapping is not in the list, the count ends at the number
                                    // of mappings plus one.
                                    var numberOfMappedApplicationObjects = 1;
                                    var processDataObject = processDataObjectMappingViewModel.ProcessDataObjectViewModel.ProcessDataObject;

                                    foreach (var mapping in processDataObject.Mappings)
                                    {
                                        if (processDataObjectMappingViewModel.ProcessDataObjectMapping == mapping)
                                        {
                                            break;
                                        }
                                        numberOfMappedApplicationObjects++;
                                    }

                                    DeviceParameterErrorDecorationService.CurrentContext = "ChangeNumberOfMappedPdo";
                                    processDataObject.ChangeNumberOfMappedApplicationObjects(numberOfMappedApplicationObjects);
                                }
                            });

                            bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, a) =>
                            {
                                processDataObjectMappingViewModel.ProcessDataObjectViewModel.IsUpdateActive = false;

                                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                            });

                            bgw.RunWorkerAsync();
                        }
                    }
                }
            }

            // A separate if rather than else if; passing the process data object view model itself
            // clears all slots by setting the count to zero.
            if (viewModel is ProcessDataObjectViewModel)
            {
                var processDataObjectViewModel = viewModel as ProcessDataObjectViewModel;

                if (processDataObjectViewModel != null)
                {
                    processDataObjectViewModel.IsUpdateActive = true;

                    using (BackgroundWorker bgw = new BackgroundWorker())
                    {
                        bgw.DoWork += new DoWorkEventHandler((s, a) =>
                        {
                            if (processDataObjectViewModel.ProcessDataObject != null)
                            {
                                DeviceParameterErrorDecorationService.CurrentContext = "ChangeNumberOfMappedPdo";
                                processDataObjectViewModel.ProcessDataObject.ChangeNumberOfMappedApplicationObjects(0);
                            }
                        });

                        bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, a) =>
                        {
                            processDataObjectViewModel.IsUpdateActive = false;

                            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                        });

                        bgw.RunWorkerAsync();
                    }
                }
            }
        }

        /// <summary>
        /// A null argument is refused, as is a read-only bus. With validation off, any mapping may be removed.
        /// </summary>
        private static bool removeDeviceParameterMappingCanExecute(ProcessDataObjectMappingViewModel processDataObjectMappingViewModel)
        {
            if (processDataObjectMappingViewModel != null)
            {
                // Check readonly
                if (processDataObjectMappingViewModel.ProcessDataObjectViewModel.PdoConfigurationViewModel.ReadOnly)
                {
                    return false;
                }

                // Check active validation
                if (processDataObjectMappingViewModel.ProcessDataObjectViewModel.PdoConfigurationViewModel.IsValidationModeOn)
                {
                    // Only the last used mapping may be removed
                    if (!processDataObjectMappingViewModel.IsLastUsed)
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Unmaps a slot by calling MapApplicationObject with a null parameter; the last-used rule
        /// is not checked again here and is left to CanExecute.
        /// </summary>
        private static void removeDeviceParameterMappingExecuted(ProcessDataObjectMappingViewModel processDataObjectMappingViewModel)
        {
            if (processDataObjectMappingViewModel != null)
            {
                if (processDataObjectMappingViewModel.ProcessDataObjectViewModel.PdoConfigurationViewModel.ReadOnly)
                {
                    return;
                }

                using (BackgroundWorker bgw = new BackgroundWorker())
                {
                    // Set before the handlers are attached and the worker starts, so the busy
                    // state is visible before any background work begins.
                    processDataObjectMappingViewModel.ProcessDataObjectViewModel.IsUpdateActive = true;
                    bgw.DoWork += new DoWorkEventHandler((s, a) =>
                    {
                        if (processDataObjectMappingViewModel.ProcessDataObjectMapping != null)
                        {
                            processDataObjectMappingViewModel.ProcessDataObjectViewModel.ProcessDataObject.MapApplicationObject(null, processDataObjectMappingViewModel.ProcessDataObjectMapping, processDataObjectMappingViewModel.ProcessDataObjectViewModel.PdoConfigurationViewModel.IsValidationModeOn);
                        }
                    });

                    bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, a) =>
                    {
                        processDataObjectMappingViewModel.ProcessDataObjectViewModel.IsUpdateActive = false;

                        System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                    });

                    bgw.RunWorkerAsync();
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Converts a <see cref="HydraulicDeviceModel"/> into a <see cref="PdoConfigurationViewModel"/> using the specified parameter.
    /// </summary>
    [ValueConversion(typeof(HydraulicDeviceModel), typeof(PdoConfigurationViewModel))]
    public class PdoConfigurationViewModelConverter : IValueConverter
    {


        #region Methods
        /// <summary>
        /// Creates a <see cref="PdoConfigurationViewModel"/> for the process data objects named in the given parameter.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null parameter becomes an empty string, which matches no case, so the converter
            // returns null. A value that is not a HydraulicDeviceModel still produces a view
            // model, but with a null ProcessDataObjects.
            switch (parameter != null ? parameter.ToString() : "")
            {
                case "CanOpenReceiveProcessDataObjects":
                    return new PdoConfigurationViewModel((value as HydraulicDeviceModel)?.CanOpenReceiveProcessDataObjects);
                case "CanOpenTransmitProcessDataObjects":
                    return new PdoConfigurationViewModel((value as HydraulicDeviceModel)?.CanOpenTransmitProcessDataObjects);
                case "LocalCanOpenReceiveProcessDataObjects":
                    return new PdoConfigurationViewModel((value as HydraulicDeviceModel)?.LocalCanOpenReceiveProcessDataObjects);
                case "LocalCanOpenTransmitProcessDataObjects":
                    return new PdoConfigurationViewModel((value as HydraulicDeviceModel)?.LocalCanOpenTransmitProcessDataObjects);
                case "EtherCatReceiveProcessDataObjects":
                    return new PdoConfigurationViewModel((value as HydraulicDeviceModel)?.EtherCatReceiveProcessDataObjects);
                case "EtherCatTransmitProcessDataObjects":
                    return new PdoConfigurationViewModel((value as HydraulicDeviceModel)?.EtherCatTransmitProcessDataObjects);
                case "PowerlinkReceiveProcessDataObjects":
                    return new PdoConfigurationViewModel((value as HydraulicDeviceModel)?.PowerlinkReceiveProcessDataObjects);
                case "PowerlinkTransmitProcessDataObjects":
                    return new PdoConfigurationViewModel((value as HydraulicDeviceModel)?.PowerlinkTransmitProcessDataObjects);
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        /// <exception cref="NotSupportedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Because converting back throws, any binding that uses this converter must be
            // one-way.
            throw new NotSupportedException();
        }
        #endregion
    }
}
