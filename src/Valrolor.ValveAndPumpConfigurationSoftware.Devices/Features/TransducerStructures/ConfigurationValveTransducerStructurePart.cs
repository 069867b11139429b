/*
 * Base for valve transducer type parts. It stores the zero-based interface number and looks up the
 * reference parameter named "vlvtrdpar_" plus that number. The constructor registers the parameter
 * at position 0 as Unsigned32, four wide for Size100Bit8Version structures and two wide for
 * Size100Bit16Version; other versions register nothing. The IsActive setter repeats the same
 * version switch with UpdateFromStructure when the part turns on, so any new version needs a case
 * in both places.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using static System.String;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    /// <summary>
    /// Abstract class for all types of valve transducer structures.
    /// </summary>
    public abstract class ConfigurationValveTransducerStructurePart : TransducerStructurePart
    {
        #region private variables

        /// <summary>
        /// Activation flag, starting false, so the first assignment of true counts as a change and
        /// triggers a read.
        /// </summary>
        private bool _isActive = false;
        private IntegerDeviceParameter _referenceParameter;       
       
        #endregion

        #region c'tor

        /// <inheritdoc />
        /// <param name="deviceModel"></param>
        /// <param name="transducerStructure"></param>
        /// <param name="dataParameter"></param>
        /// <param name="interfaceNumber"></param>
        protected ConfigurationValveTransducerStructurePart(IDeviceModel deviceModel,
            ValveTransducerStructure transducerStructure, IList<IntegerDeviceParameter> dataParameter, int interfaceNumber) : base(deviceModel, transducerStructure, dataParameter)
        {
            // This is set first because the ReferenceParameter getter uses it to build the lookup
            // name.
            InterfaceNumber = interfaceNumber;
            switch (transducerStructure.Version)
            {
                case ValveTransducerStructureVersion.Size100Bit8Version:
                    RegisterChanges(ReferenceParameter, 0, 4, IntegerDataType.Unsigned32);
                    break;
                case ValveTransducerStructureVersion.Size100Bit16Version:
                    // Same position and type as the 8-bit case, but the width here is 2 instead of
                    // 4.
                    RegisterChanges(ReferenceParameter, 0, 2, IntegerDataType.Unsigned32);
                    break;
            }
        }

        #endregion
        
        #region public Properties

        /// <summary>
        /// Device parameter 'Reference parameter'
        /// </summary>
        public IntegerDeviceParameter ReferenceParameter
        {
            // Interface 0 looks up "vlvtrdpar_0". The result is cached only when it is an
            // IntegerDeviceParameter.
            get { return _referenceParameter ?? (_referenceParameter = (DeviceModel.DeviceShell.DeviceParameterList.Find(Format("vlvtrdpar_{0}", InterfaceNumber)) as IntegerDeviceParameter)); }
        }

        #endregion

        #region methods on subobjects

        /// <inheritdoc />
        public override bool IsActive
        {
            get { return _isActive; }
            internal set
            {
                // Assigning the current value does nothing, and turning the part off only clears
                // the flag.
                if (value != _isActive)
                {
                    _isActive = value;
                    if (_isActive && TransducerStructure is ValveTransducerStructure)
                    {
                        // Versions without a case read nothing, matching the constructor, which
                        // registers nothing for them.
                        switch ((TransducerStructure as ValveTransducerStructure).Version)
                        {
                            case ValveTransducerStructureVersion.Size100Bit8Version:
                                UpdateFromStructure(ReferenceParameter, 0, 4, IntegerDataType.Unsigned32);
                                break;
                            case ValveTransducerStructureVersion.Size100Bit16Version:
                                UpdateFromStructure(ReferenceParameter, 0, 2, IntegerDataType.Unsigned32);
                                break;
                        }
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
