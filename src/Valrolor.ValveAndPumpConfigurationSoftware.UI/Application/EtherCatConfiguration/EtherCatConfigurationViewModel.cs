using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using Valrolor.Common;
using Valrolor.FieldBusCommunication;
using Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat;
using Valrolor.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.EtherCatConfiguration.Properties;


namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.EtherCatConfiguration
{
    /// <summary>
    /// A ViewModel for the configuration of EtherCAT
    /// </summary>
    public class EtherCatConfigurationViewModel : ViewModelBase
    {
        private LocalizedString _errorMessage;

        /// <summary>
        /// The commands here depend on no instance state, so they are created once and shared by
        /// every window. The XAML binds to them through x:Static.
        /// </summary>
        static EtherCatConfigurationViewModel()
        {

            // -- Initialize the command for displaying the configuration window
            ShowEtherCatConfigurationOverlayWindowCommand = new DelegateCommand(
                delegate
                    {
                        ShowWindow<EtherCatConfigurationWindow>(
                            () => new EtherCatConfigurationWindow(),
                            App.CurrentApp.MainWindow,
                            true);
                    });

            // -- Initialize the command for displaying the help docu
            ShowEtherCatConfigurationHelpDocuCommand = new DelegateCommand(
                delegate
                    {
                        // The path comes from the resources, so each culture can point to its own
                        // file.
                        var pdfFile = Resources.EtherCatConfigurationWindow_MovapucoOverEtherCATFilePathPdf;

                        // UseShellExecute must be true to open a document with its associated
                        // program. Under .NET 8 it defaults to false, which would try to run the
                        // PDF as an executable.
                        Process.Start(new ProcessStartInfo {FileName = pdfFile, UseShellExecute = true});
                    });

            // -- Initialize the command for going "back" in the wizard
            BackCommand = new DelegateCommand<EtherCatConfigurationWindow>(
                x => (x != null),
                x => x.Close());


            // -- Initialize the command for restarting the EtherCat-Master
            RestartEtherCatMasterCommand = new DelegateCommand<CanOpenOverEtherCatInterface>(
                x => (x != null),
                x =>
                    {
                        // Stop must come before Start so the interface really restarts.
                        x.EtherCatOverEthernetInterface.Stop();
                        x.EtherCatOverEthernetInterface.Start();
                    });


            // -- Initialize the command for removing the EtherCat-Master
            RemoveEtherCatMasterCommand = new DelegateCommand<CanOpenOverEtherCatInterface>(
                x => (x != null),
                x => FieldBusGateway.Current.CanOpenOverEtherCatProvider.Remove(x));
        }
    
        /// <summary>
        /// Initializes a new instance of the EtherCatConfigurationViewModel-class
        /// </summary>
        public EtherCatConfigurationViewModel()
        {

            // This command is per instance because it reads this view model's input fields.
            AddEtherCatMasterCommand = new DelegateCommand(
                delegate
                    {
                        // -- Create the IP-Endpoint
                        var ipEndPoint = createIpEndPoint();
                        
                        // A null endpoint means createIpEndPoint has already set the error
                        // message.
                        if (ipEndPoint != null)
                        {
                            // -- Add the master
                            if (!FieldBusGateway.Current.CanOpenOverEtherCatProvider.AddUdpClientInterface(ipEndPoint))
                            {
                                // A false result is reported to the user as an already existing
                                // master.
                                ErrorMessage = new LocalizedString(() => Resources.EtherCatConfigurationViewModel_ExistingEtherCatMasterErrorMessage);
                            }
                        }
                    });
        
            // Each new window therefore starts from the defaults, not from the values of an
            // earlier session.
            initialize();
        }

        #region [ Commands ] ----------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Gets the command for displaying the EtherCAT configuration overlay window
        /// </summary>
        public static DelegateCommand ShowEtherCatConfigurationOverlayWindowCommand { get; private set; }

        /// <summary>
        /// Gets the command for displaying the EtherCAT help docu window
        /// </summary>
        public static DelegateCommand ShowEtherCatConfigurationHelpDocuCommand { get; private set; }

        /// <summary>
        /// Gets the command for going "back"
        /// </summary>
        public static DelegateCommand<EtherCatConfigurationWindow> BackCommand { get; private set; }
       
        /// <summary>
        /// Gets the command for restarting the EtherCAT-Master
        /// </summary>
        public static DelegateCommand<CanOpenOverEtherCatInterface> RestartEtherCatMasterCommand { get; private set; }

        /// <summary>
        /// Gets the command for removing the EtherCAT-Master
        /// </summary>
        public static DelegateCommand<CanOpenOverEtherCatInterface> RemoveEtherCatMasterCommand { get; private set; }

        /// <summary>
        /// Gets the command for adding the EtherCAT-Master
        /// </summary>
        public DelegateCommand AddEtherCatMasterCommand { get; private set; }
        #endregion


        #region [ Properties ] --------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Gets or sets the IP-Address
        /// </summary>
        public string IpAddressAsString
        {
            // With no session entry the getter returns the default. initialize removes the
            // entries, so the defaults apply again.
            get => SessionSettings.Get<EtherCatConfigurationViewModel, string>(x => x.IpAddressAsString, "0.0.0.254");
            set => SessionSettings.Set<EtherCatConfigurationViewModel, string>(x => x.IpAddressAsString, value, () =>
            {
                OnPropertyChanged<EtherCatConfigurationViewModel>(x => x.IpAddressAsString);
                // Any edit clears the error message, so it never refers to an input that has since
                // changed.
                ErrorMessage = new LocalizedString(() => string.Empty);
            });
        }

        /// <summary>
        /// Gets or sets the port
        /// </summary>
        public string PortAsString
        {
            // The default takes the hex branch of createIpEndPoint and parses to 34980.
            get => SessionSettings.Get<EtherCatConfigurationViewModel, string>(x => x.PortAsString, "0x88a4");
            set => SessionSettings.Set<EtherCatConfigurationViewModel, string>(x => x.PortAsString, value, () =>
            {
                OnPropertyChanged<EtherCatConfigurationViewModel>(x => x.PortAsString);
                ErrorMessage = new LocalizedString(() => string.Empty);
            });
        }

        /// <summary>
        /// Gets or sets the interface type
        /// </summary>
        public int InterfaceTypeAsInt
        {
            get => SessionSettings.Get<EtherCatConfigurationViewModel, int>(x => x.InterfaceTypeAsInt, 1);
            set => SessionSettings.Set<EtherCatConfigurationViewModel, int>(x => x.InterfaceTypeAsInt, value, () =>
            {
                OnPropertyChanged<EtherCatConfigurationViewModel>(x => x.InterfaceTypeAsInt);
                ErrorMessage = new LocalizedString(() => string.Empty);
            });
        }

        /// <summary>
        /// Gets or sets the error message
        /// </summary>
        public LocalizedString ErrorMessage
        {
            get => _errorMessage;
            // Only the view model sets the message; the view just displays it.
            private set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }
        #endregion


        #region [ Methods ] -----------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Initializes the view model
        /// </summary>
        private void initialize()
        {
            SessionSettings.Remove<EtherCatConfigurationViewModel>(x => x.IpAddressAsString);
            SessionSettings.Remove<EtherCatConfigurationViewModel>(x => x.PortAsString);
            SessionSettings.Remove<EtherCatConfigurationViewModel>(x => x.InterfaceTypeAsInt);

            ErrorMessage = new LocalizedString(() => string.Empty);
        }

    
        /// <summary>
        /// Create a valid IP-Endpoint from the UI-settings
        /// </summary>
        /// <returns>An IP-Endpoine</returns>
        /// <remarks>Shows an error message when the IP-Endpoint can't be created</remarks>
        private IPEndPoint createIpEndPoint()
        {
            // -- Initialize the port
            var port = 0;
            
            // -- Initialize the IP-Address
            IPAddress ipAddress = null;

            // Cleared first so that a successful parse leaves no earlier error on screen.
            ErrorMessage = new LocalizedString(() => string.Empty);

            // -- Parse the IP-Address
            if (!IPAddress.TryParse(IpAddressAsString.Trim(), out ipAddress))
            {
                ErrorMessage = new LocalizedString(() => Resources.EtherCatConfigurationViewModel_InvalidIpAddressErrorMessage);
                return null;
            }

            // -- Parse the port
            if (PortAsString.Trim().ToLowerInvariant().StartsWith("0x"))
            {
                // The prefix check ignores case, so "0X" works too. A bare "0x" leaves an empty
                // string, which fails to parse.
                if (!int.TryParse(PortAsString.Trim().Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out port))
                {
                    ErrorMessage = new LocalizedString(() => Resources.EtherCatConfigurationViewModel_InvalidPortErrorMessage);
                    return null;
                }
            }
            else if (!int.TryParse(PortAsString, out port))
            {
                ErrorMessage = new LocalizedString(() => Resources.EtherCatConfigurationViewModel_InvalidPortErrorMessage);
                return null;
            }

            // -- Create the IP-Endpoint
            IPEndPoint ipEndPoint = null;
            try
            {
                // The constructor throws for ports outside 0–65535 (e.g. 70000 or -1). That case
                // gets the same message as text that cannot be parsed.
                ipEndPoint = new IPEndPoint(ipAddress, port);
            }
            catch
            {
                ErrorMessage = new LocalizedString(() => Resources.EtherCatConfigurationViewModel_InvalidPortErrorMessage);
                return null;
            }

            // -- Return the IP-Endpoint
            return ipEndPoint;
        }
        #endregion
    }
}
