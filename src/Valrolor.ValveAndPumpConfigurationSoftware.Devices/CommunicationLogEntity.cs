/*
 * Represents one logged device communication: its type, parameter, raw value text, message lines
 * and error state. It is built with the ids of the field-bus transmissions it expects, each id
 * starting with an empty slot. Each Update fills the matching slot and rebuilds the message lines
 * from every received transmission. Update also appends read values and records SDO aborts. Once
 * every slot is filled it empties the id list, which tells CommunicationLog the entry is complete.
 * Setters raise a change notice only when the value really changes.
 */
using System.Collections.Generic;
using System.Linq;
using Valrolor.Common;
using Valrolor.FieldBusCommunication;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public class CommunicationLogEntity : NotifyPropertyChangedItem
    {
        private string _errorMessage;
        private bool isError = false;
        private string _rawValueAsString = string.Empty;
        private IList<string> _messages = new List<string>();
        /// <summary>
        /// The first two constructors replace this list with the caller's list, keeping the same
        /// reference. Clearing it in Update therefore also empties the list passed in. The
        /// message-based constructor keeps the empty default.
        /// </summary>
        internal IList<string> UniqueTransmissionIds { get; } = new List<string>();
        /// <summary>
        /// One slot per expected id, null until that transmission arrives through Update.
        /// </summary>
        private Dictionary<string, IFieldBusTransmission> FieldBusTransmissions { get; } = new Dictionary<string, IFieldBusTransmission>();

        public CommunicationLogEntity(CommunicationType type, DeviceParameter deviceParameter, IList<string> uniqueTransmissionIds, IList<byte> byteValue=null)
        {
            Type = type;
            DeviceParameter = deviceParameter;
            UniqueTransmissionIds = uniqueTransmissionIds;
            // Dictionary.Add throws ArgumentException if the same id appears twice in the list.
            UniqueTransmissionIds.ToList().ForEach(x => FieldBusTransmissions.Add(x, null));

            if (byteValue != null)
            {
                var convertedByteValue = DeviceParameter.FromByteArray(byteValue);
                if (convertedByteValue != null)
                {
                    RawValueAsString = deviceParameter.SelectedValueNotation.ConvertToString(convertedByteValue);
                }
                else
                {
                    // A failed conversion leaves the text empty. Since that equals the initial
                    // value, no change notice is raised.
                    RawValueAsString = "";
                }
            }
            else
            {
                // Without bytes, only a write gets its raw value from the parameter's current
                // ObjectValue. A read starts empty and is filled by Update.
                if (type == CommunicationType.Write)
                {
                    // set raw value for writes of parameter
                    RawValueAsString = deviceParameter.SelectedValueNotation.ConvertToString(deviceParameter.ObjectValue);
                }
            }
        }

        /// <summary>
        /// Used without a device parameter, so DeviceParameter stays null and the raw text is taken
        /// as given.
        /// </summary>
        public CommunicationLogEntity(CommunicationType type, IList<string> uniqueTransmissionIds, string rawValueAsString)
        {
            Type = type;
            UniqueTransmissionIds = uniqueTransmissionIds;
            UniqueTransmissionIds.ToList().ForEach(x => FieldBusTransmissions.Add(x, null));
            RawValueAsString = rawValueAsString;
        }

        /// <summary>
        /// Has no transmission ids, so it never enters CommunicationLog's incomplete list. Each
        /// line reads "[HH:mm:ss.fff] message (Type)", using the message timestamp and the
        /// communication type name.
        /// </summary>
        public CommunicationLogEntity(CommunicationType type, IList<FieldBusMessage> messages, string rawValueAsString)
        {
            Type = type;
            RawValueAsString = rawValueAsString;
            Messages = new List<string>();
            foreach (var message in messages)
            {
                Messages.Add(string.Format("[{0:HH:mm:ss.fff}] {1} ({2})", message.TransmissionTimeStamp, message, type.ToString()));
            }
        }

        /// <summary>
        /// Lets bindings refer to the whole entry. Update raises a notice for Self so that such
        /// bindings refresh.
        /// </summary>
        public CommunicationLogEntity Self
        {
            get { return this; }
        }

        public CommunicationType Type { get; private set; }

        public string RawValueAsString
        {
            get { return _rawValueAsString; }
            private set
            {
                if (value != _rawValueAsString)
                {
                    _rawValueAsString = value;
                    OnPropertyChanged(nameof(RawValueAsString));
                }
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            private set
            {
                if (value != _errorMessage)
                {
                    _errorMessage = value;
                    OnPropertyChanged(nameof(ErrorMessage));
                }
            }
        }
        
        public DeviceParameter DeviceParameter { get; private set; }

        public IList<string> Messages
        {
            get { return _messages; }
            private set
            {
                if (value != _messages)
                {
                    _messages = value;
                    OnPropertyChanged(nameof(Messages));
                }
            }
        }

        public bool IsError
        {
            get { return isError; }
            set
            {
                if (value != isError)
                {
                    isError = value;
                    OnPropertyChanged("IsError");
                }
            }
        }

        internal void Update(IFieldBusTransmission fieldBusTransmission)
        {
            // Transmissions this entry did not expect are ignored.
            if (FieldBusTransmissions.ContainsKey(fieldBusTransmission?.UniqueId) == false)
            {
                return;
            }
            FieldBusTransmissions[fieldBusTransmission.UniqueId] = fieldBusTransmission;
            if (Type == CommunicationType.Read)
            {
                var objectUpload = fieldBusTransmission as IServiceDataObjectUploadTransmission;
                if (objectUpload != null)
                {
                    if (objectUpload.AbortCode == null)
                    {
                        var convertedByteArray = this.DeviceParameter.FromByteArray(objectUpload.Data);

                        if (convertedByteArray != null)
                        {
                            try
                            {
                                // Appends rather than assigns, so a read spread over several
                                // uploads joins their texts. A conversion exception is swallowed,
                                // and the text keeps what it already had.
                                RawValueAsString += this.DeviceParameter.SelectedValueNotation.ConvertToString(convertedByteArray);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            var messages = new List<string>();
            // Messages are rebuilt from all received transmissions in dictionary order, not just
            // the new one, and assigned as a new list so the change notice fires.
            foreach (var fieldBusTransmissionItem in FieldBusTransmissions.Where(x => x.Value != null))
            {
                messages.AddRange(CreateMessages(fieldBusTransmissionItem.Value));
            }
            Messages = messages;

            var objectTransmission = fieldBusTransmission as IServiceDataObjectTransmission;
            // ErrorMessage is set on any abort, but IsError follows IsAbortError. An abort can
            // therefore carry a message without counting as an error.
            if ((objectTransmission != null) && (objectTransmission.AbortCode != null))
            {
                ErrorMessage = objectTransmission.AbortCode.ToString();
                IsError = objectTransmission.IsAbortError;
            }

            // Completion happens when every expected slot is filled. Clearing both collections
            // makes later Update calls return early.
            if (FieldBusTransmissions.All(x => x.Value != null) == true)
            {
                UniqueTransmissionIds.Clear();
                FieldBusTransmissions.Clear();
            }
            OnPropertyChanged(nameof(Self));
        }

        /// <summary>
        /// One line per message-log entry, in the same bracketed time format as the message-based
        /// constructor.
        /// </summary>
        private static IList<string> CreateMessages(IFieldBusTransmission fieldBusTransmission)
        {
            var result = new List<string>();
            fieldBusTransmission.MessageLog.ToList().ForEach(x =>
            {
                result.Add(string.Format("[{0:HH:mm:ss.fff}] {1} ({2})", x.Message.TransmissionTimeStamp, x.Message, getTypeString(x.Type)));
            });
            return result;
        }

        private static string getTypeString(FieldBusMessageLogEntryType type)
        {
            switch (type)
            {
                case FieldBusMessageLogEntryType.SendMessage:
                    {
                        return Resources.CommunicationLogEntity_SendType;
                    }
                case FieldBusMessageLogEntryType.ReceivedMessage:
                    {
                        return Resources.CommunicationLogEntity_ReceivedType;
                    }
            }
            // Types other than send and receive fall back to the enum name.
            return type.ToString();
        }
    }
}
