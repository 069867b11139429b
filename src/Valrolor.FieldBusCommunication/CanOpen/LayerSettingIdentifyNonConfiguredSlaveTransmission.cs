/*
 * Represents the LSS identify non-configured slave frame, which goes out on the slave COB-ID
 * (0x7E4 by default) rather than the master one, with command byte 80 and no parameters. A sent
 * instance completes after SendMessages. A received instance, built by IsTransmissionStart, is
 * complete as soon as it is created.
 */
using System;

namespace Valrolor.FieldBusCommunication.CanOpen
{
  public class LayerSettingIdentifyNonConfiguredSlaveTransmission : CanOpenTransmission
  {
    public LayerSettingIdentifyNonConfiguredSlaveTransmission(ushort slaveCobId = 0x7E4, Action<ICanOpenTransmission> completeAction = null)
      : base(completeAction)
    {
      SlaveCobId = slaveCobId;
      AddPendingSendMessage(new CanOpenMessage
      {
        CanId = SlaveCobId,
        Byte0 = 80,
        Description = string.Format("LSS Identify Non Configured Slave Transmission (-)")
      });
    }

    LayerSettingIdentifyNonConfiguredSlaveTransmission(CanOpenMessage message)
      : base(null)
    {
      AddReceivedMessageToLog(message);
    }

    public ushort SlaveCobId { get; private set; }

    public static bool IsTransmissionStart(CanOpenMessage message, out LayerSettingIdentifyNonConfiguredSlaveTransmission transmission, ushort slaveCobId = 0x7E4)
    {
      // Matches only non-remote frames on the slave COB-ID with 80 in Byte0; the remaining bytes
      // are ignored.
      if (message == null || message.CanId != slaveCobId || message.Byte0 != 80 || message.IsRemoteTransmissionRequest)
      {
        transmission = null;
        return false;
      }
      transmission = new LayerSettingIdentifyNonConfiguredSlaveTransmission(message)
      {
        IsSelfInitiated = false,
        SlaveCobId = slaveCobId,
        IsComplete = true
      };
      message.Description = string.Format("LSS Identify Non Configured Slave Transmission (-)");
      return true;
    }

    public override void SendMessages(Action<CanOpenMessage> sendAction)
    {
      base.SendMessages(sendAction);
      // Sending the single frame finishes the exchange.
      IsComplete = true;
    }
  }
}
