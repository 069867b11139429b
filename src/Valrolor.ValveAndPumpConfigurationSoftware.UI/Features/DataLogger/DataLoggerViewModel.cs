using Microsoft.Win32;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DataLogger;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ParameterList;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Services;
using Valrolor.Windows;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.DataLogger {
	using DataLogger = Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DataLogger.DataLogger;

	/// <summary>
	/// Data logger view model.
	/// </summary>
	public class DataLoggerViewModel : ViewModelBase {
		/// <summary>
		/// Indicates whether the configuration set name popup is opened.
		/// </summary>
		private bool _isConfigurationSetNamePopupOpened;

		/// <summary>
		/// The name of a configuration set to manipulate.
		/// </summary>
		private string _configurationSetName;

		/// <summary>
		/// Measurement counter.
		/// </summary>
		private int _measurementCounter = 1;

		/// <summary>
		/// The currently selected item of the configuration set items control.
		/// </summary>
		private ConfigurationSet _selectedConfigurationSet;

		/// <summary>
		/// Static constructor.
		/// </summary>
		static DataLoggerViewModel() {
			// Initialize create record command.
			DataLoggerViewModel.CreateDataLoggerRecordCommand = new DelegateCommand<DataLogger>(
					x => x != null && !x.IsStarted,
					x => {
						// Records can only be created while the logger is stopped. Browsing to the
						// previous or next record has the same condition.
						x.CreateDataLoggerRecord(false);
					}
				);

			// Initialize show previous data logger record command.
			DataLoggerViewModel.ShowPreviousDataLoggerRecordCommand = new DelegateCommand<DataLogger>(
					x => x != null && !x.IsStarted && x.CurrentRecord != null && x.CurrentRecord != x.RecordHistory.FirstOrDefault(),
					x => {
						// The guard rules out the first record, so when CurrentRecord is in
						// RecordHistory, its index minus one is at least zero.
						x.SelectDataLoggerRecord(x.RecordHistory[x.RecordHistory.IndexOf(x.CurrentRecord) - 1]);
					}
				);

			// Initialize show next data logger record command.
			DataLoggerViewModel.ShowNextDataLoggerRecordCommand = new DelegateCommand<DataLogger>(
					x => x != null && !x.IsStarted && x.CurrentRecord != null && x.CurrentRecord != x.RecordHistory.LastOrDefault(),
					x => {
						// The guard rules out the last record, so when CurrentRecord is in
						// RecordHistory, its index plus one stays within the list.
						x.SelectDataLoggerRecord(x.RecordHistory[x.RecordHistory.IndexOf(x.CurrentRecord) + 1]);
					}
				);

			// Initialize clear screen command.
			DataLoggerViewModel.ClearScreenCommand = new DelegateCommand<DataLogger>(
					x => x != null,
					x => x.ClearScreen()
				);

			// Initialize switch data logger state command.
			DataLoggerViewModel.SwitchDataLoggerStateCommand = new DelegateCommand<DataLogger>(
					x => x != null && x.DeviceModel.DeviceShell.DeviceConnectionType == DeviceConnectionType.Online,
					x => {
						// This is enabled only while the device connection is physical. Otherwise
						// it flips between started and stopped.
						x.IsStarted = !x.IsStarted;
					}
				);

			// Initialize set as data logger trigger parameter command.
			DataLoggerViewModel.SetAsDataLoggerTriggerParameterCommand = new DelegateCommand<DragDropServiceDropEventArgs>(
					x => (x.DragItem is IntegerDeviceParameter || x.DragItem is DoubleDeviceParameter) && (x.DragItem as DeviceParameter).CanOpenAddress != null && x.DropItem is DataLoggerTriggerConfiguration,
					x => {
						// Execute checks the drag and drop types again, as CanExecute (checked first)
						// does. A parameter whose CanOpenAddress is null is
						// never assigned.
						if (x.DragItem is DeviceParameter && (x.DragItem as DeviceParameter).CanOpenAddress != null && x.DropItem is DataLoggerTriggerConfiguration) {
							(x.DropItem as DataLoggerTriggerConfiguration).ChangeTriggerDeviceParameter(x.DragItem as DeviceParameter);
						}
					}
				);

			// Initialize set as data logger channel parameter command.
			DataLoggerViewModel.SetAsDataLoggerChannelParameterCommand = new DelegateCommand<DragDropServiceDropEventArgs>(
					x => (x.DragItem is IntegerDeviceParameter || x.DragItem is DoubleDeviceParameter) && (x.DragItem as DeviceParameter).CanOpenAddress != null && x.DropItem is DataLoggerChannel,
					x => {
						// The same recheck as for the trigger applies here. Only a
						// DataLoggerChannel drop target receives the parameter.
						if (x.DragItem is DeviceParameter && (x.DragItem as DeviceParameter).CanOpenAddress != null && x.DropItem is DataLoggerChannel) {
							(x.DropItem as DataLoggerChannel).ChangeChannelDeviceParameter(x.DragItem as DeviceParameter);
						}
					}
				);

			// Initialize load configuration set command.
			DataLoggerViewModel.LoadConfigurationSetCommand = new DelegateCommand<DataLoggerViewModel>(
					x => x != null && x.SelectedConfigurationSet != null,
					x => ConfigurationSetsHandler.ImportFromDataStorageConfiguration(x.DeviceModel, x.SelectedConfigurationSet)
				);

			// Initialize update configuration set command.
			DataLoggerViewModel.UpdateConfigurationSetCommand = new DelegateCommand<DataLoggerViewModel>(
					x => x != null && x.SelectedConfigurationSet != null,
					x => ConfigurationSetsHandler.Current.UpdateConfigurationSet(x.SelectedConfigurationSet, x.DeviceModel)
				);

			// Initialize delete configuration set command.
			DataLoggerViewModel.DeleteConfigurationSetCommand = new DelegateCommand<DataLoggerViewModel>(
					x => x != null && x.SelectedConfigurationSet != null,
					x => ConfigurationSetsHandler.Current.DeleteConfigurationSet(x.SelectedConfigurationSet)
				);

			// Initialize reset config command.
			DataLoggerViewModel.ResetConfigCommand = new DelegateCommand<DataLoggerViewModel>(
					x => x != null,
					x => {
						// Each setting is removed and its change raised straight away, so bindings
						// read the property again and get the getter's default. The defaults are
						// false for the background, the channel colours given in their getters,
						// 1.8 for LineWidth and 4.2 for LineWidthMouseOver.
						ApplicationSettings.Remove<DataLoggerViewModel>(nameof(ShowWhiteBackground));
						x.OnPropertyChanged<DataLoggerViewModel>(y => y.ShowWhiteBackground);
						ApplicationSettings.Remove<DataLoggerViewModel>(nameof(ColorChannel1));
						x.OnPropertyChanged<DataLoggerViewModel>(y => y.ColorChannel1);
						ApplicationSettings.Remove<DataLoggerViewModel>(nameof(ColorChannel2));
						x.OnPropertyChanged<DataLoggerViewModel>(y => y.ColorChannel2);
						ApplicationSettings.Remove<DataLoggerViewModel>(nameof(ColorChannel3));
						x.OnPropertyChanged<DataLoggerViewModel>(y => y.ColorChannel3);
						ApplicationSettings.Remove<DataLoggerViewModel>(nameof(ColorChannel4));
						x.OnPropertyChanged<DataLoggerViewModel>(y => y.ColorChannel4);
						ApplicationSettings.Remove<DataLoggerViewModel>(nameof(LineWidth));
						x.OnPropertyChanged<DataLoggerViewModel>(y => y.LineWidth);
						ApplicationSettings.Remove<DataLoggerViewModel>(nameof(LineWidthMouseOver));
						x.OnPropertyChanged<DataLoggerViewModel>(y => y.LineWidthMouseOver);
					}
				);

			// Initialize search trigger command.
			DataLoggerViewModel.SearchTriggerCommand = new DelegateCommand<MainViewModel>(
					x => x != null,
					x => {
						// Show accessible data parameters.
						x.ParameterListContext = ParameterListContext.DataLoggerTrigger;
						// ParameterListContext is set before the list window is shown, so the
						// window opens for the trigger. Each channel command does the same with
						// its own context.
						ParameterListViewModel.ShowParameterListWindowCommand.Execute(x);
					}
				);

			// Initialize search channel 1 command.
			DataLoggerViewModel.SearchChannel1Command = new DelegateCommand<MainViewModel>(
					x => x != null,
					x => {
						// Show accessible data parameters.
						x.ParameterListContext = ParameterListContext.DataLoggerChannel1;
						ParameterListViewModel.ShowParameterListWindowCommand.Execute(x);
					}
				);

			// Initialize search channel 2 command.
			DataLoggerViewModel.SearchChannel2Command = new DelegateCommand<MainViewModel>(
					x => x != null,
					x => {
						// Show accessible data parameters.
						x.ParameterListContext = ParameterListContext.DataLoggerChannel2;
						ParameterListViewModel.ShowParameterListWindowCommand.Execute(x);
					}
				);

			// Initialize search channel 3 command.
			DataLoggerViewModel.SearchChannel3Command = new DelegateCommand<MainViewModel>(
					x => x != null,
					x => {
						// Show accessible data parameters.
						x.ParameterListContext = ParameterListContext.DataLoggerChannel3;
						ParameterListViewModel.ShowParameterListWindowCommand.Execute(x);
					}
				);

			// Initialize search channel 4 command.
			DataLoggerViewModel.SearchChannel4Command = new DelegateCommand<MainViewModel>(
					x => x != null,
					x => {
						// Show accessible data parameters.
						x.ParameterListContext = ParameterListContext.DataLoggerChannel4;
						ParameterListViewModel.ShowParameterListWindowCommand.Execute(x);
					}
				);
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="deviceModel">The device model.</param>
		public DataLoggerViewModel(IHydraulicDeviceModel deviceModel) {
			// Initialize members.
			this.DeviceModel = deviceModel;
			// DeviceModel is assigned before this instance is passed on, so it is already set at
			// that point.
			this.DataLoggerExportViewModel = new DataLoggerExportViewModel(this);

			// Initialize add configuration set command.
			this.AddConfigurationSetCommand = new DelegateCommand<string>(
					x => {
						// Null or empty names disable the command. A name made only of whitespace
						// still passes.
						return !string.IsNullOrEmpty(x);
					},
					x => {
						// The popup is closed first, which resets ConfigurationSetName to null
						// through its setter; the add still gets the name because x was passed in
						// before the reset.
						this.IsConfigurationSetNamePopupOpened = false;
						ConfigurationSetsHandler.Current.AddConfigurationSet(x, this.DeviceModel);
					}
				);

			// Handle events of device model.
			(this.DeviceModel.DeviceShell as System.ComponentModel.INotifyPropertyChanged).PropertyChanged += (s, a) => {

				// Process DeviceConnectionType property changed event.
				if (a.PropertyName == "DeviceConnectionType" && ApplicationContext.SynchronizationContext != null) {
					// PropertyChanged may be raised off the UI thread, so Send runs the requery on
					// the UI thread and blocks the caller until it is done. The requery makes WPF
					// re-evaluate every CanExecute, which lets the switch state command follow
					// changes of DeviceConnectionType. Without a synchronization context no
					// requery happens here.
					ApplicationContext.SynchronizationContext.Send(x => {
						CommandManager.InvalidateRequerySuggested();
					}, null);
				}
			};

			// Initialize export data logger records command.
			this.ExportDataLoggerRecordsCommand = new DelegateCommand<Button>(
					x => x != null && this.DeviceModel.DataLogger.RecordHistory.Any(),
					x => {
						// The dialog is owned by the ValrolorWindow that holds the button. If
						// there is none, the main window owns it.
						ValrolorWindow ca = ViewModelBase.FindParent<ValrolorWindow>(x);
						SaveFileDialog dialog = new SaveFileDialog();

						// Configure file dialog.
						dialog.DefaultExt = "xdat";
						// DefaultExt is added when the user types a file name without an
						// extension. The filter shows only .xdat files.
						dialog.Filter = "(*.xdat)|*.xdat";

						// Execute file dialog.
						if (dialog.ShowDialog(ca ?? App.CurrentApp.MainWindow) == true) {
							// ShowDialog returns a nullable bool, so comparing with true treats
							// cancel and no result alike. In both cases nothing is exported.
							this.DeviceModel.DataLogger.ExportDataLoggerRecords(dialog.FileName);
						}
					}
				);

			// Initialize import data logger records command.
			this.ImportDataLoggerRecordsCommand = new DelegateCommand<Button>(
					x => x != null,
					x => {
						// Import is enabled whenever a button is given. Export also needs at least
						// one record in RecordHistory.
						ValrolorWindow ca = ViewModelBase.FindParent<ValrolorWindow>(x);
						OpenFileDialog dialog = new OpenFileDialog();

						// Configure file dialog.
						dialog.DefaultExt = "xdat";
						dialog.Filter = "(*.xdat)|*.xdat";

						// Execute file dialog.
						if (dialog.ShowDialog(ca ?? App.CurrentApp.MainWindow) == true) {
							this.DeviceModel.DataLogger.ImportDataLoggerRecords(dialog.FileName);
						}
					}
				);

			// Initialize show data logger export window command.
			this.ShowDataLoggerExportWindowCommand = new DelegateCommand<Button>(
					x => this.DeviceModel?.DataLogger?.CurrentRecord != null,
					x => {
						// The export window needs a CurrentRecord, which the CanExecute check
						// above requires. It opens modally and blocks until it is closed.
						Window ca = FindParent<ValrolorWindow>(x);
						Window win = new DataLoggerExportWindow(this) {
							Owner = ca ?? App.CurrentApp.MainWindow
						};

						// Execute window.
						win.ShowDialog();
					}
				);

			// Initialize show config window command.
			this.ShowConfigWindowCommand = new DelegateCommand<Button>(
					x => {
						// Only an execute action is given here, so this window opens from the
						// button without a precondition.
						Window ca = FindParent<ValrolorWindow>(x);
						Window win = new DataLoggerConfigWindow(this) {
							Owner = ca ?? App.CurrentApp.MainWindow
						};

						// Execute window.
						win.ShowDialog();
					}
				);
		}

		/// <summary>
		/// Creates a data log record.
		/// </summary>
		public static DelegateCommand<DataLogger> CreateDataLoggerRecordCommand { get; private set; }

		/// <summary>
		/// Shows previous data log record.
		/// </summary>
		public static DelegateCommand<DataLogger> ShowPreviousDataLoggerRecordCommand { get; private set; }

		/// <summary>
		/// Shows next data log record.
		/// </summary>
		public static DelegateCommand<DataLogger> ShowNextDataLoggerRecordCommand { get; private set; }

		/// <summary>
		/// Switches state of data logger.
		/// </summary>
		public static DelegateCommand<DataLogger> SwitchDataLoggerStateCommand { get; private set; }

		/// <summary>
		/// Exports data logger record(s).
		/// </summary>
		public DelegateCommand<Button> ExportDataLoggerRecordsCommand { get; private set; }

		/// <summary>
		/// Imports data logger record(s).
		/// </summary>
		public DelegateCommand<Button> ImportDataLoggerRecordsCommand { get; private set; }

		/// <summary>
		/// Clears the data logger screen.
		/// </summary>
		public static DelegateCommand<DataLogger> ClearScreenCommand { get; private set; }

		/// <summary>
		/// Shows the data logger export window.
		/// </summary>
		public DelegateCommand<Button> ShowDataLoggerExportWindowCommand { get; private set; }

		/// <summary>
		/// Shows the config window.
		/// </summary>
		public DelegateCommand<Button> ShowConfigWindowCommand { get; private set; }

		/// <summary>
		/// Sets the specific drop item as data logger trigger parameter.
		/// </summary>
		public static DelegateCommand<DragDropServiceDropEventArgs> SetAsDataLoggerTriggerParameterCommand { get; private set; }

		/// <summary>
		/// Sets the specific drop item as data logger channel parameter.
		/// </summary>
		public static DelegateCommand<DragDropServiceDropEventArgs> SetAsDataLoggerChannelParameterCommand { get; private set; }

		/// <summary>
		/// Loads a configuration set.
		/// </summary>
		public static DelegateCommand<DataLoggerViewModel> LoadConfigurationSetCommand { get; private set; }

		/// <summary>
		/// Updates a configuration set.
		/// </summary>
		public static DelegateCommand<DataLoggerViewModel> UpdateConfigurationSetCommand { get; private set; }

		/// <summary>
		/// Deletes a configuration set.
		/// </summary>
		public static DelegateCommand<DataLoggerViewModel> DeleteConfigurationSetCommand { get; private set; }

		/// <summary>
		/// Reset config.
		/// </summary>
		public static DelegateCommand<DataLoggerViewModel> ResetConfigCommand { get; private set; }

		/// <summary>
		/// Searches for data parameter which is the trigger of data logger.
		/// </summary>
		public static DelegateCommand<MainViewModel> SearchTriggerCommand { get; private set; }

		/// <summary>
		/// Searches for data parameter which is channel 1 of data logger.
		/// </summary>
		public static DelegateCommand<MainViewModel> SearchChannel1Command { get; private set; }

		/// <summary>
		/// Searches for data parameter which is channel 2 of data logger.
		/// </summary>
		public static DelegateCommand<MainViewModel> SearchChannel2Command { get; private set; }

		/// <summary>
		/// Searches for data parameter which is channel 3 of data logger.
		/// </summary>
		public static DelegateCommand<MainViewModel> SearchChannel3Command { get; private set; }

		/// <summary>
		/// Searches for data parameter which is channel 4 of data logger.
		/// </summary>
		public static DelegateCommand<MainViewModel> SearchChannel4Command { get; private set; }

		/// <summary>
		/// Adds a configuration set.
		/// </summary>
		public DelegateCommand<string> AddConfigurationSetCommand { get; private set; }

		/// <summary>
		/// The associated device model.
		/// </summary>
		public IHydraulicDeviceModel DeviceModel { get; private set; }

		/// <summary>
		/// Specifies the MainViewModel instance.
		/// </summary>
		public MainViewModel MainViewModel => App.CurrentApp?.MainWindow?.DataContext as MainViewModel;

		/// <summary>
		/// Specifies the measurement counter.
		/// </summary>
		public int MeasurementCounter {
			get {
				return _measurementCounter;
			}
			set {
				// The notification is raised only on a real change, so setting the same count
				// again does not refresh bindings.
				if (value != _measurementCounter) {
					_measurementCounter = value;
					this.OnPropertyChanged<DataLoggerViewModel>(x => x.MeasurementCounter);
				}
			}
		}

		/// <summary>
		/// Indicates whether the chart view background is white.
		/// </summary>
		public bool ShowWhiteBackground {
			get {
				// When the setting has never been stored, or after a reset, the background is not
				// white.
				return ApplicationSettings.Get<DataLoggerViewModel, bool>(false, nameof(ShowWhiteBackground));
			}
			set {
				ApplicationSettings.Set<DataLoggerViewModel, bool>(value, () => this.OnPropertyChanged<DataLoggerViewModel>(x => x.ShowWhiteBackground), nameof(ShowWhiteBackground));
			}
		}

		/// <summary>
		/// Indicates channel 1 line color.
		/// </summary>
		public Color ColorChannel1 {
			get {
				// Colours are stored as text from Color.ToString and parsed back here. The literal
				// is used only when nothing is stored. Text that is not a colour makes
				// ConvertFromString throw.
				return (Color)ColorConverter.ConvertFromString(ApplicationSettings.Get<DataLoggerViewModel, string>("#FFE41C1A", nameof(ColorChannel1)));
			}
			set {
				// Color.ToString gives the hex form that ColorConverter parses in the getter, so a
				// stored value reads back as the same colour.
				ApplicationSettings.Set<DataLoggerViewModel, string>(value.ToString(), () => this.OnPropertyChanged<DataLoggerViewModel>(x => x.ColorChannel1), nameof(ColorChannel1));
			}
		}

		/// <summary>
		/// Indicates channel 2 line color.
		/// </summary>
		public Color ColorChannel2 {
			get {
				return (Color)ColorConverter.ConvertFromString(ApplicationSettings.Get<DataLoggerViewModel, string>("#FF4DAF4A", nameof(ColorChannel2)));
			}
			set {
				ApplicationSettings.Set<DataLoggerViewModel, string>(value.ToString(), () => this.OnPropertyChanged<DataLoggerViewModel>(x => x.ColorChannel2), nameof(ColorChannel2));
			}
		}

		/// <summary>
		/// Indicates channel 3 line color.
		/// </summary>
		public Color ColorChannel3 {
			get {
				return (Color)ColorConverter.ConvertFromString(ApplicationSettings.Get<DataLoggerViewModel, string>("#FFFFA500", nameof(ColorChannel3)));
			}
			set {
				ApplicationSettings.Set<DataLoggerViewModel, string>(value.ToString(), () => this.OnPropertyChanged<DataLoggerViewModel>(x => x.ColorChannel3), nameof(ColorChannel3));
			}
		}

		/// <summary>
		/// Indicates channel 4 line color.
		/// </summary>
		public Color ColorChannel4 {
			get {
				return (Color)ColorConverter.ConvertFromString(ApplicationSettings.Get<DataLoggerViewModel, string>("#FF3778EB", nameof(ColorChannel4)));
			}
			set {
				ApplicationSettings.Set<DataLoggerViewModel, string>(value.ToString(), () => this.OnPropertyChanged<DataLoggerViewModel>(x => x.ColorChannel4), nameof(ColorChannel4));
			}
		}

		/// <summary>
		/// The width of lines of the displayed channel plots.
		/// </summary>
		public double LineWidth {
			get {
				return ApplicationSettings.Get<DataLoggerViewModel, double>(1.8, nameof(LineWidth));
			}
			set {
				// Widths are capped at 20 before they are stored, so a value of 25 is stored as
				// 20. There is no lower bound, so zero or negative values are kept.
				ApplicationSettings.Set<DataLoggerViewModel, double>(Math.Min(value, 20), () => this.OnPropertyChanged<DataLoggerViewModel>(x => x.LineWidth), nameof(LineWidth));
			}
		}

		/// <summary>
		/// The width of lines of the displayed mouse over cursor.
		/// </summary>
		public double LineWidthMouseOver {
			get {
				return ApplicationSettings.Get<DataLoggerViewModel, double>(4.2, nameof(LineWidthMouseOver));
			}
			set {
				// The same cap of 20 applies as for LineWidth. A value of 30 is stored as 20.
				ApplicationSettings.Set<DataLoggerViewModel, double>(Math.Min(value, 20), () => this.OnPropertyChanged<DataLoggerViewModel>(x => x.LineWidthMouseOver), nameof(LineWidthMouseOver));
			}
		}

		/// <summary>
		/// Indicates whether the configuration set name popup is opened.
		/// </summary>
		public bool IsConfigurationSetNamePopupOpened {
			get {
				return _isConfigurationSetNamePopupOpened;
			}
			set {
				if (value != _isConfigurationSetNamePopupOpened) {
					_isConfigurationSetNamePopupOpened = value;
					this.OnPropertyChanged<DataLoggerViewModel>(x => x.IsConfigurationSetNamePopupOpened);

					// Decide whether to reset the name.
					if (this.IsConfigurationSetNamePopupOpened == false) {
						// Closing the popup discards the typed name, so the next opening starts
						// with no name.
						this.ConfigurationSetName = null;
					}
				}
			}
		}

		/// <summary>
		/// The name of a configuration set to manipulate.
		/// </summary>
		public string ConfigurationSetName {
			get {
				return _configurationSetName;
			}
			set {
				if (value != _configurationSetName) {
					_configurationSetName = value;
					this.OnPropertyChanged<DataLoggerViewModel>(x => x.ConfigurationSetName);
				}
			}
		}

		/// <summary>
		/// The currently selected item of the configuration set items control.
		/// </summary>
		public ConfigurationSet SelectedConfigurationSet {
			get {
				return _selectedConfigurationSet;
			}
			set {
				if (value != _selectedConfigurationSet) {
					_selectedConfigurationSet = value;
					this.OnPropertyChanged<DataLoggerViewModel>(x => x.SelectedConfigurationSet);
				}
			}
		}

		/// <summary>
		/// The data logger export view model.
		/// </summary>
		public DataLoggerExportViewModel DataLoggerExportViewModel { get; }
	}
}
