/*
 * Builds, once per device model, the parameter list for the Powerlink network management view. It
 * keeps parameters with a CANopen index from 4096 to 8191, drops two names and five indices, and
 * sorts by index, then subindex. The list is copied at construction, so later changes to the
 * device shell's list do not show.
 */
using System.Collections.Generic;
using System.Linq;

using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView;

/// <summary>
/// ViewModel for Powerlink Network Management
/// </summary>
/// <seealso cref="Valrolor.Common.NotifyPropertyChangedItem" />
public class CommunicationPowerlinkNetworkManagementViewModel : NotifyPropertyChangedItem
{
    #region Properties

    /// <summary>
    /// Gets the device model.
    /// </summary>
    public IHydraulicDeviceModel DeviceModel { get; }
    /// <summary>
    /// Gets the powerlink device parameter.
    /// </summary>
    public List<DeviceParameter> PowerlinkDeviceParameter { get; }

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a "CommunicationPowerlinkNetworkManagementViewModel".
    /// </summary>
    /// <param name="deviceModel">"DeviceModel"-instance which should be used.</param>
    public CommunicationPowerlinkNetworkManagementViewModel(IHydraulicDeviceModel deviceModel)
    {
        DeviceModel = deviceModel;
        // Internal names are compared exactly and case-sensitively.
        string[] excludeNameList = ["devtyp", "eplcursta"];
        // Removes whole indices, so every subindex under them is dropped too.
        int[] excluedIndexList = [4120, 8083, 4099, 5632, 6656];
        // The property pattern drops parameters without a CanOpenAddress, so the later Index
        // accesses never meet null; the sort puts 4097/0, then 4097/1, then 4098/0.
        PowerlinkDeviceParameter = DeviceModel.DeviceShell.DeviceParameterList.GetAll()
                                                              .Where(x => x.CanOpenAddress is { Index: >= 4096 and <= 8191 })
                                                              .Where(x => !excludeNameList.Contains(x.InternalName))
                                                              .Where(x => !excluedIndexList.Contains(x.CanOpenAddress.Index))
                                                              .OrderBy(x => x.CanOpenAddress.Index)
                                                              .ThenBy(x => x.CanOpenAddress.SubIndex).ToList();
    }

    #endregion
}
