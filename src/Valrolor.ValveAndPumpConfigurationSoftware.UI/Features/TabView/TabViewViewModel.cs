/*
 * Backs the tab view window of the device configuration UI. A static constructor builds three
 * shared commands. One opens the tab view window for the main view model once its selected device
 * is initialized. The other two ask for Yes/No confirmation in a dialog and, on Yes, write a fixed
 * integer to a named parameter of the selected device. Two static flags, raised when a
 * confirmation opens and lowered by the dialog's close callback, stop each of these two commands
 * from starting again while its dialog is open. Instances hold the main view model and expose
 * selected tab indexes that are read from and written to application settings.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.Message;
using Valrolor.Windows;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView
{
    public class TabViewViewModel : ViewModelBase
    {
        #region Attributes
        /// <summary>
        /// Raised when the pressure sensor module confirmation opens and lowered only by that
        /// dialog's onClose callback. Because it is static, it is shared by every window, so while
        /// one such dialog is open this command's canExecute returns false everywhere.
        /// </summary>
        private static bool _executeInterfaceDaughterBoardPressureSensorModuleButtonCommandExecuting = false;
        /// <summary>
        /// The same guard for the store calibration confirmation, kept separate from the flag above
        /// so the two dialogs do not block each other.
        /// </summary>
        private static bool _executeStoreCalibrationParametersButtonCommandExecuting = false;
        #endregion

        #region Class constructor
        /// <summary>
        /// Runs once, before the type is first used, so the three static commands exist before
        /// anything reads them; instances add no commands of their own.
        /// </summary>
        static TabViewViewModel()
        {
            // canExecute walks the chain of main view model, selected device shell and device
            // model, and requires State to be Initialized; a null link anywhere, or a model in any
            // other state, disables the command.
            ShowTabViewWindowCommand = new DelegateCommand<MainViewModel>(
                canExecute: x => x != null && x.SelectedDeviceShell != null && x.SelectedDeviceShell.DeviceModel != null && x.SelectedDeviceShell.DeviceModel.State == DeviceModelState.Initialized,
                execute: x =>
                {
                    // The factory lambda passes the main view model into each new window, and
                    // App.CurrentApp.MainWindow is handed to ShowWindow along with it.
                    ShowWindow<TabViewWindow>(() => { return new TabViewWindow(x); }, App.CurrentApp.MainWindow, true);
                }
            );

            // The command parameter is the TabViewWindow hosting the button; its DataContext
            // supplies the view model that the Yes action writes through.
            ExecuteInterfaceDaughterBoardPressureSensorModuleButtonCommand = new DelegateCommand<TabViewWindow>
                (
                    canExecute: x => !_executeInterfaceDaughterBoardPressureSensorModuleButtonCommandExecuting,
                    execute: x =>
                    {
                        // Raised before the dialog is built so canExecute turns false at once; the
                        // onClose callback below is the only code that lowers it again.
                        _executeInterfaceDaughterBoardPressureSensorModuleButtonCommandExecuting = true;

                        MessageWindow taskMessageWindow = new MessageWindow(onClose: () => { _executeInterfaceDaughterBoardPressureSensorModuleButtonCommandExecuting = false; });
                        taskMessageWindow.DataContext = new MessageWindowViewModel(
                            title: new LocalizedString(() => { return Properties.Resources.TabViewViewModel_ExecuteCommandYesNoTitle; }),
                            message: new LocalizedString(() => { return Properties.Resources.TabViewViewModel_ExecuteCommandYesNoMessage; }),
                            buttons: new MessageWindowButton[]
                            {
                            new MessageWindowButton(() =>
                            {
                                // The pattern match does nothing when the window is null or its
                                // DataContext is not a TabViewViewModel, so choosing Yes then
                                // writes nothing.
                                if (x?.DataContext is TabViewViewModel vm)
                                {
                                    // Looks the parameter up by internal name; the as cast yields
                                    // null both when no parameter has that name and when it is not
                                    // an IntegerDeviceParameter, and the null check then skips the
                                    // write.
                                    IntegerDeviceParameter deviceParameter = vm.MainViewModel.SelectedDeviceShell.DeviceParameterList.Find("prsmdlcorexc") as IntegerDeviceParameter;
                                    if (deviceParameter != null)
                                    {
                                        // Context, write lock and write happen in this order, so
                                        // the error decoration service is set to this parameter's
                                        // name before the write starts; the lock and the byte
                                        // array use the same value, 1.
                                        Services.DeviceParameterErrorDecorationService.CurrentContext = deviceParameter.InternalName;
                                        deviceParameter.SetWriteLock(1);
                                        vm.MainViewModel.SelectedDeviceShell.WriteWaiting(deviceParameter, deviceParameter.ToByteArray(1));
                                    }
                                }
                            }, LocalizedString.Yes, true, false),
                            new MessageWindowButton(null,LocalizedString.No, false, true)
                            });

                        // Shows the confirmation with the hosting window passed in; the guard flag
                        // stays raised until the dialog's close callback runs.
                        ShowDialogWindow(taskMessageWindow, x);
                    }
                )
            ;

            // Follows the same confirm-then-write pattern as the command above, with its own guard
            // flag, another parameter name and a different constant value.
            ExecuteStoreCalibrationParametersCommand = new DelegateCommand<TabViewWindow>
            (
                canExecute: x => !_executeStoreCalibrationParametersButtonCommandExecuting,
                execute: x =>
                {
                    // Raised first so that a second click cannot open another confirmation while
                    // this one is still open.
                    _executeStoreCalibrationParametersButtonCommandExecuting = true;

                    MessageWindow taskMessageWindow = new MessageWindow(onClose: () => { _executeStoreCalibrationParametersButtonCommandExecuting = false; });
                    taskMessageWindow.DataContext = new MessageWindowViewModel(
                        title: new LocalizedString(() => { return Properties.Resources.TabViewViewModel_ExecuteStoreCalibrationCommandYesNoTitle; }),
                        message: new LocalizedString(() => { return Properties.Resources.TabViewViewModel_ExecuteStoreCalibrationCommandYesNoMessage; }),
                        buttons: new MessageWindowButton[]
                        {
                            new MessageWindowButton(() =>
                            {
                                if (x?.DataContext is TabViewViewModel vm)
                                {
                                    // A missing parameter, or one that is not an
                                    // IntegerDeviceParameter, again leads to no write.
                                    IntegerDeviceParameter deviceParameter = vm.MainViewModel.SelectedDeviceShell.DeviceParameterList.Find("stopar[4]") as IntegerDeviceParameter;
                                    if (deviceParameter != null)
                                    {
                                        Services.DeviceParameterErrorDecorationService.CurrentContext = deviceParameter.InternalName;
                                        // The same constant goes to both SetWriteLock and
                                        // ToByteArray, the same pairing used with the value 1 in
                                        // the pressure sensor command.
                                        deviceParameter.SetWriteLock(0x65766173);
                                        vm.MainViewModel.SelectedDeviceShell.WriteWaiting(deviceParameter, deviceParameter.ToByteArray(0x65766173));
                                    }
                                }
                            }, LocalizedString.Yes, true, false),
                            new MessageWindowButton(null,LocalizedString.No, false, true)
                        });

                    // Shown exactly like the pressure sensor confirmation, so this guard flag is
                    // released the same way.
                    ShowDialogWindow(taskMessageWindow, x);
                }
            );
        }

        /// <summary>
        /// mainViewModel must not be null, because SelectedDeviceShell and both Yes actions
        /// dereference it without a check.
        /// </summary>
        public TabViewViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
        }
        #endregion

        #region Class properties
        /// <summary>
        /// Assigned only in the static constructor; the private setters mean nothing outside the
        /// class can replace them after that.
        /// </summary>
        public static DelegateCommand<MainViewModel> ShowTabViewWindowCommand { get; private set; }
        public static DelegateCommand<TabViewWindow> ExecuteInterfaceDaughterBoardPressureSensorModuleButtonCommand { get; private set; }
        public static DelegateCommand<TabViewWindow> ExecuteStoreCalibrationParametersCommand { get; private set; }

        /// <summary>
        /// Set once by the constructor and used by the Yes actions to reach the currently selected
        /// device shell.
        /// </summary>
        public MainViewModel MainViewModel { get; private set; }

        /// <summary>
        /// Forwards on every read, so it follows the main view model's current selection rather
        /// than keeping a copy taken at construction.
        /// </summary>
        public IDeviceShell SelectedDeviceShell
        {
            get { return MainViewModel.SelectedDeviceShell; }
        }

        /// <summary>
        /// Each of these index properties reads with a default of 0 when nothing is stored and
        /// passes every new value to ApplicationSettings. No key is passed here, so keeping one
        /// property's stored index apart from another's is left to ApplicationSettings.
        /// </summary>
        public int Main_TabControlSelectedIndex
        {
            get { return Valrolor.Common.ApplicationSettings.Get<TabViewViewModel, int>(defaultValue: 0); }
            set { Valrolor.Common.ApplicationSettings.Set<TabViewViewModel, int>(value); }
        }
        public int Communication_TabControlSelectedIndex
        {
            get { return Valrolor.Common.ApplicationSettings.Get<TabViewViewModel, int>(defaultValue: 0); }
            set { Valrolor.Common.ApplicationSettings.Set<TabViewViewModel, int>(value); }
        }
        public int CommunicationCanopen_TabControlSelectedIndex
        {
            get { return Valrolor.Common.ApplicationSettings.Get<TabViewViewModel, int>(defaultValue: 0); }
            set { Valrolor.Common.ApplicationSettings.Set<TabViewViewModel, int>(value); }
        }

        /// <summary>
        /// The controller group follows the same settings-backed pattern as the main and
        /// communication indexes above.
        /// </summary>
        public int Controller_TabControlSelectedIndex
        {
            get { return Valrolor.Common.ApplicationSettings.Get<TabViewViewModel, int>(defaultValue: 0); }
            set { Valrolor.Common.ApplicationSettings.Set<TabViewViewModel, int>(value); }
        }
        public int ControllerPilot_TabControlSelectedIndex
        {
            get { return Valrolor.Common.ApplicationSettings.Get<TabViewViewModel, int>(defaultValue: 0); }
            set { Valrolor.Common.ApplicationSettings.Set<TabViewViewModel, int>(value); }
        }
        public int ControllerMainStage_TabControlSelectedIndex
        {
            get { return Valrolor.Common.ApplicationSettings.Get<TabViewViewModel, int>(defaultValue: 0); }
            set { Valrolor.Common.ApplicationSettings.Set<TabViewViewModel, int>(value); }
        }
        public int ControllerPressure_TabControlSelectedIndex
        {
            get { return Valrolor.Common.ApplicationSettings.Get<TabViewViewModel, int>(defaultValue: 0); }
            set { Valrolor.Common.ApplicationSettings.Set<TabViewViewModel, int>(value); }
        }
        public int ControllerPflow_TabControlSelectedIndex
        {
            get { return Valrolor.Common.ApplicationSettings.Get<TabViewViewModel, int>(defaultValue: 0); }
            set { Valrolor.Common.ApplicationSettings.Set<TabViewViewModel, int>(value); }
        }
        public int ControllerPosition_TabControlSelectedIndex
        {
            get { return Valrolor.Common.ApplicationSettings.Get<TabViewViewModel, int>(defaultValue: 0); }
            set { Valrolor.Common.ApplicationSettings.Set<TabViewViewModel, int>(value); }
        }
        public int ControllerVelocity_TabControlSelectedIndex
        {
            get { return Valrolor.Common.ApplicationSettings.Get<TabViewViewModel, int>(defaultValue: 0); }
            set { Valrolor.Common.ApplicationSettings.Set<TabViewViewModel, int>(value); }
        }

        /// <summary>
        /// The interface group, including daughter board, transducers and local CAN, uses the same
        /// get-with-default-0 and set pattern.
        /// </summary>
        public int Interface_TabControlSelectedIndex
        {
            get { return Valrolor.Common.ApplicationSettings.Get<TabViewViewModel, int>(defaultValue: 0); }
            set { Valrolor.Common.ApplicationSettings.Set<TabViewViewModel, int>(value); }
        }
        public int InterfaceDaughterBoard_TabControlSelectedIndex
        {
            get { return Valrolor.Common.ApplicationSettings.Get<TabViewViewModel, int>(defaultValue: 0); }
            set { Valrolor.Common.ApplicationSettings.Set<TabViewViewModel, int>(value); }
        }
        public int InterfaceValveTransducer_TabControlSelectedIndex
        {
            get { return Valrolor.Common.ApplicationSettings.Get<TabViewViewModel, int>(defaultValue: 0); }
            set { Valrolor.Common.ApplicationSettings.Set<TabViewViewModel, int>(value); }
        }
        public int InterfaceDriveTransducer_TabControlSelectedIndex
        {
            get { return Valrolor.Common.ApplicationSettings.Get<TabViewViewModel, int>(defaultValue: 0); }
            set { Valrolor.Common.ApplicationSettings.Set<TabViewViewModel, int>(value); }
        }
        public int InterfaceLocalCan_TabControlSelectedIndex
        {
            get { return Valrolor.Common.ApplicationSettings.Get<TabViewViewModel, int>(defaultValue: 0); }
            set { Valrolor.Common.ApplicationSettings.Set<TabViewViewModel, int>(value); }
        }

        /// <summary>
        /// The diagnosis and store tab indexes are kept through ApplicationSettings in the same way
        /// as the others.
        /// </summary>
        public int Diagnosis_TabControlSelectedIndex
        {
            get { return Valrolor.Common.ApplicationSettings.Get<TabViewViewModel, int>(defaultValue: 0); }
            set { Valrolor.Common.ApplicationSettings.Set<TabViewViewModel, int>(value); }
        }
        public int Store_TabControlSelectedIndex
        {
            get { return Valrolor.Common.ApplicationSettings.Get<TabViewViewModel, int>(defaultValue: 0); }
            set { Valrolor.Common.ApplicationSettings.Set<TabViewViewModel, int>(value); }
        }

        /// <summary>
        /// The information tab index completes the set, with the same default of 0 when no value is
        /// stored.
        /// </summary>
        public int Information_TabControlSelectedIndex
        {
            get { return Valrolor.Common.ApplicationSettings.Get<TabViewViewModel, int>(defaultValue: 0); }
            set { Valrolor.Common.ApplicationSettings.Set<TabViewViewModel, int>(value); }
        }
        #endregion
    }
}
