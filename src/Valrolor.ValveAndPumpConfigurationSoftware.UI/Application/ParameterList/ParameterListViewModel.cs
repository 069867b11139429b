/*
 * Backs the parameter list window for the selected device. It turns the device's parameters into
 * tree items and holds the search, sort, group, access and data-type filter state the view binds
 * to. It also offers commands that send a chosen parameter to the device's custom list, data
 * logger trigger or channels, analog outputs, or process data object mappings. The constructor
 * reads MainViewModel.ParameterListContext once to preset the filters and then resets it to
 * Default, so callers must set the context before the view model is built. Each parameter command
 * wraps one private helper whose checkOnlyCanExecute flag lets canExecute and execute test the
 * same conditions.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CustomDeviceParameterList;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects;
using Valrolor.Windows;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ParameterList
{
    using ApplicationSettings = Valrolor.Common.ApplicationSettings;
    public partial class ParameterListViewModel : ViewModelBase
    {
        #region Constructors

        /// <summary>
        /// Must run after MainViewModel.ParameterListContext has been set for this window, because
        /// the value is read once here to choose the filter presets and is then cleared.
        /// </summary>
        public ParameterListViewModel(MainViewModel mainViewModel)
        {
            // Kept for the whole life of the view model; the helpers below read
            // SelectedDeviceShell through it on every canExecute query, so they follow whatever
            // device is selected at that moment.
            MainViewModel = mainViewModel;

            switch (MainViewModel.ParameterListContext)
            {
                // Data logger trigger and channel contexts keep the integer, unsigned and double
                // types visible and hide string and datablock types. This matches the data logger
                // helpers below, which accept only IntegerDeviceParameter and
                // DoubleDeviceParameter. Because two data type filters are off,
                // IsExtendedSearchActive reads true as soon as the window opens.
                case ParameterListContext.DataLoggerTrigger:
                case ParameterListContext.DataLoggerChannel1:
                case ParameterListContext.DataLoggerChannel2:
                case ParameterListContext.DataLoggerChannel3:
                case ParameterListContext.DataLoggerChannel4:
                    // Goes through the property setter, so a stored group is cleared and the group
                    // text notification is raised even during construction.
                    SelectedDeviceParameterGroup = null;
                    AccessFilterType = AccessFilterType.All;
                    IsPdoMappableParameterFilterActive = false;
                    IsModifiedParameterFilterActive = false;
                    IsIntegerDataTypeFilterActive = true;
                    IsUnsignedDataTypeFilterActive = true;
                    IsDoubleDataTypeFilterActive = true;
                    IsStringDataTypeFilterActive = false;
                    IsDatablockDataTypeFilterActive = false;
                    break;

                // Receive and transmit PDO configuration contexts for every bus keep all data
                // types visible and switch on the PDO-mappable filter. With that filter on,
                // IsExtendedSearchActive is true and the clear command starts enabled.
                case ParameterListContext.CanOpenRpdoConfiguration:
                case ParameterListContext.LocalCanOpenRpdoConfiguration:
                case ParameterListContext.EtherCatRpdoConfiguration:
                case ParameterListContext.PowerlinkRpdoConfiguration:
                case ParameterListContext.CanOpenTpdoConfiguration:
                case ParameterListContext.LocalCanOpenTpdoConfiguration:
                case ParameterListContext.EtherCatTpdoConfiguration:
                case ParameterListContext.PowerlinkTpdoConfiguration:
                    SelectedDeviceParameterGroup = null;
                    AccessFilterType = AccessFilterType.All;
                    // This is the only preset in the constructor that turns the mappable filter
                    // on; every other path leaves it at its field default of false.
                    IsPdoMappableParameterFilterActive = true;
                    IsModifiedParameterFilterActive = false;
                    IsIntegerDataTypeFilterActive = true;
                    IsUnsignedDataTypeFilterActive = true;
                    IsDoubleDataTypeFilterActive = true;
                    IsStringDataTypeFilterActive = true;
                    IsDatablockDataTypeFilterActive = true;
                    break;

                // The custom parameter context changes no filter, so the field initializers stay
                // in force: all data type filters on, mappable and modified filters off, no group.
                // Any context not listed, such as Default, takes the same path.
                case ParameterListContext.CustomDeviceParameter:
                    break;
            }

            // The context is consumed here. Resetting it means a later window opened without
            // setting a context gets no presets, instead of repeating this one.
            MainViewModel.ParameterListContext = ParameterListContext.Default;

            // Selecting a tree item only stores it. SelectedTreeItem compares by reference, so
            // selecting the same item again raises no notification.
            SelectDeviceParameterCommand = new DelegateCommand<ITreeItem>(x => SelectedTreeItem = x);

            // Each pair below sends canExecute and execute to one helper. The x as DeviceParameter
            // cast turns any other IDeviceParameter implementation into null, and every helper
            // treats null as not executable.
            AddCustomDeviceParameterCommand = new DelegateCommand<IDeviceParameter>(
                canExecute: x => { return executeAddCustomDeviceParameterCommand(true, x as DeviceParameter); },
                execute: x => { executeAddCustomDeviceParameterCommand(false, x as DeviceParameter); });

            // Enabled only for parameters already in the custom list; it is the counterpart of the
            // add command above.
            RemoveCustomDeviceParameterCommand = new DelegateCommand<IDeviceParameter>(
                canExecute: x => { return executeRemoveCustomDeviceParameterCommand(true, x as DeviceParameter); },
                execute: x => { executeRemoveCustomDeviceParameterCommand(false, x as DeviceParameter); });

            // Unlike the channel commands, the trigger has a single target, so no index is passed.
            SetAsDataLoggerTriggerParameterCommand = new DelegateCommand<IDeviceParameter>(
                canExecute: x => { return executeSetAsDataLoggerTriggerParameterCommand(true, x as DeviceParameter); },
                execute: x => { executeSetAsDataLoggerTriggerParameterCommand(false, x as DeviceParameter); });

            // The four channel commands differ only in their zero-based channel index: Channel1
            // uses 0 and Channel4 uses 3.
            SetAsDataLoggerChannel1ParameterCommand = new DelegateCommand<IDeviceParameter>(
                canExecute: x => { return executeSetAsDataLoggerChannelParameterCommand(true, x as DeviceParameter, 0); },
                execute: x => { executeSetAsDataLoggerChannelParameterCommand(false, x as DeviceParameter, 0); });

            SetAsDataLoggerChannel2ParameterCommand = new DelegateCommand<IDeviceParameter>(
                canExecute: x => { return executeSetAsDataLoggerChannelParameterCommand(true, x as DeviceParameter, 1); },
                execute: x => { executeSetAsDataLoggerChannelParameterCommand(false, x as DeviceParameter, 1); });

            SetAsDataLoggerChannel3ParameterCommand = new DelegateCommand<IDeviceParameter>(
                canExecute: x => { return executeSetAsDataLoggerChannelParameterCommand(true, x as DeviceParameter, 2); },
                execute: x => { executeSetAsDataLoggerChannelParameterCommand(false, x as DeviceParameter, 2); });

            SetAsDataLoggerChannel4ParameterCommand = new DelegateCommand<IDeviceParameter>(
                canExecute: x => { return executeSetAsDataLoggerChannelParameterCommand(true, x as DeviceParameter, 3); },
                execute: x => { executeSetAsDataLoggerChannelParameterCommand(false, x as DeviceParameter, 3); });

            // The two analog output commands call separate helpers instead of sharing one indexed
            // helper, because each output is a named property of ExternalOutputs.
            MapToAnalogOutput0Command = new DelegateCommand<IDeviceParameter>(
                canExecute: x => { return executeMapToAnalogOutput0Command(true, x as DeviceParameter); },
                execute: x => { executeMapToAnalogOutput0Command(false, x as DeviceParameter); });

            MapToAnalogOutput1Command = new DelegateCommand<IDeviceParameter>(
                canExecute: x => { return executeMapToAnalogOutput1Command(true, x as DeviceParameter); },
                execute: x => { executeMapToAnalogOutput1Command(false, x as DeviceParameter); });

            // canExecute rejects parameters whose device model is not IHydraulicDeviceModel before
            // the chain is dereferenced. After that guard, x.DeviceShell in the next statement is
            // known to be non-null.
            AddToMappableRpdoParameterCommand = new DelegateCommand<IDeviceParameter>(
                canExecute: x =>
                {
                    if (!(x?.DeviceShell?.DeviceModel is IHydraulicDeviceModel)) return false;

                    // The cast gives the ?? expression the type IProcessDataObjects. The CANopen
                    // receive objects are preferred, and the EtherCAT ones are used only when the
                    // CANopen property is null.
                    var pdo =
                        (IProcessDataObjects)(x.DeviceShell.DeviceModel as IHydraulicDeviceModel)?.CanOpenReceiveProcessDataObjects ??
                        (x.DeviceShell.DeviceModel as IHydraulicDeviceModel)?.EtherCatReceiveProcessDataObjects;

                    // Passes the chosen pdo in check mode, so the command is enabled whenever
                    // either receive object set exists and the parameter is a DeviceParameter.
                    return executeAddToMappableRpdoParameterCommand(true, pdo, x as DeviceParameter);
                },
                execute: x =>
                {
                    // execute repeats the selection with null-conditional access instead of the
                    // type guard. If the model is not IHydraulicDeviceModel, pdo ends up null and
                    // the helper returns false without doing anything.
                    var pdo =
                        (IProcessDataObjects)((x?.DeviceShell?.DeviceModel) as IHydraulicDeviceModel)?.CanOpenReceiveProcessDataObjects ??
                        ((x?.DeviceShell?.DeviceModel) as IHydraulicDeviceModel)?.EtherCatReceiveProcessDataObjects;

                    executeAddToMappableRpdoParameterCommand(false, pdo, x as DeviceParameter);
                });

            // Transmit counterpart of the receive command. CANopen transmit objects take
            // precedence, EtherCAT transmit objects are the fallback, and a model that is not
            // IHydraulicDeviceModel disables the command.
            AddToMappableTpdoParameterCommand = new DelegateCommand<IDeviceParameter>(
                canExecute: x =>
                {
                    if (!(x?.DeviceShell?.DeviceModel is IHydraulicDeviceModel)) return false;

                    var pdo =
                        (IProcessDataObjects)(x.DeviceShell.DeviceModel as IHydraulicDeviceModel)?.CanOpenTransmitProcessDataObjects ??
                        (x.DeviceShell.DeviceModel as IHydraulicDeviceModel)?.EtherCatTransmitProcessDataObjects;
                    
                    return executeAddToMappableTpdoParameterCommand(true, pdo, x as DeviceParameter);
                },
                execute: x =>
                {
                    var pdo =
                        (IProcessDataObjects)((x?.DeviceShell?.DeviceModel) as IHydraulicDeviceModel)?.CanOpenTransmitProcessDataObjects ??
                        ((x?.DeviceShell?.DeviceModel) as IHydraulicDeviceModel)?.EtherCatTransmitProcessDataObjects;

                    // Same null path as the receive execute: with no transmit object set, nothing
                    // is mapped and no overlay opens.
                    executeAddToMappableTpdoParameterCommand(false, pdo, x as DeviceParameter);
                });
        }

        #endregion Constructors

        #region Public specific Commands

        /// <summary>
        /// Enabled only once the selected device model reports Initialized. The property pattern
        /// also yields false when MainViewModel, the shell or the model is null.
        /// </summary>
        public static DelegateCommand<MainViewModel> ShowParameterListWindowCommand { get; private set; } = new(
            canExecute: x => x?.SelectedDeviceShell?.DeviceModel is { State: DeviceModelState.Initialized },
            execute: x =>
            {
                // The context is saved first because this view model's constructor resets the
                // MainViewModel's copy to Default. The saved value is then written into the view
                // model's own ParameterListContext.
                var contextSave = x.ParameterListContext;
                // The window's DataContext is cast to this view model to give it the saved context
                // and a reference to its own window.
                var window = ShowWindow(() => new ParameterListWindow(x), App.CurrentApp.MainWindow, true);
                ((ParameterListViewModel)window.DataContext).ParameterListContext = contextSave;
                ((ParameterListViewModel)window.DataContext).CurrentWindow = window;
            });

        /// <summary>
        /// Sets the view model's ParameterListContext to Default in every case. The filter presets
        /// chosen in the constructor still follow whatever context MainViewModel held when the view
        /// model was built.
        /// </summary>
        public static DelegateCommand<MainViewModel> ShowParameterListWithoutContextWindowCommand { get; private set; } = new(
            canExecute: x => x?.SelectedDeviceShell?.DeviceModel is { State: DeviceModelState.Initialized },
            execute: x =>
            {
                var window = ShowWindow(() => new ParameterListWindow(x), App.CurrentApp.MainWindow, true);
                ((ParameterListViewModel)window.DataContext).ParameterListContext = ParameterListContext.Default;
                ((ParameterListViewModel)window.DataContext).CurrentWindow = window;
            });

        /// <summary>
        /// Uses the generic CloseWindow method group as the execute delegate, so no command
        /// parameter is needed to find the ParameterListWindow to close.
        /// </summary>
        public static DelegateCommand CloseParameterListWindowCommand { get; private set; } = new(
            execute: CloseWindow<ParameterListWindow>);

        /// <summary>
        /// Enabled only while some filter differs from the values IsExtendedSearchActive checks.
        /// execute restores exactly those values, after which IsExtendedSearchActive reads false
        /// and the command disables itself. SearchText, sorting and selection are left untouched.
        /// </summary>
        public static DelegateCommand<ParameterListViewModel> ClearExtendedSearchCommand { get; private set; } = new(
            canExecute: x => x?.IsExtendedSearchActive == true,
            execute: x =>
            {
                // Each setter raises its own notification, and IsExtendedSearchActive's, only when
                // its value actually changes. Flags already at their target value stay silent.
                x.AccessFilterType = AccessFilterType.All;
                x.IsPdoMappableParameterFilterActive = false;
                x.IsModifiedParameterFilterActive = false;
                x.IsIntegerDataTypeFilterActive = true;
                x.IsUnsignedDataTypeFilterActive = true;
                x.IsDoubleDataTypeFilterActive = true;
                x.IsStringDataTypeFilterActive = true;
                x.IsDatablockDataTypeFilterActive = true;
                x.SelectedDeviceParameterGroup = null;
            });

        public static DelegateCommand SingleUpdateCommand { get; private set; } = new(
           execute: () =>
           {
               // Only sets a request flag on the monitor reached through
               // DeviceParameterMonitor.Current. The reading itself happens outside this view
               // model, so execute returns at once.
               DeviceParameterMonitor.Current.IsSingleUpdateRequested = true;
           });

        public static DelegateCommand<ParameterListViewModel> CollapseTreeItemsCommand { get; private set; } = new(
            execute: x =>
                {
                    // Setting the flag also clears ExpandAllTreeItems; see the
                    // CollapseAllTreeItems setter for why only the move to true is announced.
                    x.CollapseAllTreeItems = true;
                });

        public static DelegateCommand<ParameterListViewModel> ExpandTreeItemsCommand { get; private set; } = new(
            execute: x =>
                {
                    // Mirror of the collapse command; the setter clears CollapseAllTreeItems
                    // before notifying.
                    x.ExpandAllTreeItems = true;
                });

        #endregion Public specific Commands

        #region Public Commands

        public DelegateCommand<ITreeItem> SelectDeviceParameterCommand { get; private set; }

        public DelegateCommand<IDeviceParameter> AddCustomDeviceParameterCommand { get; private set; }

        public DelegateCommand<IDeviceParameter> RemoveCustomDeviceParameterCommand { get; private set; }

        public DelegateCommand<IDeviceParameter> SetAsDataLoggerTriggerParameterCommand { get; private set; }

        public DelegateCommand<IDeviceParameter> SetAsDataLoggerChannel1ParameterCommand { get; private set; }

        public DelegateCommand<IDeviceParameter> SetAsDataLoggerChannel2ParameterCommand { get; private set; }

        public DelegateCommand<IDeviceParameter> SetAsDataLoggerChannel3ParameterCommand { get; private set; }

        public DelegateCommand<IDeviceParameter> SetAsDataLoggerChannel4ParameterCommand { get; private set; }

        public DelegateCommand<IDeviceParameter> MapToAnalogOutput0Command { get; private set; }

        public DelegateCommand<IDeviceParameter> MapToAnalogOutput1Command { get; private set; }

        public DelegateCommand<IDeviceParameter> AddToMappableRpdoParameterCommand { get; private set; }

        public DelegateCommand<IDeviceParameter> AddToMappableTpdoParameterCommand { get; private set; }

        #endregion Public Commands

        #region Public Properties

        public MainViewModel MainViewModel { get; private set; }

        /// <summary>
        /// Always returns true and carries no state. UpdateRequired raises its change notification
        /// so that anything bound to it re-reads on demand.
        /// </summary>
        public bool IsUpdateRequired
        {
            get { return true; }
        }

        /// <summary>
        /// Set only by the static show commands after the window exists. The constructor's filter
        /// presets come from MainViewModel, not from this property.
        /// </summary>
        public ParameterListContext ParameterListContext { get; private set; }

        /// <summary>
        /// The rows TreeFilterConverter filters and sorts: one tree item per parameter of the
        /// selected device.
        /// </summary>
        public IList<ITreeItem> TreeItems => MainViewModel?.SelectedDeviceShell?.DeviceParameterList.GetAll()
            .Select(x => (ITreeItem)new TreeItem(x, x.CanOpenAddress, x.ProfibusAddress, x.SercosAddress)).ToList();

        /// <summary>
        /// The window that shows this view model, set by the static show commands after ShowWindow
        /// returns; it is null until then.
        /// </summary>
        public Window CurrentWindow { get; private set; }

        /// <summary>
        /// Collapse and expand work as one-shot, mutually exclusive flags. Setting one to true
        /// clears the other without a notification for the cleared flag, and only the move to true
        /// is announced. Example: after a collapse (Collapse true), an expand sets Expand true and
        /// Collapse false, so a later collapse is a real change and fires again. Repeating the same
        /// command while its flag is already true changes nothing and raises nothing.
        /// </summary>
        public bool CollapseAllTreeItems
        {
            get => _collapseAllTreeItems;
            set
            {
                if (value != _collapseAllTreeItems)
                {
                    _collapseAllTreeItems = value;
                    // Reads back the value just assigned. The other flag is cleared before the
                    // notification, so a view reacting to it already sees the other flag as false.
                    if (CollapseAllTreeItems)
                    {
                        ExpandAllTreeItems = false;

                        OnPropertyChanged<ParameterListViewModel>(x => x.CollapseAllTreeItems);
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of CollapseAllTreeItems with the roles swapped.
        /// </summary>
        public bool ExpandAllTreeItems
        {
            get => _expandAllTreeItems;
            set
            {
                if (value != _expandAllTreeItems)
                {
                    _expandAllTreeItems = value;
                    if (ExpandAllTreeItems)
                    {
                        CollapseAllTreeItems = false;

                        OnPropertyChanged<ParameterListViewModel>(x => x.ExpandAllTreeItems);
                    }
                }
            }
        }

        /// <summary>
        /// Stored through ApplicationSettings with ParameterListViewModel as the type argument
        /// instead of a field. true is passed to Get, and Set receives a callback that raises this
        /// property's notification.
        /// </summary>
        public bool IsFilterAreaExpanded
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(true);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.IsFilterAreaExpanded));
        }

        /// <summary>
        /// All seven filter flags follow one pattern: a real change updates the field and also
        /// raises IsExtendedSearchActive, because that computed property reads every one of them.
        /// </summary>
        public bool IsPdoMappableParameterFilterActive
        {
            get => _isPdoMappableParameterFilterActive;
            set
            {
                if (value != _isPdoMappableParameterFilterActive)
                {
                    _isPdoMappableParameterFilterActive = value;

                    OnPropertyChanged<ParameterListViewModel>(x => x.IsPdoMappableParameterFilterActive);
                    OnPropertyChanged<ParameterListViewModel>(x => x.IsExtendedSearchActive);
                }
            }
        }

        public bool IsModifiedParameterFilterActive
        {
            get => _isModifiedParameterFilterActive;
            set
            {
                if (value != _isModifiedParameterFilterActive)
                {
                    _isModifiedParameterFilterActive = value;

                    OnPropertyChanged<ParameterListViewModel>(x => x.IsModifiedParameterFilterActive);
                    OnPropertyChanged<ParameterListViewModel>(x => x.IsExtendedSearchActive);
                }
            }
        }

        public bool IsIntegerDataTypeFilterActive
        {
            get => _isIntegerDataTypeFilterActive;
            set
            {
                if (value != _isIntegerDataTypeFilterActive)
                {
                    _isIntegerDataTypeFilterActive = value;

                    OnPropertyChanged<ParameterListViewModel>(x => x.IsIntegerDataTypeFilterActive);
                    OnPropertyChanged<ParameterListViewModel>(x => x.IsExtendedSearchActive);
                }
            }
        }

        public bool IsUnsignedDataTypeFilterActive
        {
            get => _isUnsignedDataTypeFilterActive;
            set
            {
                if (value != _isUnsignedDataTypeFilterActive)
                {
                    _isUnsignedDataTypeFilterActive = value;

                    OnPropertyChanged<ParameterListViewModel>(x => x.IsUnsignedDataTypeFilterActive);
                    OnPropertyChanged<ParameterListViewModel>(x => x.IsExtendedSearchActive);
                }
            }
        }

        public bool IsDoubleDataTypeFilterActive
        {
            get => _isDoubleDataTypeFilterActive;
            set
            {
                if (value != _isDoubleDataTypeFilterActive)
                {
                    _isDoubleDataTypeFilterActive = value;

                    OnPropertyChanged<ParameterListViewModel>(x => x.IsDoubleDataTypeFilterActive);
                    OnPropertyChanged<ParameterListViewModel>(x => x.IsExtendedSearchActive);
                }
            }
        }

        public bool IsStringDataTypeFilterActive
        {
            get => _isStringDataTypeFilterActive;
            set
            {
                if (value != _isStringDataTypeFilterActive)
                {
                    _isStringDataTypeFilterActive = value;

                    OnPropertyChanged<ParameterListViewModel>(x => x.IsStringDataTypeFilterActive);
                    OnPropertyChanged<ParameterListViewModel>(x => x.IsExtendedSearchActive);
                }
            }
        }

        public bool IsDatablockDataTypeFilterActive
        {
            get => _isDatablockDataTypeFilterActive;
            set
            {
                if (value != _isDatablockDataTypeFilterActive)
                {
                    _isDatablockDataTypeFilterActive = value;

                    OnPropertyChanged<ParameterListViewModel>(x => x.IsDatablockDataTypeFilterActive);
                    OnPropertyChanged<ParameterListViewModel>(x => x.IsExtendedSearchActive);
                }
            }
        }

        /// <summary>
        /// SearchText is not part of IsExtendedSearchActive. Changing it raises only its own
        /// notification and never enables the clear command.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                if (value != _searchText)
                {
                    _searchText = value;

                    OnPropertyChanged<ParameterListViewModel>(x => x.SearchText);
                }
            }
        }

        /// <summary>
        /// Sorting starts at ShortName with the default ListSortDirection, which is Ascending.
        /// </summary>
        public SortColumn SortColumn
        {
            get => _sortColumn;
            set
            {
                if (value != _sortColumn)
                {
                    _sortColumn = value;

                    OnPropertyChanged<ParameterListViewModel>(x => x.SortColumn);
                }
            }
        }

        public ListSortDirection SortDirection
        {
            get => _sortDirection;
            set
            {
                if (value != _sortDirection)
                {
                    _sortDirection = value;

                    OnPropertyChanged<ParameterListViewModel>(x => x.SortDirection);
                }
            }
        }

        /// <summary>
        /// Compared by reference rather than with Equals, so a different but equal tree item still
        /// counts as a new selection.
        /// </summary>
        public ITreeItem SelectedTreeItem
        {
            get => _selectedTreeItem;
            set
            {
                if (!ReferenceEquals(value, _selectedTreeItem))
                {
                    _selectedTreeItem = value;

                    OnPropertyChanged<ParameterListViewModel>(x => x.SelectedTreeItem);
                }
            }
        }

        /// <summary>
        /// Uses Equals for the change test but stores null for both null and the
        /// AllDeviceParameterGroup sentinel. Together these mean "all groups" and "no group" are
        /// one state for IsExtendedSearchActive and DeviceParameterGroupFilterText. Example:
        /// picking the sentinel while a group is set stores null and makes IsExtendedSearchActive
        /// false if no other filter is active.
        /// </summary>
        public DeviceParameterGroup SelectedDeviceParameterGroup
        {
            get => _selectedDeviceParameterGroup;
            set
            {
                if (!Equals(value, _selectedDeviceParameterGroup))
                {
                    _selectedDeviceParameterGroup =
                        (value == null || ReferenceEquals(value, DeviceParameterGroupListConverter.AllDeviceParameterGroup)) ? null : value;

                    OnPropertyChanged<ParameterListViewModel>(x => x.SelectedDeviceParameterGroup);
                    // DeviceParameterGroupFilterText is computed from the group and has no setter
                    // of its own, so its notification must be raised here.
                    OnPropertyChanged<ParameterListViewModel>(x => x.DeviceParameterGroupFilterText);
                    OnPropertyChanged<ParameterListViewModel>(x => x.IsExtendedSearchActive);
                }
            }
        }

        /// <summary>
        /// Shows the localized description of the stored group, or the resource text for all groups
        /// when the stored group is null.
        /// </summary>
        public string DeviceParameterGroupFilterText
        {
            get => SelectedDeviceParameterGroup != null
                ? SelectedDeviceParameterGroup.LocalizedDescription.ToString()
                : Properties.Resources.FilterAreaUserControl_AllDeviceParameterGroupsFilterText;
        }

        /// <summary>
        /// Any value other than All makes IsExtendedSearchActive true; ClearExtendedSearchCommand
        /// and both constructor presets set it back to All.
        /// </summary>
        public AccessFilterType AccessFilterType
        {
            get => _accessFilterType;
            set
            {
                if (value != _accessFilterType)
                {
                    _accessFilterType = value;

                    OnPropertyChanged<ParameterListViewModel>(x => x.AccessFilterType);
                    OnPropertyChanged<ParameterListViewModel>(x => x.IsExtendedSearchActive);
                }
            }
        }

        /// <summary>
        /// True when any filter departs from the values ClearExtendedSearchCommand restores;
        /// SearchText is not considered. Example: unticking only the string data type makes it
        /// true, and ticking it again makes it false.
        /// </summary>
        public bool IsExtendedSearchActive
        {
            get => AccessFilterType != AccessFilterType.All
                || IsIntegerDataTypeFilterActive == false
                || IsUnsignedDataTypeFilterActive == false
                || IsDoubleDataTypeFilterActive == false
                || IsStringDataTypeFilterActive == false
                || IsDatablockDataTypeFilterActive == false
                || IsPdoMappableParameterFilterActive
                || IsModifiedParameterFilterActive
                || SelectedDeviceParameterGroup != null;
        }

        /// <summary>
        /// Column visibility settings follow the IsFilterAreaExpanded pattern. Each passes a bool
        /// to Get: false for FirmwareXmlIndex and ObjectCode, true for every other column.
        /// </summary>
        public bool ShowCanOpenAddressColumn
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(true);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShowCanOpenAddressColumn));
        }

        public bool ShowFirmwareXmlIndexColumn
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(false);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShowFirmwareXmlIndexColumn));
        }

        public bool ShowObjectCodeColumn
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(false);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShowObjectCodeColumn));
        }

        public bool ShowProfibusAddressColumn
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(true);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShowProfibusAddressColumn));
        }

        public bool ShowSercosAddressColumn
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(true);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShowSercosAddressColumn));
        }

        public bool ShowSercosAttrColumn
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(true);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShowSercosAttrColumn));
        }

        public bool ShowSercosProtocolsColumn
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(true);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShowSercosProtocolsColumn));
        }

        public bool ShowShortNameColumn
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(true);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShowShortNameColumn));
        }

        public bool ShowDataTypeColumn
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(true);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShowDataTypeColumn));
        }

        public bool ShowParameterNameColumn
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(true);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShowParameterNameColumn));
        }

        public bool ShowValueColumn
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(true);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShowValueColumn));
        }

        public bool ShowUnitColumn
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(true);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShowUnitColumn));
        }

        public bool ShowRangeColumn
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(true);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShowRangeColumn));
        }

        public bool ShowDescriptionColumn
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(true);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShowDescriptionColumn));
        }

        public bool ShowBlkColumn
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(true);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShowBlkColumn));
        }

        public bool ShowDefColumn
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(true);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShowDefColumn));
        }

        public bool ShowDscColumn
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(true);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShowDscColumn));
        }

        public bool ShowCmtColumn
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(true);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShowCmtColumn));
        }

        public bool ShowAccessTypeColumn
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(true);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShowAccessTypeColumn));
        }

        public bool ShowCanSupportedProtocolsColumn
        {
            get => ApplicationSettings.Get<ParameterListViewModel, bool>(true);
            set => ApplicationSettings.Set<ParameterListViewModel, bool>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShowCanSupportedProtocolsColumn));
        }

        /// <summary>
        /// Column widths follow the same pattern with a double passed to Get for each column, for
        /// example 136 for the CANopen address column and 50 for the firmware XML index and object
        /// code columns.
        /// </summary>
        public double CanOpenAddressColumnWidth
        {
            get => ApplicationSettings.Get<ParameterListViewModel, double>(136d);
            set => ApplicationSettings.Set<ParameterListViewModel, double>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.CanOpenAddressColumnWidth));
        }

        public double FirmwareXmlIndexColumnWidth
        {
            get => ApplicationSettings.Get<ParameterListViewModel, double>(50d);
            set => ApplicationSettings.Set<ParameterListViewModel, double>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.FirmwareXmlIndexColumnWidth));
        }

        public double ObjectCodeColumnWidth
        {
            get => ApplicationSettings.Get<ParameterListViewModel, double>(50d);
            set => ApplicationSettings.Set<ParameterListViewModel, double>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ObjectCodeColumnWidth));
        }

        public double ProfibusAddressColumnWidth
        {
            get => ApplicationSettings.Get<ParameterListViewModel, double>(130d);
            set => ApplicationSettings.Set<ParameterListViewModel, double>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ProfibusAddressColumnWidth));
        }

        public double SercosAddressColumnWidth
        {
            get => ApplicationSettings.Get<ParameterListViewModel, double>(130d);
            set => ApplicationSettings.Set<ParameterListViewModel, double>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.SercosAddressColumnWidth));
        }

        public double SercosAttrColumnWidth
        {
            get => ApplicationSettings.Get<ParameterListViewModel, double>(99d);
            set => ApplicationSettings.Set<ParameterListViewModel, double>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.SercosAttrColumnWidth));
        }

        public double SercosProtocolsColumnWidth
        {
            get => ApplicationSettings.Get<ParameterListViewModel, double>(99d);
            set => ApplicationSettings.Set<ParameterListViewModel, double>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.SercosProtocolsColumnWidth));
        }

        public double ShortNameColumnWidth
        {
            get => ApplicationSettings.Get<ParameterListViewModel, double>(100d);
            set => ApplicationSettings.Set<ParameterListViewModel, double>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ShortNameColumnWidth));
        }

        public double DataTypeColumnWidth
        {
            get => ApplicationSettings.Get<ParameterListViewModel, double>(65d);
            set => ApplicationSettings.Set<ParameterListViewModel, double>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.DataTypeColumnWidth));
        }

        public double ParameterNameColumnWidth
        {
            get => ApplicationSettings.Get<ParameterListViewModel, double>(170d);
            set => ApplicationSettings.Set<ParameterListViewModel, double>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ParameterNameColumnWidth));
        }

        public double ValueColumnWidth
        {
            get => ApplicationSettings.Get<ParameterListViewModel, double>(170d);
            set => ApplicationSettings.Set<ParameterListViewModel, double>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.ValueColumnWidth));
        }

        public double UnitColumnWidth
        {
            get => ApplicationSettings.Get<ParameterListViewModel, double>(60d);
            set => ApplicationSettings.Set<ParameterListViewModel, double>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.UnitColumnWidth));
        }

        public double RangeColumnWidth
        {
            get => ApplicationSettings.Get<ParameterListViewModel, double>(100d);
            set => ApplicationSettings.Set<ParameterListViewModel, double>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.RangeColumnWidth));
        }

        public double DescriptionColumnWidth
        {
            get => ApplicationSettings.Get<ParameterListViewModel, double>(170d);
            set => ApplicationSettings.Set<ParameterListViewModel, double>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.DescriptionColumnWidth));
        }

        public double BlkColumnWidth
        {
            get => ApplicationSettings.Get<ParameterListViewModel, double>(99d);
            set => ApplicationSettings.Set<ParameterListViewModel, double>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.BlkColumnWidth));
        }

        public double DefColumnWidth
        {
            get => ApplicationSettings.Get<ParameterListViewModel, double>(100d);
            set => ApplicationSettings.Set<ParameterListViewModel, double>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.DefColumnWidth));
        }

        public double DscColumnWidth
        {
            get => ApplicationSettings.Get<ParameterListViewModel, double>(99d);
            set => ApplicationSettings.Set<ParameterListViewModel, double>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.DscColumnWidth));
        }

        public double CmtColumnWidth
        {
            get => ApplicationSettings.Get<ParameterListViewModel, double>(99d);
            set => ApplicationSettings.Set<ParameterListViewModel, double>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.CmtColumnWidth));
        }

        public double AccessTypeColumnWidth
        {
            get => ApplicationSettings.Get<ParameterListViewModel, double>(100d);
            set => ApplicationSettings.Set<ParameterListViewModel, double>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.AccessTypeColumnWidth));
        }

        public double CanSupportedProtocolsColumnWidth
        {
            get => ApplicationSettings.Get<ParameterListViewModel, double>(170d);
            set => ApplicationSettings.Set<ParameterListViewModel, double>(value, onChange: () => OnPropertyChanged<ParameterListViewModel>(x => x.CanSupportedProtocolsColumnWidth));
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Call whenever consumers bound to IsUpdateRequired should re-evaluate; the property value
        /// itself never changes.
        /// </summary>
        public void UpdateRequired()
        {
            OnPropertyChanged<ParameterListViewModel>(x => x.IsUpdateRequired);
        }

        #endregion Public Methods

        #region Private  Methods

        /// <summary>
        /// Serves both the canExecute and execute paths of the add command. The device model must
        /// be a HydraulicDeviceModel with a non-null custom list, and the parameter must be
        /// non-null. In check mode the result depends on whether the parameter is already listed;
        /// in execute mode Add is called and true is returned.
        /// </summary>
        private bool executeAddCustomDeviceParameterCommand(
            bool checkOnlyCanExecute,
            DeviceParameter deviceParameter)
        {
            if (MainViewModel?.SelectedDeviceShell?.DeviceModel is HydraulicDeviceModel hydraulicDeviceModel &&
                hydraulicDeviceModel.CustomDeviceParameterList != null &&
                deviceParameter != null)
            {
                if (checkOnlyCanExecute)
                {
                    // Enabled only when no entry's DeviceParameter is this same object by
                    // reference, so an equal but separate parameter object would still count as
                    // absent.
                    return
                        hydraulicDeviceModel.CustomDeviceParameterList.All(
                            y => !ReferenceEquals(y.DeviceParameter, deviceParameter));
                }
                hydraulicDeviceModel.CustomDeviceParameterList.Add(deviceParameter);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enabled only when some entry of the custom list refers to this exact parameter object by
        /// reference. execute then passes the parameter itself, not the entry, to Remove.
        /// </summary>
        private bool executeRemoveCustomDeviceParameterCommand(
            bool checkOnlyCanExecute,
            DeviceParameter deviceParameter)
        {
            if (MainViewModel?.SelectedDeviceShell?.DeviceModel is HydraulicDeviceModel hydraulicDeviceModel &&
                hydraulicDeviceModel.CustomDeviceParameterList != null &&
                deviceParameter != null)
            {
                if (checkOnlyCanExecute)
                {
                    return
                        hydraulicDeviceModel.CustomDeviceParameterList.Any(
                            y => ReferenceEquals(y.DeviceParameter, deviceParameter));
                }
                hydraulicDeviceModel.CustomDeviceParameterList.Remove(deviceParameter);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Needs a hydraulic model with a data logger and a trigger configuration, plus an
        /// IntegerDeviceParameter or DoubleDeviceParameter. A null parameter fails both type tests,
        /// so no separate null check is needed.
        /// </summary>
        private bool executeSetAsDataLoggerTriggerParameterCommand(
            bool checkOnlyCanExecute,
            DeviceParameter deviceParameter)
        {
            if (MainViewModel?.SelectedDeviceShell?.DeviceModel is HydraulicDeviceModel hydraulicDeviceModel &&
                hydraulicDeviceModel.DataLogger != null &&
                hydraulicDeviceModel.DataLogger.TriggerConfiguration != null)
            {
                if (deviceParameter is IntegerDeviceParameter || deviceParameter is DoubleDeviceParameter)
                {
                    if (checkOnlyCanExecute)
                    {
                        return true;
                    }
                    // The trigger configuration itself performs the change; this helper only
                    // checks the preconditions and returns true.
                    hydraulicDeviceModel.DataLogger.TriggerConfiguration.ChangeTriggerDeviceParameter(deviceParameter);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// channelIndex is zero-based and must be below Channels.Count. Example: with two channels,
        /// indices 0 and 1 pass, and the Channel3 command (index 2) is disabled because 2 &gt; 2 is
        /// false.
        /// </summary>
        private bool executeSetAsDataLoggerChannelParameterCommand(
            bool checkOnlyCanExecute,
            DeviceParameter deviceParameter,
            int channelIndex)
        {
            if (MainViewModel?.SelectedDeviceShell?.DeviceModel is HydraulicDeviceModel hydraulicDeviceModel &&
                hydraulicDeviceModel.DataLogger != null &&
                hydraulicDeviceModel.DataLogger.Channels.Count > channelIndex)
            {
                if (deviceParameter is IntegerDeviceParameter || deviceParameter is DoubleDeviceParameter)
                {
                    if (checkOnlyCanExecute)
                    {
                        return true;
                    }
                    // The Count check above guarantees the index is within the list before the
                    // channel is asked to take the parameter.
                    hydraulicDeviceModel.DataLogger.Channels[channelIndex].ChangeChannelDeviceParameter(deviceParameter);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the same numeric-only rule as the data logger helpers to AnalogOutput0 of the
        /// model's ExternalOutputs. The command is disabled when ExternalOutputs or AnalogOutput0
        /// is null.
        /// </summary>
        private bool executeMapToAnalogOutput0Command(
            bool checkOnlyCanExecute,
            DeviceParameter deviceParameter)
        {
            if (MainViewModel?.SelectedDeviceShell?.DeviceModel is HydraulicDeviceModel hydraulicDeviceModel &&
                hydraulicDeviceModel.ExternalOutputs != null &&
                hydraulicDeviceModel.ExternalOutputs.AnalogOutput0 != null)
            {
                if (deviceParameter is IntegerDeviceParameter || deviceParameter is DoubleDeviceParameter)
                {
                    if (checkOnlyCanExecute)
                    {
                        return true;
                    }
                    hydraulicDeviceModel.ExternalOutputs.AnalogOutput0.ChangeMappedDeviceParameter(deviceParameter);
                    
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Identical to the AnalogOutput0 helper except that it targets AnalogOutput1.
        /// </summary>
        private bool executeMapToAnalogOutput1Command(
            bool checkOnlyCanExecute,
            DeviceParameter deviceParameter)
        {
            if (MainViewModel?.SelectedDeviceShell?.DeviceModel is HydraulicDeviceModel hydraulicDeviceModel &&
                hydraulicDeviceModel.ExternalOutputs != null &&
                hydraulicDeviceModel.ExternalOutputs.AnalogOutput1 != null)
            {
                if (deviceParameter is IntegerDeviceParameter || deviceParameter is DoubleDeviceParameter)
                {
                    if (checkOnlyCanExecute)
                    {
                        return true;
                    }
                    hydraulicDeviceModel.ExternalOutputs.AnalogOutput1.ChangeMappedDeviceParameter(deviceParameter);
                    
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check mode needs only a non-null pdo and parameter, so parameters of any data type can
        /// be offered for mapping. In execute mode a MappingAction supplied by the pdo takes over,
        /// and the default add and overlay steps are skipped. Otherwise the parameter is added to
        /// the mappable list and the configuration overlay matching the pdo's runtime type is
        /// shown.
        /// </summary>
        private bool executeAddToMappableRpdoParameterCommand(
            bool checkOnlyCanExecute,
            IProcessDataObjects pdo,
            DeviceParameter deviceParameter)
        {
            if (pdo != null &&
                deviceParameter != null)
            {
                if (checkOnlyCanExecute)
                {
                    return true;
                }
                if (pdo.MappingAction != null)
                {
                    pdo.MappingAction(deviceParameter);
                    return true;
                }

                // Adds to the pdo's mappable list before any overlay opens, so an overlay that
                // opens already sees the new parameter.
                pdo.MappableDeviceParameterList.AddDeviceParameter(deviceParameter);
                // Each overlay command comes from the Inputs feature and receives MainViewModel as
                // its parameter. A pdo of none of the three tested types is added without opening
                // any overlay.
                if (pdo is CanOpenReceiveProcessDataObjects)
                {
                    Features.Inputs.InputsViewModel.ShowCanOpenConfigurationOverlayWindowCommand.Execute(MainViewModel);
                }
                if (pdo is LocalCanOpenReceiveProcessDataObjects)
                {
                    Features.Inputs.InputsViewModel.ShowLocalCanOpenConfigurationOverlayWindowCommand.Execute(MainViewModel);
                }
                if (pdo is EtherCatReceiveProcessDataObjects)
                {
                    Features.Inputs.InputsViewModel.ShowEtherCatConfigurationOverlayWindowCommand.Execute(MainViewModel);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Transmit counterpart of the receive helper, with the same checks and MappingAction
        /// shortcut; the overlays come from the Outputs feature instead of Inputs.
        /// </summary>
        private bool executeAddToMappableTpdoParameterCommand(
            bool checkOnlyCanExecute,
            IProcessDataObjects pdo,
            DeviceParameter deviceParameter)
        {
            if (pdo != null &&
                deviceParameter != null)
            {
                if (checkOnlyCanExecute)
                {
                    return true;
                }
                if (pdo.MappingAction != null)
                {
                    pdo.MappingAction(deviceParameter);
                    return true;
                }

                pdo.MappableDeviceParameterList.AddDeviceParameter(deviceParameter);

                if (pdo is CanOpenTransmitProcessDataObjects)
                {
                    Features.Outputs.OutputsViewModel.ShowCanOpenConfigurationOverlayWindowCommand.Execute(MainViewModel);
                }
                if (pdo is LocalCanOpenTransmitProcessDataObjects)
                {
                    Features.Outputs.OutputsViewModel.ShowLocalCanOpenConfigurationOverlayWindowCommand.Execute(MainViewModel);
                }
                if (pdo is EtherCatTransmitProcessDataObjects)
                {
                    Features.Outputs.OutputsViewModel.ShowEtherCatConfigurationOverlayWindowCommand.Execute(MainViewModel);
                }

                return true;
            }
            return false;
        }

        #endregion Private  Methods

        #region Private Fields

        /// <summary>
        /// Both tree flags start false, so the first collapse or expand always counts as a change
        /// and is announced.
        /// </summary>
        private bool _collapseAllTreeItems;
        private bool _expandAllTreeItems;

        /// <summary>
        /// Initial filter state kept by the Default and CustomDeviceParameter contexts: all five
        /// data type filters on, the mappable and modified filters off. These match the values
        /// ClearExtendedSearchCommand sets for the same seven flags.
        /// </summary>
        private bool _isIntegerDataTypeFilterActive = true;
        private bool _isUnsignedDataTypeFilterActive = true;
        private bool _isDoubleDataTypeFilterActive = true;
        private bool _isStringDataTypeFilterActive = true;
        private bool _isDatablockDataTypeFilterActive = true;
        private bool _isPdoMappableParameterFilterActive;
        private bool _isModifiedParameterFilterActive;

        /// <summary>
        /// Starts as an empty string, not null.
        /// </summary>
        private string _searchText = string.Empty;

        private SortColumn _sortColumn = SortColumn.ShortName;
        private ListSortDirection _sortDirection;

        private ITreeItem _selectedTreeItem;
        /// <summary>
        /// Null means all groups; see SelectedDeviceParameterGroup for how the sentinel group is
        /// folded into null.
        /// </summary>
        private DeviceParameterGroup _selectedDeviceParameterGroup;
        private AccessFilterType _accessFilterType;

        #endregion Private Fields
    }
}
