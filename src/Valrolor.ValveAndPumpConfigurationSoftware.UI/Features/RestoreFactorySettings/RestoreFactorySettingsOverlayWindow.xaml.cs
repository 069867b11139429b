using System;
using System.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.RestoreFactorySettings
{
    /// <summary>
    /// Interaction logic for RestoreFactorySettingsOverlayWindow.xaml. Each button writes "load"
    /// to one entry of rstpar (0x1011); the device applies the defaults from its next reset.
    /// </summary>
    public partial class RestoreFactorySettingsOverlayWindow : ValrolorWindow
    {
        public RestoreFactorySettingsOverlayWindow(IDeviceModel deviceModel)
        {
            InitializeComponent();
            DataContext = deviceModel;

            // Indices 0 to 3 of rstpar select all, communication, application and manufacturer
            // parameters, in button order.
            allButton.Click += (s, a) => restoreParameters("rstpar[0]");
            communicationButton.Click += (s, a) => restoreParameters("rstpar[1]");
            applicationButton.Click += (s, a) => restoreParameters("rstpar[2]");
            manufacturerButton.Click += (s, a) => restoreParameters("rstpar[3]");
        }

        private IDeviceModel DeviceModel => DataContext as IDeviceModel;

        private void restoreParameters(string deviceParameterName)
        {
            successBorder.Visibility = Visibility.Collapsed;
            errorBorder.Visibility = Visibility.Collapsed;
            if (DeviceModel?.DeviceShell?.DeviceParameterList.Find(deviceParameterName) is IntegerDeviceParameter restoreParameter)
            {
                // 0x64616F6C is "load" (CiA 301); SetWriteLock and the encoded bytes must agree.
                restoreParameter.SetWriteLock(0x64616F6C);
                DeviceModel.DeviceShell.Write(restoreParameter, restoreParameter.ToByteArray(0x64616F6C),
                    successCompleteAction: p => successBorder.Dispatcher.Invoke(new Action(() => successBorder.Visibility = Visibility.Visible)),
                    failCompleteAction: p => errorBorder.Dispatcher.Invoke(new Action(() => errorBorder.Visibility = Visibility.Visible)));
                return;
            }
            errorBorder.Visibility = Visibility.Visible;
        }
    }
}
