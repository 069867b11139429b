using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Valrolor.Common;
using Valrolor.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.FieldBusCommunication;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Properties;
using CommunityToolkit.Mvvm.DependencyInjection;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ParameterList;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application;
using static Valrolor.ValveAndPumpConfigurationSoftware.Devices.UserLevelMonitor;
using Valrolor.Common.Logging;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Threading;
using System.Globalization;
using System.Security.Policy;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.GrpcServices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI
{
    /// <summary>
    /// Represents the view model for the main window.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region Construction and Initialization

        /// <summary>
        /// Static constructor.
        /// </summary>
        static MainViewModel()
        {
            ReInitializeDeviceModelCommand = new DelegateCommand<IDeviceModel>(
                x => x != null,
                x => x.Initialize(UserLevelMonitor.Current.DefaultAccessLevel));

            EmergencyButtonCommand = new DelegateCommand<HydraulicDeviceModel>(
                x => x != null && x.StateMachine != null,
                x => { x.StateMachine.CurrentControlWordSource = Devices.Features.StateMachine.StateMachineControlWordSource.Local;
                       x.StateMachine.CurrentState = Devices.Features.StateMachine.StateMachineState.Disabled;});

            ShowDeveloperMessagesWindowCommand = new DelegateCommand(() => DeveloperMessagesWindow.ShowDeveloperMessagesWindow());            
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public MainViewModel()
        {
            ChangeUserLevelCommand = new DelegateCommand<string>(x =>
           {
               if (String.IsNullOrEmpty(x))
               {
                   return;
               }

               string hashUl1 = "LPlgMz7TjI/2tGvNwhvaYT5TQqHg5U7F0/eR63p+Ncc=";
               string hashUl2 = "QkgtNXtjBUhtYnauntWcMJBd2/etu0XqEzpGNnJ+LNk=";
               string hashUl3 = "3JrTzlOWkcpRgAQlLFjiCVeH17bZ+/lUSqAxDfs5FYE=";
               string hashUl4 = "dDfgWN69UW2Lai/tkyR600i2GeIclRrOZFPKxkqVmvg=";
               string hashUl5 = "Bc1oe+w8TKJCvk6ICA0r/veRWLUaDSxkscPOJE5bsu8=";

               if (Encryption.DecryptFipsValid(hashUl1, x) == "ViewLevel1Password") { UserLevel = UserLevel.Valrolor; return; }
               if (Encryption.DecryptFipsValid(hashUl2, x) == "ViewLevel2Password") { UserLevel = UserLevel.Teststand; return; }
               if (Encryption.DecryptFipsValid(hashUl3, x) == "ViewLevel3Password") { UserLevel = UserLevel.FWDeveloper; return; }
               if (Encryption.DecryptFipsValid(hashUl4, x) == "ViewLevel4Password") { UserLevel = UserLevel.Debug; return; }
               if (Encryption.DecryptFipsValid(hashUl5, x) == "ViewLevel5Password") { UserLevel = UserLevel.Developer; return; }
               UserLevel = UserLevel.Default;
           });

            LocalizationEnvironment.CurrentEnvironment.InitializeSupportedCultures(new List<CultureInfo>() { CultureInfo.CreateSpecificCulture("en-US"), CultureInfo.CreateSpecificCulture("de-DE") });
            LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCulture = CultureInfo.GetCultureInfo( CurrentLocalizationCultureName );
            LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCultureChanged += (s, a) => { CurrentLocalizationCultureName = LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCulture.Name; };

            GrpcControl.Grpc.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == "IsGrpcServiceRunning")
                {
                    OnPropertyChanged(
                        "IsGrpcServiceRunning");
                }
            };
        }

        #endregion

        #region Commands

        /// <summary>
        /// Gets the ReInitialize command for the IDeviceModel
        /// </summary>
        public static DelegateCommand<IDeviceModel> ReInitializeDeviceModelCommand { get; private set; }

        /// <summary>
        /// Gets the command to initiate emergency stop
        /// </summary>
        public static DelegateCommand<HydraulicDeviceModel> EmergencyButtonCommand { get; private set; }

        /// <summary>
        /// Gets the command to show the developer message window
        /// </summary>
        public static DelegateCommand ShowDeveloperMessagesWindowCommand { get; private set; }

        /// <summary>
        /// Gets the command to change user level by entering the password string
        /// </summary>
        public DelegateCommand<string> ChangeUserLevelCommand { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the current localization culture.
        /// </summary>
        public string CurrentLocalizationCultureName 
        {
            get
            {
                return ApplicationSettings.Get<MainViewModel, string>("en-US");
            }
            private set
            {
                ApplicationSettings.Set<MainViewModel, string>( value, () => OnPropertyChanged<MainViewModel>(x => x.CurrentLocalizationCultureName ) );
            }
        }
        public bool AreLicenseTermsAccepted
        {
            get
            {
                return ApplicationSettings.Get<MainViewModel, bool>( false );
            }
            set
            {
                ApplicationSettings.Set<MainViewModel, bool>( value, () => OnPropertyChanged<MainViewModel>(x => x.AreLicenseTermsAccepted ) );
            }
        }

        /// <summary>
        /// Gets or sets a flag that controls if continuous update is enabled by default.
        /// </summary>
        public bool IsContinuousUpdateEnabledAsDefault
        {
            get
            {
                return ApplicationSettings.Get<MainViewModel, bool>(true);
            }
            set
            {
                ApplicationSettings.Set<MainViewModel, bool>(value, () => 
                    { OnPropertyChanged<MainViewModel>(x => x.IsContinuousUpdateEnabledAsDefault);
                        if ( CurrentScreen == ApplicationScreen.MainScreen )
                        {
                            DeviceParameterMonitor.Current.IsPaused = !IsContinuousUpdateEnabledAsDefault; 
                        }
                    });
            }
        }
        public bool IsDeviceScanEnabledAsDefault
        {
            get
            {
                return ApplicationSettings.Get<MainViewModel, bool>( true );
            }
            set
            {
                ApplicationSettings.Set<MainViewModel, bool>( value, () =>
                {
                    OnPropertyChanged<MainViewModel>(x => x.IsDeviceScanEnabledAsDefault );

                    FieldBusGateway.Current.IsFieldBusInterfaceDeviceScanDisabledAsDefault = IsDeviceScanEnabledAsDefault ? (bool?)null : true;
                } );
            }
        }
        public bool AutoConnect
        {
            get
            {
                return ApplicationSettings.Get<MainViewModel, bool>( false );
            }
            set
            {
                ApplicationSettings.Set<MainViewModel, bool>( value, () => OnPropertyChanged<MainViewModel>(x => x.AutoConnect ) );
            }
        }

        /// <summary>
        /// Gets or sets the days between update checks at start-up (0: no check).
        /// </summary>
        public string UpdateFrequency
        {
            get
            {
                return ApplicationSettings.Get<MainViewModel, string>("14");
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    value = "0";
                }

                ApplicationSettings.Set<MainViewModel, string>(value, () =>
					{ OnPropertyChanged<MainViewModel>(x => x.UpdateFrequency); });
            }
        }

        public string GrpcPassword
        {
            get
            {
                return ApplicationSettings.Get<MainViewModel, string>("<GRPC_PASSWORD>");
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    value = "0";
                }

                ApplicationSettings.Set<MainViewModel, string>(value, () =>
                    { OnPropertyChanged<MainViewModel>(x => x.GrpcPassword); });
            }
        }

        /// <summary>
        /// Gets the connection name made of host name and port.
        /// </summary>
        public string ConnectionName
        {
            get
            {
                return ApplicationContext.GetHostName() + ":50100";
            }            
        }

        public bool IsAlphaBetaTestVersion
        {
            get
            {
                try
                {
                    return System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName.ToUpper().Contains("ALPHA")
                        || System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName.ToUpper().Contains("BETA")
                        || System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName.ToUpper().Contains("TEST");
                }
                catch
                {
                    return false;
                }
            }
        }
        public bool IsTestVersion
        {
            get
            {
                try
                {
                    return System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName.ToUpper().Contains("TEST");
                }
                catch
                {
                    return false;
                }
            }
        }

        public static bool IsDebugVersion
        {
            get
            {
#if DEBUG
            return true;
#else
                return false;
#endif
            }
        }

        public static bool IsReleaseVersion
        {
            get
            {
                return !IsDebugVersion;
            }
        }

        private bool _showDeveloperMessages;
        public bool ShowDeveloperMessages 
        {
            get
            {
                return _showDeveloperMessages;
            }
            set
            {
                if (value != _showDeveloperMessages)
                {
                    _showDeveloperMessages = value;
                    OnPropertyChanged<MainViewModel>(x => x.ShowDeveloperMessages);
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        private object _selectedItem = new StartScreenItem();
        public object SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            private set
            {
                if (value != _selectedItem)
                {
                    _selectedItem = value;
                    OnPropertyChanged<MainViewModel>(x => x.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Gets or sets the application screen.
        /// </summary>
        private ApplicationScreen _currentScreen;
        public ApplicationScreen CurrentScreen
        {
            get
            {
                return _currentScreen;
            }
            set
            {
                if (value != _currentScreen)
                {
                    _currentScreen = value;
                    OnPropertyChanged<MainViewModel>(x => x.CurrentScreen);

                    if (_currentScreen == ApplicationScreen.MainScreen)
                    {
                        SelectedItem = new MainScreenItem();
                        if (SelectedDeviceShell != null && SelectedDeviceShell.DeviceModel != null)
                        {
                            if (SelectedDeviceShell.DeviceModel.State == DeviceModelState.ReInitializeRequired)
                            {
                                SelectedDeviceShell.DeviceModel.State = DeviceModelState.Initialized;
                                SelectedDeviceShell.DeviceModel.ReInitialize(SelectedDeviceShell.DeviceModel.AccessLevelMonitor.CurrentAccessLevel, true);
                            }
                            else
                            {
                                SelectedDeviceShell.DeviceModel.Initialize(UserLevelMonitor.Current.DefaultAccessLevel);
                            }                        
                        }                        
                    }
                    else
                    {
                        DeviceShellDetector.Current.DeviceShells.ToList().ForEach(x => { if( x.DeviceModel?.State == DeviceModelState.Initialized) { x.DeviceModel.State = DeviceModelState.ReInitializeRequired; } });
                        SelectedItem = new StartScreenItem();
                    }
                }
            }
        }

        private ParameterListContext _parameterListContext;
        public ParameterListContext ParameterListContext
        {
            get
            {
                return _parameterListContext;
            }
            internal set
            {
                if (value != _parameterListContext)
                {
                    _parameterListContext = value;
                    OnPropertyChanged<MainViewModel>(x => x.ParameterListContext);
                }
            }
        }

        private UserLevel? _userLevel;
        public UserLevel UserLevel
        {
            get
            {
                if( _userLevel == null)
                {
                    _userLevel = ApplicationSettings.Get<MainViewModel, UserLevel>(Valrolor.ValveAndPumpConfigurationSoftware.UI.UserLevel.Default, "UserLevel");
                }
                return (UserLevel)_userLevel;
            }
            internal set
            {
                if (value != this.UserLevel)
                {
                    _userLevel = value;
                    OnPropertyChanged<MainViewModel>(x => x.UserLevel);
                    OnPropertyChanged<MainViewModel>(x => x.IsMinInUserLevelValrolor);
                    OnPropertyChanged<MainViewModel>(x => x.IsMinInUserLevelTeststand);
                    OnPropertyChanged<MainViewModel>(x => x.IsMinInUserLevelFwDeveloper);
                    OnPropertyChanged<MainViewModel>(x => x.IsMinInUserLevelDebug);
                    OnPropertyChanged<MainViewModel>(x => x.IsMinInUserLevelDeveloper);
                    if (StoreUserLevel)
                    {
                        ApplicationSettings.Set<MainViewModel, UserLevel>(value, null, "UserLevel");
                    }
                }
            }
        }

        private bool _storeUserLevel;
        public bool StoreUserLevel
        {
            get
            {
                return _storeUserLevel;
            }
            set
            {
                if (value != _storeUserLevel)
                {
                    _storeUserLevel = value;
                    OnPropertyChanged<MainViewModel>(x => x.StoreUserLevel);
                    if (StoreUserLevel)
                    {
                        ApplicationSettings.Set<MainViewModel, UserLevel>(this.UserLevel, null, "UserLevel");
                    }
                }
            }
        }

        public bool IsMinInUserLevelValrolor { get { return this.UserLevel >= UserLevel.Valrolor; } }
        public bool IsMinInUserLevelTeststand { get { return this.UserLevel >= UserLevel.Teststand; } }
        public bool IsMinInUserLevelFwDeveloper { get { return this.UserLevel >= UserLevel.FWDeveloper; } }
        public bool IsMinInUserLevelDebug { get { return this.UserLevel == UserLevel.Debug; } }
        public bool IsMinInUserLevelDeveloper { get { return this.UserLevel >= UserLevel.Developer; } }


        private IDeviceShell _selectedDeviceShell;
        public IDeviceShell SelectedDeviceShell
        {
            get
            {
                return _selectedDeviceShell;
            }
            set
            {
                if (value != _selectedDeviceShell)
                {
                    if (_selectedDeviceShell != null)
                    {
                        ((DeviceShell)_selectedDeviceShell).IsSelected = false;
                        _selectedDeviceShell.PropertyChanged -= OnSelectedDeviceShellPropertyChanged;
                    }

                    try
                    {
                        if (_selectedDeviceShell == null)
                        {
                            CurrentScreen = ApplicationScreen.StartScreen;
                        }

                        if (_selectedDeviceShell != null
                            && _selectedDeviceShell.DeviceModel is HydraulicDeviceModel
                            && (_selectedDeviceShell.DeviceModel as IHydraulicDeviceModel).DataLogger != null)
                        {
                            (_selectedDeviceShell.DeviceModel as IHydraulicDeviceModel).DataLogger.IsStarted = false;
                        }

                        ViewModelBase.CloseAllWindows();

                        _selectedDeviceShell = value;
                        OnPropertyChanged<MainViewModel>(x => x.SelectedDeviceShell);
                        if (CurrentScreen == ApplicationScreen.MainScreen)
                        {
                            if (SelectedDeviceShell != null && SelectedDeviceShell.DeviceModel != null)
                            {
                                if (SelectedDeviceShell.DeviceModel.State == DeviceModelState.ReInitializeRequired)
                                {
                                    SelectedDeviceShell.DeviceModel.State = DeviceModelState.Initialized;
                                    SelectedDeviceShell.DeviceModel.ReInitialize(SelectedDeviceShell.DeviceModel.AccessLevelMonitor.CurrentAccessLevel, true);
                                }
                                else
                                {
                                    SelectedDeviceShell.DeviceModel.Initialize(UserLevelMonitor.Current.DefaultAccessLevel);
                                }
                            }
                            else if (SelectedDeviceShell == null)
                            {
                                CurrentScreen = ApplicationScreen.StartScreen;
                            }
                        }
                    }
                    catch (Exception e)
                    {                        
                        Logger.Add(new LogEntry(GetType(), "Exception during selected device shell change occurred", e));
                    }

                    if (_selectedDeviceShell != null)
                    {
                        ((DeviceShell)_selectedDeviceShell).IsSelected = true;
                        _selectedDeviceShell.PropertyChanged += OnSelectedDeviceShellPropertyChanged;
                    }
                }
            }
        }

        private void OnSelectedDeviceShellPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "DeviceConnectionType" &&
                SelectedDeviceShell.DeviceConnectionType == DeviceConnectionType.Offline &&
                CurrentScreen == ApplicationScreen.MainScreen)
            {
                var msgBoxService = Ioc.Default.GetService<IMsgBoxService>();
                App.CurrentApp.Dispatcher.Invoke(() =>
                msgBoxService.Show(App.CurrentApp.MainWindow,
                Properties.Resources.ConnectionLostMessage,
                Properties.Resources.ConnectionLostMessageTitle,
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Warning));
            }
        }

        public bool IsGrpcServiceRunning
        {
            get {
                return GrpcControl.Grpc.IsGrpcServiceRunning;
            }
        }

        #endregion
    }
}
