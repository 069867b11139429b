/*
 * Decides which access levels the current OS user may use, through the singleton Current, an
 * encrypted permissions file and application settings. GetMaxAccessLevel reads the file on every
 * call and returns the level listed for Environment.UserName, or Level1 when the domain check
 * fails or the name is absent. DefaultAccessLevel, AvailableAccessLevel and GetDefaultAccessLevel
 * all clamp to that maximum. The file is looked up in the working directory first, then two levels
 * above it. Its first line holds a random key encrypted with the class pass phrase, and each
 * further line holds a "name;level" pair encrypted with that key.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    using Valrolor.Common;
    using Valrolor.Common.Logging;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;

    public class UserLevelMonitor : NotifyPropertyChangedItem
    {
        /// <summary>
        /// readUserPermissions and writeUserPermissions must use the same value, because it
        /// decrypts the first line, and that line keys all the others.
        /// </summary>
        private static string _globalPassPhrase = "<PASSPHRASE>";
        public static UserLevelMonitor Current { get; } = new UserLevelMonitor();

        private UserLevelMonitor()
        {
        }

        public AccessLevel DefaultAccessLevel
        {
            get
            {
                // The stored setting defaults to Level1 and is clamped on read. For example, a
                // stored Level3 with a maximum of Level2 returns Level2.
                var accessLevel = ApplicationSettings.Get<UserLevelMonitor, AccessLevel>(ng => ng.DefaultAccessLevel, AccessLevel.Level1);
                return accessLevel > GetMaxAccessLevel() ? GetMaxAccessLevel() : accessLevel;
            }

            set
            {
                // The value is clamped before it is stored, and the lambda passed to Set raises
                // the change notification for this property.
                ApplicationSettings.Set<UserLevelMonitor, AccessLevel>(ng => ng.DefaultAccessLevel, value <= GetMaxAccessLevel() ? value : GetMaxAccessLevel(), () => this.OnPropertyChanged<UserLevelMonitor>(ng => ng.DefaultAccessLevel));
            }
        }

        public IList<AccessLevel> AvailableAccessLevel
        {
            // This relies on the enum order of AccessLevel. For example, a maximum of Level2 gives
            // Level0, Level1 and Level2.
            get { return new List<AccessLevel> { AccessLevel.Level0, AccessLevel.Level1, AccessLevel.Level2, AccessLevel.Level3, AccessLevel.Level4}.Where(x => x <= GetMaxAccessLevel()).ToList(); }
        }

        public IList<UserPermission> UserPermissions
        {
            // One blank UserPermission with an empty name and Level1 is always appended at the
            // end, even when the domain check fails.
            get { return (Valrolor.Common.ApplicationContext.IsUserInValrolorDomain() ? this.ReadUserPermissions() : new List<UserPermission>()).Concat(new UserPermission[] { new UserPermission() }).ToList(); }
        }

        public List<UserPermission> ReadUserPermissions()
        {
            // GetFullPath resolves against the current working directory. The first file found is
            // used, and the second path is then not read.
            string filePath = Path.GetFullPath(@".\permissions.dat");
            if (File.Exists(filePath))
            {
                return readUserPermissions(filePath);
            }

            filePath = Path.GetFullPath(@".\..\..\permissions.dat");
            if (File.Exists(filePath))
            {
                return readUserPermissions(filePath);
            }

            return new List<UserPermission>();
        }

        /// <summary>
        /// Only files that already exist are rewritten; none is created. If both paths exist, both
        /// are written and the notifications are raised twice.
        /// </summary>
        public void WriteUserPermissions(List<UserPermission> userPermissions)
        {
            string filePath = Path.GetFullPath(@".\permissions.dat");
            if (File.Exists(filePath))
            {
                writeUserPermissions(userPermissions, filePath);
                // These getters recompute from the file, so they are re-announced after it
                // changes.
                OnPropertyChanged<UserLevelMonitor>(x => x.UserPermissions);
                OnPropertyChanged<UserLevelMonitor>(x => x.AvailableAccessLevel);
                OnPropertyChanged<UserLevelMonitor>(x => x.DefaultAccessLevel);
            }

            filePath = Path.GetFullPath(@".\..\..\permissions.dat");
            if (File.Exists(filePath))
            {
                writeUserPermissions(userPermissions, filePath);
                OnPropertyChanged<UserLevelMonitor>(x => x.UserPermissions);
                OnPropertyChanged<UserLevelMonitor>(x => x.AvailableAccessLevel);
                OnPropertyChanged<UserLevelMonitor>(x => x.DefaultAccessLevel);
            }
        }

        public static AccessLevel GetDefaultAccessLevel()
        {
            var maxAccessLevel = GetMaxAccessLevel();
            var defaultAccessLevel = Current.DefaultAccessLevel;
            return defaultAccessLevel > maxAccessLevel ? maxAccessLevel : defaultAccessLevel;
        }

        public static AccessLevel GetMaxAccessLevel()
        {
            AccessLevel maxAccessLevel = AccessLevel.Level1;
            if (Valrolor.Common.ApplicationContext.IsUserInValrolorDomain())
            {
                // Names are compared case-insensitively, so "user1" in the file matches "USER1".
                // If several entries match, the last one wins.
                foreach (var userPermission in Current.ReadUserPermissions())
                {
                    if (userPermission.UserName.ToUpper() == Environment.UserName.ToUpper())
                    {
                        maxAccessLevel = userPermission.MaxAccessLevel;
                    }
                }
            }

            return maxAccessLevel;
        }

        private static List<UserPermission> readUserPermissions(string filePath)
        {
            List<UserPermission> userPermissions = new List<UserPermission>();
            try
            {
                List<string> encryptedLines = File.ReadLines(filePath).Select(line => line).ToList();
                // An empty file yields an empty list.
                if (!encryptedLines.Any())
                {
                    return userPermissions;
                }

                // If the key line cannot be decrypted, the file is treated as having no
                // permissions.
                string tableName = Encryption.Decrypt(encryptedLines.First(), _globalPassPhrase, typeof(UserLevelMonitor));
                if (tableName == null)
                {
                    return userPermissions;
                }

                foreach (string encryptedLine in encryptedLines.Skip(1))
                {
                    string decryptedLine = Encryption.Decrypt(encryptedLine, tableName, typeof(UserLevelMonitor));
                    // Lines that fail to decrypt are skipped, as are lines with no ";" after at
                    // least one name character.
                    if (decryptedLine != null && decryptedLine.IndexOf(";", StringComparison.Ordinal) > 0)
                    {
                        string userName = decryptedLine.Split(';')[0];
                        AccessLevel maxAccessLevel;
                        // Text after the second field is ignored. Enum.TryParse also accepts
                        // numeric text, and a level that does not parse drops the line.
                        if (Enum.TryParse(decryptedLine.Split(';')[1], out maxAccessLevel))
                        {
                            UserPermission existUserPermission = null;
                            foreach (var item in userPermissions)
                            {
                                if (item.UserName == userName)
                                {
                                    existUserPermission = item;
                                    break;
                                }
                            }

                            // Names are compared case-sensitively here. A repeated name keeps only
                            // its last line, and that entry moves to the end of the list.
                            if (existUserPermission != null)
                            {
                                userPermissions.Remove(existUserPermission);
                            }

                            userPermissions.Add(new UserPermission(userName, maxAccessLevel));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The error is logged, and any entries parsed before the failure are still
                // returned.
                Logger.AddError(new LogEntry(typeof(UserLevelMonitor), "Exception occurred during readUserPermissions", exception));
            }

            return userPermissions;
        }

        public static void writeUserPermissions(List<UserPermission> userPermissions, string filePath)
        {
            try
            {
                // A new GUID key is made on every write, so the same permissions produce different
                // file content each time.
                string tableName = Guid.NewGuid().ToString();
                // The file is deleted first because FileMode.CreateNew throws when the file
                // already exists.
                File.Delete(filePath);
                using (FileStream fileStream = File.Open(filePath, FileMode.CreateNew))
                {
                    using (StreamWriter streamWriter = new StreamWriter(fileStream))
                    {
                        streamWriter.WriteLine(Encryption.Encrypt(tableName, _globalPassPhrase, typeof(UserLevelMonitor)));
                        foreach (UserPermission userPermission in userPermissions)
                        {
                            // This writes the "name;level" form that readUserPermissions parses,
                            // with the level as its enum name. A name containing ";" is cut at the
                            // first one when read back.
                            streamWriter.WriteLine(Encryption.Encrypt(userPermission.UserName + ";" + userPermission.MaxAccessLevel.ToString(), tableName, typeof(UserLevelMonitor)));
                        }

                        streamWriter.Flush();
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors are logged and not rethrown, so WriteUserPermissions still raises its
                // notifications.
                Logger.AddError(new LogEntry(typeof(UserLevelMonitor), "Exception occurred during writeUserPermissions", exception));
            }
        }
    }
}
