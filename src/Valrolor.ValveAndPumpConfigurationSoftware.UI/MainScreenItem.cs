namespace Valrolor.ValveAndPumpConfigurationSoftware.UI
{
    /// <summary>
    /// Item that represents the main screen
    /// </summary>
    public class MainScreenItem
    {
    }
}
