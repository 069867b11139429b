/*
 * Opens the database through LINQ to SQL and exposes the generic entity table. The constructors
 * without a mapping source share one attribute-based mapping.
 */
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace telrotia.DataStorage
{
	/// <summary>
	/// Context that give access data base.
	/// </summary>
	[Database(Name = @"tg-prosoft")]
	public class GenericEntitiesDataContext : DataContext
	{
		/// <summary>
		/// Built once per process and passed to every context that is given no mapping source of
		/// its own.
		/// </summary>
		private static MappingSource mappingSource = new AttributeMappingSource();

		#region " "

		public GenericEntitiesDataContext(string connection) : base(connection, mappingSource)
		{
		}

		public GenericEntitiesDataContext(IDbConnection connection) : base(connection, mappingSource)
		{
		}

		/// <summary>
		/// Here the parameter hides the static field, so the caller's mapping source is used.
		/// </summary>
		public GenericEntitiesDataContext(string connection, MappingSource mappingSource) : base(connection, mappingSource)
		{

		}

		public GenericEntitiesDataContext(IDbConnection connection, MappingSource mappingSource) : base(connection, mappingSource)
		{
		}

		#endregion

		#region " "

		/// <summary>
		/// Queries on this table are translated to SQL, and inserted or changed entities are
		/// written on SubmitChanges.
		/// </summary>
		public Table<GenericDatabaseEntity> GenericDatabaseEntities
		{
			get
			{
				return GetTable<GenericDatabaseEntity>();
			}
		}

		#endregion
	}
}
