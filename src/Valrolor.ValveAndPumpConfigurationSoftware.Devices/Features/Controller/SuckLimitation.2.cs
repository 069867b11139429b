namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller;

using Valrolor.Common;

/// <summary>
///     Suck limitation.
/// </summary>
public class SuckLimitation : NotifyPropertyChangedItem
{
    /// <summary>
    ///     The constructor of the <see cref="SuckLimitation" />.
    /// </summary>
    /// <param name="limitDeviceParameter">The limit device parameter.</param>
    public SuckLimitation(NumericDeviceParameter limitDeviceParameter)
    {
        // The parameter is stored as passed; the only shown caller supplies a non-null numeric
        // parameter found by pattern match.
        this.LimitDeviceParameter = limitDeviceParameter;
    }

    /// <summary>
    ///     Gets the limit device parameter.
    /// </summary>
    public NumericDeviceParameter LimitDeviceParameter { get; private set; }
}
