/*
 * Common contract for a single fieldbus exchange. It holds the target address, completion and
 * time-out flags, a session tag, a time-out period, timestamps for enqueue, start, end, completion
 * and last traffic, the executed transmission, a completion callback, and a read-only log of its
 * messages.
 */
using System;
using System.Collections.ObjectModel;

namespace Valrolor.FieldBusCommunication
{
    public interface IFieldBusTransmission
    {
        int? InvolvedAddress { get; }

        bool IsComplete { get; }

        bool IsTimedOut { get; }

        bool IsDetectDeviceTransmission { get; }

        string UniqueId { get; }

        string Session { get; set; }

        TimeSpan TimeOutPeriod { get; set; }

        DateTime LastCommunicationTimeStamp { get; set; }

        DateTime EnqueueTimeStamp { get; set; }

        DateTime StartTimeStamp { get; set; }

        DateTime EndTimeStamp { get; set; }

        DateTime CompleteTimeStamp { get; set; }

        IFieldBusTransmission ExecutedTransmission { get; }

        Action<IFieldBusTransmission> CompleteAction { get; }

        ReadOnlyCollection<FieldBusMessageLogEntry> MessageLog { get; }

        bool HandleTimeOut();
    }
}
