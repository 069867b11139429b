// Stand-in for the Ixxat VCI4 .NET API (the USB-to-CAN adapter's driver) over an in-process virtual CAN bus:
// the bus access layer of an adapter. Written from the callers in 008.
using System.Collections;

namespace Ixxat.Vci4.Bal
{
    public interface IBalObject : IDisposable
    {
        /// <summary>The bus controllers of the adapter.</summary>
        IEnumerable Resources { get; }

        /// <summary>Opens an ICanControl, ICanSocket or ICanChannel on the controller at <paramref name="portNumber"/>.</summary>
        object OpenSocket(byte portNumber, Type socketType);
    }

    public interface IBalResource
    {
        byte BusPort { get; }
    }
}
