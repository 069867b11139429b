/*
 * Maps one row of the dbo.tGenericEntities table for LINQ to SQL, holding an identity key, three
 * required text columns and an XML payload. Every property setter follows the same order: it skips
 * equal values, raises PropertyChanging with a shared argument object, writes the backing field,
 * then raises PropertyChanged with the property name. A DataContext subscribes to these two events
 * to track which entities to update on SubmitChanges.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Xml.Linq;

namespace telrotia.DataStorage
{
	/// <summary>
	/// Represantes a entity in data base.
	/// </summary>
	[Table(Name = @"dbo.tGenericEntities")]
	public class GenericDatabaseEntity : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance with an empty property name serves every PropertyChanging event, so
		/// no argument object is allocated per change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		long _Id;
		string _EntityId;
		string _FullClassName;
		string _ApplicationKey;
		XElement _XmlSerialization;

		#region " "

		public GenericDatabaseEntity()
		{
		}

		#endregion

		#region " "

		/// <summary>
		/// Represents the primary key.
		/// </summary>
		[Column(Name = @"id", Storage = @"_Id", AutoSync = AutoSync.OnInsert, DbType = @"BigInt NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]	
		public long Id
		{
			// The Storage setting makes LINQ to SQL read and write _Id directly. With
			// AutoSync.OnInsert it writes the identity generated by the database back after an
			// insert, without calling the setter.
			get
			{
				return this._Id;
			}
			set
			{
				// Assigning the current value raises no events, so the entity is not marked as
				// modified.
				if ((this._Id != value))
				{
					// PropertyChanging fires before the field changes so a change tracker can
					// still capture the original values.
					this.SendPropertyChanging();
					this._Id = value;
					this.SendPropertyChanged(@"Id");
				}
			}
		}

		/// <summary>
		/// The entity id.
		/// </summary>
		[Column(Name = @"entityId", Storage = @"_EntityId", DbType = @"VarChar(MAX) NOT NULL", CanBeNull = false)]	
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
					this.SendPropertyChanged(@"EntityId");
				}
			}
		}

		/// <summary>
		/// Full class name.
		/// </summary>
		[Column(Name = @"fullClassName", Storage = @"_FullClassName", DbType = @"VarChar(MAX) NOT NULL", CanBeNull = false)]	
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
					this.SendPropertyChanged(@"FullClassName");
				}
			}
		}

		/// <summary>
		/// The application key.
		/// </summary>
		[Column(Name = @"applicationKey", Storage = @"_ApplicationKey", DbType = @"VarChar(MAX) NOT NULL", CanBeNull = false)]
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
					this.SendPropertyChanged(@"ApplicationKey");
				}
			}
		}

		/// <summary>
		/// Xml serialization of the object stored in data base.
		/// </summary>
		[Column(Name = @"xmlSerialization", Storage = @"_XmlSerialization", DbType = "Xml NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public XElement XmlSerialization
		{
			get
			{
				return this._XmlSerialization;
			}
			set
			{                
				// This compares XElement references, so a different element with identical content
				// still counts as a change. Editing the existing element in place raises no event
				// at all. UpdateCheck.Never leaves this column out of the concurrency check on
				// update.
				if ((this._XmlSerialization != value))
				{
                    this.SendPropertyChanging();
					this._XmlSerialization = value;
					this.SendPropertyChanged(@"XmlSerialization");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// A new argument object carries the property name for each notification.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion
	}
}
