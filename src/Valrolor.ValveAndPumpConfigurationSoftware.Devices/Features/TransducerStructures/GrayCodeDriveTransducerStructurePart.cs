/*
 * Exposes resolution, offset and bit-size parameters for one drive transducer interface. For the
 * 324-element drive layout only, it registers them with fixed starts, counts and types and reloads
 * them from the structure when the part becomes active. The two call lists must match.
 */
using System.Collections.Generic;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    /// <inheritdoc />
    public class GrayCodeDriveTransducerStructurePart : ConfigurationDriveTransducerStructurePart
    {
        /// <summary>
        /// These are lookup caches. A parameter that is not found stays null and is searched for
        /// again on each access.
        /// </summary>
        private IntegerDeviceParameter _resolutionParameter;
        private IntegerDeviceParameter _offsetParameter;
        private IntegerDeviceParameter _bitSizeParameter;

        /// <inheritdoc />
        public GrayCodeDriveTransducerStructurePart(IDeviceModel deviceModel, DriveTransducerStructure transducerStructure, IList<IntegerDeviceParameter> dataParameter, int interfaceNumber) : base(deviceModel, transducerStructure, dataParameter, interfaceNumber)
        {
            if (transducerStructure.Version == DriveTransducerStructureVersion.Size324Version)
            {
                // Two Integer32 fields of 4 sit at 4 and 8, then one Unsigned08 field of count 1
                // sits at 12, ending at 13.
                RegisterChanges(ResolutionParameter, 4, 4, IntegerDataType.Integer32);
                RegisterChanges(OffsetParameter, 8, 4, IntegerDataType.Integer32);
                RegisterChanges(BitSizeParameter, 12, 1, IntegerDataType.Unsigned08);
            }
        }

        /// <summary>
        /// Gets the ResolutionParameter.
        /// </summary>
        public IntegerDeviceParameter ResolutionParameter
        {
            get
            {
                // The incremental drive part uses the same names, "drvtrdres_" and "drvtrdofs_",
                // so both part types resolve the same device parameters for one interface number.
                return _resolutionParameter ?? (_resolutionParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(
                           $"drvtrdres_{InterfaceNumber}") as IntegerDeviceParameter);
            }
        }

        /// <summary>
        /// Gets the OffsetParameter
        /// </summary>
        public IntegerDeviceParameter OffsetParameter
        {
            get { return _offsetParameter ?? (_offsetParameter = DeviceModel.DeviceShell.DeviceParameterList.Find($"drvtrdofs_{InterfaceNumber}") as IntegerDeviceParameter); }
        }

        /// <summary>
        /// Gets the BitSizeParameter
        /// </summary>
        public IntegerDeviceParameter BitSizeParameter
        {
            get { return _bitSizeParameter ?? (_bitSizeParameter = DeviceModel.DeviceShell.DeviceParameterList.Find($"drvtrdbitsiz_{InterfaceNumber}") as IntegerDeviceParameter); }
        }

        /// <inheritdoc />
        public override bool IsActive
        {
            get
            {
                return base.IsActive;
            }
            internal set
            {
                // Only a change of value is acted on, and only activation under a 324-element
                // drive structure triggers the reload.
                if (value != base.IsActive)
                {
                    base.IsActive = value;

                    if (base.IsActive && 
                        TransducerStructure is DriveTransducerStructure && 
                        (TransducerStructure as DriveTransducerStructure).Version == DriveTransducerStructureVersion.Size324Version)
                    {
                        // These use the same starts, counts and types as the constructor.
                        UpdateFromStructure(ResolutionParameter, 4, 4, IntegerDataType.Integer32);
                        UpdateFromStructure(OffsetParameter, 8, 4, IntegerDataType.Integer32);
                        UpdateFromStructure(BitSizeParameter, 12, 1, IntegerDataType.Unsigned08);
                    }
                }
            }
        }
    }
}
