/*
 * Editable entry pairing a user name with its highest access level; the setters raise change
 * notifications only when the value actually changes. OriginalUserName keeps the name passed to
 * the constructor and does not follow later edits to UserName.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    using Valrolor.Common;

    public class UserPermission : NotifyPropertyChangedItem
    {
        private string _userName;
        private AccessLevel _maxAccessLevel;

        /// <summary>
        /// This gives an empty name with Level1, the same blank entry that
        /// UserLevelMonitor.UserPermissions appends.
        /// </summary>
        public UserPermission()
            :this("", AccessLevel.Level1)
        {
        }

        public UserPermission(string userName, AccessLevel maxAccessLevel)
        {
            this.UserName = userName;
            this.OriginalUserName = userName;
            this.MaxAccessLevel = maxAccessLevel;
        }

        public string UserName
        {
            get { return this._userName; }
            set
            {
                if (value != this._userName)
                {
                    this._userName = value;
                    this.OnPropertyChanged<UserPermission>(x => x.UserName);
                }
            }
        }

        public string OriginalUserName { get; set; }

        public AccessLevel MaxAccessLevel
        {
            get { return this._maxAccessLevel; }
            set
            {
                if (value != this._maxAccessLevel)
                {
                    this._maxAccessLevel = value;
                    this.OnPropertyChanged<UserPermission>(x => x.MaxAccessLevel);
                }
            }
        }
    }
}
