/*
 * Handles a double-click on a slot in a PDO mapping column. It gives the process data object
 * collection a callback that maps a chosen application object into the clicked slot. It then opens
 * the shared parameter list window so the user can pick that object. The runtime type of the
 * collection decides which CanOpen, local CanOpen or EtherCat receive or transmit context the list
 * gets. A read-only configuration, or a main window without a MainViewModel, stops the flow before
 * any window opens.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Valrolor.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ParameterList;
using AppParameterListViewModel = Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ParameterList.ParameterListViewModel;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.PdoConfiguration
{
    /// <summary>
    /// Interaction logic for ProcessDataObjectMappingColumnUserControl.xaml
    /// </summary>
    public partial class ProcessDataObjectMappingColumnUserControl : UserControl
    {
        #region Constructors

        public ProcessDataObjectMappingColumnUserControl()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Single clicks pass through untouched. Only the second click of a double-click
        /// (ClickCount 2) is handled, and only when the clicked element is bound to a
        /// ProcessDataObjectMappingViewModel.
        /// </summary>
        private void pdoMappingBorder_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (args.ClickCount == 2)
            {
                if (sender is FrameworkElement fe && fe.DataContext is ProcessDataObjectMappingViewModel selectedProcessDataObjectMappingViewModel)
                {
                    // The callback captures the clicked view model and is stored on the shared
                    // collection, so a later call to MappingAction writes into this slot. The null
                    // check on the mapping and the read of IsValidationModeOn both happen when the
                    // callback runs, not when it is assigned.
                    selectedProcessDataObjectMappingViewModel.ProcessDataObjectViewModel.PdoConfigurationViewModel.ProcessDataObjects.MappingAction = x =>
                    {
                        if (selectedProcessDataObjectMappingViewModel.ProcessDataObjectMapping != null)
                        {
                            selectedProcessDataObjectMappingViewModel
                                    .ProcessDataObjectViewModel
                                        .ProcessDataObject
                                            .MapApplicationObject(x, selectedProcessDataObjectMappingViewModel.ProcessDataObjectMapping, selectedProcessDataObjectMappingViewModel.ProcessDataObjectViewModel.PdoConfigurationViewModel.IsValidationModeOn);
                        }
                    };

                    // Read-only configurations stop here, after the callback has already been
                    // assigned, and the click is left unhandled so it keeps routing.
                    if (selectedProcessDataObjectMappingViewModel.ProcessDataObjectViewModel.PdoConfigurationViewModel.ReadOnly) 
                    {
                        return; 
                    }

                    // The picker needs the MainViewModel, the main window's DataContext (the
                    // windows hosting this view hold the device model). Without one nothing opens
                    // and the click stays unhandled.
                    if (App.CurrentApp.MainWindow?.DataContext is MainViewModel mainViewModel)
                    {
                        var ioContext = selectedProcessDataObjectMappingViewModel.ProcessDataObjectViewModel.PdoConfigurationViewModel.ProcessDataObjects;
                        // Set different parameter list context here
                        var parameterListContext = ParameterListContext.Default;
                        // The first matching type check wins. Default stays when the collection is
                        // none of the six listed types.
                        if (ioContext is CanOpenReceiveProcessDataObjects)
                        {
                            parameterListContext = ParameterListContext.CanOpenRpdoConfiguration;
                        }
                        else if (ioContext is LocalCanOpenReceiveProcessDataObjects)
                        {
                            parameterListContext = ParameterListContext.LocalCanOpenRpdoConfiguration;
                        }
                        else if (ioContext is EtherCatReceiveProcessDataObjects)
                        {
                            parameterListContext = ParameterListContext.EtherCatRpdoConfiguration;
                        }
                        else if (ioContext is CanOpenTransmitProcessDataObjects)
                        {
                            parameterListContext = ParameterListContext.CanOpenTpdoConfiguration;
                        }
                        else if (ioContext is LocalCanOpenTransmitProcessDataObjects)
                        {
                            parameterListContext = ParameterListContext.LocalCanOpenTpdoConfiguration;
                        }
                        else if (ioContext is EtherCatTransmitProcessDataObjects)
                        {
                            parameterListContext = ParameterListContext.EtherCatTpdoConfiguration;
                        }

                        // The context is set on the main view model before the command runs, so
                        // the window the command opens sees the context for this collection.
                        mainViewModel.ParameterListContext = parameterListContext;

                        AppParameterListViewModel.ShowParameterListWindowCommand.Execute(mainViewModel);

                        // Marking the preview event handled stops the double-click from routing
                        // further once the picker has been opened.
                        args.Handled = true;
                    }
                }
            }
        }

        #endregion Methods
    }
}
