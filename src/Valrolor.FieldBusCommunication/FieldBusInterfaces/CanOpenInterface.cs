/*
 * Implements the CANopen side of a field bus interface: it keeps the bit rate in
 * ApplicationSettings, turns received CAN messages into transmissions, and feeds them to the
 * transmission queue. A received message is first offered to the pending transmissions under the
 * queue's lock, and the first one that accepts it consumes it. Otherwise CreateNewTransmission
 * classifies it against the COB-IDs in CobIdConfiguration. A new transmission is then processed at
 * once if complete, or queued so that later frames reach it. Changing the bit rate resets the
 * detection flags and removes all detected devices. When devices are already known, it also makes
 * Add ignore newly reported devices for about 500 ms.
 */
using Valrolor.Common;
using Valrolor.Common.Logging;
using Valrolor.FieldBusCommunication.CanOpen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Valrolor.FieldBusCommunication.FieldBusInterfaces
{
	/// <summary>
	/// Basic and abstract implementation of a CANopen field bus interface.
	/// </summary>
	public abstract class CanOpenInterface : FieldBusInterface
	{
		#region Members

		/// <summary>
		/// Backing field for BusLoad, set only through the protected setter.
		/// </summary>
		private int _busLoad;
		private bool _isStarted;

		/// <summary>
		/// Backing field for BitRateDetectionBitRate; it stays null until a derived class assigns a
		/// value.
		/// </summary>
		private CanOpenBitRate? _bitRateDetectionBitRate;

		/// <summary>
		/// Detection mechanism of CANopen devices in a system.
		/// </summary>
		private CanOpenDeviceDetector _deviceDetector;

		/// <summary>
		/// Created once in the constructor and never replaced here, so every COB-ID lookup in this
		/// class reads the same configuration object.
		/// </summary>
		private CobIdConfiguration _cobIdConfiguration;

		#endregion
		#region Properties

		/// <summary>
		/// The current bus load in percent.
		/// </summary>
		public int BusLoad
		{
			get
			{
				return this._busLoad;
			}
			protected set
			{
				// Notifies only on a real change, so repeated identical load readings raise no
				// PropertyChanged events.
				if (value != this._busLoad)
				{
					this._busLoad = value;
					OnPropertyChanged<CanOpenInterface>(x => x.BusLoad);
				}
			}
		}

		/// <summary>
		/// Whether the CAN line of the interface is started.
		/// </summary>
		public bool IsStarted
		{
			get
			{
				return this._isStarted;
			}
			protected set
			{
				// As with BusLoad, PropertyChanged fires only when the started state actually
				// flips.
				if (value != this._isStarted)
				{
					this._isStarted = value;
					OnPropertyChanged<CanOpenInterface>(x => x.IsStarted);
				}
			}
		}

		/// <summary>
		/// Current bit rate of the field bus.
		/// </summary>
		public virtual CanOpenBitRate BitRate
		{
			get
			{
				// The value comes from ApplicationSettings for this property and falls back to
				// AutoActive when nothing is stored.
				return ApplicationSettings.Get<CanOpenInterface, CanOpenBitRate>(this, x => x.BitRate, CanOpenBitRate.AutoActive);
			}
			set
			{
				// The previous rate is captured before storing the new one, so the log entry
				// written in the settings callback can show the transition.
				var oldBitRate = BitRate;
				if (value != oldBitRate)
				{
					// The pause is cleared first and set again only when devices are already
					// known. While it is set, Add drops every device; a background thread clears
					// it after about 500 ms.
					IsBitRateDetectionPaused = false;
					if (this.FieldBusDevices.Any())
					{
						IsBitRateDetectionPaused = true;
						new Thread(() =>
						{
							Thread.Sleep(500);
							IsBitRateDetectionPaused = false;
						}).Start();
					}
				}

				// Set is called even when the value is unchanged; when the callback runs is
				// decided by ApplicationSettings. The log line gets a stack trace appended only
				// when switching to Unknown.
				ApplicationSettings.Set<CanOpenInterface, CanOpenBitRate>(this, x => x.BitRate, value, () =>
				{
					Logger.Add(new LogEntry(this.GetType(),
						$"## switch bit rate from {oldBitRate} to {value}{(value == CanOpenBitRate.Unknown ? "\r\n" + Environment.StackTrace : "")}"));
					// Both auto-detection flags are reset, so detection with the new rate starts
					// from a clean state.
					BitRatePassiveDetected = false;
					BitRateActiveDetected = false;
					OnPropertyChanged<CanOpenInterface>(x => x.BitRate);
					// Devices detected at the previous rate are removed from the detector; with
					// the pause above, devices reported during the next 500 ms are also ignored.
					DeviceDetector.RemoveAllDevices();
				});
			}
		}

		public CanOpenBitRate? BitRateDetectionBitRate
		{
			get
			{
				return this._bitRateDetectionBitRate;
			}
			protected set
			{
				if (value != this._bitRateDetectionBitRate)
				{
					this._bitRateDetectionBitRate = value;
					OnPropertyChanged<CanOpenInterface>(x => x.BitRateDetectionBitRate);
				}
			}
		}

		/// <summary>
		/// Information about all available bit rates used on the field bus.
		/// </summary>
		public virtual IList<CanOpenBitRate> AvailableBitRates
		{
			get
			{
				// A new list is built on every read, so a caller that changes the returned list
				// does not affect later reads or other callers.
				return new List<CanOpenBitRate>()
				{
					// Unknown is not a correct bit rate, but it is the default whether no interface/adapter is available.
					CanOpenBitRate.Unknown,

					CanOpenBitRate.AutoPassive,
					CanOpenBitRate.AutoActive,
					CanOpenBitRate.BitRate10KBit,
					CanOpenBitRate.BitRate20KBit,
					CanOpenBitRate.BitRate50KBit,
					CanOpenBitRate.BitRate125KBit,
					CanOpenBitRate.BitRate250KBit,
					CanOpenBitRate.BitRate500KBit,
					CanOpenBitRate.BitRate800KBit,
					CanOpenBitRate.BitRate1000KBit
				};
			}
		}

		/// <summary>
		/// Information about all selectable bit rates (without auto-detection) used on the field bus.
		/// </summary>
		public virtual IList<CanOpenBitRate> AvailableSelectableBitRates
		{
			get
			{
				// Filters the base list down to fixed rates without 10 kbit/s. For the list above
				// this leaves seven entries: 20, 50, 125, 250, 500, 800 and 1000 kbit/s. A derived
				// class that overrides AvailableBitRates changes this result too.
				return this.AvailableBitRates.Where(x => x != CanOpenBitRate.AutoActive &&
					x != CanOpenBitRate.AutoPassive && x != CanOpenBitRate.Unknown && x != CanOpenBitRate.BitRate10KBit).ToList();
			}
		}

		/// <summary>
		/// Indicates if passively auto-detected bit rates are detected.
		/// </summary>
		protected bool BitRatePassiveDetected { get; set; }

		/// <summary>
		/// Indicates if actively auto-detected bit rates are detected.
		/// </summary>
		protected bool BitRateActiveDetected { get; set; }

		/// <summary>
		/// When true, Add ignores devices; only the BitRate setter and its delayed thread change it
		/// here.
		/// </summary>
		protected bool IsBitRateDetectionPaused { get; set; }

		/// <summary>
		/// Detection mechanism of CANopen devices in a system.
		/// </summary>
		public override FieldBusDeviceDetector DeviceDetector
		{
			get
			{
				// Returns the same instance as CanOpenDeviceDetector, typed as the base detector
				// for callers of FieldBusInterface.
				return _deviceDetector;
			}
		}

		public CobIdConfiguration CobIdConfiguration
		{
			get
			{
				return _cobIdConfiguration;
			}
		}

		/// <summary>
		/// Detection mechanism of CANopen devices in a system.
		/// </summary>
		protected CanOpenDeviceDetector CanOpenDeviceDetector
		{
			get
			{
				return _deviceDetector;
			}
		}

		#endregion
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="CanOpenInterface"/> class.
		/// </summary>
		protected CanOpenInterface()
		{
			// Both helpers receive this interface and are created before any message processing
			// can run, so DeviceDetector and CobIdConfiguration are never null after construction.
			this._deviceDetector = new CanOpenDeviceDetector(this);
			this._cobIdConfiguration = new CobIdConfiguration(this);
		}

		#endregion
		#region Methods

		/// <summary>
		/// Adds an already identified field bus device to the communication.
		/// </summary>
		/// <param name="fieldBusDevice"></param>
		protected internal override void Add(IFieldBusDevice fieldBusDevice)
		{
			// The device is dropped silently while the bit rate switch pause is active; nothing
			// re-adds it later.
			if (IsBitRateDetectionPaused) return;
			base.Add(fieldBusDevice);
		}

		/// <summary>
		/// Start and stop communication in a background thread manually, by one main background thread (management thread).
		/// </summary>
		/// <param name="exitAction">Is executed whether communication is exited.</param>
		protected override void StartCommunicationInBackground(Action exitAction = null)
		{
			// if no user changed the CANopen bit rate set it implicitly to auto active
			if (BitRate == CanOpenBitRate.Unknown)
				BitRate = CanOpenBitRate.AutoActive;

			// The Unknown check above runs first, so the base class starts communication with
			// AutoActive rather than Unknown.
			base.StartCommunicationInBackground(exitAction);
		}

		/// <summary>
		/// Routes one received CAN message: continuation of a pending transmission, ignored abort
		/// during a block transfer, new transmission, or nothing when CreateNewTransmission returns
		/// null.
		/// </summary>
		protected virtual void ProcessReceivedMessage(CanOpenMessage message)
		{
			// first check wether the message is a response to a pending request
			lock (((ICollection)TransmissionQueue.PendingTransmissions).SyncRoot)
			{
				foreach (var pendingTransmission in TransmissionQueue.PendingTransmissions.OfType<ICanOpenTransmission>())
				{
					// The first pending transmission that accepts the message consumes it. The
					// method returns whether or not the transmission is now complete, so the
					// message never starts a new transmission.
					if (pendingTransmission.ProcessMessage(message))
					{
						SetLastCommunicationTimeStamp(pendingTransmission);
						if (pendingTransmission.IsComplete)
						{
							// A completed transmission gets its end time and is removed from the
							// queue before ProcessCompleteTransmission runs.
							pendingTransmission.EndTimeStamp = DateTime.UtcNow;
							TransmissionQueue.RemovePendingTransmission(pendingTransmission);
							ProcessCompleteTransmission(pendingTransmission);
						}
						return;
					}
				}
			}

			// is it a new transmission
			ServiceDataObjectAbortTransmission abortTransmission = null;
			// An SDO abort is dropped when a block download or upload for the same node is among
			// the original transmissions. A transmission with a null node id compares as 0, while
			// an abort with a null node id compares as -1. So an abort without a node id never
			// matches, and goes on to CreateNewTransmission.
			if (ServiceDataObjectAbortTransmission.IsTransmissionStart(message, out abortTransmission, CobIdConfiguration.TransmitServiceDataCobId))
			{
				ICanOpenTransmission pendingTransmission = TransmissionQueue.GetOriginalTransmissions().OfType<ICanOpenTransmission>()
					.FirstOrDefault(x => x.InvolvedNodeId.GetValueOrDefault() == (abortTransmission.InvolvedNodeId ?? -1));
				if (pendingTransmission is ServiceDataObjectBlockDownloadTransmission ||
					pendingTransmission is ServiceDataObjectBlockUploadTransmission)
					return;
			}
			// Additional transmissions are allowed here, so an unmatched frame can still become an
			// AdditionalCanOpenDeviceTransmission.
			var newTransmission = CreateNewTransmission(message, true);

			if (newTransmission != null)
			{
				// Session and timestamp are assigned before subscribers are notified, and every
				// new transmission raises the receiving actions, including single-frame ones that
				// complete immediately.
				newTransmission.Session = Session;
				SetLastCommunicationTimeStamp(newTransmission);
				RaiseTransmissionReceivingActions(newTransmission);
				if (newTransmission.IsComplete)
				{
					ProcessCompleteTransmission(newTransmission);
				}
				else
				{
					// An incomplete transmission is queued, so the following frames of the same
					// exchange reach it through the pending loop above.
					TransmissionQueue.Add(newTransmission, true);
				}
			}
		}

		/// <summary>
		/// Tries each transmission type in a fixed order and returns the first whose
		/// IsTransmissionStart accepts the message. The order matters where COB-IDs are shared. For
		/// example, PDO write is tested before RTR on the same PDO COB-IDs, and several SDO types
		/// share the SDO COB-IDs. Returns null when nothing matches.
		/// </summary>
		protected internal virtual ICanOpenTransmission CreateNewTransmission(CanOpenMessage message, bool createAdditionalTransmission = true)
		{
			ProcessDataObjectWriteTransmission processDataObjectWriteTransmission;
			// A PDO write is recognised on any of the eight PDO COB-IDs, the four receive ones
			// first and then the four transmit ones.
			if (ProcessDataObjectWriteTransmission.IsTransmissionStart(message, out processDataObjectWriteTransmission, CobIdConfiguration.ReceiveProcessData1CobId) ||
				ProcessDataObjectWriteTransmission.IsTransmissionStart(message, out processDataObjectWriteTransmission, CobIdConfiguration.ReceiveProcessData2CobId) ||
				ProcessDataObjectWriteTransmission.IsTransmissionStart(message, out processDataObjectWriteTransmission, CobIdConfiguration.ReceiveProcessData3CobId) ||
				ProcessDataObjectWriteTransmission.IsTransmissionStart(message, out processDataObjectWriteTransmission, CobIdConfiguration.ReceiveProcessData4CobId) ||
				ProcessDataObjectWriteTransmission.IsTransmissionStart(message, out processDataObjectWriteTransmission, CobIdConfiguration.TransmitProcessData1CobId) ||
				ProcessDataObjectWriteTransmission.IsTransmissionStart(message, out processDataObjectWriteTransmission, CobIdConfiguration.TransmitProcessData2CobId) ||
				ProcessDataObjectWriteTransmission.IsTransmissionStart(message, out processDataObjectWriteTransmission, CobIdConfiguration.TransmitProcessData3CobId) ||
				ProcessDataObjectWriteTransmission.IsTransmissionStart(message, out processDataObjectWriteTransmission, CobIdConfiguration.TransmitProcessData4CobId))
				return processDataObjectWriteTransmission;

			ServiceDataObjectDownloadTransmission serviceDataObjectDownloadTransmission;
			// Download, upload and both block variants get both SDO COB-IDs; the abort check
			// further down gets only the transmit one.
			if (ServiceDataObjectDownloadTransmission.IsTransmissionStart(message, out serviceDataObjectDownloadTransmission, CobIdConfiguration.TransmitServiceDataCobId, CobIdConfiguration.ReceiveServiceDataCobId))
				return serviceDataObjectDownloadTransmission;

			ServiceDataObjectUploadTransmission serviceDataObjectUploadTransmission;
			if (ServiceDataObjectUploadTransmission.IsTransmissionStart(message, out serviceDataObjectUploadTransmission, CobIdConfiguration.TransmitServiceDataCobId, CobIdConfiguration.ReceiveServiceDataCobId))
				return serviceDataObjectUploadTransmission;

			ServiceDataObjectBlockDownloadTransmission serviceDataObjectBlockDownloadTransmission;
			if (ServiceDataObjectBlockDownloadTransmission.IsTransmissionStart(message, out serviceDataObjectBlockDownloadTransmission, CobIdConfiguration.TransmitServiceDataCobId, CobIdConfiguration.ReceiveServiceDataCobId))
				return serviceDataObjectBlockDownloadTransmission;

			ServiceDataObjectBlockUploadTransmission serviceDataObjectBlockUploadTransmission;
			if (ServiceDataObjectBlockUploadTransmission.IsTransmissionStart(message, out serviceDataObjectBlockUploadTransmission, CobIdConfiguration.TransmitServiceDataCobId, CobIdConfiguration.ReceiveServiceDataCobId))
				return serviceDataObjectBlockUploadTransmission;

			ServiceDataObjectAbortTransmission serviceDataObjectAbortTransmission;
			if (ServiceDataObjectAbortTransmission.IsTransmissionStart(message, out serviceDataObjectAbortTransmission, CobIdConfiguration.TransmitServiceDataCobId))
				return serviceDataObjectAbortTransmission;

			LayerSettingActivateBitTimingParametersTransmission layerSettingActivateBitTimingParametersTransmission;
			// Layer setting checks use the master COB-ID, the slave COB-ID or both, depending on
			// the type; the two identify-slave responses are matched on the slave COB-ID alone.
			if (LayerSettingActivateBitTimingParametersTransmission.IsTransmissionStart(message, out layerSettingActivateBitTimingParametersTransmission, CobIdConfiguration.LayerSettingMasterCobId))
				return layerSettingActivateBitTimingParametersTransmission;

			LayerSettingConfigureBitTimingParametersTransmission layerSettingConfigureBitTimingParametersTransmission;
			if (LayerSettingConfigureBitTimingParametersTransmission.IsTransmissionStart(message, out layerSettingConfigureBitTimingParametersTransmission, CobIdConfiguration.LayerSettingMasterCobId, CobIdConfiguration.LayerSettingSlaveCobId))
				return layerSettingConfigureBitTimingParametersTransmission;

			LayerSettingConfigureNodeIdTransmission layerSettingConfigureNodeIdTransmission;
			if (LayerSettingConfigureNodeIdTransmission.IsTransmissionStart(message, out layerSettingConfigureNodeIdTransmission, CobIdConfiguration.LayerSettingMasterCobId, CobIdConfiguration.LayerSettingSlaveCobId))
				return layerSettingConfigureNodeIdTransmission;

			LayerSettingFastscanTransmission layerSettingFastscanTransmission;
			if (LayerSettingFastscanTransmission.IsTransmissionStart(message, out layerSettingFastscanTransmission, CobIdConfiguration.LayerSettingMasterCobId))
				return layerSettingFastscanTransmission;

			LayerSettingIdentifyNonConfiguredRemoteSlaveTransmission layerSettingIdentifyNonConfiguredRemoteSlaveTransmission;
			if (LayerSettingIdentifyNonConfiguredRemoteSlaveTransmission.IsTransmissionStart(message, out layerSettingIdentifyNonConfiguredRemoteSlaveTransmission, CobIdConfiguration.LayerSettingMasterCobId))
				return layerSettingIdentifyNonConfiguredRemoteSlaveTransmission;

			LayerSettingIdentifyNonConfiguredSlaveTransmission layerSettingIdentifyNonConfiguredSlaveTransmission;
			if (LayerSettingIdentifyNonConfiguredSlaveTransmission.IsTransmissionStart(message, out layerSettingIdentifyNonConfiguredSlaveTransmission, CobIdConfiguration.LayerSettingSlaveCobId))
				return layerSettingIdentifyNonConfiguredSlaveTransmission;

			LayerSettingIdentifyRemoteSlaveTransmission layerSettingIdentifyRemoteSlaveTransmission;
			if (LayerSettingIdentifyRemoteSlaveTransmission.IsTransmissionStart(message, out layerSettingIdentifyRemoteSlaveTransmission, CobIdConfiguration.LayerSettingMasterCobId))
				return layerSettingIdentifyRemoteSlaveTransmission;

			LayerSettingIdentifySlaveTransmission layerSettingIdentifySlaveTransmission;
			if (LayerSettingIdentifySlaveTransmission.IsTransmissionStart(message, out layerSettingIdentifySlaveTransmission, CobIdConfiguration.LayerSettingSlaveCobId))
				return layerSettingIdentifySlaveTransmission;

			LayerSettingInquireIdentityNodeIdTransmission layerSettingInquireIdentityNodeIdTransmission;
			if (LayerSettingInquireIdentityNodeIdTransmission.IsTransmissionStart(message, out layerSettingInquireIdentityNodeIdTransmission, CobIdConfiguration.LayerSettingMasterCobId, CobIdConfiguration.LayerSettingSlaveCobId))
				return layerSettingInquireIdentityNodeIdTransmission;

			LayerSettingInquireIdentityProductCodeTransmission layerSettingInquireIdentityProductCodeTransmission;
			if (LayerSettingInquireIdentityProductCodeTransmission.IsTransmissionStart(message, out layerSettingInquireIdentityProductCodeTransmission, CobIdConfiguration.LayerSettingMasterCobId, CobIdConfiguration.LayerSettingSlaveCobId))
				return layerSettingInquireIdentityProductCodeTransmission;

			LayerSettingInquireIdentityRevisionNumberTransmission layerSettingInquireIdentityRevisionNumberTransmission;
			if (LayerSettingInquireIdentityRevisionNumberTransmission.IsTransmissionStart(message, out layerSettingInquireIdentityRevisionNumberTransmission, CobIdConfiguration.LayerSettingMasterCobId, CobIdConfiguration.LayerSettingSlaveCobId))
				return layerSettingInquireIdentityRevisionNumberTransmission;

			LayerSettingInquireIdentitySerialNumberTransmission layerSettingInquireIdentitySerialNumberTransmission;
			if (LayerSettingInquireIdentitySerialNumberTransmission.IsTransmissionStart(message, out layerSettingInquireIdentitySerialNumberTransmission, CobIdConfiguration.LayerSettingMasterCobId, CobIdConfiguration.LayerSettingSlaveCobId))
				return layerSettingInquireIdentitySerialNumberTransmission;

			LayerSettingInquireIdentityVendorIdTransmission layerSettingInquireIdentityVendorIdTransmission;
			if (LayerSettingInquireIdentityVendorIdTransmission.IsTransmissionStart(message, out layerSettingInquireIdentityVendorIdTransmission, CobIdConfiguration.LayerSettingMasterCobId, CobIdConfiguration.LayerSettingSlaveCobId))
				return layerSettingInquireIdentityVendorIdTransmission;

			LayerSettingStoreConfigurationTransmission layerSettingStoreConfigurationTransmission;
			if (LayerSettingStoreConfigurationTransmission.IsTransmissionStart(message, out layerSettingStoreConfigurationTransmission, CobIdConfiguration.LayerSettingMasterCobId, CobIdConfiguration.LayerSettingSlaveCobId))
				return layerSettingStoreConfigurationTransmission;

			LayerSettingSwitchStateGlobalTransmission layerSettingSwitchStateGlobalTransmission;
			if (LayerSettingSwitchStateGlobalTransmission.IsTransmissionStart(message, out layerSettingSwitchStateGlobalTransmission, CobIdConfiguration.LayerSettingMasterCobId))
				return layerSettingSwitchStateGlobalTransmission;

			LayerSettingSwitchStateSelectiveTransmission layerSettingSwitchStateSelectiveTransmission;
			if (LayerSettingSwitchStateSelectiveTransmission.IsTransmissionStart(message, out layerSettingSwitchStateSelectiveTransmission, CobIdConfiguration.LayerSettingMasterCobId, CobIdConfiguration.LayerSettingSlaveCobId))
				return layerSettingSwitchStateSelectiveTransmission;

			NetworkManagementBootUpTransmission networkManagementBootUpTransmission;
			// Boot-up, heartbeat and node guarding all use NetworkManagementCobId and are tried in
			// that order, so a frame accepted as boot-up is never seen by the other two.
			if (NetworkManagementBootUpTransmission.IsTransmissionStart(message, out networkManagementBootUpTransmission, CobIdConfiguration.NetworkManagementCobId))
				return networkManagementBootUpTransmission;

			NetworkManagementHeartbeatTransmission networkManagementHeartbeatTransmission;
			if (NetworkManagementHeartbeatTransmission.IsTransmissionStart(message, out networkManagementHeartbeatTransmission, CobIdConfiguration.NetworkManagementCobId))
				return networkManagementHeartbeatTransmission;

			NetworkManagementNodeControlTransmission networkManagementNodeControlTransmission;
			// Node control is matched on the broadcast NMT COB-ID rather than on the per-node one
			// used just above.
			if (NetworkManagementNodeControlTransmission.IsTransmissionStart(message, out networkManagementNodeControlTransmission, CobIdConfiguration.NetworkManagementBroadcastCobId))
				return networkManagementNodeControlTransmission;

			NetworkManagementNodeGuardingTransmission networkManagementNodeGuardingTransmission;
			if (NetworkManagementNodeGuardingTransmission.IsTransmissionStart(message, out networkManagementNodeGuardingTransmission, CobIdConfiguration.NetworkManagementCobId))
				return networkManagementNodeGuardingTransmission;

			SynchronizationObjectWriteTransmission synchronizationObjectWriteTransmission;
			if (SynchronizationObjectWriteTransmission.IsTransmissionStart(message, out synchronizationObjectWriteTransmission, CobIdConfiguration.SynchronizationBroadcastCobId))
				return synchronizationObjectWriteTransmission;

			TimeStampObjectWriteTransmission timeStampObjectWriteTransmission;
			if (TimeStampObjectWriteTransmission.IsTransmissionStart(message, out timeStampObjectWriteTransmission, CobIdConfiguration.TimeStampBroadcastCobId))
				return timeStampObjectWriteTransmission;

			EmergencyObjectWriteTransmission emergencyObjectWriteTransmission;
			if (EmergencyObjectWriteTransmission.IsTransmissionStart(message, out emergencyObjectWriteTransmission, CobIdConfiguration.EmergencyCobId))
				return emergencyObjectWriteTransmission;

			MultiplexProcessDataObjectWriteTransmission multiplexProcessDataObjectWriteTransmission;
			if (MultiplexProcessDataObjectWriteTransmission.IsTransmissionStart(message, out multiplexProcessDataObjectWriteTransmission, CobIdConfiguration.MultiplexProcessDataCobId))
				return multiplexProcessDataObjectWriteTransmission;

			RemoteTransmissionRequestTransmission remoteTransmissionRequestTransmission;
			// RTR is checked only after every data-carrying type has refused the frame. It covers
			// all eight PDO COB-IDs and the NMT COB-ID.
			if (RemoteTransmissionRequestTransmission.IsTransmissionStart(message, out remoteTransmissionRequestTransmission, CobIdConfiguration.TransmitProcessData1CobId) ||
				RemoteTransmissionRequestTransmission.IsTransmissionStart(message, out remoteTransmissionRequestTransmission, CobIdConfiguration.TransmitProcessData2CobId) ||
				RemoteTransmissionRequestTransmission.IsTransmissionStart(message, out remoteTransmissionRequestTransmission, CobIdConfiguration.TransmitProcessData3CobId) ||
				RemoteTransmissionRequestTransmission.IsTransmissionStart(message, out remoteTransmissionRequestTransmission, CobIdConfiguration.TransmitProcessData4CobId) ||
				RemoteTransmissionRequestTransmission.IsTransmissionStart(message, out remoteTransmissionRequestTransmission, CobIdConfiguration.ReceiveProcessData1CobId) ||
				RemoteTransmissionRequestTransmission.IsTransmissionStart(message, out remoteTransmissionRequestTransmission, CobIdConfiguration.ReceiveProcessData2CobId) ||
				RemoteTransmissionRequestTransmission.IsTransmissionStart(message, out remoteTransmissionRequestTransmission, CobIdConfiguration.ReceiveProcessData3CobId) ||
				RemoteTransmissionRequestTransmission.IsTransmissionStart(message, out remoteTransmissionRequestTransmission, CobIdConfiguration.ReceiveProcessData4CobId) ||
				RemoteTransmissionRequestTransmission.IsTransmissionStart(message, out remoteTransmissionRequestTransmission, CobIdConfiguration.NetworkManagementCobId))
				return remoteTransmissionRequestTransmission;

			AdditionalCanOpenDeviceTransmission additionalCanOpenDeviceTransmission;
			// Only when the caller allows it is the message compared against a list snapshot of
			// the original transmissions to build a device-specific additional transmission.
			if (createAdditionalTransmission)
			{
				if (AdditionalCanOpenDeviceTransmission.IsAdditionalTransmission(
					out additionalCanOpenDeviceTransmission, TransmissionQueue.GetOriginalTransmissions().OfType<ICanOpenTransmission>().ToList(),
					this, message))
				{
					Logger.AddDetail(new LogEntry(this.GetType(), $"Create additional transmission {additionalCanOpenDeviceTransmission.GetType().Name} for {additionalCanOpenDeviceTransmission.InvolvedNodeId.GetValueOrDefault()}"));
					return additionalCanOpenDeviceTransmission;
				}
			}

			// Null tells ProcessReceivedMessage to drop the message without any further action.
			return null;
		}

		#endregion
	}
}
