namespace Valrolor.Common.Logging
{
    /// <summary>
    /// Defines log levels.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Explicit values keep the stored numbers stable if members are reordered.
        /// </summary>
        Default = 0,
        Detail = 1,
        Error = 2
    }
}
