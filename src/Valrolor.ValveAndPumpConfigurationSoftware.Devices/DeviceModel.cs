using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using Valrolor.Common;
using Valrolor.FieldBusCommunication;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// Gerätemodell - verantwortlich für Logik und Verhalten eines Geräts
    /// </summary>
    public abstract class DeviceModel : NotifyPropertyChangedItem, IDeviceModel
    {
        private DeviceModelState _state;
        private decimal _initializationProgress;
        private LocalizedString? _initializationStateMessage;

        private string initializeMessage;

        protected DeviceModel(IDeviceShell deviceShell)
        {
            if (deviceShell == null)
            {
                throw new ArgumentNullException("deviceShell");
            }

            this.DeviceShell = deviceShell;

            // The status entries are delegates, so each read reports the current values rather
            // than those at construction.
            this.DeviceShell.Status.Add("Device Model", () => this.GetType().Name);
            this.DeviceShell.Status.Add("Device Model State", () => this.State);
            this.DeviceShell.Status.Add("Device Model InitializationProgress", () => this.InitializationProgress);
            this.DeviceShell.Status.Add("Device Model InitializationStateMessage", () => this.InitializationStateMessage);
        }

        /// <summary>
        /// Der Vdma-Profilversion dieses DeviceModel
        /// </summary>
        public virtual VdmaProfileVersion VdmaProfileVersion
        {
            get { return VdmaProfileVersion.V1_5; }
        }

        /// <summary>
        /// Der Zustand des DeviceModel.
        /// </summary>
        public DeviceModelState State
        {
            get
            {
                return this._state;
            }

            set
            {
                if (value != this._state)
                {
                    this._state = value;

                    // The measurement is opened only on entering Initializing or ReInitializing
                    // with none running; any other change, including Initializing to
                    // ReInitializing, closes the running one, so a direct switch between the two
                    // stops timing instead of starting a new run.
                    if (State == DeviceModelState.Initializing && InitialzationMeasurement == null)
                    {
                        // initializeMessage is set by Initialize just before this state change, so
                        // the measurement label carries the firmware version and access level of
                        // this run.
                        InitialzationMeasurement = new TimeMeasurement($"DeviceModel.Initialization ({initializeMessage})");
                    }
                    else if (State == DeviceModelState.ReInitializing && InitialzationMeasurement == null)
                    {
                        InitialzationMeasurement = new TimeMeasurement($"DeviceModel.ReInitialization");
                    }
                    else if (InitialzationMeasurement != null)
                    {
                        InitialzationMeasurement.Dispose();
                        InitialzationMeasurement = null;
                    }

                    // Geräteerkennung im State Initializing / ReInitializing an- bzw. ausschalten

                    if (DeviceShell.FieldBusInterface != null)
                    {
                        // Each entry into an initializing state adds the shell as a pause
                        // requester and every other state removes it, so device detection on the
                        // bus stays paused exactly while this model initializes. Because the
                        // setter returns early on an unchanged value, repeated assignments do not
                        // add the requester twice.
                        if (value == DeviceModelState.Initializing || value == DeviceModelState.ReInitializing)
                        {
                            DeviceShell.FieldBusInterface.DeviceDetector.AddPauseRequester(DeviceShell);
                        }
                        else
                        {
                            DeviceShell.FieldBusInterface.DeviceDetector.RemovePauseRequester(DeviceShell);
                        }
                    }

                    OnPropertyChanged<DeviceModel>(x => x.State);
                }
            }
        }

        /// <summary>
        /// Der Fortschritt der Initialisierung als Prozent (0.0-1.0).
        /// </summary>
        public decimal InitializationProgress
        {
            get
            {
                return this._initializationProgress;
            }

            protected set
            {
                if (value != this._initializationProgress)
                {
                    this._initializationProgress = value;
                    OnPropertyChanged<DeviceModel>(x => x.InitializationProgress);
                }
            }
        }

        /// <summary>
        /// Die Meldung für die ausgeführte Initalisierungssequenz.
        /// </summary>
        public LocalizedString? InitializationStateMessage
        {
            get
            {
                return this._initializationStateMessage;
            }

            protected set
            {
                // Messages are compared by their text, so a different instance with the same text
                // raises no notification; null and null also count as equal.
                if (value?.ToString() != this._initializationStateMessage?.ToString())
                {
                    this._initializationStateMessage = value;
                    OnPropertyChanged<DeviceModel>(x => x.InitializationStateMessage);
                }
            }
        }

        /// <summary>
        /// Die Geräteinterface, das dieses DeviceModel benutzt.
        /// </summary>
        public IDeviceShell DeviceShell { get; private set; }

        /// <summary>
        /// Die Parametergruppen, die dieses DeviceModel benutzt.
        /// </summary>
        public DeviceParameterGroupList DeviceParameterGroups { get; set; }

        public AccessLevelMonitor AccessLevelMonitor { get; set; }

        public ConfigurationChangeMonitor ConfigurationChangeMonitor { get; protected set; }

        /// <summary>
        /// Der Kommunikationslog für dieses DeviceModel.
        /// </summary>
        public CommunicationLog CommunicationLog { get; protected set; }

        /// <summary>
        /// Der TimeMeasurement für den Initialisierung
        /// </summary>
        private TimeMeasurement InitialzationMeasurement { get; set; }

        /// <summary>
        /// Initialisiert das DeviceModel, einschließlich aller DeviceParameter (evtl. durch Lesen aus dem Gerät).
        /// </summary>
        public virtual void Initialize(AccessLevel accessLevel)
        {
            // Only a model in the default state or after a failed initialization can start; any
            // other state makes the call a no-op, so a second call while initializing is ignored.
            if (this.State != default(DeviceModelState) && this.State != DeviceModelState.FailedInitialize)
            {
                return;
            }

            this.InitializationProgress = 0;
            this.InitializationStateMessage = null;
            // A missing parameter or one that is not a StringDeviceParameter yields "?" instead of
            // throwing.
            initializeMessage = $"firmware version: {(DeviceShell.DeviceParameterList.Find("mansfwver") as StringDeviceParameter)?.Value ?? "?"}, " +
                $"access level: {accessLevel}";

            // The state is set last so that the reset progress, message and label are in place
            // before listeners and the time measurement react to Initializing.
            this.State = DeviceModelState.Initializing;
        }

        /// <summary>
        /// Reinitialisierung des DeviceModell
        /// </summary>
        public virtual void ReInitialize(AccessLevel accessLevel, 
                                         bool readAllDeviceParameter, 
                                         Action startInitializationAction = null, 
                                         Action endInitializationAction = null)
        {          
            // Reinitialization starts only from Initialized; calls in any other state return
            // without effect. The flag and the two actions are not used here and are left to
            // overriding classes.
            if (this.State != DeviceModelState.Initialized)
            {
                return;
            }

            this.InitializationProgress = 0;
            this.InitializationStateMessage = null;
            initializeMessage = $"firmware version: {(DeviceShell.DeviceParameterList.Find("mansfwver") as StringDeviceParameter)?.Value ?? "?"}, " +
                $"access level: {accessLevel}";

            // Set last for the same reason as in Initialize; the ReInitialization measurement
            // label does not include initializeMessage.
            this.State = DeviceModelState.ReInitializing;                          
        }

        /// <summary>
        /// Liest einen String aus den <see cref="Devices.Properties.Resources"/> gemäß dem Schlüssel und ggf. CultureInfo.
        /// </summary>
        /// <param name="key">Der Schlüssel für die Resource.</param>
        /// <param name="cultureInfo">Die CultureInfo. (optional)</param>
        /// <returns>Die Resource als String.</returns>
        /// <remarks>Sollte es für die gegebene CultureIno keien Resourcen geben, wird ein Fallback ausgeführt.</remarks>
        public virtual string GetResourceString(string key, CultureInfo cultureInfo = null)
        {
            try
            {
                // Without an explicit culture the UI culture of the calling thread is used, so the
                // result can differ between threads.
                return Properties.Resources.ResourceManager.GetString(key, cultureInfo ?? Thread.CurrentThread.CurrentUICulture);
            }
            catch 
            {
                // Any exception from the lookup returns the key itself, so callers get visible
                // text instead of an exception.
                return key;
            }
        }

        /// <summary>
        /// Determines whether the object is disposed already.
        /// </summary>
        /// <returns>
        /// true when this instance is disposed already; otherwise, false.
        /// </returns>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                // Only the flag is set; the pause requester and any running measurement are not
                // released here.
                this.IsDisposed = true;
            }
        }

        /// <summary>
        /// Dispose object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }
    }
}
