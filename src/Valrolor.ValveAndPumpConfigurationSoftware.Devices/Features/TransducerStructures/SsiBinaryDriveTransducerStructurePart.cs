using System.Collections.Generic;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    /// <summary>
    /// Class SsiBinaryDriveTransducerStructurePart.
    /// </summary>
    /// <seealso cref="ConfigurationDriveTransducerStructurePart" />
    public class SsiBinaryDriveTransducerStructurePart : ConfigurationDriveTransducerStructurePart
    {
        private IntegerDeviceParameter _resolutionParameter;
        private IntegerDeviceParameter _offsetParameter;
        private IntegerDeviceParameter _bitSizeParameter;

        /// <summary>
        /// Initializes a new instance of the <see cref="SsiBinaryDriveTransducerStructurePart"/> class.
        /// </summary>
        /// <param name="deviceModel">The device.</param>
        /// <param name="transducerStructure">The transducer structure.</param>
        /// <param name="dataParameter">The data parameter.</param>
        /// <param name="interfaceNumber">The interface number.</param>
        public SsiBinaryDriveTransducerStructurePart(
                    IDeviceModel deviceModel,
                    DriveTransducerStructure transducerStructure,
                    IList<IntegerDeviceParameter> dataParameter,
                    int interfaceNumber) :
            base(deviceModel, transducerStructure, dataParameter, interfaceNumber)
        {
            if (transducerStructure.Version == DriveTransducerStructureVersion.Size324Version)
            {
                // Only the 324-byte drive layout carries these fields; for other versions the
                // three parameters stay unlinked. Offsets are indexes into this part's data list,
                // so resolution covers entries 4..7, offset 8..11 and bit size entry 12.
                RegisterChanges(ResolutionParameter, 4, 4, IntegerDataType.Integer32);
                RegisterChanges(OffsetParameter, 8, 4, IntegerDataType.Integer32);
                // Bit size takes a single entry read as an unsigned byte, so values range 0..255.
                RegisterChanges(BitSizeParameter, 12, 1, IntegerDataType.Unsigned08);
            }
        }

        /// <summary>
        /// Gets the resolution parameter.
        /// </summary>
        /// <value>The resolution parameter.</value>
        public IntegerDeviceParameter ResolutionParameter
        {
            get
            {
                // The lookup runs only until it finds a match; a missing or non-integer parameter
                // yields null and is searched for again on every access, and callers such as
                // RegisterChanges then skip it.
                return _resolutionParameter ?? (_resolutionParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(
                    string.Format("drvtrdres_{0}", InterfaceNumber)) as IntegerDeviceParameter);
            }
        }

        /// <summary>
        /// Gets the offset parameter.
        /// </summary>
        /// <value>The offset parameter.</value>
        public IntegerDeviceParameter OffsetParameter
        {
            get
            {
                return _offsetParameter ?? (_offsetParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(
                    string.Format("drvtrdofs_{0}", InterfaceNumber)) as IntegerDeviceParameter);
            }
        }

        /// <summary>
        /// Gets the bit size parameter.
        /// </summary>
        /// <value>The bit size parameter.</value>
        public IntegerDeviceParameter BitSizeParameter
        {
            get
            {
                return _bitSizeParameter ?? (_bitSizeParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(
                    string.Format("drvtrdbitsiz_{0}", InterfaceNumber)) as IntegerDeviceParameter);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        public override bool IsActive
        {
            get { return base.IsActive; }
            // The setter is internal so that only code in this assembly can switch parts on or
            // off.
            internal set
            {
                // Setting the same value again is ignored, so a reload from the block happens only
                // on a real change.
                if (value != IsActive)
                {
                    base.IsActive = value;

                    // Reload only when switching on: the block may have changed while the part was
                    // inactive, so the parameters are refreshed from it before use.
                    if (IsActive && TransducerStructure is DriveTransducerStructure && (TransducerStructure as DriveTransducerStructure).Version == DriveTransducerStructureVersion.Size324Version)
                    {
                        UpdateFromStructure(ResolutionParameter, 4, 4, IntegerDataType.Integer32);
                        UpdateFromStructure(OffsetParameter, 8, 4, IntegerDataType.Integer32);
                        UpdateFromStructure(BitSizeParameter, 12, 1, IntegerDataType.Unsigned08);
                    }
                }
            }
        }
    }
}
