/*
 * Groups consecutive mapping view models of one process data object into a single display column.
 * ProcessDataObjectViewModel builds these columns, fills Mappings and sets IsFirst and IsLast on
 * the first and last column.
 */
using Valrolor.Common;
using Valrolor.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.PdoConfiguration
{
    public class ProcessDataObjectMappingColumnViewModel : ViewModelBase
    {
        #region Fields

        private IDataCollection<ProcessDataObjectMappingViewModel> _mappings;

        #endregion Fields

        #region Constructors

        public ProcessDataObjectMappingColumnViewModel(ProcessDataObjectViewModel processDataObjectViewModel)
        {
            ProcessDataObjectViewModel = processDataObjectViewModel;
        }

        #endregion Constructors

        #region Properties

        public bool IsFirst { get; set; }

        public bool IsLast { get; set; }

        public ProcessDataObjectViewModel ProcessDataObjectViewModel { get; private set; }

        /// <summary>
        /// Created on first read and kept in the field, so every later read returns the same
        /// collection instance.
        /// </summary>
        public IDataCollection<ProcessDataObjectMappingViewModel> Mappings => _mappings ?? (_mappings = CollectionFactory.Create<ProcessDataObjectMappingViewModel>());

        #endregion Properties
    }
}
