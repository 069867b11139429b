/*
 * Base for drive transducer type parts. It stores the zero-based interface number, looks up the
 * reference parameter by name, and for Size324Version structures registers it with RegisterChanges
 * at position 0, four wide as Unsigned32. Its IsActive setter reads that parameter back with
 * UpdateFromStructure whenever the part turns on. Derived parts call this setter before handling
 * their own values.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using static System.String;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    /// <summary>
    /// Abstract class for all types of drive transducer structures.
    /// </summary>
    public abstract class ConfigurationDriveTransducerStructurePart : TransducerStructurePart
    {
        #region private variables

        private bool _isActive = false;
        private IntegerDeviceParameter _referenceParameter;       
       
        #endregion

        #region c'tor

        /// <inheritdoc />
        /// <param name="deviceModel"></param>
        /// <param name="transducerStructure"></param>
        /// <param name="dataParameter"></param>
        /// <param name="interfaceNumber"></param>
        protected ConfigurationDriveTransducerStructurePart(IDeviceModel deviceModel,
            DriveTransducerStructure transducerStructure, IList<IntegerDeviceParameter> dataParameter, int interfaceNumber) : base(deviceModel, transducerStructure, dataParameter)
        {
            // This must be set before the registration below because the ReferenceParameter getter
            // builds its lookup name from InterfaceNumber. Derived constructors rely on it already
            // being set.
            InterfaceNumber = interfaceNumber;
            if (transducerStructure.Version == DriveTransducerStructureVersion.Size324Version)
                RegisterChanges(ReferenceParameter, 0, 4, IntegerDataType.Unsigned32);
        }

        #endregion
        
        #region public Properties

        /// <summary>
        /// Device parameter 'Reference parameter'
        /// </summary>
        public IntegerDeviceParameter ReferenceParameter
        {
            // Interface 2, for example, looks up "drvtrdpar_2". The result is cached only when it
            // is an IntegerDeviceParameter; otherwise the lookup repeats on every read.
            get { return _referenceParameter ?? (_referenceParameter = (DeviceModel.DeviceShell.DeviceParameterList.Find(Format("drvtrdpar_{0}", InterfaceNumber)) as IntegerDeviceParameter)); }
        }

        #endregion

        #region methods on subobjects

        /// <inheritdoc />
        public override bool IsActive
        {
            get { return _isActive; }
            internal set
            {
                // Only a real change acts; switching off just clears the flag.
                if (value != _isActive)
                {
                    _isActive = value;
                    // The is check ensures the cast yields a DriveTransducerStructure before
                    // Version is read, and only Size324Version mirrors the registration done in
                    // the constructor.
                    if (_isActive && TransducerStructure is DriveTransducerStructure && (TransducerStructure as DriveTransducerStructure).Version == DriveTransducerStructureVersion.Size324Version)
                    {
                        UpdateFromStructure(ReferenceParameter, 0, 4, IntegerDataType.Unsigned32);
                    };
                };
            }
        }
        
        /// <summary>
        /// Interface number (zero based)
        /// </summary>
        protected int InterfaceNumber { get; private set;}

        #endregion
    }
}
