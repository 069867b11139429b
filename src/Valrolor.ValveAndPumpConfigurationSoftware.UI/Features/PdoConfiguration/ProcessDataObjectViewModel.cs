/*
 * Lays out the mappings of one process data object into display columns of about 32 bytes each. It
 * flags the slots that exceed the object's MaxByteSize, the mappable slots, the last used slot,
 * and the active slots according to the device's count of mapped objects. A rebuild runs after a
 * 500 ms delay on a BackgroundWorker, both at construction and whenever validation mode changes. A
 * change to a mapping's ByteSize rebuilds synchronously instead, and both paths take the same
 * lock. A change of the mapped-object count only refreshes the active flags. IsUpdateActive is
 * true while a delayed rebuild is pending.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.PdoConfiguration
{
    public class ProcessDataObjectViewModel : ViewModelBase
    {
        #region Fields

        private bool _isUpdateActive;
        private IDataCollection<ProcessDataObjectMappingColumnViewModel> _mappingColumns;
        private readonly object _mappingColumnsLock = new object();
        /// <summary>
        /// Byte count at which a column is closed and a new one started, unless the rest is a short
        /// out-of-range tail.
        /// </summary>
        private static int _columnByteSize = 32; // 32 bytes

        #endregion Fields

        #region Constructors

        public ProcessDataObjectViewModel(IProcessDataObject processDataObject, PdoConfigurationViewModel pdoConfigurationViewModel)
        {
            ProcessDataObject = processDataObject;
            PdoConfigurationViewModel = pdoConfigurationViewModel;

            // Validation mode changes which mappings the rebuild includes, so toggling it
            // schedules a full delayed rebuild.
            PdoConfigurationViewModel.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(PdoConfigurationViewModel.IsValidationModeOn))
                {
                    updateMappingColumnsAsync();
                }
            };

            if (ProcessDataObject != null)
            {
                if (ProcessDataObject.NumberOfMappedApplicationObjectsDeviceParameter != null)
                {
                    // Only the active flags depend on this count, so the columns are not rebuilt
                    // here.
                    ProcessDataObject.NumberOfMappedApplicationObjectsDeviceParameter.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == nameof(ProcessDataObject.NumberOfMappedApplicationObjectsDeviceParameter.Value))
                        {
                            updateIsActiveFlags();
                        }
                    };
                }

                foreach (var mapping in ProcessDataObject.Mappings)
                {
                    // A ByteSize change moves every column boundary and every out-of-range flag.
                    // The columns are therefore rebuilt immediately, on the thread that raised the
                    // event, under the same lock as the delayed rebuild.
                    mapping.PropertyChanged += (s, a) =>
                    {
                        if (a.PropertyName == nameof(IProcessDataObjectMapping.ByteSize))
                        {
                            lock (_mappingColumnsLock)
                            {
                                updateMappingColumns();
                            }
                        }
                    };
                }

                if (!DeviceParameterMonitor.Current.IsPaused)
                {
                    ProcessDataObject.CommitError();
                }
            }

            updateMappingColumnsAsync();
        }

        #endregion Constructors

        #region Properties

        public bool IsUpdateActive
        {
            get { return _isUpdateActive; }
            set
            {
                if (value != _isUpdateActive)
                {
                    _isUpdateActive = value;

                    OnPropertyChanged<ProcessDataObjectViewModel>(x => x.IsUpdateActive);
                }
            }
        }

        public IProcessDataObject ProcessDataObject { get; private set; }

        public PdoConfigurationViewModel PdoConfigurationViewModel { get; private set; }

        public IDataCollection<ProcessDataObjectMappingColumnViewModel> MappingColumns => _mappingColumns ?? (_mappingColumns = CollectionFactory.Create<ProcessDataObjectMappingColumnViewModel>());

        #endregion Properties

        #region Methods

        /// <summary>
        /// The rebuild runs on the worker thread after a 500 ms sleep. The completed handler raises
        /// MappingColumns changed and clears IsUpdateActive; when the worker is started from the UI
        /// thread, that handler runs back on the UI thread.
        /// </summary>
        private void updateMappingColumnsAsync()
        {
            IsUpdateActive = true;

            using (var worker = new System.ComponentModel.BackgroundWorker())
            {
                worker.DoWork += (s, a) =>
                {
                    Thread.Sleep(500);
                    lock (_mappingColumnsLock)
                    {
                        updateMappingColumns();
                    }
                };

                worker.RunWorkerCompleted += (s, a) =>
                {
                    OnPropertyChanged(nameof(MappingColumns));
                    IsUpdateActive = false;
                };

                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Rebuilds the columns in two passes. The first pass picks which mappings to show and
        /// which lie beyond MaxByteSize. The second cuts them into columns and sets each view
        /// model's flags, and the method ends by refreshing the active flags. Callers hold
        /// _mappingColumnsLock.
        /// </summary>
        private void updateMappingColumns()
        {
            int cumulativeByteSize = 0;
            int cumulativeByteSizeForNextColumnSplit = 0;
            var mappings = new List<IProcessDataObjectMapping>(); ;
            var skipMappings = new List<IProcessDataObjectMapping>();

            MappingColumns.Clear();

            IProcessDataObjectMapping lastSetMapping = null;
            // Finds the last mapping that has an application object assigned, or null when none
            // does.
            foreach (var mapping in ProcessDataObject.Mappings)
            {
                if (mapping.ApplicationObjectDeviceParameter != null)
                {
                    lastSetMapping = mapping;
                }
            }

            foreach (var mapping in ProcessDataObject.Mappings)
            {
                cumulativeByteSize += mapping.ByteSize;

                mappings.Add(mapping);

                // Once the running total reaches MaxByteSize, each mapping that pushes it past the
                // limit is marked out of range and its size is added to the tail total. Because
                // the total only grows, every later mapping is out of range too. Example:
                // MaxByteSize 32 with ten 4-byte mappings gives totals 4 to 40, so the ninth and
                // tenth are out of range and the tail total is 8.
                if (cumulativeByteSize >= ProcessDataObject.MaxByteSize)
                {
                    if (cumulativeByteSize > ProcessDataObject.MaxByteSize)
                    {
                        cumulativeByteSizeForNextColumnSplit += mapping.ByteSize;

                        skipMappings.Add(mapping);
                    }

                    // If validation mode was on than stop random access logic when found last defined entry
                    if (PdoConfigurationViewModel.IsValidationModeOn)
                    {
                        if (lastSetMapping == null ||
                                mappings.Contains(lastSetMapping))
                        {
                            break;
                        }
                    }
                }
            }

            if (mappings.Count > 0)
            {
                var columns = new List<ProcessDataObjectMappingColumnViewModel>();
                var isMappable = true;
                var isFirstOutOfMaxByteSize = true;
                int columnCumulativeByteSize = 0;
                ProcessDataObjectMappingViewModel lastMappingViewModel = null;
                var column = new ProcessDataObjectMappingColumnViewModel(this) { IsFirst = true };

                columns.Add(column);

                // The list is consumed from the front, so mappings[1] is always the next mapping
                // when deciding on a split.
                while (mappings.Count > 0)
                {
                    var mapping = mappings[0];

                    // An empty slot right after an assigned one marks that assigned one as last
                    // used, even when the two fall in different columns.
                    if (mapping.ApplicationObjectDeviceParameter == null)
                    {
                        if (lastMappingViewModel != null &&
                                lastMappingViewModel.ProcessDataObjectMapping.ApplicationObjectDeviceParameter != null)
                        {
                            lastMappingViewModel.IsLastUsed = true;
                        }
                    }

                    // Assigned mappings are always mappable. Empty ones are mappable only until
                    // the first empty slot has been placed. Example: assigned, empty, empty gives
                    // mappable true, true, false.
                    column.Mappings.Add(new ProcessDataObjectMappingViewModel(mapping, this) { IsOutOfMaxByteSize = skipMappings.Contains(mapping), IsMappable = mapping.ApplicationObjectDeviceParameter != null || isMappable });

                    lastMappingViewModel = column.Mappings.Last();

                    // Only the first out-of-range view model gets IsFirstOutOfMaxByteSize.
                    if (lastMappingViewModel.IsOutOfMaxByteSize)
                    {
                        lastMappingViewModel.IsFirstOutOfMaxByteSize = isFirstOutOfMaxByteSize;
                        isFirstOutOfMaxByteSize = false;
                    }

                    if (mapping.ApplicationObjectDeviceParameter == null)
                    {
                        isMappable = false;
                    }

                    columnCumulativeByteSize += mapping.ByteSize;

                    // After this step the tail total holds the bytes of the out-of-range mappings
                    // still to come.
                    if (skipMappings.Contains(mapping))
                    {
                        cumulativeByteSizeForNextColumnSplit -= mapping.ByteSize;
                    }

                    // A full column (32 bytes or more) with a mapping still to come splits, unless
                    // the next mapping is out of range and 16 or fewer out-of-range bytes remain;
                    // then the short tail stays in the current column. Example: with ten 4-byte
                    // mappings and MaxByteSize 32, the eighth fills the first column and only 8
                    // tail bytes remain, so the ninth and tenth stay in the first column.
                    if (columnCumulativeByteSize >= _columnByteSize &&
                            mappings.Count > 1)
                    {
                        if (!skipMappings.Contains(mappings[1]) || cumulativeByteSizeForNextColumnSplit > (_columnByteSize / 2))
                        {
                            columnCumulativeByteSize = 0;

                            column = new ProcessDataObjectMappingColumnViewModel(this);

                            columns.Add(column);
                        }
                    }

                    mappings.Remove(mapping);
                }

                columns.Last().IsLast = true;
                columns.Last().Mappings.Last().IsLast = true;

                // The final view model counts as last used when it is itself in use, because no
                // following empty slot marked it.
                if (lastMappingViewModel != null && lastMappingViewModel.IsInUse)
                {
                    lastMappingViewModel.IsLastUsed = true;
                }

                // Columns are added in one call, after the whole layout has been built.
                MappingColumns.AddRange(columns);
            }

            updateIsActiveFlags();
        }

        /// <summary>
        /// Marks the first N mapping view models as active, counting in column order. N is the
        /// device's count of mapped application objects, or 0 when that parameter is missing.
        /// Example: N = 3 over columns holding 2 and 4 mappings makes both mappings of the first
        /// column and the first mapping of the second active.
        /// </summary>
        private void updateIsActiveFlags()
        {
            int index = 1;
            int numberOfMappedApplicationObjects = ProcessDataObject.NumberOfMappedApplicationObjectsDeviceParameter != null ? (int)ProcessDataObject.NumberOfMappedApplicationObjectsDeviceParameter.Value : 0;

            foreach (var column in MappingColumns)
            {
                foreach (var mapping in column.Mappings)
                {
                    mapping.IsActive = index++ <= numberOfMappedApplicationObjects;
                }
            }
        }
        #endregion Methods
    }
}
