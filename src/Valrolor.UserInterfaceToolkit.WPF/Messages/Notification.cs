namespace Valrolor.UserInterfaceToolkit.WPF.Messages
{
    /// <summary>
    /// A message shown in a window's notification area.
    /// </summary>
    public class Notification
    {
        public Notification(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
