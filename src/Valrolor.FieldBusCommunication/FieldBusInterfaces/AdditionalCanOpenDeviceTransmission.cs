/*
 * Matches an incoming CANopen message against new transmissions rebuilt from earlier SDO uploads.
 * Only uploads with no abort code and at least one received message are used. Each candidate wraps
 * the original and a fresh transmission that the interface builds from the original's first logged
 * message, and the first candidate that accepts the message is returned. Afterwards the wrapper
 * hands every message to the fresh transmission and copies its completion state.
 */
using System.Collections.Generic;
using System.Linq;
using Valrolor.FieldBusCommunication.CanOpen;

namespace Valrolor.FieldBusCommunication.FieldBusInterfaces
{
    public class AdditionalCanOpenDeviceTransmission : CanOpenTransmission
    {
        private AdditionalCanOpenDeviceTransmission(ICanOpenTransmission originalTransmission, ICanOpenTransmission additionalTransmission)
            : base(null)
        {
            OriginalTransmission = originalTransmission;
            AdditionalTransmission = additionalTransmission;
            // The fresh transmission uses the original's timeout rather than its own default.
            AdditionalTransmission.TimeOutPeriod = OriginalTransmission.TimeOutPeriod;
            // The wrapper's log starts with the original's first logged message.
            AddReceivedMessageToLog(OriginalTransmission.MessageLog.Select(x => x.Message).FirstOrDefault());
        }

        public ICanOpenTransmission OriginalTransmission { get; private set; }
        
        public ICanOpenTransmission AdditionalTransmission { get; private set; }

        public override byte? InvolvedNodeId
        {
            // Node id comes from the fresh transmission, not the original.
            get { return AdditionalTransmission.InvolvedNodeId; }
        }

        public static bool IsAdditionalTransmission(
            out AdditionalCanOpenDeviceTransmission transmission,
            IList<ICanOpenTransmission> originalTransmissions,
            CanOpenInterface canOpenInterface,
            CanOpenMessage message)
        {
            foreach (var originalTransmission in originalTransmissions.OfType<ServiceDataObjectUploadTransmission>()
                .Where(x => x.AbortCode == null && x.MessageLog.Any(y => y.Type == FieldBusMessageLogEntryType.ReceivedMessage)))
            {
                var canopenOriginalMessage = originalTransmission.MessageLog.Select(x => x.Message).OfType<CanOpenMessage>().FirstOrDefault();
                // Returns null when the interface cannot build a transmission from that message;
                // such originals are skipped.
                var additionalTransmission = canOpenInterface.CreateNewTransmission(canopenOriginalMessage, false);
                
                if (additionalTransmission == null)
                {
                    continue;
                }

                var additionalCanOpenDeviceTransmission = new AdditionalCanOpenDeviceTransmission(originalTransmission, additionalTransmission);
                // Candidates that reject the message are dropped, and later originals are still
                // tried in list order.
                if (additionalCanOpenDeviceTransmission.ProcessMessage(message))
                {
                    transmission = additionalCanOpenDeviceTransmission;
                    return true;
                }
            }

            transmission = null;
            return false;
        }

        public override bool ProcessMessage(CanOpenMessage message)
        {
            var returnValue = AdditionalTransmission.ProcessMessage(message);
            
            if (returnValue)
            {
                // Only accepted messages are added to the wrapper's log.
                AddReceivedMessageToLog(message);
            }

            // Completion is mirrored on every call, whether or not the message was accepted.
            IsComplete = AdditionalTransmission.IsComplete;

            return returnValue;
        }
    }
}
