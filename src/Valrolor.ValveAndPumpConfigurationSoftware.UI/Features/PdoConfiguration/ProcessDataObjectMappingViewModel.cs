/*
 * Wraps one IProcessDataObjectMapping for display in a mapping column, together with layout flags
 * that ProcessDataObjectViewModel sets while it builds the columns. IsInUse and ByteSize are read
 * once in the constructor. A later change on the mapping therefore shows only after the columns
 * are rebuilt with new view models.
 */
using Valrolor.Windows;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.PdoConfiguration
{
    public class ProcessDataObjectMappingViewModel : ViewModelBase
    {
        #region Fields

        private bool _isActive;

        #endregion Fields

        public ProcessDataObjectMappingViewModel(IProcessDataObjectMapping processDataObjectMapping, ProcessDataObjectViewModel processDataObjectViewModel)
        {
            ProcessDataObjectMapping = processDataObjectMapping;
            ProcessDataObjectViewModel = processDataObjectViewModel;
            IsInUse = processDataObjectMapping.ApplicationObjectDeviceParameter != null;
            ByteSize = processDataObjectMapping.ByteSize;
        }

        #region Properties

        public bool IsMappable { get; set; }

        public bool IsOutOfMaxByteSize { get; set; }

        public bool IsFirstOutOfMaxByteSize { get; set; }

        public bool IsLast { get; set; }

        public bool IsLastUsed { get; set; }

        public bool IsInUse { get; private set; }

        /// <summary>
        /// Only IsActive raises PropertyChanged, and only when its value actually changes. The
        /// other flags are plain properties set while the columns are built, before MappingColumns
        /// is announced as changed.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (value != _isActive)
                {
                    _isActive = value;

                    OnPropertyChanged(nameof(IsActive));
                }
            }
        }

        public int ByteSize { get; private set; }

        public IProcessDataObjectMapping ProcessDataObjectMapping { get; private set; }

        public ProcessDataObjectViewModel ProcessDataObjectViewModel { get; private set; }

        #endregion Properties
    }
}
