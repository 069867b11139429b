/*
 * Exposes resolution and offset parameters for one drive transducer interface. For the 324-element
 * drive layout, it registers both with fixed starts and counts and reloads them from the structure
 * whenever the part becomes active.
 */
using System.Collections.Generic;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    /// <inheritdoc />
    public class IncrementalDriveTransducerStructurePart : ConfigurationDriveTransducerStructurePart
    {
        /// <summary>
        /// These are lookup caches. A missing or non-integer parameter leaves the field null, so
        /// the lookup repeats on the next access.
        /// </summary>
        private IntegerDeviceParameter _resolutionParameter;
        private IntegerDeviceParameter _offsetParameter;

        /// <inheritdoc />
        public IncrementalDriveTransducerStructurePart(IDeviceModel deviceModel, DriveTransducerStructure transducerStructure, IList<IntegerDeviceParameter> dataParameter, int interfaceNumber) : base(deviceModel, transducerStructure, dataParameter, interfaceNumber)
        {
            if (transducerStructure.Version == DriveTransducerStructureVersion.Size324Version)
            {
                // Two Integer32 fields of 4 each sit at 4 and 8; other drive versions register
                // nothing.
                RegisterChanges(ResolutionParameter, 4, 4, IntegerDataType.Integer32);
                RegisterChanges(OffsetParameter, 8, 4, IntegerDataType.Integer32);
            }
        }

        /// <summary>
        /// Gets the ResolutionParameter.
        /// </summary>
        public IntegerDeviceParameter ResolutionParameter
        {
            get
            {
                // Interface 3, for example, looks up "drvtrdres_3".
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

        /// <inheritdoc />
        public override bool IsActive
        {
            get
            {
                return base.IsActive;
            }
            internal set
            {
                // Assigning the current value does nothing, and deactivation changes the state
                // without any reload.
                if (value != base.IsActive)
                {
                    base.IsActive = value;

                    if (base.IsActive && 
                        TransducerStructure is DriveTransducerStructure && 
                        (TransducerStructure as DriveTransducerStructure).Version == DriveTransducerStructureVersion.Size324Version)
                    {
                        // This must stay identical to the constructor's registrations, including
                        // their order.
                        UpdateFromStructure(ResolutionParameter, 4, 4, IntegerDataType.Integer32);
                        UpdateFromStructure(OffsetParameter, 8, 4, IntegerDataType.Integer32);
                    }
                }
            }
        }
    }
}
