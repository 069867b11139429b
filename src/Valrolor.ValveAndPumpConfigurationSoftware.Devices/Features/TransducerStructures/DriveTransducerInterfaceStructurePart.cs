/*
 * Represents one drive interface of a drive transducer structure. It holds the type and sign
 * parameters and one subpart per supported transducer type. The constructor builds the eight
 * subparts over the same slice of the data parameters, registers type and sign for Size324Version
 * structures, and then activates the subpart matching the current type value. For that version it
 * also reruns the selection whenever the Value of the first data parameter changes.
 * GetStructurePart maps a type value to its subpart using the same table that updateConfigurations
 * uses, returning null for 0 and for unknown values, while this part itself always reports being
 * active.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using static System.String;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    /// <summary>
    /// Part of the drive transducer structure.
    /// <BR>Part of the configuration software.</BR>
    /// </summary>
    public class DriveTransducerInterfaceStructurePart : TransducerStructurePart
    {
        #region private Variables

        /// <summary>
        /// Lazily filled caches of the type and sign lookups; each stays null while no matching
        /// IntegerDeviceParameter exists.
        /// </summary>
        private IntegerDeviceParameter _typeParameter;
        private IntegerDeviceParameter _signParameter;

        #endregion

        #region c'tor

        /// <inheritdoc />
        /// <param name="deviceModel"></param>
        /// <param name="transducerStructure"></param>
        /// <param name="dataParameter"></param>
        /// <param name="interfaceNumber"></param>
        public DriveTransducerInterfaceStructurePart(IDeviceModel deviceModel,
            DriveTransducerStructure transducerStructure, IList<IntegerDeviceParameter> dataParameter, int interfaceNumber) : base(deviceModel, transducerStructure, dataParameter)
        {
            // This is set before anything else. The subparts get interfaceNumber directly, but
            // TypeParameter and SignParameter below build their lookup names from this property.
            InterfaceNumber = interfaceNumber;
            // Each subpart gets its own list of the entries from index 12 onward, at most 28 of
            // them (indices 12 to 39); a shorter input simply yields fewer entries. All eight
            // subparts are built up front and are later switched through IsActive rather than
            // being created or dropped when the type changes.
            AnalogDirect16DriveTransducerStructurePart  = new AnalogDirect16DriveTransducerStructurePart (deviceModel, transducerStructure, dataParameter.Skip(12).Take(28).ToList(), interfaceNumber);
            AnalogDirect32DriveTransducerStructurePart  = new AnalogDirect32DriveTransducerStructurePart (deviceModel, transducerStructure, dataParameter.Skip(12).Take(28).ToList(), interfaceNumber);
            PressureDriveTransducerStructurePart        = new PressureDriveTransducerStructurePart       (deviceModel, transducerStructure, dataParameter.Skip(12).Take(28).ToList(), interfaceNumber);
            GeneralDriveTransducerStructurePart         = new GeneralDriveTransducerStructurePart        (deviceModel, transducerStructure, dataParameter.Skip(12).Take(28).ToList(), interfaceNumber);
            SsiBinaryDriveTransducerStructurePart       = new SsiBinaryDriveTransducerStructurePart      (deviceModel, transducerStructure, dataParameter.Skip(12).Take(28).ToList(), interfaceNumber);
            GrayCodeDriveTransducerStructurePart        = new GrayCodeDriveTransducerStructurePart       (deviceModel, transducerStructure, dataParameter.Skip(12).Take(28).ToList(), interfaceNumber);
            IncrementalDriveTransducerStructurePart     = new IncrementalDriveTransducerStructurePart    (deviceModel, transducerStructure, dataParameter.Skip(12).Take(28).ToList(), interfaceNumber);
            AnalogDriveTransducerStructurePart          = new AnalogDriveTransducerStructurePart         (deviceModel, transducerStructure, dataParameter.Skip(12).Take(28).ToList(), interfaceNumber);
            
            // Type sits at position 0 and sign at position 1, each one wide as Integer08. Other
            // versions register neither.
            if (transducerStructure.Version == DriveTransducerStructureVersion.Size324Version)
            {
                RegisterChanges(TypeParameter, 0, 1, IntegerDataType.Integer08);
                RegisterChanges(SignParameter, 1, 1, IntegerDataType.Integer08);
            }

            // Without a type parameter, nothing is selected and no listener is attached, because
            // updateConfigurations reads TypeParameter.Value.
            if (TypeParameter != null)
            {
                // Picks the initial active subpart, which makes that subpart read its values from
                // the structure.
                updateConfigurations();
                // Skip(0).Take(1) picks the first data parameter if the list is not empty. Each
                // later change to its Value reruns the selection with the current TypeParameter
                // value; changes to other properties are ignored.
                if (transducerStructure.Version == DriveTransducerStructureVersion.Size324Version)
                    DataParameter.Skip(0).Take(1).ToList().ForEach(x => x.PropertyChanged += (s, a) => { if (a.PropertyName == nameof(x.Value)) updateConfigurations(); });
            }
        }

        #endregion
        
        #region public Properties

        /// <summary>
        /// Device parameter 'Type'
        /// </summary>
        public IntegerDeviceParameter TypeParameter
        {
            // Interface 0 looks up "drvtrdtyp_0". Its Value decides which subpart is active.
            get { return _typeParameter ?? (_typeParameter = (DeviceModel.DeviceShell.DeviceParameterList.Find(Format("drvtrdtyp_{0}", InterfaceNumber)) as IntegerDeviceParameter)); }
        }

        /// <summary>
        /// Device parameter 'Sign'
        /// </summary>
        public IntegerDeviceParameter SignParameter
        {
            // Interface 0 looks up "drvtrdsgn_0". The result is cached only when it is an
            // IntegerDeviceParameter.
            get { return _signParameter ?? (_signParameter = (DeviceModel.DeviceShell.DeviceParameterList.Find(Format("drvtrdsgn_{0}", InterfaceNumber)) as IntegerDeviceParameter)); }
        }

        #region Subparts

       /// <summary>
        /// Structure part
        /// </summary>
        public AnalogDirect16DriveTransducerStructurePart  AnalogDirect16DriveTransducerStructurePart { get; private set; }
        
        /// <summary>
        /// Structure part
        /// </summary>
        public AnalogDirect32DriveTransducerStructurePart  AnalogDirect32DriveTransducerStructurePart { get; private set; }

        /// <summary>
        /// Structure part
        /// </summary>
        public PressureDriveTransducerStructurePart        PressureDriveTransducerStructurePart { get; private set; }

        /// <summary>
        /// Structure part
        /// </summary>
        public GeneralDriveTransducerStructurePart         GeneralDriveTransducerStructurePart { get; private set; }

        /// <summary>
        /// Structure part
        /// </summary>
        public SsiBinaryDriveTransducerStructurePart       SsiBinaryDriveTransducerStructurePart { get; private set; }

        /// <summary>
        /// Structure part
        /// </summary>
        public GrayCodeDriveTransducerStructurePart        GrayCodeDriveTransducerStructurePart { get; private set; }

        /// <summary>
        /// Structure part
        /// </summary>
        public IncrementalDriveTransducerStructurePart     IncrementalDriveTransducerStructurePart { get; private set; }

        /// <summary>
        /// Structure part
        /// </summary>
        public AnalogDriveTransducerStructurePart          AnalogDriveTransducerStructurePart { get; private set; }

        #endregion
        #endregion

        #region methods on subobjects

        /// <inheritdoc />
        public override bool IsActive { get { return true; } internal set { } }

        /// <summary>
        /// Interface number (zero based)
        /// </summary>
        public int InterfaceNumber { get; private set;}

        /// <summary>
        /// Retrieves structure parts by their type value reference
        /// </summary>
        /// <param name="typeValue"></param>
        /// <returns></returns>
        internal ConfigurationDriveTransducerStructurePart GetStructurePart(int typeValue) => typeValue switch
        {
            -2 => AnalogDirect16DriveTransducerStructurePart,
            -1 => AnalogDirect32DriveTransducerStructurePart,
            0  => null,
            2  => PressureDriveTransducerStructurePart,
            5  => GeneralDriveTransducerStructurePart,
            65 => SsiBinaryDriveTransducerStructurePart,
            66 => GrayCodeDriveTransducerStructurePart,
            64 => IncrementalDriveTransducerStructurePart,
            67 => AnalogDriveTransducerStructurePart,
            _ => null
        };

        /// <summary>
        /// Updates the structure
        /// </summary>
        private void updateConfigurations()
        {
            // For a known type value, this activates exactly one subpart and deactivates the other
            // seven. The shown subparts ignore an assignment of their current flag, so calling
            // this again with an unchanged type does not reread their values.
            var typeValue = TypeParameter.Value;
            // The cases must match the table in GetStructurePart; for example, 65 selects
            // SsiBinaryDriveTransducerStructurePart in both places.
            switch (typeValue)
            {
                // Example: a type value of -2 turns on AnalogDirect16DriveTransducerStructurePart.
                // For Size324Version, that subpart reads its reference, resolution and offset
                // values, and the other seven subparts are turned off.
                case -2:
                    AnalogDirect16DriveTransducerStructurePart.IsActive = true;
                    AnalogDirect32DriveTransducerStructurePart.IsActive = false;
                    PressureDriveTransducerStructurePart.IsActive = false;
                    GeneralDriveTransducerStructurePart.IsActive = false;
                    SsiBinaryDriveTransducerStructurePart.IsActive = false;
                    GrayCodeDriveTransducerStructurePart.IsActive = false;
                    IncrementalDriveTransducerStructurePart.IsActive = false;
                    AnalogDriveTransducerStructurePart.IsActive = false;
                    return;
                case -1:
                    AnalogDirect16DriveTransducerStructurePart.IsActive = false;
                    AnalogDirect32DriveTransducerStructurePart.IsActive = true;
                    PressureDriveTransducerStructurePart.IsActive = false;
                    GeneralDriveTransducerStructurePart.IsActive = false;
                    SsiBinaryDriveTransducerStructurePart.IsActive = false;
                    GrayCodeDriveTransducerStructurePart.IsActive = false;
                    IncrementalDriveTransducerStructurePart.IsActive = false;
                    AnalogDriveTransducerStructurePart.IsActive = false;
                    return;
                // A type of 0 switches every subpart off, which matches GetStructurePart returning
                // null for 0.
                case 0:
                    AnalogDirect16DriveTransducerStructurePart.IsActive = false;
                    AnalogDirect32DriveTransducerStructurePart.IsActive = false;
                    PressureDriveTransducerStructurePart.IsActive = false;
                    GeneralDriveTransducerStructurePart.IsActive = false;
                    SsiBinaryDriveTransducerStructurePart.IsActive = false;
                    GrayCodeDriveTransducerStructurePart.IsActive = false;
                    IncrementalDriveTransducerStructurePart.IsActive = false;
                    AnalogDriveTransducerStructurePart.IsActive = false;                    
                    return;
                case 2:
                    AnalogDirect16DriveTransducerStructurePart.IsActive = false;
                    AnalogDirect32DriveTransducerStructurePart.IsActive = false;
                    PressureDriveTransducerStructurePart.IsActive = true;
                    GeneralDriveTransducerStructurePart.IsActive = false;
                    SsiBinaryDriveTransducerStructurePart.IsActive = false;
                    GrayCodeDriveTransducerStructurePart.IsActive = false;
                    IncrementalDriveTransducerStructurePart.IsActive = false;
                    AnalogDriveTransducerStructurePart.IsActive = false;
                    return;
                case 5:
                    AnalogDirect16DriveTransducerStructurePart.IsActive = false;
                    AnalogDirect32DriveTransducerStructurePart.IsActive = false;
                    PressureDriveTransducerStructurePart.IsActive = false;
                    GeneralDriveTransducerStructurePart.IsActive = true;
                    SsiBinaryDriveTransducerStructurePart.IsActive = false;
                    GrayCodeDriveTransducerStructurePart.IsActive = false;
                    IncrementalDriveTransducerStructurePart.IsActive = false;
                    AnalogDriveTransducerStructurePart.IsActive = false;
                    return;
                case 65:
                    AnalogDirect16DriveTransducerStructurePart.IsActive = false;
                    AnalogDirect32DriveTransducerStructurePart.IsActive = false;
                    PressureDriveTransducerStructurePart.IsActive = false;
                    GeneralDriveTransducerStructurePart.IsActive = false;
                    SsiBinaryDriveTransducerStructurePart.IsActive = true;
                    GrayCodeDriveTransducerStructurePart.IsActive = false;
                    IncrementalDriveTransducerStructurePart.IsActive = false;
                    AnalogDriveTransducerStructurePart.IsActive = false;
                    return;
                case 66:
                    AnalogDirect16DriveTransducerStructurePart.IsActive = false;
                    AnalogDirect32DriveTransducerStructurePart.IsActive = false;
                    PressureDriveTransducerStructurePart.IsActive = false;
                    GeneralDriveTransducerStructurePart.IsActive = false;
                    SsiBinaryDriveTransducerStructurePart.IsActive = false;
                    GrayCodeDriveTransducerStructurePart.IsActive = true;
                    IncrementalDriveTransducerStructurePart.IsActive = false;
                    AnalogDriveTransducerStructurePart.IsActive = false;
                    return;
                case 64:
                    AnalogDirect16DriveTransducerStructurePart.IsActive = false;
                    AnalogDirect32DriveTransducerStructurePart.IsActive = false;
                    PressureDriveTransducerStructurePart.IsActive = false;
                    GeneralDriveTransducerStructurePart.IsActive = false;
                    SsiBinaryDriveTransducerStructurePart.IsActive = false;
                    GrayCodeDriveTransducerStructurePart.IsActive = false;
                    IncrementalDriveTransducerStructurePart.IsActive = true;
                    AnalogDriveTransducerStructurePart.IsActive = false;
                    return;
                case 67:
                    AnalogDirect16DriveTransducerStructurePart.IsActive = false;
                    AnalogDirect32DriveTransducerStructurePart.IsActive = false;
                    PressureDriveTransducerStructurePart.IsActive = false;
                    GeneralDriveTransducerStructurePart.IsActive = false;
                    SsiBinaryDriveTransducerStructurePart.IsActive = false;
                    GrayCodeDriveTransducerStructurePart.IsActive = false;
                    IncrementalDriveTransducerStructurePart.IsActive = false;
                    AnalogDriveTransducerStructurePart.IsActive = true;
                    return;                                        
                // An unknown type value leaves every subpart's flag unchanged, so the previously
                // active subpart, if there is one, stays active.
                default:
                    return;
            }
        }

        #endregion
    }
}
