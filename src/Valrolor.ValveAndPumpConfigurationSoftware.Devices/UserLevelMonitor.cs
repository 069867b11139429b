using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Valrolor.Common;
using Valrolor.Common.Logging;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
	/// <summary>
	/// Serves as a singleton for monitoring the user access level
	/// </summary>
	public class UserLevelMonitor : NotifyPropertyChangedItem
	{
		#region Properties

		/// <summary>
		/// Gets the instance of the singleton class
		/// </summary>
		public static UserLevelMonitor Current { get; } = new UserLevelMonitor();

		/// <summary>
		/// Gets or sets the default access level
		/// </summary>
		public AccessLevel DefaultAccessLevel
		{
			get
			{
				var defaultAccessLevel =
					ApplicationSettings.Get<UserLevelMonitor, AccessLevel>(AccessLevel.Level1, "DefaultAccessLevel");
				if (defaultAccessLevel > GetMaxAccessLevel())
				{
					return GetMaxAccessLevel();
				}

				return defaultAccessLevel;
			}

			set
			{
				ApplicationSettings.Set<UserLevelMonitor,AccessLevel>(!(value > GetMaxAccessLevel())?value:GetMaxAccessLevel(), () =>
				{
					OnPropertyChanged<UserLevelMonitor>(x => x.DefaultAccessLevel);
				}, "DefaultAccessLevel");
			}
		}

		/// <summary>
		/// Gets a list with the available access levels
		/// </summary>
		public IList<AccessLevel> AvailableAccessLevel
		{
			get
			{
				var accessLevels = new List<AccessLevel>
				{
						AccessLevel.Level0,
						AccessLevel.Level1,
						AccessLevel.Level2,
						AccessLevel.Level3,
						AccessLevel.Level4
				};
				return accessLevels.Where(x => x <= GetMaxAccessLevel()).ToList();
			}
		}

		/// <summary>
		/// Gets a list with the user permissions
		/// </summary>
		public IList<UserPermission> UserPermissions
		{
			get
			{
				if (_userPermissions == null)
				{
					_userPermissions =
						(ApplicationContext.IsUserInValrolorDomain() ? ReadUserPermissions() : new List<UserPermission>()).Concat(new[]
						{
							new UserPermission()
						}).ToList();
				}
				return _userPermissions;
			}
		}

		#endregion Properties

		/// <summary>
		/// Reads the users permissions for all users
		/// </summary>
		/// <returns></returns>
		public List<UserPermission> ReadUserPermissions()
		{
				var filePath = Path.GetFullPath(@".\permissions.enc");
				if (File.Exists(filePath))
				{
					return readUserPermissions(filePath);
				}

				filePath = Path.GetFullPath(@".\..\..\permissions.enc");
				if (File.Exists(filePath))
				{
					return readUserPermissions(filePath);
				}
			return new List<UserPermission>();
		}

		/// <summary>
		/// Writes the users permissions for all users
		/// </summary>
		public void WriteUserPermissions(List<UserPermission> userPermissions)
		{
			var filePath = Path.GetFullPath(@".\permissions.enc");
			if (File.Exists(filePath))
			{
				writeUserPermissions(userPermissions, filePath);
				_userPermissions = null;
				OnPropertyChanged<UserLevelMonitor>(x => x.UserPermissions);
				OnPropertyChanged<UserLevelMonitor>(x => x.AvailableAccessLevel);
				OnPropertyChanged<UserLevelMonitor>(x => x.DefaultAccessLevel);
			}

			filePath = Path.GetFullPath(@".\..\..\permissions.enc");
			if (File.Exists(filePath))
			{
				writeUserPermissions(userPermissions, filePath);
				_userPermissions = null;
				OnPropertyChanged<UserLevelMonitor>(x => x.UserPermissions);
				OnPropertyChanged<UserLevelMonitor>(x => x.AvailableAccessLevel);
				OnPropertyChanged<UserLevelMonitor>(x => x.DefaultAccessLevel);
			}

			_userPermissions = null;
		}

		/// <summary>
		/// Gets the default AccessLevel (AccessLevel retrieved from system settings is limited so that its not higher then the MaxAccessLevel the User is allowed to use)
		/// </summary>
		/// <returns></returns>
		public static AccessLevel GetDefaultAccessLevel()
		{
			var maxAccessLevel = GetMaxAccessLevel();
			var defaultAccessLevel = Current.DefaultAccessLevel;

			if (defaultAccessLevel > maxAccessLevel)
			{
				return maxAccessLevel;
			}
			return defaultAccessLevel;
		}

		/// <summary>
		/// Gets the maximum AccessLevel of the current user or level 1 if the user is not part of the permission list or is not part of the valrolor domain
		/// </summary>
		public static AccessLevel GetMaxAccessLevel()
		{
			var accessLevel = AccessLevel.Level1;
			if (ApplicationContext.IsUserInValrolorDomain())
			{
				foreach (var userPermission in Current.UserPermissions)
				{
					if (userPermission.UserName.ToUpper() == Environment.UserName.ToUpper())
					{
						accessLevel = userPermission.MaxAccessLevel;
					}
				}
			}

			return accessLevel;
		}

		#region Methods

		private static readonly string _globalPassPhrase = "<GLOBAL_PASS_PHRASE>";
		private IList<UserPermission> _userPermissions;

		/// <summary>
		/// Initializes a new instance of the <see cref="UserLevelMonitor"/> class.
		/// </summary>
		private UserLevelMonitor()
		{
		}

		private static List<UserPermission> readUserPermissions(string filePath)
		{
			var userPermissions = new List<UserPermission>();
			try
			{
				var encryptedLines = File.ReadLines(filePath).Select(line => line).ToList();
				if (!encryptedLines.Any())
				{
					return userPermissions;
				}

				var passPhrase = Encryption.DecryptFipsValid(encryptedLines.First(), _globalPassPhrase);
				if (passPhrase == null)
				{
					return userPermissions;
				}

				foreach (var encryptedLine in encryptedLines.Skip(1))
				{
					var line = Encryption.DecryptFipsValid(encryptedLine, passPhrase);
					if (line != null && line.IndexOf(";", StringComparison.Ordinal) > 0)
					{
						var userName = line.Split(';')[0];
						AccessLevel maxAccessLevel;
						if (Enum.TryParse(line.Split(';')[1], out maxAccessLevel))
						{
							UserPermission userPermission = null;
							foreach (var tmpUserPermission in userPermissions)
							{
								if (tmpUserPermission.UserName == userName)
								{
									userPermission = tmpUserPermission;
									break;
								}
							}
							if (userPermission != null)
							{
								userPermissions.Remove(userPermission);
							}
							userPermissions.Add(new UserPermission(userName, maxAccessLevel));
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.AddError(new LogEntry(typeof(UserLevelMonitor), "Exception occurred during readUserPermissions", ex));
			}
			return userPermissions;
		}

		public static void writeUserPermissions(List<UserPermission> userPermissions, string filePath)
		{
			try
			{
				var passPhrase = Guid.NewGuid().ToString();
				File.Delete(filePath);
				using (var fileStream = File.Open(filePath, FileMode.CreateNew))
				{
					using (var streamWriter = new StreamWriter(fileStream))
					{
						streamWriter.WriteLine(Encryption.EncryptFipsValid(passPhrase, _globalPassPhrase));
						foreach (var userPermission in userPermissions)
						{
							streamWriter.WriteLine(Encryption.EncryptFipsValid(userPermission.UserName + ";" + userPermission.MaxAccessLevel, passPhrase));
						}
						streamWriter.Flush();
					}
				}
			}
			catch (Exception ex)
			{
				Logger.AddError(new LogEntry(typeof(UserLevelMonitor), "Exception occurred during writeUserPermissions", ex));
			}
		}

		#endregion Methods
	}
}
