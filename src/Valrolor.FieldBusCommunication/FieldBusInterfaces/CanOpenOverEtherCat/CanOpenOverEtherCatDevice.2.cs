namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat
{
    /// <summary>
    /// A CanOpen over EtherCat node in a <see cref="CanOpenOverEtherCatInterface"/>.
    /// </summary>
    public class CanOpenOverEtherCatDevice : FieldBusDevice
    {
        /// <summary>
        /// NodeNumber must have a value; it becomes the device address and throws otherwise.
        /// </summary>
        public CanOpenOverEtherCatDevice(EtherCatMasterDeviceConfiguration etherCatMasterDeviceConfiguration, CanOpenOverEtherCatInterface canOpenInterface) :
            base(etherCatMasterDeviceConfiguration.NodeNumber.Value, canOpenInterface)
        {
           EtherCatMasterDeviceConfiguration = etherCatMasterDeviceConfiguration;
        }

        /// <summary>
        /// Gets the ethercat master device configuration.
        /// </summary>
        /// <value>
        /// The ethercat configuration.
        /// </value>
        public EtherCatMasterDeviceConfiguration EtherCatMasterDeviceConfiguration { get; }

        /// <summary>
        /// Gets the initial transmission to set up a connection with the device.
        /// </summary>
        /// <remarks>
        /// Should be set before creating <see cref="CanOpenOverEtherCatNetwork"/>s and <see cref="CanOpenOverEtherCatReference"/>s.
        /// </remarks>
        public IFieldBusTransmission InitialTransmission { get; internal set; }

        /// <summary>
        /// Gets the last transmission to monitor the connection to the device.
        /// </summary>
        /// <remarks>
        /// Should be set before creating <see cref="CanOpenOverEtherCatNetwork"/>s and <see cref="CanOpenOverEtherCatReference"/>s.
        /// </remarks>
        public IFieldBusTransmission LastTransmission { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether this instance is unknown.
        /// </summary>
        /// <value>
        ///   <c> true</c> if this instance is unknown; otherwise, <c> false</c>.
        /// </value>
        public bool IsUnknown { get; internal set; }

        public string Name { get; internal set; }

        public int VendorId { get; internal set; }

        public int ProductCode { get; internal set; }

        public int RevisionNumber { get; internal set; }

        public int SerialNumber { get; internal set; }

        /// <summary>
        /// Gets the initial tranmission.
        /// </summary>
        /// <returns></returns>
        protected override IFieldBusTransmission GetInitialTransmission()
        {
            // Returns null until the internal setter has run, so it has to be set before networks
            // and references are created.
            return InitialTransmission;
        }

        /// <summary>
        /// Gets the last transmission.
        /// </summary>
        /// <returns></returns>
        protected override IFieldBusTransmission GetLastTransmission()
        {
            // Null until assigned, just like InitialTransmission.
            return LastTransmission;
        }

        public override string ToString()
        {
            // Shows only the address, since the identity fields may not be filled in yet.
            return string.Format("CanOpenOverEtherCatDevice (Address: {0})", Address);
        }
    }
}
