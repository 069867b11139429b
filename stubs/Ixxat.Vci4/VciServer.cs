// Stand-in for the Ixxat VCI4 .NET API (the USB-to-CAN adapter's driver) over an in-process virtual CAN bus:
// the driver entry point, the device list and the message factory. Written from the callers in 008.
using System.Collections;
using Ixxat.Vci4.Bal;
using Ixxat.Vci4.Bal.Can;
using Ixxat.Vci4.Simulation;

namespace Ixxat.Vci4
{
    /// <summary>Entry point of the driver.</summary>
    public sealed class VciServer
    {
        private static readonly VciServer _instance = new VciServer();

        public static VciServer Instance() => _instance;

        public VciDeviceManager DeviceManager => new VciDeviceManager();

        public MessageFactory MsgFactory { get; } = new MessageFactory();
    }

    public sealed class VciDeviceManager : IDisposable
    {
        public VciDeviceList GetDeviceList() => new VciDeviceList();

        public void Dispose()
        {
        }
    }

    /// <summary>The adapters present: always the one virtual USB-to-CAN adapter on <see cref="VirtualCanBus.Current"/>.</summary>
    public sealed class VciDeviceList : IEnumerable, IDisposable
    {
        /// <summary>The event is set when an adapter arrives or leaves; the one virtual adapter never does.</summary>
        public void AssignEvent(AutoResetEvent changeEvent)
        {
        }

        public IEnumerator GetEnumerator()
        {
            yield return VirtualUsbToCanAdapter.Instance;
        }

        public void Dispose()
        {
        }
    }

    public sealed class MessageFactory
    {
        public object CreateMsg(Type messageType)
        {
            if (messageType != typeof(ICanMessage))
            {
                throw new VciException($"No message of type {messageType} can be created");
            }
            return new CanMessage();
        }
    }

    public interface IVciDevice
    {
        object UniqueHardwareId { get; }
        string Description { get; }
        IBalObject OpenBusAccessLayer();
    }

    public class VciException : Exception
    {
        public VciException(string message) : base(message)
        {
        }
    }
}
