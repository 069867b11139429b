using Valrolor.Common;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Globalization;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// Monitors and updates the access level of a device.
    /// </summary>
    public class AccessLevelMonitor : NotifyPropertyChangedItem
    {
        #region Private Fields
        /// <summary>
        /// Set just before a password write and cleared by the password handler once a short
        /// password value is accepted. While it is clear, a short value makes the handler re-read
        /// the parameter instead of changing the level.
        /// </summary>
        private bool _changeAccessLevelRequested = false;
        private AccessLevel _currentAccessLevel;
        /// <summary>
        /// Stays null until the level first changes, so the getter below falls back to the user
        /// default.
        /// </summary>
        AccessLevel? _lastAccessLevelBeforeDisconnect;
        private readonly IntegerDeviceParameter _passwordDeviceParameter;
        #endregion

        #region Initialization
        /// <summary>
        /// Creates a new AccessLevelMonitor object associated with the given device shell.
        /// </summary>
        public AccessLevelMonitor(IDeviceShell deviceShell)
        {
            if (deviceShell == null)
            {
                throw new ArgumentNullException("deviceShell");
            }

            DeviceShell = deviceShell;

            // get password device parameter
            _passwordDeviceParameter = DeviceShell.DeviceParameterList.Find(0x3000, 0x00) as IntegerDeviceParameter;
            // The device parameter at 0x3000/0x00 is treated as the password. If it is missing or
            // not an IntegerDeviceParameter, no password handling is set up.
            if (_passwordDeviceParameter != null)
            {
                // determine initial access level from password
                switch (_passwordDeviceParameter.Value)
                {
                    // Each level accepts two values, a short one and a long one. A value that
                    // matches no case leaves the level at the field's default.
                    case 0x00000000:
                    case 0x00000002: CurrentAccessLevel = AccessLevel.Level0; break;
                    case 0x00000004:
                    case 0x00000001 * 0x0815: CurrentAccessLevel = AccessLevel.Level1; break;
                    case 0x00000007:
                    case 0x00000001 * 0x7031622: CurrentAccessLevel = AccessLevel.Level2; break;
                    case 0x0000000A:
                    case 0x00000001 * 0x3A6DFF37: CurrentAccessLevel = AccessLevel.Level3; break;
                    case 0x0000000D:
                    case 0x00000001 * 0x30091998: CurrentAccessLevel = AccessLevel.Level4; break;
                }

                // update access level when password has changed
                _passwordDeviceParameter.PropertyChanged += delegate(object s, PropertyChangedEventArgs a)
                {
                    // Only changes to "Value" matter here. Other property notifications from the
                    // parameter are ignored.
                    if (a.PropertyName == "Value")
                    {
                        switch (_passwordDeviceParameter.Value)
                        {
                            // A short value only takes effect while a change is pending. Otherwise
                            // the device is read again so the real password replaces the
                            // unconfirmed value.
                            case 0x00000000: if (_changeAccessLevelRequested) { _changeAccessLevelRequested = false; CurrentAccessLevel = AccessLevel.Level0; } else { this.DeviceShell.Read(_passwordDeviceParameter); } break;
                            // The remaining values apply the level directly, whether or not a
                            // change was requested.
                            case 0x00000002: CurrentAccessLevel = AccessLevel.Level0; break;
                            case 0x00000004: if (_changeAccessLevelRequested) { _changeAccessLevelRequested = false; CurrentAccessLevel = AccessLevel.Level1; } else { this.DeviceShell.Read(_passwordDeviceParameter); } break;
                            case 0x00000001 * 0x0815: CurrentAccessLevel = AccessLevel.Level1; break;
                            case 0x00000007: if (_changeAccessLevelRequested) { _changeAccessLevelRequested = false; CurrentAccessLevel = AccessLevel.Level2; } else { this.DeviceShell.Read(_passwordDeviceParameter); } break;
                            case 0x00000001 * 0x7031622: CurrentAccessLevel = AccessLevel.Level2; break;
                            case 0x0000000A: if (_changeAccessLevelRequested) { _changeAccessLevelRequested = false; CurrentAccessLevel = AccessLevel.Level3; } else { this.DeviceShell.Read(_passwordDeviceParameter); } break;
                            case 0x00000001 * 0x3A6DFF37: CurrentAccessLevel = AccessLevel.Level3; break;
                            case 0x0000000D: if (_changeAccessLevelRequested) { _changeAccessLevelRequested = false; CurrentAccessLevel = AccessLevel.Level4; } else { this.DeviceShell.Read(_passwordDeviceParameter); } break;
                            case 0x00000001 * 0x30091998: CurrentAccessLevel = AccessLevel.Level4; break;
                        }
                    }
                };
            }
            else // password device parameter absent
            {
                // assume Engineering access
                CurrentAccessLevel = AccessLevel.Level1;
            }

            // monitor isReadable of all device parameter
            DeviceShell.DeviceParameterList.GetAll().ToList().ForEach(delegate(DeviceParameter x)
            {
                // trigger initial read
                updateIsReadable(x);
                // Runs for every parameter at construction, so the read and write flags match the
                // initial level before any event fires.
                updateIsWritable(x);
            });

            // monitor switch configuration and quickstart for configuration array device parameter
            var allIntegerCaseStatements = this.DeviceShell.DeviceParameterList.OfType<ArrayDeviceParameter>()
                .Where(x => x.ChildDeviceParameterList.First() is IntegerDeviceParameter).Select(x => x.ChildDeviceParameterList.OfType<IntegerDeviceParameter>().First());
            // The first child of an array is watched as a selector. When its value changes, the
            // rights of the rest of that array are evaluated again.
            allIntegerCaseStatements.ToList().ForEach(delegate(IntegerDeviceParameter x)
            {
                x.PropertyChanged += delegate(object s, PropertyChangedEventArgs a)
                {
                    if (a.PropertyName == "Value")
                    {
                        // Skip(1) leaves out the selector itself, which was already handled when
                        // the whole list was evaluated.
                        x.ParentArrayDeviceParameter.ChildDeviceParameterList.Skip(1).OfType<DeviceParameter>().ToList().ForEach(delegate(DeviceParameter y)
                        {
                            // refresh IsReadable of each device parameter
                            updateIsReadable(y);
                            updateIsWritable(y);
                        });
                    }
                };
            });
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the access level of the associated device.
        /// </summary>
        public AccessLevel CurrentAccessLevel
        {
            get { return _currentAccessLevel; }
            private set
            {
                // Setting the same level again does nothing: no notifications, no re-evaluation
                // and no reinitialisation.
                if (value != _currentAccessLevel)
                {
                    // update access level
                    _currentAccessLevel = value;

                    // CurrentAccessLevelNumber is derived from this property, so both are notified
                    // together.
                    OnPropertyChanged<AccessLevelMonitor>(x => x.CurrentAccessLevel);
                    OnPropertyChanged<AccessLevelMonitor>(x => x.CurrentAccessLevelNumber);

                    // update IsReadable for all device parameter
                    DeviceShell.DeviceParameterList.GetAll().ToList().ForEach(delegate(DeviceParameter x)
                    {
                        // refresh IsReadable according to new access level
                        updateIsReadable(x, false);
                        // Passing false for executeRead means a level change never starts reads
                        // here. Reads are only triggered at construction and on selector changes.
                        updateIsWritable(x);
                    });

                    // reinitialize device model
                    if (DeviceShell.DeviceModel?.State == DeviceModelState.Initialized)
                    {
                        // Only an already initialised model is rebuilt for the new level. A model
                        // in any other state is left alone.
                        DeviceShell.DeviceModel.ReInitialize(_currentAccessLevel, false);
                    }

                    // Recorded on every effective change, so the value survives a disconnect and
                    // can be reused afterwards.
                    LastAccessLevelBeforeDisconnect = CurrentAccessLevel;
                }
            }
        }

        /// <summary>
        /// INT representation of CurrentAccessLevel.
        /// </summary>
        public int CurrentAccessLevelNumber
        {
            get
            {
                switch (CurrentAccessLevel)
                {
                    case AccessLevel.Level0: return 0;
                    case AccessLevel.Level1: return 1;
                    case AccessLevel.Level2: return 2;
                    case AccessLevel.Level3: return 3;
                    case AccessLevel.Level4: return 4;

                    // An unknown enum value counts as level 1, the same level assumed when no
                    // password parameter exists.
                    default: return 1;
                }
            }
        }

        /// <summary>
        /// Gets the last access level of this device, falling back to the default access level if none was set yet.
        /// </summary>
        public AccessLevel LastAccessLevelBeforeDisconnect
        {
            // Until a level has been recorded, the default from UserLevelMonitor.Current is
            // returned.
            get => _lastAccessLevelBeforeDisconnect ?? UserLevelMonitor.Current.DefaultAccessLevel;
            private set => _lastAccessLevelBeforeDisconnect = value;
        }
        #endregion

        #region Private Properties
        private IDeviceShell DeviceShell { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// change the current access level, notify completion and details
        /// </summary>
        /// <param name="accessLevel">access level</param>
        /// <param name="completeAction">complete action (null = nothing)</param>

        public void ChangeAccessLevel(AccessLevel accessLevel, Action completeAction = null)
        {
            // check if we have password device parameter
            if (_passwordDeviceParameter == null)
            {
                // Without a password parameter the level cannot change. The caller is still
                // notified so a waiting workflow can continue.
                completeAction?.Invoke();
                return;
            }

            // determine passwords
            long write;
            switch (accessLevel)
            {
                // Any level not listed, Level0 included, writes zero.
                default: write = 0x00000000; break;
                case AccessLevel.Level1: write = 0x00000001 * 0x0815; break;
                case AccessLevel.Level2: write = 0x00000001 * 0x7031622; break;
                case AccessLevel.Level3: write = 0x00000001 * 0x3A6DFF37; break;
                case AccessLevel.Level4: write = 0x00000001 * 0x30091998; break;
            }

            // flag requested access level change
            _changeAccessLevelRequested = true;

            // check device connection
            if (DeviceShell.DeviceConnectionType != DeviceConnectionType.Online) // offline?
            {
                // immediately update access level
                _passwordDeviceParameter.Value = (int)accessLevel;
                // When offline, only the local value is set and the handler applies the level. No
                // device traffic takes place.
                completeAction?.Invoke();
                return;
            }

            // change access level by password parameter
            _passwordDeviceParameter.SetWriteLock(write);
            // The write goes to the device. The read that follows confirms what the
            // device actually holds before completeAction runs, and its result reaches the handler
            // above.
            DeviceShell.Write(_passwordDeviceParameter, _passwordDeviceParameter.ToByteArray(write), true, completeAction: delegate (DeviceParameter x)
            {
                // read password again, assure that password read is the most recent
                DeviceShell.Read(_passwordDeviceParameter, addCommunicationLogEntry: false, completeAction: delegate (DeviceParameter y)
                {
                    // invoke complete action
                    completeAction?.Invoke();
                });
            });
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Update IsReadable flag of given device parameter.
        /// </summary>
        private void updateIsReadable(DeviceParameter deviceParameter, bool executeRead = true)
        {
            // update read able state of effected device parameter
            if (deviceParameter.Attributes.ContainsKey("accrea")) // readable?
            {
                // determine access rights required to read this device parameter
                if (!int.TryParse(deviceParameter.Attributes["accrea"], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int accrea))
                {
                    // An attribute that cannot be parsed requires 0x0D, so the parameter is
                    // treated as needing a high level.
                    accrea = 0x0D; // default
                }

                // check authorisation
                deviceParameter.IsReadable = (accrea <= (int)CurrentAccessLevel);
                // Reads only parameters that became readable and have never been uploaded, and
                // only when the device model is initialised.
                if (executeRead && deviceParameter.IsReadable && (deviceParameter.LastUploadTransmission == null))
                {
                    // read current value
                    if (DeviceShell.DeviceModel?.State == DeviceModelState.Initialized)
                    {
                        DeviceShell.Read(deviceParameter);
                    }
                }
            }
            else // not readable!
            {
                // A parameter without "accrea" is never readable, whatever the level.
                deviceParameter.IsReadable = false;
            }
        }

        /// <summary>
        /// Update IsWritable flag of given device parameter.
        /// </summary>
        private void updateIsWritable(DeviceParameter deviceParameter)
        {
            // update write able state of effected device parameter
            if (deviceParameter.Attributes.ContainsKey("accwri")) // writable?
            {
                // determine access rights required to write this device parameter
                if (!int.TryParse(deviceParameter.Attributes["accwri"], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int accwri))
                {
                    // An attribute that cannot be parsed requires 0x0F.
                    accwri = 0x0F; // default
                }

                // check authorisation
                deviceParameter.IsWritable = (accwri <= (int)CurrentAccessLevel);
            }
            else // not writable!
            {
                // A parameter without "accwri" is never writable, whatever the level.
                deviceParameter.IsWritable = false;
            }
        }

        #endregion
    }
}
