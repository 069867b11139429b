/*
 * Abstract base for a sensor bound to one transducer interface, holding its effective flag and its
 * localized name and description. Setting the interface unregisters the sensor as a consumer of
 * the old interface and registers it with the new one. The setter also forwards the interface's
 * IsInputErrorActive changes as the sensor's own. Subclasses supply TypeId and the computation of
 * IsInputErrorActive.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Sensors
{
    public abstract class Sensor : NotifyPropertyChangedItem
    {
        private bool _isEffective;
        private TransducerInterface _transducerInterface;
        private LocalizedString _localizedName;
        private LocalizedString _localizedDescription;

        /// <summary>
        /// Used as the suffix of ConnectionId.
        /// </summary>
        protected abstract string TypeId { get; }

        public abstract bool IsInputErrorActive { get; }

        protected Sensor(TransducerInterface transducerInterface, System.Resources.ResourceManager resourceManager, string nameResourceKey, string descriptionResourceKey)
        {
            // Goes through the setter, so a non-null interface already has this sensor registered
            // as a consumer and its change handler attached.
            TransducerInterface = transducerInterface;
            LocalizedName = new LocalizedString(() => resourceManager.GetString(nameResourceKey));
            LocalizedDescription = new LocalizedString(() => resourceManager.GetString(descriptionResourceKey));
        }

        public TransducerInterface TransducerInterface
        {
            get { return _transducerInterface; }

            internal set
            {
                // Assigning the current value does nothing, so the consumer registration and
                // handler are not added twice.
                if (value != _transducerInterface)
                {
                    if (_transducerInterface != null)
                    {
                        // The old interface is released before the field changes.
                        _transducerInterface.RemoveTransducerInterfaceConsumer(this);
                        _transducerInterface.PropertyChanged -= transducerInterface_PropertyChanged;
                    }

                    _transducerInterface = value;

                    if (_transducerInterface != null)
                    {
                        _transducerInterface.AddTransducerInterfaceConsumer(this);
                        _transducerInterface.PropertyChanged += transducerInterface_PropertyChanged;
                    }

                    OnPropertyChanged<Sensor>(x => x.TransducerInterface);
                    // Also raised because subclasses derive IsInputErrorActive from the interface.
                    OnPropertyChanged<Sensor>(x => x.IsInputErrorActive);
                }
            }
        }

        /// <summary>
        /// Example: interface number 3 with TypeId RotationSpeed gives 3_RotationSpeed; with no
        /// interface the result is -1_RotationSpeed.
        /// </summary>
        public string ConnectionId => $"{(TransducerInterface != null ? TransducerInterface.Number : -1)}_{TypeId}";

        public bool IsEffective
        {
            get
            {
                return _isEffective;
            }

            internal set
            {
                // Raises only on a real change, so collections that recompute all flags trigger no
                // redundant notifications.
                if (value != _isEffective)
                {
                    _isEffective = value;
                    OnPropertyChanged<Sensor>(x => x.IsEffective);
                }
            }
        }

        /// <summary>
        /// The sensor channel name. Localization-aware.
        /// </summary>
        public LocalizedString LocalizedName
        {
            get
            {
                return _localizedName;
            }

            protected set
            {
                // Unlike IsEffective, raises a change on every set, even for the same value.
                _localizedName = value;
                OnPropertyChanged<Sensor>(x => x.LocalizedName);
            }
        }

        /// <summary>
        /// The sensor channel description. Localization-aware.
        /// </summary>
        public LocalizedString LocalizedDescription
        {
            get
            {
                return _localizedDescription;
            }

            protected set
            {
                _localizedDescription = value;
                OnPropertyChanged<Sensor>(x => x.LocalizedDescription);
            }
        }

        private void transducerInterface_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Only the error flag is forwarded; other interface property changes are ignored here.
            if (args.PropertyName == "IsInputErrorActive")
            {
                OnPropertyChanged<Sensor>(x => x.IsInputErrorActive);
            }
        }
    }
}
