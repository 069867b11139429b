using System.Collections.Generic;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    /// <summary>
    /// Part of the valve transducer structure.
    /// <BR>Part of the configuration software.</BR>
    /// </summary>
    public class
        AnalogDirect16ValveTransducerStructurePart : ConfigurationValveTransducerStructurePart
    {
        #region c'tor

        /// <inheritdoc />
        /// <param name="deviceModel"></param>
        /// <param name="transducerStructure"></param>
        /// <param name="dataParameter"></param>
        /// <param name="interfaceNumber"></param>
        public AnalogDirect16ValveTransducerStructurePart(IDeviceModel deviceModel, ValveTransducerStructure transducerStructure, IList<IntegerDeviceParameter> dataParameter, int interfaceNumber) : base(deviceModel, transducerStructure, dataParameter, interfaceNumber)
        {}

        #endregion        
    }
}
