using Valrolor.Common;
using Valrolor.FieldBusCommunication;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.FieldBusInterfaceList.Properties;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls;
using Valrolor.Windows;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.FieldBusInterfaceList
{

    /// <summary>
    /// Interaction logic for CanOpenInterfaceUserControl.xaml
    /// </summary>
    public partial class CanOpenInterfaceUserControl : UserControl
    {

        #region Constructors ...

        /// <summary>
        /// Creates a new instance of the <see cref="CanOpenInterfaceUserControl"/> class.
        /// </summary>
        public CanOpenInterfaceUserControl()
        {
            InitializeComponent();
        }

        #endregion
    }

    /// <summary>
    /// Provides the properties, commands and methods which support the <see cref="CanOpenInterfaceUserControl"/>.
    /// </summary>
    public class CanOpenInterfaceViewModel
        :
        NotifyPropertyChangedItem
    {

        #region Constructors ...

        /// <summary>
        /// Creates a new instance of the <see cref="CanOpenInterfaceViewModel"/> class.
        /// </summary>
        /// <param name="canOpenInterface">
        /// The <see cref="CanOpenInterface"/> to use.
        /// </param>
        public CanOpenInterfaceViewModel(CanOpenInterface canOpenInterface)
        {

            // The converter passes null when the bound value is not a CanOpenInterface, so both
            // commands use null-conditional calls and then do nothing.
            CanOpenInterface = canOpenInterface;

            // This releases every pause requester at once, not just the latest one, so the scan
            // resumes whoever paused it.
            ReenableDeviceScanCommand = new DelegateCommand(() => CanOpenInterface?.DeviceDetector?.RemoveAllPauseRequester());
            ConnectCommand = new DelegateCommand<ExtendedTextBox>(x =>
            {
                // The cast to byte does not truncate because the setter keeps the value between 1
                // and 127. The detector gets three seconds to answer.
                CanOpenInterface?.DeviceDetector?.ExecuteManualDeviceDetection(
                    (byte)ManualNodeId,
                    TimeSpan.FromSeconds(3));
                // The text box is focused again with its text selected so the next node number can
                // be typed straight away. A null parameter just skips this step.
                x?.Focus();
                x?.SelectAll();
            });

        }

        #endregion

        #region Public Properties ...

        /// <summary>
        /// Gets a command that removes all pause requesters of the device detector 
        /// of the <see cref="CanOpenInterface"/>.
        /// </summary>
        public DelegateCommand ReenableDeviceScanCommand { get; }

        /// <summary>
        /// Gets a command that tries the node in ManualNodeId. Its parameter is the text box that
        /// gets focus back afterwards.
        /// </summary>
        public DelegateCommand<ExtendedTextBox> ConnectCommand { get; private set; }

        /// <summary>
        /// Gets the <see cref="CanOpenInterface"/> the user control refers to.
        /// </summary>
        public CanOpenInterface CanOpenInterface { get; }

        /// <summary>
        /// The node number is kept in SessionSettings together with CanOpenInterface rather than in
        /// a field. The getter returns 127 by default.
        /// </summary>
        public int ManualNodeId
        {
            get => SessionSettings.Get<CanOpenInterfaceViewModel, int>(
                CanOpenInterface, 
                x => x.ManualNodeId, 
                127);
            // Out-of-range input is clamped rather than rejected: 0 becomes 1, 200 becomes 127,
            // and 42 stays 42.
            set => SessionSettings.Set<CanOpenInterfaceViewModel, int>(
                CanOpenInterface,
                x => x.ManualNodeId, 
                Math.Min(
                    127,
                    Math.Max(1, value)),
                () => OnPropertyChanged<CanOpenInterfaceViewModel>(x => x.ManualNodeId));
        }

        #endregion

    }

    /// <summary>
    /// Convert a <see cref="CanOpenInterface"/> to a <see cref="CanOpenInterfaceViewModel"/>.
    /// </summary>
    [ValueConversion(typeof(CanOpenInterface), typeof(CanOpenInterfaceViewModel))]
    public class CanOpenInterfaceViewModelConverter
        :
        IValueConverter
    {

        #region IValueConverter Members

        /// <summary>
        /// Convert a <see cref="CanOpenInterface"/> to a <see cref="CanOpenInterfaceViewModel"/>.
        /// </summary>
        /// <param name="value">
        /// The <see cref="CanOpenInterface"/>.
        /// </param>
        /// <param name="targetType">
        /// The type assignment of the <paramref name="value"/>.
        /// </param>
        /// <param name="parameter">
        /// Not used.
        /// </param>
        /// <param name="culture">
        /// Not used.
        /// </param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Every conversion builds a new view model, so any state held by an earlier instance
            // is not reused.
            return new CanOpenInterfaceViewModel(value as CanOpenInterface);

        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="value">
        /// The <see cref="CanOpenInterfaceViewModel"/>.
        /// </param>
        /// <param name="targetType">
        /// The type assignment of the <paramref name="value"/>.
        /// </param>
        /// <param name="parameter">
        /// Not used.
        /// </param>
        /// <param name="culture">
        /// Not used.
        /// </param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Only one-way bindings are supported.
            throw new NotImplementedException();

        }

        #endregion
    }
}
