/*
 * Models one interface's 24-entry slice of the valve transducer structure. Its first two entries
 * hold the interface type and sign. The rest hold settings read by three alternative configuration
 * parts, which share one range. The current type value decides which part is marked active, both
 * at construction and whenever the type entry changes. ChangeInterfaceInput in the owning
 * structure uses GetStructurePart to pick the part whose reference value it sets.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    /// <summary>
    /// Class ValveTransducerInterfaceStructurePart.
    /// </summary>
    /// <seealso cref="TransducerStructurePart" />
    public class ValveTransducerInterfaceStructurePart : TransducerStructurePart
    {
        /// <summary>
        /// Holds the lookup of "vlvtrdtyp_&lt;number&gt;" after it succeeds; null is not kept.
        /// </summary>
        private IntegerDeviceParameter _typeParameter;
        private IntegerDeviceParameter _signParameter;


        /// <summary>
        /// Initializes a new instance of the <see cref="ValveTransducerInterfaceStructurePart" /> class.
        /// </summary>
        /// <param name="deviceModel">The device.</param>
        /// <param name="transducerStructure">The transducer interface.</param>
        /// <param name="dataParameter">The data parameter.</param>
        /// <param name="interfaceNumber">The interface number.</param>
        public ValveTransducerInterfaceStructurePart(
            IDeviceModel deviceModel,
            ValveTransducerStructure transducerStructure,
            IList<IntegerDeviceParameter> dataParameter,
            int interfaceNumber)
            : base(deviceModel, transducerStructure, dataParameter)
        {
            // Set before the configuration parts are created and before TypeParameter is read,
            // because the parameter names are built from this number.
            InterfaceNumber = interfaceNumber;
            // All three parts get entries 4 to 23 of this slice, which are the same parameter
            // objects in new lists. For interface 1 these are structure entries 8 to 27.
            AnalogDirect16ValveTransducerStructurePart = new AnalogDirect16ValveTransducerStructurePart(deviceModel, transducerStructure, dataParameter.Skip(4).Take(20).ToList(), interfaceNumber);
            PressureValveTransducerStructurePart = new PressureValveTransducerStructurePart(deviceModel, transducerStructure, dataParameter.Skip(4).Take(20).ToList(), interfaceNumber);
            GeneralValveTransducerStructurePart = new GeneralValveTransducerStructurePart(deviceModel, transducerStructure, dataParameter.Skip(4).Take(20).ToList(), interfaceNumber);
            // Only 16-bit layouts tie type and sign to entries 0 and 1, each as one signed byte.
            // In 8-bit layouts they are not linked here.
            switch (transducerStructure.Version)
            {
                case ValveTransducerStructureVersion.Size96Bit16Version:
                case ValveTransducerStructureVersion.Size100Bit16Version:
                    RegisterChanges(TypeParameter, 0, 1, IntegerDataType.Integer08);
                    RegisterChanges(SignParameter, 1, 1, IntegerDataType.Integer08);
                    break;
            }

            // If the device has no type parameter for this interface, no part is activated and no
            // listener is added.
            if (TypeParameter != null)
            {
                updateConfigurations();
                switch (transducerStructure.Version)
                {
                    case ValveTransducerStructureVersion.Size96Bit16Version:
                    case ValveTransducerStructureVersion.Size100Bit16Version:
                        // This handler is attached after the one RegisterChanges put on entry 0.
                        // Handlers run in subscription order, so TypeParameter already holds the
                        // decoded type when updateConfigurations reads it.
                        dataParameter.Skip(0).Take(1).ToList().ForEach(x =>
                        {
                                x.PropertyChanged += delegate(object s, System.ComponentModel.PropertyChangedEventArgs a)
                                {
                                    if (a.PropertyName == "Value")
                                    {
                                        updateConfigurations();
                                    }
                                };
                        });
                        break;
                }
            }
        }

        /// <summary>
        /// Gets the type parameter.
        /// </summary>
        /// <value>The type parameter.</value>
        public IntegerDeviceParameter TypeParameter
        {
            get
            {
                return _typeParameter ?? (_typeParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(
                    string.Format("vlvtrdtyp_{0}", InterfaceNumber)) as IntegerDeviceParameter);
            }
        }

        /// <summary>
        /// Gets the sign parameter.
        /// </summary>
        /// <value>The sign parameter.</value>
        public IntegerDeviceParameter SignParameter
        {
            get
            {
                // Sign parameter lookup with the "vlvtrdsgn_" prefix, under the same caching rule.
                return _signParameter ?? (_signParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(
                    string.Format("vlvtrdsgn_{0}", InterfaceNumber)) as IntegerDeviceParameter);
            }
        }

        /// <summary>
        /// Gets the analog direct16 valve transducer structure part.
        /// </summary>
        /// <value>The analog direct16 valve transducer structure part.</value>
        public AnalogDirect16ValveTransducerStructurePart AnalogDirect16ValveTransducerStructurePart { get; private set; }

        /// <summary>
        /// Gets the pressure valve transducer structure part.
        /// </summary>
        /// <value>The pressure valve transducer structure part.</value>
        public PressureValveTransducerStructurePart PressureValveTransducerStructurePart { get; private set; }

        /// <summary>
        /// Gets the genereal valve transducer structure part.
        /// </summary>
        /// <value>The genereal valve transducer structure part.</value>
        public GeneralValveTransducerStructurePart GeneralValveTransducerStructurePart { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        public override bool IsActive
        {
            // Reports active in every case and ignores assignment. Only the three configuration
            // parts switch on and off.
            get { return true; }
            internal set { }
        }

        /// <summary>
        /// Gets the interface number.
        /// </summary>
        /// <value>The interface number.</value>
        public int InterfaceNumber { get; private set; }

        /// <summary>
        /// Maps a type value to the part holding its settings. Type 0 and unlisted values give
        /// null, and the caller then sets only the type.
        /// </summary>
        internal ConfigurationValveTransducerStructurePart GetStructurePart(int typeValue)
        {
            switch (typeValue)
            {
                case -2:
                    return AnalogDirect16ValveTransducerStructurePart;
                case 0:
                    return null;
                case 2:
                    return PressureValveTransducerStructurePart;
                case 5:
                    return GeneralValveTransducerStructurePart;
            }
            return null;
        }

        /// <summary>
        /// Sets exactly one part active for -2, 2 or 5, and none for 0. Any other value leaves all
        /// three flags as they were.
        /// </summary>
        private void updateConfigurations()
        {
            switch (TypeParameter.Value)
            {
                case -2:
                    AnalogDirect16ValveTransducerStructurePart.IsActive = true;
                    PressureValveTransducerStructurePart.IsActive = false;
                    GeneralValveTransducerStructurePart.IsActive = false;
                    break;
                case 0:
                    AnalogDirect16ValveTransducerStructurePart.IsActive = false;
                    PressureValveTransducerStructurePart.IsActive = false;
                    GeneralValveTransducerStructurePart.IsActive = false;
                    break;
                case 2:
                    AnalogDirect16ValveTransducerStructurePart.IsActive = false;
                    PressureValveTransducerStructurePart.IsActive = true;
                    GeneralValveTransducerStructurePart.IsActive = false;
                    break;
                case 5:
                    AnalogDirect16ValveTransducerStructurePart.IsActive = false;
                    PressureValveTransducerStructurePart.IsActive = false;
                    GeneralValveTransducerStructurePart.IsActive = true;
                    break;
            }
        }
    }
}
