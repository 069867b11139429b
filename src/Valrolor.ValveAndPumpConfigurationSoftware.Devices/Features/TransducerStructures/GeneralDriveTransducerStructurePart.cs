/*
 * Exposes five per-interface device parameters of a drive transducer, each found by a name that
 * ends in the interface number. For the 324-element drive layout, the constructor registers each
 * parameter with a start, a count and a data type. IsActive reloads the same five parameters from
 * the structure when the part becomes active. The two call lists must stay identical, or
 * registration and reload would disagree on where a value lives.
 */
using System.Collections.Generic;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    /// <inheritdoc />
    public class GeneralDriveTransducerStructurePart : ConfigurationDriveTransducerStructurePart
    {
        /// <summary>
        /// These are lookup caches for the properties below. A parameter that is not found stays
        /// null and is looked up again on the next access.
        /// </summary>
        private IntegerDeviceParameter _minParameter;
        private IntegerDeviceParameter _maxParameter;
        private IntegerDeviceParameter _offsetParameter;
        private IntegerDeviceParameter _minSignalParameter;
        private IntegerDeviceParameter _maxSignalParameter;

        /// <inheritdoc />
        public GeneralDriveTransducerStructurePart(IDeviceModel deviceModel, DriveTransducerStructure transducerStructure, IList<IntegerDeviceParameter> dataParameter, int interfaceNumber) : base(deviceModel, transducerStructure, dataParameter, interfaceNumber)
        {
            // Other drive versions register nothing. Here five Integer32 fields of 4 lie end to
            // end at 4, 8, 12, 16 and 20, ending at 24.
            if (transducerStructure.Version == DriveTransducerStructureVersion.Size324Version)
            {
                RegisterChanges(MinSignalParameter, 4, 4, IntegerDataType.Integer32);
                RegisterChanges(MaxSignalParameter, 8, 4, IntegerDataType.Integer32);
                RegisterChanges(MinParameter, 12, 4, IntegerDataType.Integer32);
                RegisterChanges(MaxParameter, 16, 4, IntegerDataType.Integer32);
                RegisterChanges(OffsetParameter, 20, 4, IntegerDataType.Integer32);
            }
        }

        /// <summary>
        /// Gets the MinParameter.
        /// </summary>
        public IntegerDeviceParameter MinParameter
        {
            get
            {
                // The name carries the interface number: interface 2 looks for "drvtrdgenmin_2". A
                // parameter of that name that is not an integer also gives null.
                return _minParameter ?? (_minParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(
                           $"drvtrdgenmin_{InterfaceNumber}") as IntegerDeviceParameter);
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
                           $"drvtrdgenmax_{InterfaceNumber}") as IntegerDeviceParameter);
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
                           $"drvtrdgenofs_{InterfaceNumber}") as IntegerDeviceParameter);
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
                           $"drvtrdgensigmin_{InterfaceNumber}") as IntegerDeviceParameter);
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
                           $"drvtrdgensigmax_{InterfaceNumber}") as IntegerDeviceParameter);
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
                // Assigning the current value again does nothing, so the reload below runs only on
                // a change from inactive to active.
                if (value != base.IsActive)
                {
                    base.IsActive = value;

                    // Deactivation skips the reload. The type test and cast are needed to reach
                    // Version through TransducerStructure.
                    if (base.IsActive && 
                        TransducerStructure is DriveTransducerStructure && 
                        (TransducerStructure as DriveTransducerStructure).Version == DriveTransducerStructureVersion.Size324Version)
                    {
                        // These use the same starts, counts and types as the constructor, in the
                        // same order.
                        UpdateFromStructure(MinSignalParameter, 4, 4, IntegerDataType.Integer32);
                        UpdateFromStructure(MaxSignalParameter, 8, 4, IntegerDataType.Integer32);
                        UpdateFromStructure(MinParameter, 12, 4, IntegerDataType.Integer32);
                        UpdateFromStructure(MaxParameter, 16, 4, IntegerDataType.Integer32);
                        UpdateFromStructure(OffsetParameter, 20, 4, IntegerDataType.Integer32);
                    }
                }
            }
        }
    }
}
