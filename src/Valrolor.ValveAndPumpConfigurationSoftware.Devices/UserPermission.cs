using System.Linq.Expressions;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
	/// <summary>
	/// Represents a users permissions
	/// </summary>
	public class UserPermission : NotifyPropertyChangedItem
	{
		#region Properties

		/// <summary>
		/// Gets or sets the name of the user
		/// </summary>
		public string UserName
		{
			get { return _userName; }
			set
			{
				if (value != _userName)
				{
					_userName = value; 
					OnPropertyChanged<UserPermission>(x => x.UserName);
				}
			}
		}

		/// <summary>
		/// Gets the name of the user before any changes
		/// </summary>
		public string OriginalUserName { get; set; }

		/// <summary>
		/// Gets or sets the assigned maximum <see cref="AccessLevel"/>
		/// </summary>
		public AccessLevel MaxAccessLevel
		{
			get { return _maxAccessLevel; }
			set
			{
				if (value != _maxAccessLevel)
				{
					_maxAccessLevel = value;
					OnPropertyChanged<UserPermission>(x => x.MaxAccessLevel);
				}
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Initializes a new instance of the <see cref="UserPermission"/> class.
		/// </summary>
		public UserPermission()
			: this("", AccessLevel.Level1)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UserPermission"/> class.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="maxAccessLevel">The maximum access level.</param>
		public UserPermission(string userName, AccessLevel maxAccessLevel)
		{
			UserName = userName;
			OriginalUserName = userName;
			MaxAccessLevel = maxAccessLevel;
		}

		#endregion Methods
		
		private string _userName;
		private AccessLevel _maxAccessLevel;
	}
}
