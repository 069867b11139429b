/*
 * Code-behind for the CANopen-over-EtherCAT interface control, plus a one-way converter that turns
 * a FieldBusScanMode into a localized display string. The control's command reads its current
 * DataContext on each use: it is enabled only while that context is a FieldBusInterface, and
 * running it removes all pause requesters from that interface's device detector.
 */
using Valrolor.Common;
using Valrolor.FieldBusCommunication;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.FieldBusInterfaceList.Properties;
using Valrolor.Windows;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.FieldBusInterfaceList
{
    /// <summary>
    /// Interaction logic for CanOpenOverEtherCatInterfaceUserControl.xaml
    /// </summary>
    public partial class CanOpenOverEtherCatInterfaceUserControl : UserControl
    {

        #region Constructors ...

        /// <summary>
        /// Creates a new instance of the <see cref="CanOpenOverEtherCatInterfaceUserControl"/> class.
        /// </summary>
        public CanOpenOverEtherCatInterfaceUserControl()
        {

            InitializeComponent();

            // The first lambda is the can-execute check and the second is the action, both
            // evaluated against the current DataContext; the null-conditional chain still
            // tolerates a missing device detector.
            ReenableDeviceScanCommand = new DelegateCommand(
                () => DataContext is FieldBusInterface,
                () => (DataContext as FieldBusInterface)?.DeviceDetector?.RemoveAllPauseRequester());

        }

        #endregion

        #region Public Properties ...

        /// <summary>
        /// Assigned once in the constructor and raises no change notification.
        /// </summary>
        public DelegateCommand ReenableDeviceScanCommand { get; }

        #endregion

    }

    /// <summary>
    /// Declares the enum-to-string direction for tools and designers; no conversion back is
    /// supported.
    /// </summary>
    [ValueConversion(typeof(FieldBusScanMode), typeof(string))]
    public class CanOpenScanModeStringConverter
        :
        IValueConverter
    {

        #region IValueConverter Members

        /// <inheritdoc/>
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {

            // Anything that is not a FieldBusScanMode, including null, skips the switch and yields
            // null.
            if (value is FieldBusScanMode scanMode)
            {
                // Each listed mode maps to its own resource string; a mode not listed here also
                // falls through to null.
                switch (scanMode)
                {
                    case FieldBusScanMode.None:
                        return Properties.Resources.CanOpenScanModeStringConverter_None;
                    case FieldBusScanMode.NmtScanMode:
                        return Properties.Resources.CanOpenScanModeStringConverter_NmtScanMode;
                    case FieldBusScanMode.LssScanMode:
                        return Properties.Resources.CanOpenScanModeStringConverter_LssScanMode;
                    case FieldBusScanMode.SdoScanMode:
                        return Properties.Resources.CanOpenScanModeStringConverter_SdoScanMode;
                    case FieldBusScanMode.CombinedNmtSdoScanMode:
                        return Properties.Resources.CanOpenScanModeStringConverter_CombinedNmtSdoScanMode;
                }
            }

            // Returning null leaves the bound target empty rather than showing a fallback text.
            return null;

        }

        /// <inheritdoc/>
        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {

            // Only one-way bindings can use this converter; a two-way binding throws as soon as it
            // writes back.
            throw new NotImplementedException();

        }

        #endregion
    }
}
