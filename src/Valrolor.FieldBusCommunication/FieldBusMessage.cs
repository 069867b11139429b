using System;

namespace Valrolor.FieldBusCommunication
{
    /// <summary>
    /// One message on a field bus with the time it was sent or received and its processing state.
    /// Its text form is given by the derived message.
    /// </summary>
    public abstract class FieldBusMessage
    {
        public DateTime TransmissionTimeStamp { get; set; }

        public FieldBusMessageState ProcessingState { get; set; }

        public virtual string Description { get; internal set; }

        /// <summary>
        /// Hash of this instance, independent of the message content.
        /// </summary>
        protected int HashCode => base.GetHashCode();

        protected abstract string GetMessageAsString();

        public override string ToString()
        {
            return GetMessageAsString();
        }
    }
}
