/*
 * Pairs a transducer interface with a localized description, both exposed read-only.
 */
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces
{
    public interface ITransducerConfiguration
    {
        LocalizedString LocalizedDescription { get; }
        TransducerInterface TransducerInterface { get; }
    }
}
