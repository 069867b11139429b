/*
 * Abstract base for the view models behind value notation controls, which subclasses finish by
 * implementing Update and Reload. The control in ValueNotationControl sets ValueNotationControl
 * and ErrorAction when it becomes the data context and clears them when it is replaced, and copies
 * its ReferenceElement here. Commit writes a value to the device. It picks a branch by parameter
 * type, sets the error decoration context to ReferenceElement, places a write lock, converts the
 * value to bytes and hands them to DeviceShell.Write with a callback that reloads when the
 * transfer failed.
 */
using Valrolor.Common;
using Valrolor.FieldBusCommunication;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Services;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.Windows;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public abstract class ValueNotationViewModel : ViewModelBase
    {
        #region //////// Abstract methods ////////

        internal abstract void Update(bool raisePropertyChangedEvent);
        internal abstract void Reload();

        #endregion

        #region //////// Access ////////

        /// <summary>
        /// General-purpose action that can be hooked up to update either a
        /// PopupWindow message or other UI element.
        /// </summary>
        internal Action<Exception> ErrorAction
        {
            get;
            set;
        }

        internal FrameworkElement ReferenceElement
        {
            get;
            set;
        }

        internal ValueNotationControl ValueNotationControl
        {
            get;
            set;
        }

        #endregion

        #region //////// Helper methods ////////

        protected void Commit(DeviceParameter deviceParameter, object objectValue)
        {
            // A null parameter makes the null-conditional yield null, which is not true, so null
            // and read-only parameters both return without writing.
            if (deviceParameter?.IsWritable != true)
                return;

            // Reloads only when a last download transmission exists and it either did not complete
            // or carries an abort code. With no transmission recorded, nothing happens.
            var onError = new Action<DeviceParameter>(x =>
                        {
                            if (x.LastDownloadTransmission != null)
                            {
                                if (!x.LastDownloadTransmission.IsComplete || x.LastDownloadTransmission.AbortCode != null)
                                {
                                    Reload();
                                }
                            }
                        });
            // Write new value into device
            if (deviceParameter is DoubleDeviceParameter)
            {
                DeviceParameterErrorDecorationService.CurrentContext = ReferenceElement;
                var doubleParameter = (DoubleDeviceParameter)deviceParameter;
                // objectValue must be a boxed double here, or the unboxing cast throws
                // InvalidCastException.
                doubleParameter.SetWriteLock((double)objectValue);

                deviceParameter.DeviceShell.Write(deviceParameter, doubleParameter.ToByteArray((double)objectValue), true, true, true, true, true, onError);
            }
            else if (deviceParameter is IntegerDeviceParameter)
            {
                var integerParameter = (IntegerDeviceParameter)deviceParameter;
                // Lock and write target the shadow parameter when it is an IntegerDeviceParameter,
                // otherwise the parameter itself.
                integerParameter = (integerParameter.ShadowDeviceParameter as IntegerDeviceParameter) ?? integerParameter;
                // Accepts a boxed decimal or long, and a long widens to decimal, so 5L becomes 5m.
                // A boxed int fails the long cast and throws.
                var newValue = objectValue is decimal ? (decimal)objectValue : (long)objectValue;
                DeviceParameterErrorDecorationService.CurrentContext = ReferenceElement;
                integerParameter.SetWriteLock(newValue);
                // The bytes come from the original parameter's ToByteArray, even when the write
                // goes to the shadow parameter.
                integerParameter.DeviceShell.Write(integerParameter, ((IntegerDeviceParameter)deviceParameter).ToByteArray(newValue), true, true, true, true, true, onError);
            }
            else if (deviceParameter is IntegerDataBlockDeviceParameter)
            {
                DeviceParameterErrorDecorationService.CurrentContext = ReferenceElement;
                var dataBlockParameter = (IntegerDataBlockDeviceParameter)deviceParameter;
                dataBlockParameter.SetWriteLock((IList<long>)objectValue);

                deviceParameter.DeviceShell.Write(deviceParameter, dataBlockParameter.ToByteArray((IList<long>)objectValue), true, true, true, true, true, onError);
            }
            else if (deviceParameter is StringDeviceParameter)
            {
                DeviceParameterErrorDecorationService.CurrentContext = ReferenceElement;
                var stringParameter = (StringDeviceParameter)deviceParameter;
                stringParameter.SetWriteLock((string)objectValue);

                deviceParameter.DeviceShell.Write(deviceParameter, stringParameter.ToByteArray((string)objectValue), true, true, true, true, true, onError);
            }
        }
        #endregion

        protected ValueNotationViewModel() : base()
        {
        }

    }
}
