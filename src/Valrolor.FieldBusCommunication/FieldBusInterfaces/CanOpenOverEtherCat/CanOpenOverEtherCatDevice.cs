using Valrolor.Common.Logging;
using Valrolor.FieldBusCommunication.CanOpen;

namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat
{
    /// <summary>
    /// CANopen over EtherCAT device client.
    /// <remarks>
    /// Its main purpose is the sending of object dictionary read and write requests.
    /// </remarks>
    /// </summary>
    public class CanOpenOverEtherCatDevice : FieldBusDevice
    {
        /// <summary>
        /// Gets the EtherCAT master device configuration (<see cref="EtherCatMasterDeviceConfiguration"/>).
        /// </summary>
        /// <value>
        /// The EtherCAT master device configuration.
        /// </value>
        public EtherCatMasterDeviceConfiguration EtherCatMasterDeviceConfiguration { get; }

        /// <summary>
        /// Both transmissions are assigned from within this assembly and returned unchanged by the
        /// overrides below. They are null until assigned.
        /// </summary>
        public IFieldBusTransmission InitialTransmission { get; internal set; }
        public IFieldBusTransmission LastTransmission { get; internal set; }
        /// <summary>
        /// Device identity values are read-only outside this assembly and hold defaults (false,
        /// null, 0) until it sets them.
        /// </summary>
        public bool IsUnknown { get; internal set; }
        public string Name { get; internal set; }
        public int VendorId { get; internal set; }
        public int ProductCode { get; internal set; }
        public int RevisionNumber { get; internal set; }
        public int SerialNumber { get; internal set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CanOpenOverEtherCatDevice"/> class.
        /// </summary>
        /// <param name="etherCatMasterDeviceConfiguration">
        /// The EtherCAT master device configuration(<see cref="EtherCatMasterDeviceConfiguration"/>).
        /// </param>
        /// <param name="canOpenInterface">
        /// The CAN-Open over EtherCAT interface.
        /// </param>
        public CanOpenOverEtherCatDevice(EtherCatMasterDeviceConfiguration etherCatMasterDeviceConfiguration, CanOpenOverEtherCatInterface canOpenInterface) :
            base(etherCatMasterDeviceConfiguration.NodeNumber.Value, canOpenInterface)
        {
            // The configuration must not be null, because the base-constructor argument already
            // dereferences it before this line runs.
            EtherCatMasterDeviceConfiguration = etherCatMasterDeviceConfiguration;
        }

        /// <summary>
        /// Returns the stored value rather than computing one.
        /// </summary>
        protected override IFieldBusTransmission GetInitialTransmission()
        {
            return InitialTransmission;
        }


        protected override IFieldBusTransmission GetLastTransmission()
        {
            return LastTransmission;
        }

        public override string ToString()
        {
            // Shows only the address, so two devices at the same address print the same.
            return $"CanOpenOverEtherCatDevice (Address: {Address})";
        }
    } //Class CanOpenOverEtherCatDevice
} //Namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat
