using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valrolor.FieldBusCommunication.CanOpen;

namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat
{
    /// <summary>
    /// In many cases, especially when using a USB CAN stick, the master receives his own sent frames.
    /// We filter out those frames in this class.
    /// </summary>
    internal class SelfReceptionMessageFilter
    {
        /// <summary>
        /// Sent frames with no echo within 2.5 s are dropped, so a lost echo cannot later suppress
        /// a genuine received frame equal to it.
        /// </summary>
        private static readonly TimeSpan ReceptionTimeOut = TimeSpan.FromSeconds(2.5);

        private List<SelfReceptionMessage> SelfReceptionMessages { get; } = new List<SelfReceptionMessage>();

        /// <summary>
        /// Call this once per sent frame. Each entry cancels exactly one equal received frame.
        /// </summary>
        internal void Add(CanOpenMessage message)
        {
            lock (((ICollection)SelfReceptionMessages).SyncRoot)
            {
                SelfReceptionMessages.Add(new SelfReceptionMessage()
                {
                    SendTimeStampUtc = DateTime.UtcNow,
                    Message = message
                });

                RemoveTimedOutMessages();
            }
        }

        /// <summary>
        /// Keeps the received order. Matching uses CanOpenMessage.Equals and consumes the oldest
        /// matching entry. Two equal sent frames absorb two equal received ones, and a third passes
        /// through.
        /// </summary>
        internal List<CanOpenMessage> Filter(List<CanOpenMessage> messages)
        {
            var result = new List<CanOpenMessage>();

            lock (((ICollection)SelfReceptionMessages).SyncRoot)
            {
                // Expired first, so stale entries cannot swallow frames.
                RemoveTimedOutMessages();

                foreach (var message in messages)
                {
                    // Search received message within the self-reception list
                    var selfReceptionMessage = SelfReceptionMessages
                        .FirstOrDefault(x => x.Message.Equals(message));

                    // If found, the message will be removed from self-reception list else add it to result
                    if (selfReceptionMessage != null)
                    {
                        SelfReceptionMessages.Remove(selfReceptionMessage);
                    }
                    else
                    {
                        result.Add(message);
                    }
                }
            }

            return result;
        }

        internal void Clear()
        {
            lock (((ICollection)SelfReceptionMessages).SyncRoot)
            {
                SelfReceptionMessages.Clear();
            }
        }

        private void RemoveTimedOutMessages()
        {
            // Remove timed out messages
            var messagesForRemove = SelfReceptionMessages
                .Where(x => x.SendTimeStampUtc + ReceptionTimeOut < DateTime.UtcNow)
                .ToList();

            foreach (var msg in messagesForRemove)
            {
                // ReSharper disable once UnusedVariable
                var msgr = msg.Message.Description;
            }

            // Removed after collecting, since removing inside the Where enumeration would throw.
            messagesForRemove.ForEach(x => SelfReceptionMessages.Remove(x));
        }

        /// <summary>
        /// Pairs a sent frame with its UTC send time, which is used for the timeout.
        /// </summary>
        internal class SelfReceptionMessage
        {
            internal DateTime SendTimeStampUtc { get; set; }
            internal CanOpenMessage Message { get; set; }
        } //Class SelfReceptionMessage
    } //Class SelfReceptionMessageFilter
} //Namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat
