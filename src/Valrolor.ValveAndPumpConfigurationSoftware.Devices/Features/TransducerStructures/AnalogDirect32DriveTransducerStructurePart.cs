/*
 * Exposes the resolution and offset device parameters of one drive interface for the 32-bit direct
 * analog variant, with the same layout as its 16-bit counterpart. For Size324Version structures
 * the constructor registers both with RegisterChanges at positions 4 and 8, each four wide as
 * Integer32, following the reference value that the base constructor places at position 0.
 * Switching IsActive on reads both back with UpdateFromStructure using identical arguments, so the
 * two sets of calls must match.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using static System.String;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    /// <summary>
    /// Part of the drive transducer structure.
    /// <BR>Part of the configuration software.</BR>
    /// </summary>
    public class AnalogDirect32DriveTransducerStructurePart : ConfigurationDriveTransducerStructurePart
    {
        #region private variables

        /// <summary>
        /// Lookup caches that remain null until a matching IntegerDeviceParameter is found.
        /// </summary>
        private IntegerDeviceParameter _resolutionParameter;
        private IntegerDeviceParameter _offsetParameter;

        #endregion

        #region c'tor

        /// <inheritdoc />
        /// <param name="deviceModel"></param>
        /// <param name="transducerStructure"></param>
        /// <param name="dataParameter"></param>
        /// <param name="interfaceNumber"></param>
        public AnalogDirect32DriveTransducerStructurePart(IDeviceModel deviceModel,
            DriveTransducerStructure transducerStructure, IList<IntegerDeviceParameter> dataParameter, int interfaceNumber) : base(deviceModel, transducerStructure, dataParameter, interfaceNumber)
        {
            // Only Size324Version structures get these registrations; for other versions the part
            // holds the parameters without linking them.
            if (transducerStructure.Version == DriveTransducerStructureVersion.Size324Version)
            {
                RegisterChanges(ResolutionParameter, 4, 4, IntegerDataType.Integer32);
                RegisterChanges(OffsetParameter, 8, 4, IntegerDataType.Integer32);
            }
        }

        #endregion        
        
        #region public Properties

        /// <summary>
        /// Device parameter 'Resolution'
        /// </summary>
        public IntegerDeviceParameter ResolutionParameter
        {
            // InterfaceNumber is set by the base constructor before this getter first runs, so
            // interface 1 looks up "drvtrdres_1". The result is cached only when the lookup
            // returns an IntegerDeviceParameter.
            get { return _resolutionParameter ?? (_resolutionParameter = (DeviceModel.DeviceShell.DeviceParameterList.Find(Format("drvtrdres_{0}", InterfaceNumber)) as IntegerDeviceParameter)); }
        }
        
        /// <summary>
        /// Device parameter 'Offset'
        /// </summary>
        public IntegerDeviceParameter OffsetParameter
        {
            get { return _offsetParameter ?? (_offsetParameter = (DeviceModel.DeviceShell.DeviceParameterList.Find(Format("drvtrdofs_{0}", InterfaceNumber)) as IntegerDeviceParameter)); }
        }

        #endregion

        #region methods on subobjects
        
        /// <inheritdoc />
        public override bool IsActive
        {
            get { return base.IsActive; }
            internal set
            {
                // A real change is required; turning the part off just clears the flag.
                if (value != base.IsActive)
                {
                    base.IsActive = value;
                    // The base setter runs first and reads the reference value, then resolution
                    // and offset are read with the same arguments they were registered with.
                    if (base.IsActive && TransducerStructure is DriveTransducerStructure && (TransducerStructure as DriveTransducerStructure).Version == DriveTransducerStructureVersion.Size324Version)
                    {
                        UpdateFromStructure(ResolutionParameter, 4, 4, IntegerDataType.Integer32);
                        UpdateFromStructure(OffsetParameter, 8, 4, IntegerDataType.Integer32);
                    };
                }
            }
        }
        #endregion
    }
}
