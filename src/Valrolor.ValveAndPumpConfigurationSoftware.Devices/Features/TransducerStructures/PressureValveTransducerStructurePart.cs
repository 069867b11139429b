/*
 * Exposes seven per-interface pressure parameters of a valve transducer and registers each with a
 * start, a count and a data type for two valve structure versions. The IsActive setter reloads
 * them from the structure when the part becomes active. It uses a second switch with the same
 * values, which must be kept in step with the first. The 8-bit layout matches the pressure drive
 * part's 324-element layout exactly, and the 16-bit layout halves every start and count. Any other
 * version registers and reloads nothing.
 */
using System.Collections.Generic;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    /// <inheritdoc />
    public class PressureValveTransducerStructurePart : ConfigurationValveTransducerStructurePart
    {
        /// <summary>
        /// These are lookup caches. A missing or non-integer parameter leaves its field null, so
        /// the search repeats on the next access.
        /// </summary>
        private IntegerDeviceParameter _minPressureParameter;
        private IntegerDeviceParameter _maxPressureParameter;
        private IntegerDeviceParameter _areaParameter;
        private IntegerDeviceParameter _offsetParameter;
        private IntegerDeviceParameter _minSignalParameter;
        private IntegerDeviceParameter _maxSignalParameter;
        private IntegerDeviceParameter _pressureReferenceParameter;

        /// <inheritdoc />
        public PressureValveTransducerStructurePart(IDeviceModel deviceModel, ValveTransducerStructure transducerStructure, IList<IntegerDeviceParameter> dataParameter, int interfaceNumber) : base(deviceModel, transducerStructure, dataParameter, interfaceNumber)
        {
            // Versions other than the two cases below register nothing, so these parameters stay
            // unlinked from the structure.
            switch (transducerStructure.Version)
            {
                case ValveTransducerStructureVersion.Size100Bit8Version:
                    // Seven Integer16 fields of 2 lie end to end at 4, 6, 8, 10, 12, 14 and 16,
                    // ending at 18.
                    RegisterChanges(MinPressureParameter, 4, 2, IntegerDataType.Integer16);
                    RegisterChanges(MaxPressureParameter, 6, 2, IntegerDataType.Integer16);
                    RegisterChanges(AreaParameter, 8, 2, IntegerDataType.Integer16);
                    RegisterChanges(OffsetParameter, 10, 2, IntegerDataType.Integer16);
                    RegisterChanges(MinSignalParameter, 12, 2, IntegerDataType.Integer16);
                    RegisterChanges(MaxSignalParameter, 14, 2, IntegerDataType.Integer16);
                    RegisterChanges(PressureReferenceParameter, 16, 2, IntegerDataType.Integer16);
                    break;

                case ValveTransducerStructureVersion.Size100Bit16Version:
                    // Each start and count is half of the 8-bit case: seven Integer16 fields of 1
                    // at 2 through 8, ending at 9. The same Integer16 type spans 1 here instead of
                    // 2.
                    RegisterChanges(MinPressureParameter, 2, 1, IntegerDataType.Integer16);
                    RegisterChanges(MaxPressureParameter, 3, 1, IntegerDataType.Integer16);
                    RegisterChanges(AreaParameter, 4, 1, IntegerDataType.Integer16);
                    RegisterChanges(OffsetParameter, 5, 1, IntegerDataType.Integer16);
                    RegisterChanges(MinSignalParameter, 6, 1, IntegerDataType.Integer16);
                    RegisterChanges(MaxSignalParameter, 7, 1, IntegerDataType.Integer16);
                    RegisterChanges(PressureReferenceParameter, 8, 1, IntegerDataType.Integer16);
                    break;
            }
        }

        /// <summary>
        /// Gets the MinPressureParameter.
        /// </summary>
        public IntegerDeviceParameter MinPressureParameter
        {
            get
            {
                // These names use the "trdprs" prefix plus the interface number, such as
                // "trdprsmin_4" for interface 4. They differ from the drive part's "drvtrdprs"
                // names.
                return _minPressureParameter ?? (_minPressureParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(
                           $"trdprsmin_{InterfaceNumber}") as IntegerDeviceParameter);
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
                           $"trdprsmax_{InterfaceNumber}") as IntegerDeviceParameter);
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
                           $"trdprsare_{InterfaceNumber}") as IntegerDeviceParameter);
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
                           $"trdprsofs_{InterfaceNumber}") as IntegerDeviceParameter);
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
                           $"trdprssigmin_{InterfaceNumber}") as IntegerDeviceParameter);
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
                           $"trdprssigmax_{InterfaceNumber}") as IntegerDeviceParameter);
            }
        }

        /// <summary>
        /// Gets the PressureReferenceParameter.
        /// </summary>
        public IntegerDeviceParameter PressureReferenceParameter
        {
            get
            {
                // The pressure drive part shares this "prsref_" name, so both resolve the same
                // device parameter for the same interface number.
                return _pressureReferenceParameter ?? (_pressureReferenceParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(
                           $"prsref_{InterfaceNumber}") as IntegerDeviceParameter);
            }
        }

        /// <inheritdoc />
        public override bool IsActive
        {
            get { return base.IsActive; }

            internal set
            {
                // Assigning the current value again does nothing, so the reload runs only on a
                // change to active.
                if (value != base.IsActive)
                {
                    base.IsActive = value;

                    // Deactivation reloads nothing. The type test and cast are needed to reach the
                    // valve Version.
                    if (base.IsActive && TransducerStructure is ValveTransducerStructure)
                    {
                        switch ((TransducerStructure as ValveTransducerStructure).Version)
                        {
                            case ValveTransducerStructureVersion.Size100Bit8Version:
                                // This must match the constructor's Size100Bit8Version
                                // registrations in start, count and type.
                                UpdateFromStructure(MinPressureParameter, 4, 2, IntegerDataType.Integer16);
                                UpdateFromStructure(MaxPressureParameter, 6, 2, IntegerDataType.Integer16);
                                UpdateFromStructure(AreaParameter, 8, 2, IntegerDataType.Integer16);
                                UpdateFromStructure(OffsetParameter, 10, 2, IntegerDataType.Integer16);
                                UpdateFromStructure(MinSignalParameter, 12, 2, IntegerDataType.Integer16);
                                UpdateFromStructure(MaxSignalParameter, 14, 2, IntegerDataType.Integer16);
                                UpdateFromStructure(PressureReferenceParameter, 16, 2, IntegerDataType.Integer16);
                                break;

                            case ValveTransducerStructureVersion.Size100Bit16Version:
                                // This must match the constructor's Size100Bit16Version
                                // registrations, which use the halved starts and counts.
                                UpdateFromStructure(MinPressureParameter, 2, 1, IntegerDataType.Integer16);
                                UpdateFromStructure(MaxPressureParameter, 3, 1, IntegerDataType.Integer16);
                                UpdateFromStructure(AreaParameter, 4, 1, IntegerDataType.Integer16);
                                UpdateFromStructure(OffsetParameter, 5, 1, IntegerDataType.Integer16);
                                UpdateFromStructure(MinSignalParameter, 6, 1, IntegerDataType.Integer16);
                                UpdateFromStructure(MaxSignalParameter, 7, 1, IntegerDataType.Integer16);
                                UpdateFromStructure(PressureReferenceParameter, 8, 1, IntegerDataType.Integer16);
                                break;
                        }
                    }
                }
            }
        }
    }
}
