/*
 * Contract for a named object that produces a text status report.
 */
namespace Valrolor.Common
{
    public interface IStatusReporter
        {
            string Name { get; }
            string Report();
        }
}
