/*
 * Exposes seven per-interface pressure parameters of a drive transducer and, only for the
 * 324-element drive layout, registers each with a start, a count and a data type. The IsActive
 * setter reloads them from the structure each time the part goes from inactive to active. Both
 * call lists use the same values and must be changed together. Six parameter names carry the
 * "drvtrdprs" prefix plus the interface number, while the pressure reference uses "prsref_" plus
 * the number.
 */
using System.Collections.Generic;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    /// <inheritdoc />
    public class PressureDriveTransducerStructurePart : ConfigurationDriveTransducerStructurePart
    {
        /// <summary>
        /// These are lookup caches. A parameter that is not found stays null and is looked up again
        /// on each access.
        /// </summary>
        private IntegerDeviceParameter _minPressureParameter;
        private IntegerDeviceParameter _maxPressureParameter;
        private IntegerDeviceParameter _areaParameter;
        private IntegerDeviceParameter _offsetParameter;
        private IntegerDeviceParameter _minSignalParameter;
        private IntegerDeviceParameter _maxSignalParameter;
        /// <summary>
        /// This is cached like the others, but it is looked up without the drive prefix.
        /// </summary>
        private IntegerDeviceParameter _pressureReferenceParameter;

        /// <inheritdoc />
        public PressureDriveTransducerStructurePart(IDeviceModel deviceModel, DriveTransducerStructure transducerStructure, IList<IntegerDeviceParameter> dataParameter, int interfaceNumber) : base(deviceModel, transducerStructure, dataParameter, interfaceNumber)
        {
            // Other drive versions register nothing. Here all seven fields are Integer16 with a
            // count of 2, end to end at 4, 6, 8, 10, 12, 14 and 16, ending at 18.
            if (transducerStructure.Version == DriveTransducerStructureVersion.Size324Version)
            {
                RegisterChanges(MinPressureParameter, 4, 2, IntegerDataType.Integer16);
                RegisterChanges(MaxPressureParameter, 6, 2, IntegerDataType.Integer16);
                RegisterChanges(AreaParameter, 8, 2, IntegerDataType.Integer16);
                RegisterChanges(OffsetParameter, 10, 2, IntegerDataType.Integer16);
                RegisterChanges(MinSignalParameter, 12, 2, IntegerDataType.Integer16);
                RegisterChanges(MaxSignalParameter, 14, 2, IntegerDataType.Integer16);
                RegisterChanges(PressureReferenceParameter, 16, 2, IntegerDataType.Integer16);
            }
        }

        /// <summary>
        /// Gets the MinPressureParameter.
        /// </summary>
        public IntegerDeviceParameter MinPressureParameter
        {
            get
            {
                // For interface 1 the name looked up is "drvtrdprsmin_1". A non-integer parameter
                // of that name gives null, just like a missing one.
                return _minPressureParameter ?? (_minPressureParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(
                           $"drvtrdprsmin_{InterfaceNumber}") as IntegerDeviceParameter);
            }
        }

        /// <summary>
        /// Gets the MaxPressureParameter.
        /// </summary>
        public IntegerDeviceParameter MaxPressureParameter
        {
            get
            {
                return _maxPressureParameter ?? (_maxPressureParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(
                           $"drvtrdprsmax_{InterfaceNumber}") as IntegerDeviceParameter);
            }
        }

        /// <summary>
        /// Gets the AreaParameter.
        /// </summary>
        public IntegerDeviceParameter AreaParameter
        {
            get
            {
                return _areaParameter ?? (_areaParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(
                           $"drvtrdprsare_{InterfaceNumber}") as IntegerDeviceParameter);
            }
        }

        /// <summary>
        /// Gets the OffsetParameter.
        /// </summary>
        public IntegerDeviceParameter OffsetParameter
        {
            get
            {
                return _offsetParameter ?? (_offsetParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(
                           $"drvtrdprsofs_{InterfaceNumber}") as IntegerDeviceParameter);
            }
        }

        /// <summary>
        /// Gets the MinSignalParameter.
        /// </summary>
        public IntegerDeviceParameter MinSignalParameter
        {
            get
            {
                return _minSignalParameter ?? (_minSignalParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(
                           $"drvtrdprssigmin_{InterfaceNumber}") as IntegerDeviceParameter);
            }
        }

        /// <summary>
        /// Gets the MaxSignalParameter.
        /// </summary>
        public IntegerDeviceParameter MaxSignalParameter
        {
            get
            {
                return _maxSignalParameter ?? (_maxSignalParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(
                           $"drvtrdprssigmax_{InterfaceNumber}") as IntegerDeviceParameter);
            }
        }

        /// <summary>
        /// Gets the PressureReferenceParameter.
        /// </summary>
        public IntegerDeviceParameter PressureReferenceParameter
        {
            get
            {
                // The valve pressure part uses the same "prsref_" name, so both resolve the same
                // device parameter for a given interface number.
                return _pressureReferenceParameter ?? (_pressureReferenceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(
                           $"prsref_{InterfaceNumber}") as IntegerDeviceParameter);
            }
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
                // Assigning the current value is ignored, so the reload runs once per activation,
                // not on every assignment.
                if (value != base.IsActive)
                {
                    base.IsActive = value;

                    // Deactivation and other drive versions skip the reload. The type test and
                    // cast are needed to reach Version.
                    if (base.IsActive && 
                        TransducerStructure is DriveTransducerStructure && 
                        (TransducerStructure as DriveTransducerStructure).Version == DriveTransducerStructureVersion.Size324Version)
                    {
                        // These use the same starts, counts and types as the constructor, in the
                        // same order.
                        UpdateFromStructure(MinPressureParameter, 4, 2, IntegerDataType.Integer16);
                        UpdateFromStructure(MaxPressureParameter, 6, 2, IntegerDataType.Integer16);
                        UpdateFromStructure(AreaParameter, 8, 2, IntegerDataType.Integer16);
                        UpdateFromStructure(OffsetParameter, 10, 2, IntegerDataType.Integer16);
                        UpdateFromStructure(MinSignalParameter, 12, 2, IntegerDataType.Integer16);
                        UpdateFromStructure(MaxSignalParameter, 14, 2, IntegerDataType.Integer16);
                        UpdateFromStructure(PressureReferenceParameter, 16, 2, IntegerDataType.Integer16);
                    }
                }
            }
        }
    }
}
