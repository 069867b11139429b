/*
 * Pushes the IsValid check box state into the bound CANopen process data object on a background
 * worker, disabling the box while the write runs and re-enabling it when the worker completes.
 * Both handlers follow the same path and differ only in the value written, and a write happens
 * only when the error decoration service has no current context.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.PdoConfiguration
{
    /// <summary>
    /// Provides UI for the can open process data object data feature.
    /// </summary>
    public partial class CanOpenProcessDataObjectDataUserControl : UserControl
    {
        public CanOpenProcessDataObjectDataUserControl()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// The DataContext is handed to the worker as its argument, so the worker reads the target
        /// object without touching the control from its own thread.
        /// </summary>
        private void IsValidCheckBox_Checked(object sender, RoutedEventArgs args)
        {
            if (sender is CheckBox checkBox)
            {
                // disable the ui until we are done
                checkBox.IsEnabled = false;
                using (var backgroundWorker = new BackgroundWorker())
                {
                    backgroundWorker.DoWork += (s, a) => 
                    {
                        // If the DataContext is not a CanOpenProcessDataObject, for example null,
                        // nothing is written, but the completed handler still re-enables the box.
                        if (a.Argument is Devices.Features.ProcessDataObjects.CanOpenProcessDataObject canOpenProcessDataObject)
                        {
                            // only set the context if we don't already have one
                            if (Services.DeviceParameterErrorDecorationService.CurrentContext == null)
                            {
                                // The context is set before IsValid, so it is already in place
                                // when the IsValid setter runs; when another context is present
                                // the write is skipped and the box keeps its new tick.
                                Services.DeviceParameterErrorDecorationService.CurrentContext = "SetPdoValid";
                                canOpenProcessDataObject.IsValid = true;
                            }
                        }
                    };
                    // RunWorkerCompleted is raised on the thread that started the worker, here the
                    // UI thread, so changing checkBox here is allowed.
                    backgroundWorker.RunWorkerCompleted += (s, a) => 
                    {
                        // re-enable the ui
                        checkBox.IsEnabled = true;
                    };
                    backgroundWorker.RunWorkerAsync(checkBox.DataContext);
                }
            }
        }

        /// <summary>
        /// Same steps as the Checked handler, but writing false instead of true.
        /// </summary>
        private void IsValidCheckBox_Unchecked(object sender, RoutedEventArgs args)
        {
            if (sender is CheckBox checkBox)
            {
                // disable the ui until we are done
                checkBox.IsEnabled = false;
                using (var backgroundWorker = new BackgroundWorker())
                {
                    backgroundWorker.DoWork += (s, a) => 
                    {
                        if (a.Argument is Devices.Features.ProcessDataObjects.CanOpenProcessDataObject canOpenProcessDataObject)
                        {
                            // only set the context if we don't already have one
                            if (Services.DeviceParameterErrorDecorationService.CurrentContext == null)
                            {
                                Services.DeviceParameterErrorDecorationService.CurrentContext = "SetPdoValid";
                                canOpenProcessDataObject.IsValid = false;
                            }
                        }
                    };
                    backgroundWorker.RunWorkerCompleted += (s, a) => 
                    {
                        // re-enable the ui
                        checkBox.IsEnabled = true;
                    };
                    backgroundWorker.RunWorkerAsync(checkBox.DataContext);
                }
            }
        }
    }
}
