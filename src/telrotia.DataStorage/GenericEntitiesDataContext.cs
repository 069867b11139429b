using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace telrotia.DataStorage
{
    /// <summary>
    /// Auto-generated database context for access on generic entities table.
    /// </summary>
    [Database(Name = "example-database")]
    public class GenericEntitiesDataContext : DataContext
    {
        #region static fields

        /// <summary>
        /// ADO.NET database context mapping source.
        /// </summary>
        private static MappingSource mappingSource = new AttributeMappingSource();

        #endregion


        #region construction

        /// <summary>
        /// Default constructor by passing a connection string.
        /// </summary>
        public GenericEntitiesDataContext(string connection) :
            base(connection, mappingSource)
        {
        }

        /// <summary>
        /// Alternative constructor by passing a connection manually created.
        /// </summary>
        /// <paramname="connection">Connection to be used. Connection string NOT needed.</paramname>
        public GenericEntitiesDataContext(IDbConnection connection) :
            base(connection, mappingSource)
        {
        }

        /// <summary>
        /// Alternative constructor by passing a mapping source manually created.
        /// </summary>
        /// <paramname="connection">Connection to be used. Connection string NEEDED.</paramname>
        /// <paramname="mappingSource">Alternative mapping source to be used.</paramname>
        public GenericEntitiesDataContext(string connection, MappingSource mappingSource) :
            base(connection, mappingSource)
        {
        }

        /// <summary>
        /// Alternative constructor by passing a connection and mapping source manually created.
        /// </summary>
        /// <paramname="connection">Connection to be used. Connection string NOT needed.</paramname>
        /// <paramname="mappingSource">Alternative mapping source to be used.</paramname>
        public GenericEntitiesDataContext(IDbConnection connection, MappingSource mappingSource) :
            base(connection, mappingSource)
        {
        }

        #endregion


        #region public properties

        /// <summary>
        /// Database table tGenericEntities.
        /// </summary>
        public Table<GenericDatabaseEntity> GenericDatabaseEntities
        {
            get
            {
                return this.GetTable<GenericDatabaseEntity>();
            }
        }

        #endregion
    }
}
