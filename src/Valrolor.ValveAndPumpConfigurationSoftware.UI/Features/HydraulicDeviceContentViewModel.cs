/*
 * Wraps a hydraulic device model and holds the layout state of its content view. Static commands
 * resize the view's three grid columns (inputs, controller, display), and a fourth activates the
 * device's selected control mode. Seven tools each have a show flag and a dock flag. Each flag is
 * read through ApplicationSettings on its first get and written back whenever it changes. Any
 * change to a flag or to ToolsPanelHeight calls UpdatedDockedToolWindowHeight, which splits the
 * panel height evenly among the tools that are both shown and docked; the per-tool height
 * properties return that share or zero. A value converter builds a fresh view model from a device
 * model during data binding.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features
{
    public class HydraulicDeviceContentViewModel : ViewModelBase
    {
        /// <summary>
        /// Default pixel width of the inputs column. ResizeInputAreaCommand restores the column to
        /// this width, and also uses it as the reference point when deciding whether to collapse
        /// the column instead.
        /// </summary>
        private static readonly double _defaultInputColumnWidth = 242;

        /// <summary>
        /// Null means the flag has not yet been read from ApplicationSettings. The matching getter
        /// loads and caches it on first access, so settings are read at most once per instance.
        /// </summary>
        private bool? _showDeviceStatusTool;
        private bool? _showCustomDeviceParameterListTool;
        private bool? _showDataLoggerTool;
        private bool? _showFaultReactionsTool;
        private bool? _showEngineeringInterfaceTool;
        private bool? _showDeviceEventHandlerTool;
        private bool? _showCommunicationLogTool;


        /// <summary>
        /// Same lazy-load scheme as the show flags, but every dock getter defaults to true, so a
        /// tool is docked unless the stored setting says otherwise.
        /// </summary>
        private bool? _dockDeviceStatusTool;
        private bool? _dockCustomDeviceParameterListTool;
        private bool? _dockDataLoggerTool;
        private bool? _dockFaultReactionsTool;
        private bool? _dockEngineeringInterfaceTool;
        private bool? _dockDeviceEventHandlerTool;
        private bool? _dockCommunicationLogTool;

        /// <summary>
        /// Total height available to docked tools. It starts at 0 until something sets it, and
        /// every change re-divides it among the enabled docked tools.
        /// </summary>
        private double _toolsPanelHeight;
        /// <summary>
        /// Per-tool share of ToolsPanelHeight. It stays null until the first read, when the getter
        /// seeds 100 and immediately recomputes the real share.
        /// </summary>
        private double? _dockedToolWindowHeight;

        /// <summary>
        /// Builds the command instances shared by every view model. Each resize command receives
        /// the user control as its parameter and edits that control's column definitions directly.
        /// CanExecute is false for a null parameter.
        /// </summary>
        static HydraulicDeviceContentViewModel()
        {
            ResizeInputAreaCommand = new DelegateCommand<HydraulicDeviceContentUserControl>
                (
                    parameter => parameter != null,
                    parameter =>
                    {
                        // Distance of the current width from the minimum, and how far the width
                        // sits below the default. Min clamps any width above the default to the
                        // default, so a wider column gives differenceToDefault 0. Example:
                        // ActualWidth 300, MinWidth 40 gives 260 versus 0, so the column
                        // collapses. ActualWidth 100 gives 60 versus 142, so the default is
                        // restored.
                        var differenceToMin = Math.Abs(parameter.InputsColumnDefinition.ActualWidth - parameter.InputsColumnDefinition.MinWidth);
                        var differenceToDefault = Math.Abs(Math.Min(parameter.InputsColumnDefinition.ActualWidth, _defaultInputColumnWidth) - _defaultInputColumnWidth);

                        // The column collapses when it is nearer the default width (or wider) than
                        // the minimum; otherwise it goes back to the default. The command
                        // therefore toggles between the two states.
                        if (differenceToMin > differenceToDefault)
                        {
                            // The single-argument GridLength is a pixel width. Controller and
                            // display are reset to a 555:197 star ratio, so they share the
                            // remaining width in that proportion.
                            parameter.InputsColumnDefinition.Width = new GridLength(parameter.InputsColumnDefinition.MinWidth);
                            parameter.ControllerColumnDefinition.Width = new GridLength(555, GridUnitType.Star);
                            parameter.DisplayColumnDefinition.Width = new GridLength(197, GridUnitType.Star);
                        }
                        else
                        {
                            // Restores the default layout: a fixed-width inputs column, with
                            // controller and display splitting the rest 555:197.
                            parameter.InputsColumnDefinition.Width = new GridLength(_defaultInputColumnWidth, GridUnitType.Pixel);
                            parameter.ControllerColumnDefinition.Width = new GridLength(555, GridUnitType.Star);
                            parameter.DisplayColumnDefinition.Width = new GridLength(197, GridUnitType.Star);
                        }
                    }
                );

            ResizeControllerAreaCommand = new DelegateCommand<HydraulicDeviceContentUserControl>
                (
                    parameter => parameter != null,
                    parameter =>
                    {
                        // A column counts as minimized only when its rendered width exactly equals
                        // its MinWidth, which is the state the collapse branches leave behind. Any
                        // other width, even one close to the minimum, counts as not minimized.
                        var isInputMinimized = parameter.InputsColumnDefinition.ActualWidth == parameter.InputsColumnDefinition.MinWidth;
                        var isDisplayMinimized = parameter.DisplayColumnDefinition.ActualWidth == parameter.DisplayColumnDefinition.MinWidth;

                        // If both neighbouring columns are already minimized, the controller is
                        // effectively maximized, so all three go back to the default layout.
                        // Otherwise inputs and display collapse to their minimums and the
                        // star-sized controller takes all remaining width.
                        if (isInputMinimized && isDisplayMinimized)
                        {
                            parameter.InputsColumnDefinition.Width = new GridLength(_defaultInputColumnWidth, GridUnitType.Pixel);
                            parameter.ControllerColumnDefinition.Width = new GridLength(555, GridUnitType.Star);
                            parameter.DisplayColumnDefinition.Width = new GridLength(197, GridUnitType.Star);
                        }
                        else
                        {
                            parameter.InputsColumnDefinition.Width = new GridLength(parameter.InputsColumnDefinition.MinWidth);
                            parameter.ControllerColumnDefinition.Width = new GridLength(555, GridUnitType.Star);
                            parameter.DisplayColumnDefinition.Width = new GridLength(parameter.DisplayColumnDefinition.MinWidth);
                        }
                    }
                );

            ResizeDisplayAreaCommand = new DelegateCommand<HydraulicDeviceContentUserControl>
                (
                    parameter => parameter != null,
                    parameter =>
                    {
                        // Mirrors the controller command for the display column: display is
                        // maximized by collapsing inputs and controller, or the default layout is
                        // restored when both are already at their minimums.
                        var isInputMinimized = parameter.InputsColumnDefinition.ActualWidth == parameter.InputsColumnDefinition.MinWidth;
                        var isControllerMinimized = parameter.ControllerColumnDefinition.ActualWidth == parameter.ControllerColumnDefinition.MinWidth;

                        if (isInputMinimized && isControllerMinimized)
                        {
                            parameter.InputsColumnDefinition.Width = new GridLength(_defaultInputColumnWidth, GridUnitType.Pixel);
                            parameter.ControllerColumnDefinition.Width = new GridLength(555, GridUnitType.Star);
                            parameter.DisplayColumnDefinition.Width = new GridLength(197, GridUnitType.Star);
                        }
                        else
                        {
                            parameter.InputsColumnDefinition.Width = new GridLength(parameter.InputsColumnDefinition.MinWidth);
                            parameter.ControllerColumnDefinition.Width = new GridLength(parameter.ControllerColumnDefinition.MinWidth);
                            parameter.DisplayColumnDefinition.Width = new GridLength(197, GridUnitType.Star);
                        }
                    }
                );


            // The parameter is the concrete HydraulicDeviceModel, not the interface. The command
            // just forwards to the model's ActivateSelectedControlMode.
            ActivateSelectedControlModeCommand = new DelegateCommand<HydraulicDeviceModel>
                (
                    parameter => parameter != null,
                    parameter => parameter.ActivateSelectedControlMode()
                );
        }

        /// <summary>
        /// Only stores the model, which can be null when the converter receives a value of another
        /// type. All show and dock flags load lazily later.
        /// </summary>
        public HydraulicDeviceContentViewModel(IHydraulicDeviceModel deviceModel)
        {
            DeviceModel = deviceModel;
        }

        /// <summary>
        /// Static properties assigned once by the static constructor and shared by all view models;
        /// each call passes the target control or model as the command parameter.
        /// </summary>
        public static DelegateCommand<HydraulicDeviceContentUserControl> ResizeInputAreaCommand { get; private set; }
        public static DelegateCommand<HydraulicDeviceContentUserControl> ResizeControllerAreaCommand { get; private set; }
        public static DelegateCommand<HydraulicDeviceContentUserControl> ResizeDisplayAreaCommand { get; private set; }
        public static DelegateCommand<HydraulicDeviceModel> ActivateSelectedControlModeCommand { get; private set; }

        public IHydraulicDeviceModel DeviceModel { get; private set; }

        /// <summary>
        /// This is the only show flag that defaults to true, so the device status tool is visible
        /// on first run while the other six tools start hidden.
        /// </summary>
        public bool ShowDeviceStatusTool
        {
            get
            {
                if (!_showDeviceStatusTool.HasValue)
                {
                    _showDeviceStatusTool = ApplicationSettings.Get<HydraulicDeviceContentViewModel, bool>(true);
                }
                return _showDeviceStatusTool.Value;
            }
            set
            {
                // The bool is compared with the nullable field. If the getter has never run, the
                // field is null, so any assigned value counts as a change and is persisted.
                if (value != _showDeviceStatusTool)
                {
                    _showDeviceStatusTool = value;
                    ApplicationSettings.Set<HydraulicDeviceContentViewModel, bool>(value);
                    OnPropertyChanged<HydraulicDeviceContentViewModel>(x => x.ShowDeviceStatusTool);
                    // Runs after the notification because the number of shown and docked tools may
                    // have changed, which changes every tool's share of the panel height.
                    UpdatedDockedToolWindowHeight();
                }
            }
        }

        /// <summary>
        /// Defaults to false when ApplicationSettings holds no stored value. Like every flag, it
        /// recomputes the docked share when it changes.
        /// </summary>
        public bool ShowCustomDeviceParameterListTool
        {
            get
            {
                if (!_showCustomDeviceParameterListTool.HasValue)
                {
                    _showCustomDeviceParameterListTool = ApplicationSettings.Get<HydraulicDeviceContentViewModel, bool>(false);
                }
                return _showCustomDeviceParameterListTool.Value;
            }
            set
            {
                if (value != _showCustomDeviceParameterListTool)
                {
                    _showCustomDeviceParameterListTool = value;
                    ApplicationSettings.Set<HydraulicDeviceContentViewModel, bool>(value);
                    OnPropertyChanged<HydraulicDeviceContentViewModel>(x => x.ShowCustomDeviceParameterListTool);
                    UpdatedDockedToolWindowHeight();
                }
            }
        }

        /// <summary>
        /// Besides the usual persist, notify and recompute steps, this setter also stops the data
        /// logger when the tool is hidden.
        /// </summary>
        public bool ShowDataLoggerTool
        {
            get
            {
                if (!_showDataLoggerTool.HasValue)
                {
                    _showDataLoggerTool = ApplicationSettings.Get<HydraulicDeviceContentViewModel, bool>(false);
                }
                return _showDataLoggerTool.Value;
            }
            set
            {
                if (value != _showDataLoggerTool)
                {
                    _showDataLoggerTool = value;
                    ApplicationSettings.Set<HydraulicDeviceContentViewModel, bool>(value);
                    OnPropertyChanged<HydraulicDeviceContentViewModel>(x => x.ShowDataLoggerTool);
                    UpdatedDockedToolWindowHeight();
                    
                    // Hiding the data logger tool also stops logging. The null checks cover a view
                    // model created without a device model, or a device with no data logger.
                    if (value == false && DeviceModel != null && DeviceModel.DataLogger != null)
                    {
                        DeviceModel.DataLogger.IsStarted = false;
                    }
                }
            }
        }

        /// <summary>
        /// Standard show flag with a false default.
        /// </summary>
        public bool ShowFaultReactionsTool
        {
            get
            {
                if (!_showFaultReactionsTool.HasValue)
                {
                    _showFaultReactionsTool = ApplicationSettings.Get<HydraulicDeviceContentViewModel, bool>(false);
                }
                return _showFaultReactionsTool.Value;
            }
            set
            {
                if (value != _showFaultReactionsTool)
                {
                    _showFaultReactionsTool = value;
                    ApplicationSettings.Set<HydraulicDeviceContentViewModel, bool>(value);
                    OnPropertyChanged<HydraulicDeviceContentViewModel>(x => x.ShowFaultReactionsTool);
                    UpdatedDockedToolWindowHeight();
                }
            }
        }

        public bool ShowEngineeringInterfaceTool
        {
            get
            {
                if (!_showEngineeringInterfaceTool.HasValue)
                {
                    _showEngineeringInterfaceTool = ApplicationSettings.Get<HydraulicDeviceContentViewModel, bool>(false);
                }
                return _showEngineeringInterfaceTool.Value;
            }
            set
            {
                if (value != _showEngineeringInterfaceTool)
                {
                    _showEngineeringInterfaceTool = value;
                    ApplicationSettings.Set<HydraulicDeviceContentViewModel, bool>(value);
                    OnPropertyChanged<HydraulicDeviceContentViewModel>(x => x.ShowEngineeringInterfaceTool);
                    UpdatedDockedToolWindowHeight();
                }
            }
        }

        public bool ShowDeviceEventHandlerTool
        {
            get
            {
                if (!_showDeviceEventHandlerTool.HasValue)
                {
                    _showDeviceEventHandlerTool = ApplicationSettings.Get<HydraulicDeviceContentViewModel, bool>(false);
                }
                return _showDeviceEventHandlerTool.Value;
            }
            set
            {
                if (value != _showDeviceEventHandlerTool)
                {
                    _showDeviceEventHandlerTool = value;
                    ApplicationSettings.Set<HydraulicDeviceContentViewModel, bool>(value);
                    OnPropertyChanged<HydraulicDeviceContentViewModel>(x => x.ShowDeviceEventHandlerTool);
                    UpdatedDockedToolWindowHeight();
                }
            }
        }

        public bool ShowCommunicationLogTool
        {
            get
            {
                if (!_showCommunicationLogTool.HasValue)
                {
                    _showCommunicationLogTool = ApplicationSettings.Get<HydraulicDeviceContentViewModel, bool>(false);
                }
                return _showCommunicationLogTool.Value;
            }
            set
            {
                if (value != _showCommunicationLogTool)
                {
                    _showCommunicationLogTool = value;
                    ApplicationSettings.Set<HydraulicDeviceContentViewModel, bool>(value);
                    OnPropertyChanged<HydraulicDeviceContentViewModel>(x => x.ShowCommunicationLogTool);
                    UpdatedDockedToolWindowHeight();
                }
            }
        }

        /// <summary>
        /// Dock flags use the same lazy-load, persist, notify and recompute pattern as the show
        /// flags. They only affect height when the matching tool is also shown.
        /// </summary>
        public bool DockDeviceStatusTool
        {
            get
            {
                if (!_dockDeviceStatusTool.HasValue)
                {
                    _dockDeviceStatusTool = ApplicationSettings.Get<HydraulicDeviceContentViewModel, bool>(true);
                }
                return _dockDeviceStatusTool.Value;
            }
            set
            {
                if (value != _dockDeviceStatusTool)
                {
                    _dockDeviceStatusTool = value;
                    ApplicationSettings.Set<HydraulicDeviceContentViewModel, bool>(value);
                    OnPropertyChanged<HydraulicDeviceContentViewModel>(x => x.DockDeviceStatusTool);
                    UpdatedDockedToolWindowHeight();
                }
            }
        }

        public bool DockCustomDeviceParameterListTool
        {
            get
            {
                if (!_dockCustomDeviceParameterListTool.HasValue)
                {
                    _dockCustomDeviceParameterListTool = ApplicationSettings.Get<HydraulicDeviceContentViewModel, bool>(true);
                }
                return _dockCustomDeviceParameterListTool.Value;
            }
            set
            {
                if (value != _dockCustomDeviceParameterListTool)
                {
                    _dockCustomDeviceParameterListTool = value;
                    ApplicationSettings.Set<HydraulicDeviceContentViewModel, bool>(value);
                    OnPropertyChanged<HydraulicDeviceContentViewModel>(x => x.DockCustomDeviceParameterListTool);
                    UpdatedDockedToolWindowHeight();
                }
            }
        }

        public bool DockDataLoggerTool
        {
            get
            {
                if (!_dockDataLoggerTool.HasValue)
                {
                    _dockDataLoggerTool = ApplicationSettings.Get<HydraulicDeviceContentViewModel, bool>(true);
                }
                return _dockDataLoggerTool.Value;
            }
            set
            {
                if (value != _dockDataLoggerTool)
                {
                    _dockDataLoggerTool = value;
                    ApplicationSettings.Set<HydraulicDeviceContentViewModel, bool>(value);
                    OnPropertyChanged<HydraulicDeviceContentViewModel>(x => x.DockDataLoggerTool);
                    UpdatedDockedToolWindowHeight();
                }
            }
        }

        public bool DockFaultReactionsTool
        {
            get
            {
                if (!_dockFaultReactionsTool.HasValue)
                {
                    _dockFaultReactionsTool = ApplicationSettings.Get<HydraulicDeviceContentViewModel, bool>(true);
                }
                return _dockFaultReactionsTool.Value;
            }
            set
            {
                if (value != _dockFaultReactionsTool)
                {
                    _dockFaultReactionsTool = value;
                    ApplicationSettings.Set<HydraulicDeviceContentViewModel, bool>(value);
                    OnPropertyChanged<HydraulicDeviceContentViewModel>(x => x.DockFaultReactionsTool);
                    UpdatedDockedToolWindowHeight();
                }
            }
        }

        public bool DockEngineeringInterfaceTool
        {
            get
            {
                if (!_dockEngineeringInterfaceTool.HasValue)
                {
                    _dockEngineeringInterfaceTool = ApplicationSettings.Get<HydraulicDeviceContentViewModel, bool>(true);
                }
                return _dockEngineeringInterfaceTool.Value;
            }
            set
            {
                if (value != _dockEngineeringInterfaceTool)
                {
                    _dockEngineeringInterfaceTool = value;
                    ApplicationSettings.Set<HydraulicDeviceContentViewModel, bool>(value);
                    OnPropertyChanged<HydraulicDeviceContentViewModel>(x => x.DockEngineeringInterfaceTool);
                    UpdatedDockedToolWindowHeight();
                }
            }
        }

        public bool DockDeviceEventHandlerTool
        {
            get
            {
                if (!_dockDeviceEventHandlerTool.HasValue)
                {
                    _dockDeviceEventHandlerTool = ApplicationSettings.Get<HydraulicDeviceContentViewModel, bool>(true);
                }
                return _dockDeviceEventHandlerTool.Value;
            }
            set
            {
                if (value != _dockDeviceEventHandlerTool)
                {
                    _dockDeviceEventHandlerTool = value;
                    ApplicationSettings.Set<HydraulicDeviceContentViewModel, bool>(value);
                    OnPropertyChanged<HydraulicDeviceContentViewModel>(x => x.DockDeviceEventHandlerTool);
                    UpdatedDockedToolWindowHeight();
                }
            }
        }

        public bool DockCommunicationLogTool
        {
            get
            {
                if (!_dockCommunicationLogTool.HasValue)
                {
                    _dockCommunicationLogTool = ApplicationSettings.Get<HydraulicDeviceContentViewModel, bool>(true);
                }
                return _dockCommunicationLogTool.Value;
            }
            set
            {
                if (value != _dockCommunicationLogTool)
                {
                    _dockCommunicationLogTool = value;
                    ApplicationSettings.Set<HydraulicDeviceContentViewModel, bool>(value);
                    OnPropertyChanged<HydraulicDeviceContentViewModel>(x => x.DockCommunicationLogTool);
                    UpdatedDockedToolWindowHeight();
                }
            }
        }

        /// <summary>
        /// Set from outside as the panel's available height. Its setter does not notify; it only
        /// triggers a recomputation, and the resulting DockedToolWindowHeight change drives the
        /// bindings.
        /// </summary>
        public double ToolsPanelHeight
        {
            get
            {
                return _toolsPanelHeight;
            }
            set
            {
                if (value != _toolsPanelHeight)
                {
                    _toolsPanelHeight = value;
                    UpdatedDockedToolWindowHeight();
                }
            }
        }

        /// <summary>
        /// On the first read, 100 is stored and then replaced by the computed share. Example: with
        /// the default flags only the device status tool is shown and docked, so while
        /// ToolsPanelHeight is still 0 the share becomes 0 / 1 = 0.
        /// </summary>
        public double DockedToolWindowHeight
        {
            get
            {
                if (!_dockedToolWindowHeight.HasValue)
                {
                    _dockedToolWindowHeight = 100;
                    UpdatedDockedToolWindowHeight();
                }
                return _dockedToolWindowHeight.Value;
            }
            set
            {
                // Raises change notifications for this property and for all seven per-tool
                // heights, since each of those returns this value whenever its tool is shown and
                // docked.
                if (value != _dockedToolWindowHeight)
                {
                    _dockedToolWindowHeight = value;
                    OnPropertyChanged(nameof(DockedToolWindowHeight));
                    OnPropertyChanged(nameof(DeviceStatusToolHeight));
                    OnPropertyChanged(nameof(CustomDeviceParameterListToolHeight));
                    OnPropertyChanged(nameof(DataLoggerToolHeight));
                    OnPropertyChanged(nameof(FaultReactionsToolHeight));
                    OnPropertyChanged(nameof(EngineeringInterfaceToolHeight));
                    OnPropertyChanged(nameof(DeviceEventHandlerToolHeight));
                    OnPropertyChanged(nameof(CommunicationLogToolHeight));
                }
            }
        }

        /// <summary>
        /// Returns the shared height only when the tool is both docked and shown; a hidden or
        /// floating tool takes 0 height in the docked panel.
        /// </summary>
        public double DeviceStatusToolHeight
        {
            get
            {
                return (DockDeviceStatusTool && ShowDeviceStatusTool) ? DockedToolWindowHeight : 0;
            }
        }

        public double CustomDeviceParameterListToolHeight
        {
            get
            {
                return (DockCustomDeviceParameterListTool && ShowCustomDeviceParameterListTool) ? DockedToolWindowHeight : 0;
            }
        }

        public double DataLoggerToolHeight
        {
            get
            {
                return (DockDataLoggerTool && ShowDataLoggerTool) ? DockedToolWindowHeight : 0;
            }
        }

        public double FaultReactionsToolHeight
        {
            get
            {
                return (DockFaultReactionsTool && ShowFaultReactionsTool) ? DockedToolWindowHeight : 0;
            }
        }

        public double EngineeringInterfaceToolHeight
        {
            get
            {
                return (DockEngineeringInterfaceTool && ShowEngineeringInterfaceTool) ? DockedToolWindowHeight : 0;
            }
        }

        public double DeviceEventHandlerToolHeight
        {
            get
            {
                return (DockDeviceEventHandlerTool && ShowDeviceEventHandlerTool) ? DockedToolWindowHeight : 0;
            }
        }

        public double CommunicationLogToolHeight
        {
            get
            {
                return (DockCommunicationLogTool && ShowCommunicationLogTool) ? DockedToolWindowHeight : 0;
            }
        }

        /// <summary>
        /// Counts the tools that are both shown and docked, then divides ToolsPanelHeight evenly
        /// among them. Reading the flags here loads any that are not yet cached.
        /// </summary>
        private void UpdatedDockedToolWindowHeight()
        {
            var numberOfEnabledDockableTools = new[]
            {
                ShowDeviceStatusTool && DockDeviceStatusTool,
                ShowCustomDeviceParameterListTool && DockCustomDeviceParameterListTool,
                ShowDataLoggerTool && DockDataLoggerTool,
                ShowFaultReactionsTool && DockFaultReactionsTool,
                ShowEngineeringInterfaceTool && DockEngineeringInterfaceTool,
                ShowDeviceEventHandlerTool && DockDeviceEventHandlerTool,
                ShowCommunicationLogTool && DockCommunicationLogTool
            }.Where(x => x).Count();

            // Example: ToolsPanelHeight 600 with three enabled tools gives 200 each. With none
            // enabled, 100 is used so the division never happens by zero. The assignment goes
            // through the setter, which notifies only when the value actually changes.
            DockedToolWindowHeight = numberOfEnabledDockableTools == 0 ? 100 : ToolsPanelHeight / numberOfEnabledDockableTools;
        }
    }

    /// <summary>
    /// Creates a new view model on every Convert call. A value that is not a HydraulicDeviceModel
    /// yields a view model with a null DeviceModel, and ConvertBack throws, so the converter
    /// supports only one-way bindings.
    /// </summary>
    [ValueConversion(typeof(Valrolor.ValveAndPumpConfigurationSoftware.Devices.HydraulicDeviceModel), typeof(HydraulicDeviceContentViewModel))]
    public class HydraulicDeviceContentViewModelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new HydraulicDeviceContentViewModel(value as HydraulicDeviceModel);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
