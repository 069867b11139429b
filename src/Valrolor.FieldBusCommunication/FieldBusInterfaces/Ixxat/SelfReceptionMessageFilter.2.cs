/*
 * Drops the echoes of frames this side has sent from batches of received frames. Add records each
 * sent message with its send time. Filter removes one received message for each matching record
 * and consumes that record, and records older than 2.5 seconds are pruned on every Add and Filter.
 * All access goes through a lock on the list's SyncRoot.
 */
using Valrolor.FieldBusCommunication.CanOpen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat
{
	internal class SelfReceptionMessageFilter
	{
		private static readonly TimeSpan ReceptionTimeOut = TimeSpan.FromSeconds(2.5);

		private List<SelfReceptionMessage> SelfReceptionMessages { get; } = new List<SelfReceptionMessage>();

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

		internal List<CanOpenMessage> Filter(List<CanOpenMessage> messages)
		{
			List<CanOpenMessage> filteredMessages = new List<CanOpenMessage>();
			lock (((ICollection)SelfReceptionMessages).SyncRoot)
			{
				RemoveTimedOutMessages();
				foreach (var message in messages)
				{
					// Matching is one for one: two identical received frames need two recorded
					// sends to both be dropped.
					var selfReceptionMessage = SelfReceptionMessages.FirstOrDefault(x => x.Message.Equals(message));
					if (selfReceptionMessage != null)
						SelfReceptionMessages.Remove(selfReceptionMessage);
					else
						filteredMessages.Add(message);
				}
			}
			return filteredMessages;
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
			// A record sent at time t is pruned once the current time passes t plus 2.5 seconds,
			// so a late echo then passes through as a real message.
			var selfReceptionMessages = SelfReceptionMessages.Where(x => x.SendTimeStampUtc + ReceptionTimeOut < DateTime.UtcNow).ToList();
			foreach (var selfReceptionMessage in selfReceptionMessages)
			{
				string description = selfReceptionMessage.Message.Description;
			}

			selfReceptionMessages.ForEach(x => SelfReceptionMessages.Remove(x));
		}

		internal class SelfReceptionMessage
		{
			internal DateTime SendTimeStampUtc { get; set; }
			internal CanOpenMessage Message { get; set; }
		}
	}
}
