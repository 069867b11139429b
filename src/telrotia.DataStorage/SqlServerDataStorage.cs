/*
 * Pairs an application key with a GenericEntitySqlServerDataStorage built from the given
 * connection string, through DataStorageBase.
 */
namespace telrotia.DataStorage
{
    public sealed class SqlServerDataStorage : DataStorageBase
    {
        public SqlServerDataStorage(string applicationKey, string connectionString)
            : base(applicationKey, new GenericEntitySqlServerDataStorage(connectionString))
        {
        }
    }
}
