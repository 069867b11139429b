/*
 * Exposes the five settings of the analog drive transducer type for one drive interface: minimum
 * and maximum reference, T1, and minimum and maximum interface values. For Size324Version
 * structures the constructor registers them with RegisterChanges in consecutive four-wide slots at
 * positions 4, 8, 12, 16 and 20, following the reference value the base class holds at position 0.
 * Each parameter is found lazily by a name stem plus the interface number, and is cached. When the
 * part is switched on, IsActive reads all five back with UpdateFromStructure using the same
 * positions, widths and types.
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
    public class AnalogDriveTransducerStructurePart : ConfigurationDriveTransducerStructurePart
    {
        #region private variables

        /// <summary>
        /// Lookup caches; each stays null while its name finds no IntegerDeviceParameter, so the
        /// search repeats on every read.
        /// </summary>
        private IntegerDeviceParameter _minReferenceParameter;
        private IntegerDeviceParameter _maxReferenceParameter;
        private IntegerDeviceParameter _t1Parameter;
        private IntegerDeviceParameter _minInterfaceParameter;
        private IntegerDeviceParameter _maxInterfaceParameter;

        #endregion

        #region c'tor

        /// <inheritdoc />
        /// <param name="deviceModel"></param>
        /// <param name="transducerStructure"></param>
        /// <param name="dataParameter"></param>
        /// <param name="interfaceNumber"></param>
        public AnalogDriveTransducerStructurePart(IDeviceModel deviceModel,
            DriveTransducerStructure transducerStructure, IList<IntegerDeviceParameter> dataParameter, int interfaceNumber) : base(deviceModel, transducerStructure, dataParameter, interfaceNumber)
        {
            // For any other version nothing is registered, and activation reads nothing for these
            // five values.
            if (transducerStructure.Version == DriveTransducerStructureVersion.Size324Version)
            {
                RegisterChanges(MinReferenceParameter, 4, 4, IntegerDataType.Integer32);
                RegisterChanges(MaxReferenceParameter, 8, 4, IntegerDataType.Integer32);
                // T1 is the only value here treated as Unsigned32; the other four are signed
                // Integer32.
                RegisterChanges(T1Parameter, 12, 4, IntegerDataType.Unsigned32);
                RegisterChanges(MinInterfaceParameter, 16, 4, IntegerDataType.Integer32);
                RegisterChanges(MaxInterfaceParameter, 20, 4, IntegerDataType.Integer32);
            }
        }

        #endregion        
        
        #region public Properties

        /// <summary>
        /// Device parameter 'Minimum reference parameter'
        /// </summary>
        public IntegerDeviceParameter MinReferenceParameter
        {
            // InterfaceNumber is already set by the base constructor, so interface 0 looks up
            // "drvtrdminref_0".
            get { return _minReferenceParameter ?? (_minReferenceParameter = (DeviceModel.DeviceShell.DeviceParameterList.Find(Format("drvtrdminref_{0}", InterfaceNumber)) as IntegerDeviceParameter)); }
        }
        
        /// <summary>
        /// Device parameter 'Maximum reference parameter'
        /// </summary>
        public IntegerDeviceParameter MaxReferenceParameter
        {
            get { return _maxReferenceParameter ?? (_maxReferenceParameter = (DeviceModel.DeviceShell.DeviceParameterList.Find(Format("drvtrdmaxref_{0}", InterfaceNumber)) as IntegerDeviceParameter)); }
        }

        /// <summary>
        /// Device parameter 'T1'
        /// </summary>
        public IntegerDeviceParameter T1Parameter
        {
            // The lookup name uses the stem drvtrdltc, so interface 1 looks up "drvtrdltc_1".
            get { return _t1Parameter ?? (_t1Parameter = (DeviceModel.DeviceShell.DeviceParameterList.Find(Format("drvtrdltc_{0}", InterfaceNumber)) as IntegerDeviceParameter)); }
        }

        /// <summary>
        /// Device parameter 'Minimum interface parameter'
        /// </summary>
        public IntegerDeviceParameter MinInterfaceParameter
        {
            get { return _minInterfaceParameter ?? (_minInterfaceParameter = (DeviceModel.DeviceShell.DeviceParameterList.Find(Format("drvtrdminitf_{0}", InterfaceNumber)) as IntegerDeviceParameter)); }
        }
        
        /// <summary>
        /// Device parameter 'Maximum interface parameter'
        /// </summary>
        public IntegerDeviceParameter MaxInterfaceParameter
        {
            get { return _maxInterfaceParameter ?? (_maxInterfaceParameter = (DeviceModel.DeviceShell.DeviceParameterList.Find(Format("drvtrdmaxitf_{0}", InterfaceNumber)) as IntegerDeviceParameter)); }
        }

        #endregion

        #region methods on subobjects
        
        /// <inheritdoc />
        public override bool IsActive
        {
            get { return base.IsActive; }
            internal set
            {
                // Assigning the current value does nothing, and switching off only clears the flag
                // without touching the parameters.
                if (value != base.IsActive)
                {
                    base.IsActive = value;
                    // base.IsActive is assigned first, which reads the reference value at position
                    // 0, and then the five values here are read in slot order.
                    if (base.IsActive && TransducerStructure is DriveTransducerStructure && (TransducerStructure as DriveTransducerStructure).Version == DriveTransducerStructureVersion.Size324Version)
                    {
                        UpdateFromStructure(MinReferenceParameter, 4, 4, IntegerDataType.Integer32);
                        UpdateFromStructure(MaxReferenceParameter, 8, 4, IntegerDataType.Integer32);
                        // Must match the registration in the constructor: position 12, width 4,
                        // Unsigned32.
                        UpdateFromStructure(T1Parameter, 12, 4, IntegerDataType.Unsigned32);
                        UpdateFromStructure(MinInterfaceParameter, 16, 4, IntegerDataType.Integer32);
                        UpdateFromStructure(MaxInterfaceParameter, 20, 4, IntegerDataType.Integer32);
                    };
                }
            }
        }
        #endregion
    }
}
