using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Valrolor.Common;
using Valrolor.FieldBusCommunication;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat;
using Valrolor.FirmwareXmlParser;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// Represents the base class for all device parameters.
    /// </summary>
    public abstract class DeviceParameter : NotifyPropertyChangedItem, IDeviceParameter, IIdentifiable
    {
        #region Fields

        private bool _hasNoData;
        private bool _isReadable = true;
        private bool? _isConfigurationChanging;
        private bool? _isCanOpenPdoMappable;
        private bool _isWritable = true;
        private string _internalName;
        private ServiceDataObjectTransferType? _selectedReadTransferType;
        private ServiceDataObjectTransferType? _selectedWriteTransferType;
        private string _selectedValueNotationType;
        private DateTime _writeLockEndTime = DateTime.MinValue;
        private IServiceDataObjectUploadTransmission _lastUploadTransmission;
        private IServiceDataObjectDownloadTransmission _lastDownloadTransmission;
        private Dictionary<string, string> _attributes;
        private readonly Collection<DeviceParameter> _influencedDeviceParameterList = new Collection<DeviceParameter>();
        private ReadOnlyCollection<DeviceParameter> _influencedDeviceParameterListReference;
        private ServiceDataObjectTransferType? _lastReadTransferTypeToUse;
        private ServiceDataObjectTransferType? _lastWriteTransferTypeToUse;

        private SingleElement _singleElement { get; set; }

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets a string describing the data type of the object value.
        /// </summary>
        public abstract string DataTypeString { get; }

        /// <summary>
        /// If profiles path is Current then ObjectValue shows the Currant value from which SEM/servo is using now,
        /// if profiles path is Profile 1 or 2 when ObjectValue hasn't Currant value instead shows value from selected profile
        /// </summary>
        public abstract object ObjectValue { get; }

        /// <summary>
        /// Get value which is stored for parameter in behind.
        /// Mostly this value is parameter value which is stored in the device except some parameter groups like "Samples", "ProfileBiasing", "ProfileFunction"
        /// which have own revision method mostly not inside DeviceParameter class.
        /// </summary>
        public abstract object RevisionedObjectValue { get; }

        public abstract DeviceParameterValueState ValueState { get; }

        /// <summary>
        /// Gets or sets the default value increment where the number increases/decreases on up/down buttons.
        /// It represents a relation to the default unit.
        /// </summary>
        public DeviceParameterValueIncrement DefaultValueIncrement { get; internal set; } = DeviceParameterValueIncrement.I1;

        #endregion Properties

        public abstract void FromByteArray(IServiceDataObjectTransmission transmission, bool raisePropertyChangedEventInNewThread);

        public abstract object FromByteArray(IList<byte> bytes);

        public abstract void FromByteArray(IList<byte> bytes, bool raisePropertyChangedEventInNewThread);

        public abstract IList<byte> ToByteArray();

        public abstract void MarkAsRevision();

        internal abstract bool Compare(object value1, object value2);

        protected internal abstract void ResetValueState();

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceParameter"/> class.
        /// </summary>
        /// <param name="deviceShell">Provides the communication interface to the device.</param>
        /// <param name="canOpenAddress">The CANopen address.</param>
        protected DeviceParameter(IDeviceShell deviceShell, CanOpenAddress canOpenAddress)
        {
            if (deviceShell == null)
            {
                throw new ArgumentNullException(nameof(deviceShell));
            }

            DeviceShell = deviceShell;
            // A missing address gives an empty name. The localized text then falls back to the
            // formatted parameter name instead of a resource lookup.
            InternalName = canOpenAddress?.ToString() ?? "";
            CanOpenAddress = canOpenAddress;

            AdditionalCanOpenAddresses = new List<CanOpenAddress>();
            AdditionalProfibusAddresses = new List<ProfibusAddress>();
            AdditionalSercosAddresses = new List<SercosAddress>();

            ValueNotations = new List<IValueNotation>
            {
                new RawValueNotation(this),
                new HexValueNotation(this)
             };

            LocalizedDescription = new LocalizedString(x =>
            {
                if (DeviceShell.DeviceModel == null || string.IsNullOrEmpty(InternalName))
                {
                    return getParameterNameWithSpaces();
                }

                // Resource keys cannot contain square brackets, so array names such as "x[1]" are
                // looked up as "x_1_".
                return DeviceShell.DeviceModel.GetResourceString(InternalName.Replace("[", "_").Replace("]", "_"), x) ??
                    getParameterNameWithSpaces();
            });

            LocalizedLabel = new LocalizedString(() =>
            {
                var stringBuilder = new StringBuilder("");

                if (DeviceShell.DeviceModel != null && !string.IsNullOrEmpty(InternalName))
                {
                    // A dedicated "_Label" resource is preferred; without one the description is
                    // used.
                    stringBuilder.Append(DeviceShell.DeviceModel.GetResourceString(InternalName.Replace("[", "_").Replace("]", "_") + "_Label", null) ??
                                          LocalizedDescription.ToString());

                    string unit = "";
                    if (this is IntegerDeviceParameter)
                    {
                        unit = (this as IntegerDeviceParameter).Unit;
                    }
                    else if (this is DoubleDeviceParameter)
                    {
                        unit = (this as DoubleDeviceParameter).Unit;
                    }
                    if (!string.IsNullOrEmpty(unit))
                    {
                        stringBuilder.Append("[");
                        stringBuilder.Append(unit);
                        stringBuilder.Append("]");
                    }
                }
                else
                {
                    stringBuilder.Append(LocalizedDescription);
                }

                // Joins the spaced-out form "D P V" back into "DPV".
                return stringBuilder.ToString().Replace("D P V", "DPV");
            });
        }

        public int FirmwareXmlIndex => SingleElement?.FirmwareXmlIndex ?? 0;

        public string InternalName
        {
            get => _internalName;
            internal set
            {
                _internalName = value;
                // The cached transfer and notation selections are persisted per parameter, so a
                // new name forces them to be loaded again.
                _selectedReadTransferType = null;
                _selectedWriteTransferType = null;
                _selectedValueNotationType = null;
            }
        }

        public string ParameterName => SingleElement?.ParameterName ?? InternalName;

        public LocalizedString LocalizedDescription { get; internal set; }

        public LocalizedString LocalizedLabel { get; internal set; }

        public string Description => SingleElement?.Description ?? InternalName;

        public IDeviceShell DeviceShell { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the parameter is hidden (for internal debugging only).
        /// </summary>
        public bool IsInternal { get; internal set; }

        /// <summary>
        /// Gets the CANopen address.
        /// </summary>
        public CanOpenAddress CanOpenAddress { get; internal set; }

        /// <summary>
        /// Gets the Profibus address.
        /// </summary>
        public ProfibusAddress ProfibusAddress { get; internal set; }

        public SercosAddress SercosAddress { get; internal set; }

        /// <summary>
        /// Gets the native address (can be a CANopen address or a Profibus address depending on the field bus type).
        /// </summary>
        public string FieldBusAddressString
        {
            get
            {
                if (SercosAddress != null)
                {
                    if (DeviceShell.FieldBusType == FieldBusType.Sercos ||
                        DeviceShell.FieldBusType == FieldBusType.Varan)
                    {
                        return SercosAddress?.ToString();
                    }
                }

                if (ProfibusAddress != null && DeviceShell.FieldBusType == FieldBusType.Profibus )
                {
                    return ProfibusAddress?.ToString();
                }

                return CanOpenAddress?.ToString();
            }
        }

        /// <summary>
        /// Gets a list of additional CANopen addresses that are available for this parameter.
        /// This is needed when the instance of <see cref="DeviceParameter"/> covers multiple parameters
        /// because of union definitions in the firmware-xml.
        /// </summary>
        public IList<CanOpenAddress> AdditionalCanOpenAddresses { get; private set; }

        /// <summary>
        /// Gets a list of additional Profibus addresses that are available for this parameter.
        /// This is needed when the instance of <see cref="DeviceParameter"/> covers multiple parameters
        /// because of union definitions in the firmware-xml.
        /// </summary>
        public IList<ProfibusAddress> AdditionalProfibusAddresses { get; private set; }

        /// <summary>
        /// Gets a list of additional Sercos addresses that are available for this parameter.
        /// This is needed when the instance of <see cref="DeviceParameter"/> covers multiple parameters
        /// because of union definitions in the firmware-xml.
        /// </summary>
        public IList<SercosAddress> AdditionalSercosAddresses { get; private set; }

        /// <summary>
        /// Gets a list of all CANopen addresses that are available for this parameter.
        /// This is needed when the instance of <see cref="DeviceParameter"/> covers multiple parameters
        /// because of union definitions in the firmware-xml.
        /// </summary>
        public IList<CanOpenAddress> AllCanOpenAddresses
        {
            get
            {
                // Without a primary address, the additional addresses are not reported at all.
                if (CanOpenAddress == null)
                {
                    return new List<CanOpenAddress>();
                }

                // Reversing, appending and reversing again puts the primary address first and the
                // additional addresses after it in their original order. For example, primary A
                // with additional [B, C] gives [A, B, C].
                return AdditionalCanOpenAddresses
                    .Reverse()
                    .Concat(new List<CanOpenAddress>
                    {
                        CanOpenAddress
                    })
                    .Reverse()
                    .ToList();
            }
        }

        /// <summary>
        /// Gets a string that lists all CANopen addresses that are available for this parameter.
        /// Multiple addresses are separated with a comma.
        /// </summary>
        public string AllCanOpenAddressesString => string.Join(", ", AllCanOpenAddresses);

        /// <summary>
        /// Gets a list of all Profibus addresses that are available for this parameter.
        /// </summary>
        public IList<ProfibusAddress> AllProfibusAddresses
        {
            get
            {
                if (ProfibusAddress == null)
                {
                    return new List<ProfibusAddress>();
                }

                return AdditionalProfibusAddresses
                    .Reverse()
                    .Concat(new List<ProfibusAddress>
                    {
                        ProfibusAddress
                    })
                    .Reverse()
                    .ToList();
            }
        }

        /// <summary>
        /// Gets a string that lists all Profibus addresses that are available for this parameter.
        /// Multiple addresses are separated with a comma.
        /// </summary>
        public string AllProfibusAddressesString => string.Join(", ", AllProfibusAddresses);

        /// <summary>
        /// Gets a list of all Sercos addresses that are available for this parameter.
        /// </summary>
        public IList<SercosAddress> AllSercosAddresses
        {
            get
            {
                if (SercosAddress == null)
                {
                    return new List<SercosAddress>();
                }

                return AdditionalSercosAddresses
                    .Reverse()
                    .Concat(new List<SercosAddress>
                    {
                        SercosAddress
                    })
                    .Reverse()
                    .ToList();
            }
        }

        /// <summary>
        /// Gets a string that lists all Sercos addresses that are available for this parameter.
        /// Multiple addresses are separated with a comma.
        /// </summary>
        public string AllSercosAddressesString => string.Join(", ", AllSercosAddresses);

        /// <summary>
        /// Gets a value indicating whether the parameter can be read (set to false because for example we know that this parameter is not implemented in the device).
        /// </summary>
        public bool IsReadable
        {
            get => _isReadable;

            set
            {
                if (value != _isReadable)
                {
                    _isReadable = value;
                    OnPropertyChanged<DeviceParameter>(x => x.IsReadable);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter can be written (set to false because for example we know that this parameter is not implemented in the device).
        /// </summary>
        public bool IsWritable
        {
            get => _isWritable;

            set
            {
                if (value != _isWritable)
                {
                    _isWritable = value;
                    OnPropertyChanged<DeviceParameter>(x => x.IsWritable);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether an upload has been executed but the result is that the firmware-xml has not defined the parameter.
        /// In this case the <see cref="SingleElement"/> is null.
        /// </summary>
        public bool HasNoData
        {
            get => _hasNoData;

            set
            {
                if (value != _hasNoData)
                {
                    _hasNoData = value;
                    OnPropertyChanged<DeviceParameter>(x => x.HasNoData);
                    OnPropertyChanged<DeviceParameter>(x => x.ObjectValue);
                }
            }
        }

        /// <summary>
        /// Gets or sets the local value that the user can set and compare with <see cref="DeviceValue"/>.
        /// </summary>
        public object LocalValue { get; internal set; }

        /// <summary>
        /// Gets the device value (read from the device with an upload) that the user can compare with <see cref="LocalValue"/>.
        /// </summary>
        public object DeviceValue { get; internal set; }

        internal bool HasLocalValue { get; set; }

        /// <summary>
        /// Gets a value indicating whether the parameter needs to be set offline.
        /// </summary>
        public bool IsConfigurationChanging
        {
            get
            {
                if (!_isConfigurationChanging.HasValue)
                {
                    // The result is cached on first access. A parameter counts as
                    // configuration-changing only when it has an "sty" attribute whose value is
                    // not ram, rom or dia, compared case-insensitively. With no attribute the
                    // result is false.
                    _isConfigurationChanging = Attributes.ContainsKey("sty") &&
                        !string.Equals(Attributes["sty"], "ram", StringComparison.InvariantCultureIgnoreCase) &&
                        !string.Equals(Attributes["sty"], "rom", StringComparison.InvariantCultureIgnoreCase) &&
                        !string.Equals(Attributes["sty"], "dia", StringComparison.InvariantCultureIgnoreCase);
                }

                return _isConfigurationChanging.Value;
            }
        }

        public bool IsCanOpenPdoMappable
        {
            get
            {
                if (!_isCanOpenPdoMappable.HasValue)
                {
                    // Cached on first read, so later changes to the address or its protocols are
                    // not picked up.
                    _isCanOpenPdoMappable = CanOpenAddress != null && CanOpenAddress.Protocols != null && CanOpenAddress.Protocols.Contains("PDO");
                }

                return _isCanOpenPdoMappable.Value;
            }
        }

        /// <summary>
        /// When a dependent parameter changes the value of this parameter (a pre-condition),
        /// this holds the reference parameter.
        /// </summary>
        public IntegerDeviceParameter PreConditionDeviceParameter { get; internal set; }

        /// <summary>
        /// When a dependent parameter changes the value of this parameter, this holds the reference value.
        /// </summary>
        public long PreConditionDeviceParameterValue { get; internal set; }

        public ReadOnlyCollection<DeviceParameter> InfluencedDeviceParameterList
        {
            get
            {
                // A single read-only wrapper is created lazily. It shows later additions to the
                // underlying list.
                if (_influencedDeviceParameterListReference == null)
                {
                    _influencedDeviceParameterListReference = new ReadOnlyCollection<DeviceParameter>(_influencedDeviceParameterList);
                }

                return _influencedDeviceParameterListReference;
            }
        }

        /// <summary>
        /// Gets or sets the selected read transfer type.
        /// </summary>
        public ServiceDataObjectTransferType SelectedReadTransferType
        {
            get
            {
                if (_selectedReadTransferType != null)
                {
                    return _selectedReadTransferType.Value;
                }
                else
                {
                    // Unsigned 64 parameters always start with block transfer before any persisted
                    // setting is consulted, because the value cannot be split for the other modes.
                    if (DataTypeString == "Unsigned 64")//On dataType unsigned 64 we dont no how to split so we need to use block transfer instead of expedited transfer and segmented transfer
                    {
                        _selectedReadTransferType = ServiceDataObjectTransferType.Block;//if datatype unsigned 64 sendIt block transfer type only.
                    }
                    if (_selectedReadTransferType == null)
                    {
                        // The persisted setting is looked up only once and then cached. Data
                        // blocks default to block transfer and everything else to Auto.
                        _selectedReadTransferType = ApplicationSettings.Get<DeviceParameter, ServiceDataObjectTransferType>(this,
                               x => x.SelectedReadTransferType, (this is IntegerDataBlockDeviceParameter ? ServiceDataObjectTransferType.Block : ServiceDataObjectTransferType.Auto));
                    }
                    return _selectedReadTransferType.Value;
                }

            }
            set
            {
                // For Unsigned 64 the cached field is overwritten with Block before the
                // comparison, so setting Block is not stored while setting any other value is
                // still stored.
                if (DataTypeString == "Unsigned 64")//On dataType unsigned 64 we dont no how to split so we need to use block transfer instead of expedited transfer and segmented transfer
                {
                    _selectedReadTransferType = ServiceDataObjectTransferType.Block;//if datatype unsigned 64 sendIt block transfer type only.
                }
                if (value != _selectedReadTransferType)
                {
                    _selectedReadTransferType = value;
                    ApplicationSettings.Set<DeviceParameter, ServiceDataObjectTransferType>(this, x => x.SelectedReadTransferType, value,
                        () => OnPropertyChanged<DeviceParameter>(x => x.SelectedReadTransferType));

                }
            }
        }

        /// <summary>
        /// Gets the CANopen transfer type that is used to read the parameter (either expedited or segmented
        /// or block). The auto selection is only resolved if the device configuration shell indicates if the
        /// expedited, segmented and block transfers are supported, otherwise the <see cref="ReadTransferTypeToUse"/>
        /// is equal to the <see cref="SelectedReadTransferType"/>.
        /// </summary>
        public ServiceDataObjectTransferType ReadTransferTypeToUse
        {
            get
            {
                var transferType = SelectedReadTransferType;

                // Auto is resolved by type. Data blocks use block transfer. Doubles and integers
                // whose data type magnitude is 32 or less use expedited transfer. Wider integers
                // and every other parameter type use segmented transfer.
                if (transferType == ServiceDataObjectTransferType.Auto)
                {
                    if (this is IntegerDataBlockDeviceParameter)
                    {
                        // force block always
                        transferType = ServiceDataObjectTransferType.Block;
                    }
                    else if (this is DoubleDeviceParameter)
                    {
                        transferType = ServiceDataObjectTransferType.Expedited;
                    }
                    else if (this is IntegerDeviceParameter)
                    {
                        // The absolute value is taken so that signed and unsigned data types with
                        // the same magnitude resolve the same way.
                        if (Math.Abs((int)((IntegerDeviceParameter)this).DataType) <= 32)
                        {
                            transferType = ServiceDataObjectTransferType.Expedited;
                        }
                        else
                        {
                            transferType = ServiceDataObjectTransferType.Segmented;
                        }
                    }
                    else
                    {
                        transferType = ServiceDataObjectTransferType.Segmented;
                    }
                }

                // Every transfer mode counts as supported unless a configuration shell says
                // otherwise.
                bool isCanOpenSdoExpeditedSupported = true;
                bool isCanOpenSdoSegmentedSupported = true;
                bool isCanOpenSdoBlockTransferSupported = true;

                if (DeviceShell.DeviceConfigurationShell != null)
                {
                    isCanOpenSdoExpeditedSupported = DeviceShell.DeviceConfigurationShell.IsCanOpenSdoExpeditedSupported;
                    isCanOpenSdoSegmentedSupported = DeviceShell.DeviceConfigurationShell.IsCanOpenSdoSegmentedSupported;
                    isCanOpenSdoBlockTransferSupported = DeviceShell.DeviceConfigurationShell.IsCanOpenSdoBlockTransferSupported;
                }

                // On CANopen over EtherCAT, block transfer is turned off whatever the
                // configuration shell reports.
                if(DeviceShell.FieldBusInterface is CanOpenOverEtherCatInterface) //EntherCAT don't support block transfer
                {
                    isCanOpenSdoBlockTransferSupported = false;
                }

                // When no mode is supported, the last resolved read mode is reused, then the last
                // write mode. The getter throws only when neither read nor write has ever been
                // resolved.
                if (!isCanOpenSdoExpeditedSupported && !isCanOpenSdoSegmentedSupported &&
                    !isCanOpenSdoBlockTransferSupported)
                {
                    if (_lastReadTransferTypeToUse.HasValue)
                    {
                        transferType = _lastReadTransferTypeToUse.Value;
                    }
                    else if (_lastWriteTransferTypeToUse.HasValue)
                    {
                        transferType = _lastWriteTransferTypeToUse.Value;
                    }
                    else
                    {
                        throw new Exception("No " + nameof(ServiceDataObjectTransferType) + " (SDO) supported");
                    }
                }

                // The fallbacks run in the order block, segmented, expedited. A block request with
                // no block support becomes segmented or expedited here, and the later checks can
                // then move it again. If only block is unsupported, the result is always one of
                // the supported modes.
                if (transferType == ServiceDataObjectTransferType.Block && !isCanOpenSdoBlockTransferSupported)
                {
                    if (isCanOpenSdoSegmentedSupported)
                    {
                        transferType = ServiceDataObjectTransferType.Segmented;
                    }
                    else
                    {
                        transferType = ServiceDataObjectTransferType.Expedited;
                    }
                }

                if (transferType == ServiceDataObjectTransferType.Segmented && !isCanOpenSdoSegmentedSupported)
                {
                    if (isCanOpenSdoBlockTransferSupported)
                    {
                        transferType = ServiceDataObjectTransferType.Block;
                    }
                    else
                    {
                        transferType = ServiceDataObjectTransferType.Expedited;
                    }
                }

                if (transferType == ServiceDataObjectTransferType.Expedited && !isCanOpenSdoExpeditedSupported)
                {
                    if (isCanOpenSdoSegmentedSupported)
                    {
                        transferType = ServiceDataObjectTransferType.Segmented;
                    }
                    else
                    {
                        transferType = ServiceDataObjectTransferType.Block;
                    }
                }

                // Remembered so that a later call can fall back to it when the device reports no
                // supported mode.
                _lastReadTransferTypeToUse = transferType;

                return transferType;
            }
        }

        /// <summary>
        /// Gets or sets the selected write transfer type.
        /// </summary>
        public ServiceDataObjectTransferType SelectedWriteTransferType
        {
            get
            {
                // Data blocks on CANopen over EtherCAT always write segmented. This check comes
                // before the stored or persisted selection, so that selection has no effect here.
                if (this is IntegerDataBlockDeviceParameter &&
                    DeviceShell.FieldBusInterface is CanOpenOverEtherCatInterface)
                {
                    return ServiceDataObjectTransferType.Segmented;
                }

                if (_selectedWriteTransferType != null)
                {
                    return _selectedWriteTransferType.Value;
                }
                else
                {
                    // Same Unsigned 64 rule as for reads: block transfer is chosen before the
                    // persisted write setting is looked up.
                    if (DataTypeString == "Unsigned 64")//On dataType unsigned 64 we dont no how to split so we need to use block transfer instead of expedited transfer and segmented transfer
                    {
                        _selectedWriteTransferType = ServiceDataObjectTransferType.Block;//if datatype unsigned 64 sendIt block transfer type only.
                    }
                    if (_selectedWriteTransferType == null)
                    {
                        _selectedWriteTransferType = ApplicationSettings.Get<DeviceParameter, ServiceDataObjectTransferType>(this,
                               x => x.SelectedWriteTransferType, (this is IntegerDataBlockDeviceParameter ? ServiceDataObjectTransferType.Block : ServiceDataObjectTransferType.Auto));
                    }
                    return _selectedWriteTransferType.Value;
                }
            }
            set
            {
                if (value != _selectedWriteTransferType)
                {
                    _selectedWriteTransferType = value;
                    ApplicationSettings.Set<DeviceParameter, ServiceDataObjectTransferType>(this, x => x.SelectedWriteTransferType, value,
                        () => OnPropertyChanged<DeviceParameter>(x => x.SelectedWriteTransferType));
                }
            }
        }

        /// <summary>
        /// Gets the CANopen transfer type that is used to write the parameter (either expedited or segmented
        /// or block). The auto selection is only resolved if the device configuration shell indicates if the
        /// expedited, segmented and block transfers are supported, otherwise the <see cref="WriteTransferTypeToUse"/>
        /// is equal to the <see cref="SelectedWriteTransferType"/>.
        /// </summary>
        public ServiceDataObjectTransferType WriteTransferTypeToUse
        {
            get
            {
                var transferType = SelectedWriteTransferType;

                // Auto is resolved for writes by the same type rules used for reads.
                if (transferType == ServiceDataObjectTransferType.Auto)
                {
                    if (this is IntegerDataBlockDeviceParameter)
                    {
                        // force block always
                        transferType = ServiceDataObjectTransferType.Block;
                    }
                    else if (this is DoubleDeviceParameter)
                    {
                        transferType = ServiceDataObjectTransferType.Expedited;
                    }
                    else if (this is IntegerDeviceParameter)
                    {
                        if (Math.Abs((int)((IntegerDeviceParameter)this).DataType) <= 32)
                        {
                            transferType = ServiceDataObjectTransferType.Expedited;
                        }
                        else
                        {
                            transferType = ServiceDataObjectTransferType.Segmented;
                        }
                    }
                    else
                    {
                        transferType = ServiceDataObjectTransferType.Segmented;
                    }
                }

                bool isCanOpenSdoExpeditedSupported = true;
                bool isCanOpenSdoSegmentedSupported = true;
                bool isCanOpenSdoBlockTransferSupported = true;

                if (DeviceShell.DeviceConfigurationShell != null)
                {
                    isCanOpenSdoExpeditedSupported = DeviceShell.DeviceConfigurationShell.IsCanOpenSdoExpeditedSupported;
                    isCanOpenSdoSegmentedSupported = DeviceShell.DeviceConfigurationShell.IsCanOpenSdoSegmentedSupported;
                    isCanOpenSdoBlockTransferSupported = DeviceShell.DeviceConfigurationShell.IsCanOpenSdoBlockTransferSupported;
                }

                // Block transfer is never offered for writes on CANopen over EtherCAT.
                if (DeviceShell.FieldBusInterface is CanOpenOverEtherCatInterface) //EntherCAT don't support block transfer
                {
                    isCanOpenSdoBlockTransferSupported = false;
                }

                // Write resolution prefers the last write mode and then the last read mode. It
                // throws only when neither has ever been resolved.
                if (!isCanOpenSdoExpeditedSupported && !isCanOpenSdoSegmentedSupported &&
                    !isCanOpenSdoBlockTransferSupported)
                {
                    if (_lastWriteTransferTypeToUse.HasValue)
                    {
                        transferType = _lastWriteTransferTypeToUse.Value;
                    }
                    else if (_lastReadTransferTypeToUse.HasValue)
                    {
                        transferType = _lastReadTransferTypeToUse.Value;
                    }
                    else
                    {
                        throw new Exception("No " + nameof(ServiceDataObjectTransferType) + " (SDO) supported");
                    }
                }

                if (transferType == ServiceDataObjectTransferType.Block && !isCanOpenSdoBlockTransferSupported)
                {
                    if (isCanOpenSdoSegmentedSupported)
                    {
                        transferType = ServiceDataObjectTransferType.Segmented;
                    }
                    else
                    {
                        transferType = ServiceDataObjectTransferType.Expedited;
                    }
                }

                if (transferType == ServiceDataObjectTransferType.Segmented && !isCanOpenSdoSegmentedSupported)
                {
                    if (isCanOpenSdoBlockTransferSupported)
                    {
                        transferType = ServiceDataObjectTransferType.Block;
                    }
                    else
                    {
                        transferType = ServiceDataObjectTransferType.Expedited;
                    }
                }

                if (transferType == ServiceDataObjectTransferType.Expedited && !isCanOpenSdoExpeditedSupported)
                {
                    if (isCanOpenSdoSegmentedSupported)
                    {
                        transferType = ServiceDataObjectTransferType.Segmented;
                    }
                    else
                    {
                        transferType = ServiceDataObjectTransferType.Block;
                    }
                }

                // Stored so that reads and writes can fall back on each other when support is
                // missing.
                _lastWriteTransferTypeToUse = transferType;

                return transferType;
            }
        }

        /// <summary>
        /// Gets or sets the value notation the user can choose.
        /// </summary>
        public IValueNotation SelectedValueNotation
        {
            get
            {
                // The order of fallback is the user's choice, then the default notation, then the
                // first notation offered.
                return ValueNotations.FirstOrDefault(x => x.GetType().FullName == SelectedValueNotationType) ??
                    ValueNotations.FirstOrDefault(x => x.GetType().FullName == DefaultValueNotationType) ??
                    ValueNotations.FirstOrDefault();
            }

            set
            {
                if (value != SelectedValueNotation)
                {
                    SelectedValueNotationType = value?.GetType().FullName;
                    // Changing the notation resets the increment, because increments relate to the
                    // notation's unit.
                    SelectedValueIncrement = DefaultValueIncrement;
                    OnPropertyChanged<DeviceParameter>(x => x.SelectedValueNotation);
                    OnPropertyChanged<DeviceParameter>(x => x.SelectableValueNotations);
                }
            }
        }

        private string SelectedValueNotationType
        {
            get
            {
                if (_selectedValueNotationType == null)
                {
                    // A null persisted value falls back to the default notation when it is
                    // offered, otherwise to the raw notation.
                    _selectedValueNotationType = _selectedValueNotationType ??
                        ApplicationSettings.Get<DeviceParameter, string>(this, x => x.SelectedValueNotationType, (string)null);

                    if (_selectedValueNotationType == null)
                    {
                        _selectedValueNotationType = ValueNotations.Any(x => x.GetType().FullName == DefaultValueNotationType) ?
                            DefaultValueNotationType : typeof(RawValueNotation).FullName;
                    }
                }

                return _selectedValueNotationType;
            }
            set
            {
                if (value != _selectedValueNotationType)
                {
                    _selectedValueNotationType = value;
                    ApplicationSettings.Set<DeviceParameter, string>(this, x => x.SelectedValueNotationType, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the default value notation.
        /// </summary>
        public IValueNotation DefaultValueNotation
        {
            get
            {
                return ValueNotations.FirstOrDefault(x => x.GetType().FullName == DefaultValueNotationType) ??
                    ValueNotations.FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets the value notations that the user can choose.
        /// </summary>
        public IList<IValueNotation> ValueNotations { get; private set; }

        internal string DefaultValueNotationType { get; set; }

        /// <summary>
        /// Gets an object that can be used in a user interface to enable a selection of the <see cref="ValueNotations"/>.
        /// </summary>
        public IList<ValueNotationModelItem> SelectableValueNotations
        {
            get
            {
                var list = new List<ValueNotationModelItem>();

                // Selection is read from the persisted setting directly, so the "default" entry is
                // marked only when the user has never chosen a notation.
                var selectedValueNotationType = ApplicationSettings.Get<DeviceParameter, string>(this, x => x.SelectedValueNotationType, (string)null);

                // The first entry has a null notation and stands for "use the default".
                list.Add(new ValueNotationModelItem
                {
                    IsSelected = selectedValueNotationType == null,
                    DeviceParameter = this,
                    ValueNotation = null
                });

                foreach (var valueNotation in ValueNotations)
                {
                    list.Add(new ValueNotationModelItem
                    {
                        IsSelected = selectedValueNotationType != null && valueNotation == SelectedValueNotation,
                        DeviceParameter = this,
                        ValueNotation = valueNotation
                    });
                }

                return list;
            }
        }

        /// <summary>
        /// Gets or sets the value whether the value increment for all parameters gets stored.
        /// </summary>
        public bool StoreValueIncrementPermanent
        {
            get => ApplicationSettings.Get<DeviceParameter, bool>(this, x => x.StoreValueIncrementPermanent, true);
            set => ApplicationSettings.Set<DeviceParameter, bool>(this, x => x.StoreValueIncrementPermanent, value, () =>
            {
                OnPropertyChanged<DeviceParameter>(x => x.StoreValueIncrementPermanent);
                OnPropertyChanged<DeviceParameter>(x => x.SelectedValueIncrement);
            });
        }

        /// <summary>
        /// Gets or sets the value increment that is used to calc the next or previous value on up/down buttons.
        /// </summary>
        public DeviceParameterValueIncrement? SelectedValueIncrement
        {
            get
            {
                // The same increment is stored either in application settings that last between
                // runs or in session settings, depending on the user's choice.
                if (StoreValueIncrementPermanent)
                {
                    return PermanentSelectedValueIncrement;
                }
                else
                {
                    return NonPermanentSelectedValueIncrement;
                }
            }

            set
            {
                if (StoreValueIncrementPermanent)
                {
                    PermanentSelectedValueIncrement = value;
                }
                else
                {
                    NonPermanentSelectedValueIncrement = value;
                }
            }
        }

        private DeviceParameterValueIncrement? PermanentSelectedValueIncrement
        {
            get => ApplicationSettings.Get<DeviceParameter, DeviceParameterValueIncrement?>(this, x => x.SelectedValueIncrement, (DeviceParameterValueIncrement?)default);
            set => ApplicationSettings.Set<DeviceParameter, DeviceParameterValueIncrement?>(this, x => x.SelectedValueIncrement, value, () =>
                    OnPropertyChanged<DeviceParameter>(x => x.SelectedValueIncrement));
        }

        private DeviceParameterValueIncrement? NonPermanentSelectedValueIncrement
        {
            // The session value falls back to the permanent value until the session sets its own.
            get => SessionSettings.Get<DeviceParameter, DeviceParameterValueIncrement?>(this, x => x.SelectedValueIncrement, PermanentSelectedValueIncrement);
            set => SessionSettings.Set<DeviceParameter, DeviceParameterValueIncrement?>(this, x => x.SelectedValueIncrement, value, () =>
                    OnPropertyChanged<DeviceParameter>(x => x.SelectedValueIncrement));
        }

        /// <summary>
        /// Gets the last CANopen upload transmission. This is required to show some properties in the user interface.
        /// </summary>
        public IServiceDataObjectUploadTransmission LastUploadTransmission
        {
            get => _lastUploadTransmission;
            internal set
            {
                if (value != _lastUploadTransmission)
                {
                    _lastUploadTransmission = value;
                    OnPropertyChanged<DeviceParameter>(x => x.LastUploadTransmission);
                }
            }
        }

        public IServiceDataObjectDownloadTransmission LastPreConditionDownloadTransmission { get; internal set; }

        /// <summary>
        /// Gets the last CANopen download transmission. This is required to show some properties in the user interface.
        /// </summary>
        public IServiceDataObjectDownloadTransmission LastDownloadTransmission
        {
            get => _lastDownloadTransmission;
            internal set
            {
                if (value != _lastDownloadTransmission)
                {
                    _lastDownloadTransmission = value;
                    OnPropertyChanged<DeviceParameter>(x => x.LastDownloadTransmission);
                }
            }
        }

        /// <summary>
        /// Gets the parent <see cref="ArrayDeviceParameter"/> if the <see cref="ArrayDeviceParameter.ChildDeviceParameterList"/>
        /// contains this <see cref="DeviceParameter"/>.
        /// </summary>
        public ArrayDeviceParameter ParentArrayDeviceParameter { get; internal set; }

        /// <summary>
        /// Gets the attributes that are available for this parameter in the firmware-xml.
        /// </summary>
        public Dictionary<string, string> Attributes
        {
            get
            {
                // Built lazily from the XML element's attributes and reset whenever SingleElement
                // changes. With no element the dictionary is empty.
                return _attributes ?? (_attributes =
                    SingleElement?.BasicElement == null
                        ? new Dictionary<string, string>()
                        : SingleElement.BasicElement.Attributes().ToDictionary(x => x.Name.LocalName, y => y.Value));
            }
        }

        public SingleElement SingleElement
        {
            get => _singleElement;
            internal set
            {
                if (value != _singleElement)
                {
                    // The old integer value is captured before the swap so that a value change
                    // caused by new XML data can be detected.
                    var oldDecimalValue = (this as IntegerDeviceParameter)?.DecimalValue;

                    var oldFirmwareXmlParserObj = _singleElement;
                    _singleElement = value;
                    // Clearing the attribute cache makes the next access read the new element.
                    _attributes = null;

                    // Notifications go out only when an earlier element is being replaced, not on
                    // the first assignment.
                    if (oldFirmwareXmlParserObj != null)
                    {
                        OnPropertyChanged(nameof(FirmwareXmlIndex));
                        OnPropertyChanged(nameof(ParameterName));
                        OnPropertyChanged(nameof(Description));
                        // These names refer to properties of subclasses that depend on the XML
                        // element.
                        OnPropertyChanged("DefaultValue");
                        OnPropertyChanged("Unit");

                        var newDecimalValue = (this as IntegerDeviceParameter)?.DecimalValue;

                        // The value-changed event fires only if there was an old integer value and
                        // it differs after the swap.
                        if (oldDecimalValue.HasValue && oldDecimalValue != newDecimalValue)
                        {
                            RaiseValueChangedEvent();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True for a child of an array whose first child is a data block, as long as this
        /// parameter is not itself a data block.
        /// </summary>
        internal bool IsDataBlockChild => !(this is IntegerDataBlockDeviceParameter) &&
                                          ParentArrayDeviceParameter != null &&
                                          ParentArrayDeviceParameter.ChildDeviceParameterList.FirstOrDefault() is
                                              IntegerDataBlockDeviceParameter;

        internal bool IsWriteLockEnabled
        {
            // Compared in UTC, so local clock changes such as daylight saving do not shorten or
            // extend the lock.
            get => _writeLockEndTime > DateTime.UtcNow;

            set
            {
                // Enabling a lock that is already active does not extend it. Each enable sets a
                // fixed 5 second window, and disabling clears it at once.
                if (IsWriteLockEnabled & value)
                {
                    return;
                }

                _writeLockEndTime = value ?
                    DateTime.UtcNow.AddSeconds(5) : DateTime.MinValue;
            }
        }

        internal bool? IsFoundInXml { get; set; }

        #region Methods

        public void ReleaseWriteLock()
        {
            IsWriteLockEnabled = false;
        }

        public bool DoesSearchStringMatch(string searchString)
        {
            // Throws if searchString is null. Every comparison is lower-cased and ordinal, so
            // matching ignores case.
            var lowerSearchString = searchString.ToLowerInvariant().Trim();

            if (InternalName != null && InternalName.ToLowerInvariant().IndexOf(lowerSearchString, StringComparison.Ordinal) >= 0)
            {
                // When the search names the brackets itself, any match in the name counts,
                // including inside the index.
                if (lowerSearchString.Contains("[") || lowerSearchString.Contains("]"))
                {
                    return true;
                }

                int indexStartIndex = InternalName.IndexOf("[", StringComparison.Ordinal);
                int indexEndIndex = InternalName.IndexOf("]", StringComparison.Ordinal);

                // Names without an index match anywhere.
                if (indexStartIndex < 0 || indexEndIndex < 0)
                {
                    return true;
                }

                // For indexed names such as "x[3]", a match only counts in the part before the
                // first "[". This way a search for "3" does not hit every array element.
                if (InternalName.ToLowerInvariant().Substring(0, indexStartIndex).ToLowerInvariant().IndexOf(lowerSearchString, StringComparison.Ordinal) >= 0)
                {
                    return true;
                }
            }

            if (ParameterName != null && ParameterName.ToLowerInvariant().IndexOf(lowerSearchString, StringComparison.Ordinal) >= 0)
            {
                return true;
            }

            // Descriptions in every supported culture are searched, not only the current one.
            foreach (var supportedCulture in LocalizationEnvironment.CurrentEnvironment.SupportedCultures)
            {
                var description = LocalizedDescription;

                if (description.ToString(supportedCulture).ToLowerInvariant().IndexOf(lowerSearchString, StringComparison.Ordinal) >= 0)
                {
                    return true;
                }
            }

            if (AllCanOpenAddresses.Select(x => x.ToString()).Any(x => x.ToLowerInvariant().IndexOf(lowerSearchString, StringComparison.Ordinal) >= 0))
            {
                return true;
            }

            if (AllProfibusAddresses.Select(x => x.ToString()).Any(x => x.ToLowerInvariant().IndexOf(lowerSearchString, StringComparison.Ordinal) >= 0))
            {
                return true;
            }

            if (AllSercosAddresses.Select(x => x.ToString()).Any(x => x.ToLowerInvariant().IndexOf(lowerSearchString, StringComparison.Ordinal) >= 0))
            {
                return true;
            }

            // Attribute values follow the same bracket rule as InternalName.
            foreach (var attribute in Attributes)
            {
                var attributeValueString = attribute.Value;

                if (attributeValueString.ToLowerInvariant().IndexOf(lowerSearchString, StringComparison.Ordinal) >= 0)
                {
                    if (lowerSearchString.Contains("[") || lowerSearchString.Contains("]"))
                    {
                        return true;
                    }

                    int indexStartIndex = attributeValueString.IndexOf("[", StringComparison.Ordinal);
                    int indexEndIndex = attributeValueString.IndexOf("]", StringComparison.Ordinal);

                    if (indexStartIndex < 0 || indexEndIndex < 0)
                    {
                        return true;
                    }

                    if (attributeValueString.ToLowerInvariant().Substring(0, indexStartIndex).ToLowerInvariant().IndexOf(lowerSearchString, StringComparison.Ordinal) >= 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        internal void AddInfluencedDeviceParameter(DeviceParameter deviceParameter)
        {
            // Null entries and duplicates are ignored, so each influenced parameter appears at
            // most once.
            if (deviceParameter != null && !_influencedDeviceParameterList.Contains(deviceParameter))
            {
                _influencedDeviceParameterList.Add(deviceParameter);
            }
        }

        internal virtual void RaiseValueChangedEvent()
        {
        }

        #endregion Methods

        private string getParameterNameWithSpaces()
        {
            // Names without spaces are formatted for display; a name that already contains a space
            // is used as it is.
            if (!(ParameterName?.Contains(" ") ?? false))
            {
                return SingleElement.FormatDescription(ParameterName);
            }

            return ParameterName;
        }
        /// <summary>
        /// Packs a CANopen index and subindex into one value: the value is written as at least 8
        /// hex digits, the first 4 are the index and the next 2 the subindex, and the last 2 are
        /// not used. For example 0x20010310 gives index 0x2001 and subindex 0x03. A value above
        /// 0xFFFFFFFF gives more than 8 digits, so the split lands on the wrong digits. For a
        /// negative value the long is formatted as 16 hex digits and the first four are all F.
        /// </summary>
        public static DeviceParameter CalcReferencedParameter(long value, IDeviceShell deviceShell)//using for PreCondition value recictions
        {
            var valueString = string.Format(CultureInfo.InvariantCulture, "{0:X8}", value);
            var indexValue = ushort.Parse(valueString.Substring(0, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            var subIndexValue = byte.Parse(valueString.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return deviceShell.DeviceParameterList.Find(indexValue, subIndexValue);
        }

        /// <summary>
        /// Same split as the long overload: index from hex digits 0 to 3, subindex from digits 4
        /// and 5. The lookup returns whatever Find returns when nothing is at that address.
        /// </summary>
        public static DeviceParameter CalcReferencedParameter(ulong value, IDeviceShell deviceShell)//overlaoding for overload CalcReferencedParameter
        {
            var valueString = string.Format(CultureInfo.InvariantCulture, "{0:X8}", value);
            var indexValue = ushort.Parse(valueString.Substring(0, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            var subIndexValue = byte.Parse(valueString.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return deviceShell.DeviceParameterList.Find(indexValue, subIndexValue);
        }

        /// <summary>
        /// Builds the inverse of CalcReferencedParameter: 4 hex digits of index, 2 of subindex,
        /// then 2 digits for the bit width. For example index 0x6040, subindex 0 and Unsigned16
        /// gives "60400010", which is 0x60400010. Returns 0 when the parameter or its CANopen
        /// address is null. A width tag of 0x40 is used for 64-bit types.
        /// </summary>
        public static int CalcReferenceValue(DeviceParameter deviceParameter)
        {
            var value = 0;

            if (deviceParameter != null && deviceParameter.CanOpenAddress != null)
            {
                string valueString = string.Format(CultureInfo.InvariantCulture, "{0:X4}", deviceParameter.CanOpenAddress.Index);
                valueString += string.Format(CultureInfo.InvariantCulture, "{0:X2}", deviceParameter.CanOpenAddress.SubIndex);
                var integerDeviceParameter = deviceParameter as IntegerDeviceParameter;
                var doubleDeviceParameter = deviceParameter as DoubleDeviceParameter;

                if (integerDeviceParameter != null)
                {
                    switch (integerDeviceParameter.DataType)
                    {
                        case IntegerDataType.Unsigned08:
                            valueString += "08";
                            break;
                        case IntegerDataType.Unsigned16:
                            valueString += "10";
                            break;
                        case IntegerDataType.Unsigned32:
                            valueString += "20";
                            break;
                        case IntegerDataType.Unsigned64:
                            valueString += "40";
                            break;
                        case IntegerDataType.Integer08:
                            valueString += "08";
                            break;
                        case IntegerDataType.Integer16:
                            valueString += "10";
                            break;
                        case IntegerDataType.Integer32:
                            valueString += "20";
                            break;
                        case IntegerDataType.Integer64:
                            valueString += "40";
                            break;
                        // Integer types not listed here fall back to a 16-bit tag.
                        default:
                            valueString += "10";
                            break;
                    }
                }
                else if (doubleDeviceParameter != null)
                {
                    // Double parameters are tagged as 32 bits wide.
                    valueString += "20";
                }
                else
                {
                    // Any parameter that is neither integer nor double is tagged as 16 bits wide.
                    valueString += "10";
                }

                // Convert.ToInt32 with base 16 accepts 8 hex digits up to FFFFFFFF and wraps
                // values above 0x7FFFFFFF to negative, so an index of 0x8000 or more gives a
                // negative result.
                value = Convert.ToInt32(valueString, 16);
            }

            return value;
        }

        /// <summary>
        /// The ID combines the name, the device model type and the hardware generation. Missing
        /// parts become "NULL", so parameters of different models do not collide.
        /// </summary>
        string IIdentifiable.UniqueId => $"{InternalName}-{this.DeviceShell?.DeviceModel?.GetType().FullName ?? "NULL"}-" +
                                         $"{(this.DeviceShell?.DeviceModel as IHydraulicDeviceModel)?.HardwareGeneration.ToString() ?? "NULL"}";

        public class ValueNotationModelItem
        {
            public bool IsSelected { get; internal set; }

            public DeviceParameter DeviceParameter { get; internal set; }

            public IValueNotation ValueNotation { get; internal set; }

            public LocalizedString LocalizedDescription
            {
                get
                {
                    if (ValueNotation == null)
                    {
                        // A null notation is shown as the default-text resource filled in with the
                        // default notation's name.
                        return new LocalizedString(() => string.Format(Properties.Resources.DeviceParameter_ValueNotationModelItem_DefaultText, getAsText(DeviceParameter.DefaultValueNotation)));
                    }

                    return new LocalizedString(() => getAsText(ValueNotation));
                }
            }

            /// <summary>
            /// Subtypes must be tested before their base types; an unlisted notation yields null.
            /// </summary>
            private static string getAsText(IValueNotation valueNotation)
            {
                if (valueNotation is AnalogValueNotation)
                {
                    return Properties.Resources.DeviceParameter_ValueNotationModelItem_AnalogValueNotationText;
                }
                else if (valueNotation is BitValueNotation)
                {
                    return Properties.Resources.DeviceParameter_ValueNotationModelItem_BitValueNotationText;
                }
                else if (valueNotation is CheckBoxValueNotation)
                {
                    return Properties.Resources.DeviceParameter_ValueNotationModelItem_CheckBoxValueNotationText;
                }
                else if (valueNotation is EnumerationValueNotation)
                {
                    return Properties.Resources.DeviceParameter_ValueNotationModelItem_EnumerationValueNotationText;
                }
                else if (valueNotation is FractionPercentageValueNotation)
                {
                    return Properties.Resources.DeviceParameter_ValueNotationModelItem_FractionPercentageValueNotationText;
                }
                else if (valueNotation is FractionValueNotation)
                {
                    return Properties.Resources.DeviceParameter_ValueNotationModelItem_FractionValueNotationText;
                }
                else if (valueNotation is HexValueNotation)
                {
                    return Properties.Resources.DeviceParameter_ValueNotationModelItem_HexValueNotationText;
                }
                else if (valueNotation is PercentageValueNotation)
                {
                    return Properties.Resources.DeviceParameter_ValueNotationModelItem_PercentageValueNotationText;
                }
                else if (valueNotation is RawValueNotation)
                {
                    return Properties.Resources.DeviceParameter_ValueNotationModelItem_RawValueNotationText;
                }
                else if (valueNotation is ReferenceValueNotation)
                {
                    return Properties.Resources.DeviceParameter_ValueNotationModelItem_ReferenceValueNotationText;
                }
                else if (valueNotation is ToggleButtonValueNotation)
                {
                    return Properties.Resources.DeviceParameter_ValueNotationModelItem_ToggleButtonValueNotationText;
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
