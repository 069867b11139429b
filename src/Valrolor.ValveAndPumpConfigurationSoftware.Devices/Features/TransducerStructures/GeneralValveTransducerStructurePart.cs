/*
 * Exposes five per-interface parameters of a valve transducer, found by names ending in the
 * interface number, for two valve structure versions. The constructor registers each parameter
 * with a start, a count and a data type, and IsActive reloads them from the structure on
 * activation. Both switches must list the same values for each version. Between the two versions
 * every start and count is halved while the data types stay the same, so an Integer32 field spans
 * 4 in one and 2 in the other.
 */
using System.Collections.Generic;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    /// <inheritdoc />
    public class GeneralValveTransducerStructurePart : ConfigurationValveTransducerStructurePart
    {
        /// <summary>
        /// These are lookup caches. A missing or non-integer parameter leaves its field null, so
        /// the lookup repeats on each access.
        /// </summary>
        private IntegerDeviceParameter _minParameter;
        private IntegerDeviceParameter _maxParameter;
        private IntegerDeviceParameter _offsetParameter;
        private IntegerDeviceParameter _minSignalParameter;
        private IntegerDeviceParameter _maxSignalParameter;

        /// <inheritdoc />
        public GeneralValveTransducerStructurePart(IDeviceModel deviceModel, ValveTransducerStructure transducerStructure, IList<IntegerDeviceParameter> dataParameter, int interfaceNumber) : base(deviceModel, transducerStructure, dataParameter, interfaceNumber)
        {
            // Any other Version registers nothing and leaves these parameters unlinked.
            switch (transducerStructure.Version)
            {
                case ValveTransducerStructureVersion.Size100Bit8Version:
                    // The fields lie end to end: two Integer32 fields of 4 at 4 and 8, then three
                    // Integer16 fields of 2 at 12, 14 and 16, ending at 18.
                    RegisterChanges(MinSignalParameter, 4, 4, IntegerDataType.Integer32);
                    RegisterChanges(MaxSignalParameter, 8, 4, IntegerDataType.Integer32);
                    RegisterChanges(MinParameter, 12, 2, IntegerDataType.Integer16);
                    RegisterChanges(MaxParameter, 14, 2, IntegerDataType.Integer16);
                    RegisterChanges(OffsetParameter, 16, 2, IntegerDataType.Integer16);
                    break;

                case ValveTransducerStructureVersion.Size100Bit16Version:
                    // Every number is half of the case above: the Integer32 fields take 2 at 2 and
                    // 4, and the Integer16 fields take 1 at 6, 7 and 8, ending at 9.
                    RegisterChanges(MinSignalParameter, 2, 2, IntegerDataType.Integer32);
                    RegisterChanges(MaxSignalParameter, 4, 2, IntegerDataType.Integer32);
                    RegisterChanges(MinParameter, 6, 1, IntegerDataType.Integer16);
                    RegisterChanges(MaxParameter, 7, 1, IntegerDataType.Integer16);
                    RegisterChanges(OffsetParameter, 8, 1, IntegerDataType.Integer16);
                    break;
            }
        }

        /// <summary>
        /// Gets the MinParameter.
        /// </summary>
        public IntegerDeviceParameter MinParameter
        {
            get
            {
                // These names use the "trdgen" prefix, unlike the drive part's "drvtrdgen" names,
                // so valve and drive parts with the same interface number find different
                // parameters.
                return _minParameter ?? (_minParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(
                           $"trdgenmin_{InterfaceNumber}") as IntegerDeviceParameter);
            }
        }

        /// <summary>
        /// Gets the MaxParameter.
        /// </summary>
        public IntegerDeviceParameter MaxParameter
        {
            get
            {
                return _maxParameter ?? (_maxParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(
                           $"trdgenmax_{InterfaceNumber}") as IntegerDeviceParameter);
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
                           $"trdgenofs_{InterfaceNumber}") as IntegerDeviceParameter);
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
                           $"trdgensigmin_{InterfaceNumber}") as IntegerDeviceParameter);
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
                           $"trdgensigmax_{InterfaceNumber}") as IntegerDeviceParameter);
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
                // Assigning the same value again is ignored, so the reload runs only on a switch
                // from inactive to active.
                if (value != base.IsActive)
                {
                    base.IsActive = value;

                    // Turning inactive reloads nothing, and a Version that matches neither case
                    // below also reloads nothing.
                    if (base.IsActive && TransducerStructure is ValveTransducerStructure)
                    {
                        switch ((TransducerStructure as ValveTransducerStructure).Version)
                        {
                            case ValveTransducerStructureVersion.Size100Bit8Version:
                                // This must match the constructor's Size100Bit8Version
                                // registrations.
                                UpdateFromStructure(MinSignalParameter, 4, 4, IntegerDataType.Integer32);
                                UpdateFromStructure(MaxSignalParameter, 8, 4, IntegerDataType.Integer32);
                                UpdateFromStructure(MinParameter, 12, 2, IntegerDataType.Integer16);
                                UpdateFromStructure(MaxParameter, 14, 2, IntegerDataType.Integer16);
                                UpdateFromStructure(OffsetParameter, 16, 2, IntegerDataType.Integer16);
                                break;

                            case ValveTransducerStructureVersion.Size100Bit16Version:
                                // This must match the constructor's Size100Bit16Version
                                // registrations, which use the halved starts and counts.
                                UpdateFromStructure(MinSignalParameter, 2, 2, IntegerDataType.Integer32);
                                UpdateFromStructure(MaxSignalParameter, 4, 2, IntegerDataType.Integer32);
                                UpdateFromStructure(MinParameter, 6, 1, IntegerDataType.Integer16);
                                UpdateFromStructure(MaxParameter, 7, 1, IntegerDataType.Integer16);
                                UpdateFromStructure(OffsetParameter, 8, 1, IntegerDataType.Integer16);
                                break;
                        }
                    }
                }
            }
        }
    }
}
