/*
 * Gives every object stored through IDataStorage's generic methods a string id.
 */
namespace telrotia.DataStorage
{
    public interface IGenericObject
    {
        string GenericObjectId { get; }
    }
}
