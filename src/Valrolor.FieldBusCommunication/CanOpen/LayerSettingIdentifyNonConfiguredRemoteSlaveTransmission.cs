/*
 * Represents the LSS identify non-configured remote slave request: a frame on the master COB-ID
 * whose only content is command byte 76. The sending instance is complete after SendMessages. An
 * instance parsed from a received frame by IsTransmissionStart is complete immediately, since no
 * reply is tracked.
 */
using System;

namespace Valrolor.FieldBusCommunication.CanOpen
{
  public class LayerSettingIdentifyNonConfiguredRemoteSlaveTransmission : CanOpenTransmission
  {
    public LayerSettingIdentifyNonConfiguredRemoteSlaveTransmission(ushort masterCobId = 0x7E5, Action<ICanOpenTransmission> completeAction = null)
      : base(completeAction)
    {
      MasterCobId = masterCobId;
      AddPendingSendMessage(new CanOpenMessage
      {
        CanId = MasterCobId,
        Byte0 = 76,
        Description = string.Format("LSS Identify Non Configured Remote Slave Transmission (-)")
      });
    }

    LayerSettingIdentifyNonConfiguredRemoteSlaveTransmission(CanOpenMessage message)
      : base(null)
    {
      AddReceivedMessageToLog(message);
    }

    public ushort MasterCobId { get; private set; }

    public static bool IsTransmissionStart(CanOpenMessage message, out LayerSettingIdentifyNonConfiguredRemoteSlaveTransmission transmission, ushort masterCobId = 0x7E5)
    {
      // Any non-remote frame on the master COB-ID with 76 in Byte0 matches; the other data bytes
      // are not inspected.
      if (message == null || message.CanId != masterCobId || message.Byte0 != 76 || message.IsRemoteTransmissionRequest)
      {
        transmission = null;
        return false;
      }
      transmission = new LayerSettingIdentifyNonConfiguredRemoteSlaveTransmission(message)
      {
        IsSelfInitiated = false,
        MasterCobId = masterCobId,
        IsComplete = true
      };
      message.Description = string.Format("LSS Identify Non Configured Remote Slave Transmission (-)");
      return true;
    }

    public override void SendMessages(Action<CanOpenMessage> sendAction)
    {
      base.SendMessages(sendAction);
      // Completion is set unconditionally after the base send, because the exchange has no second
      // step.
      IsComplete = true;
    }
  }
}
