/*
 * The two layer setting modes a node can be in: waiting or configuration.
 */
namespace Valrolor.FieldBusCommunication.CanOpen
{
    public enum LayerSettingState
    {
        Waiting,
        Configuration
    }
}
