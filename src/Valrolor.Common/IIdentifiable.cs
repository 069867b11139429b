/*
 * Exposes a read-only string identifier for implementing types.
 */
namespace Valrolor.Common
{
    public interface IIdentifiable
    {
        string UniqueId { get; }
    }
}
