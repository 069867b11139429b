using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView;

/// <summary>
/// ViewModel for Profibus Network Management
/// </summary>
/// <seealso cref="Valrolor.Common.NotifyPropertyChangedItem" />
public class CommunicationProfibusNetworkManagementViewModel : NotifyPropertyChangedItem
{
    #region Properties

    /// <summary>
    /// Indicates if the device is in BaudSearch.
    /// </summary>
    public bool IsBaudSearchActive => !IsBitSet(7) && !IsBitSet(6);
    /// <summary>
    /// Indicates if the device is in BaudControl.
    /// </summary>
    public bool IsBaudControlActive => !IsBitSet(7) && IsBitSet(6);
    /// <summary>
    /// Indicates if the device is in WaitPrm.
    /// </summary>
    public bool IsWaitPrmActive => IsBitSet(7) && !IsBitSet(6) && !IsBitSet(5) && !IsBitSet(4);
    /// <summary>
    /// Indicates if the device is in WaitCfg.
    /// </summary>
    public bool IsWaitCfgActive => IsBitSet(7) && !IsBitSet(6) && !IsBitSet(5) && IsBitSet(4);
    /// <summary>
    /// Indicates if the device is in DataExch.
    /// </summary>
    public bool IsDataExchActive => IsBitSet(7) && !IsBitSet(6) && IsBitSet(5) && !IsBitSet(4);
    /// <summary>
    /// Gets the vpcsts parameter.
    /// </summary>
    public IntegerDeviceParameter VpcstsParameter { get; }
    /// <summary>
    /// Gets the device model.
    /// </summary>
    public IHydraulicDeviceModel DeviceModel { get; }

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a "CommunicationProfibusNetworkManagementViewModel".
    /// </summary>
    /// <param name="deviceModel">"DeviceModel"-instance which should be used.</param>
    public CommunicationProfibusNetworkManagementViewModel(IHydraulicDeviceModel deviceModel)
    {
        DeviceModel = deviceModel;

        // Null when "vpcsts" is absent or not an IntegerDeviceParameter. Then every bit reads as
        // 0, so only IsBaudSearchActive is true, and no change notifications are raised.
        VpcstsParameter = deviceModel.DeviceShell.DeviceParameterList.Find("vpcsts") as IntegerDeviceParameter;
        if (VpcstsParameter != null)
        {
            // The subscription is not removed here, so the parameter keeps this view model
            // reachable for as long as the parameter lives.
            VpcstsParameter.PropertyChanged += (s, a) => {
                                                            // All five state flags derive from Value alone, so
                                                            // each of them is re-raised when Value changes.
                                                            if (a.PropertyName == nameof(IntegerDeviceParameter.Value))
                                                            {
                                                                OnPropertyChanged<CommunicationProfibusNetworkManagementViewModel>(x => x.IsBaudSearchActive);
                                                                OnPropertyChanged<CommunicationProfibusNetworkManagementViewModel>(x => x.IsBaudControlActive);
                                                                OnPropertyChanged<CommunicationProfibusNetworkManagementViewModel>(x => x.IsWaitPrmActive);
                                                                OnPropertyChanged<CommunicationProfibusNetworkManagementViewModel>(x => x.IsWaitCfgActive);
                                                                OnPropertyChanged<CommunicationProfibusNetworkManagementViewModel>(x => x.IsDataExchActive);
                                                            }
                                                        };
        }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Bits 7 and 6 select BaudSearch (00) or BaudControl (01). With bit 7 set and bit 6 clear,
    /// bits 5 and 4 select WaitPrm (00), WaitCfg (01) or DataExch (10). For example, 160 sets bits
    /// 7 and 5, giving DataExch. Bits 7, 5 and 4 together match no flag.
    /// </summary>
    private bool IsBitSet(int bitIndex)
    {
        // A missing parameter counts as value 0.
        return BitOperations.IsBitSet(VpcstsParameter?.Value ?? 0, bitIndex);
    }

    #endregion
}
