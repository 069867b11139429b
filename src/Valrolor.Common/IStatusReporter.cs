/*
 * Pairs a name with a method that returns a status report string.
 */
namespace Valrolor.Common
{
    public interface IStatusReporter
    {
        string Name { get; }

        string Report();
    }
}
