using System;
using System.Data.Linq.Mapping;
using System.Xml.Linq;
using System.ComponentModel;

namespace telrotia.DataStorage
{
	/// <summary>
	/// Auto-generated database entity, declaring a row in the generic entities table.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.tGenericEntities")]
	public class GenericDatabaseEntity : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private long _Id;
		
		private string _EntityId;
		
		private string _FullClassName;
		
		private string _ApplicationKey;
		
		private XElement _XmlSerialization;
		
		public GenericDatabaseEntity()
		{
		}

		#region public properties

		/// <summary>
		/// Gets or sets the auto-generated id.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", AutoSync=AutoSync.OnInsert, DbType="BigInt NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, Name="id")]
		public long Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				if ((this._Id != value))
				{
					this.SendPropertyChanging();
					this._Id = value;
					this.SendPropertyChanged("Id");
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the generic object id.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EntityId", DbType="VarChar(MAX) NOT NULL", CanBeNull=false, Name="entityId")]
		public string EntityId
		{
			get
			{
				return this._EntityId;
			}
			set
			{
				if ((this._EntityId != value))
				{
					this.SendPropertyChanging();
					this._EntityId = value;
					this.SendPropertyChanged("EntityId");
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the full class name of the class supporting the generic object type.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FullClassName", DbType="VarChar(MAX) NOT NULL", CanBeNull=false, Name="fullClassName")]
		public string FullClassName
		{
			get
			{
				return this._FullClassName;
			}
			set
			{
				if ((this._FullClassName != value))
				{
					this.SendPropertyChanging();
					this._FullClassName = value;
					this.SendPropertyChanged("FullClassName");
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the application key.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ApplicationKey", DbType="VarChar(MAX) NOT NULL", CanBeNull=false, Name="applicationKey")]
		public string ApplicationKey
		{
			get
			{
				return this._ApplicationKey;
			}
			set
			{
				if ((this._ApplicationKey != value))
				{
					this.SendPropertyChanging();
					this._ApplicationKey = value;
					this.SendPropertyChanged("ApplicationKey");
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the XML serialization.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_XmlSerialization", DbType="Xml NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never, Name="xmlSerialization")]
		public XElement XmlSerialization
		{
			get
			{
				return this._XmlSerialization;
			}
			set
			{
				if ((this._XmlSerialization != value))
				{
					this.SendPropertyChanging();
					this._XmlSerialization = value;
					this.SendPropertyChanged("XmlSerialization");
				}
			}
		}

		#endregion


		#region implementation INotifyPropertyChanging

		/// <summary>
		/// Called if a property value changes.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;

		/// <summary>
		/// Notifies a watcher of a property change.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((PropertyChanging != null))
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		#endregion


		#region implementation INotifyPropertyChanged

		/// <summary>
		/// Called if a property value has changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Notifies a watcher of a property change.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((PropertyChanged != null))
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion
	}
}
