/*
 * Handles one LSS configure node-id exchange, either as requester or as responder. The public
 * constructor queues command byte 17 with the new node id on the master COB-ID. ProcessMessage
 * then completes the instance from a reply on the slave COB-ID whose Byte1 and Byte2 carry the
 * error code and specific error. On the responding side, IsTransmissionStart parses the request
 * into a non-self-initiated instance and HandleTransmission queues the reply, with completion
 * deferred until SendMessages runs.
 */
using System;

namespace Valrolor.FieldBusCommunication.CanOpen
{
  public class LayerSettingConfigureNodeIdTransmission : CanOpenTransmission
  {
    /// <summary>
    /// The request frame carries only Byte0 and Byte1. The defaults 0x7E5 and 0x7E4 are the master
    /// and slave COB-IDs that the static parser and ProcessMessage check against.
    /// </summary>
    public LayerSettingConfigureNodeIdTransmission(byte nodeId, ushort masterCobId = 0x7E5, ushort slaveCobId = 0x7E4, Action<ICanOpenTransmission> completeAction = null)
      : base(completeAction)
    {
      NodeId = nodeId;
      MasterCobId = masterCobId;
      SlaveCobId = slaveCobId;
      AddPendingSendMessage(new CanOpenMessage
      {
        CanId = MasterCobId,
        Byte0 = 17,
        Byte1 = nodeId,
        Description = string.Format("LSS Configure Node Id Transmission START (node id: {0})", nodeId)
      });
    }

    LayerSettingConfigureNodeIdTransmission(CanOpenMessage message)
      : base(null)
    {
      AddReceivedMessageToLog(message);
    }

    public byte? NodeId { get; private set; }

    public byte? ErrorCode { get; private set; }

    public byte? SpecificError { get; private set; }

    public ushort MasterCobId { get; private set; }

    public ushort SlaveCobId { get; private set; }

    bool IsCompleteAfterSend { get; set; }

    public static bool IsTransmissionStart(CanOpenMessage message, out LayerSettingConfigureNodeIdTransmission transmission, ushort masterCobId = 0x7E5, ushort slaveCobId = 0x7E4)
    {
      // Unlike the reply check, a request needs only Byte1, because the request frame has no
      // second data byte.
      if (message == null || message.CanId != masterCobId || message.Byte0 != 17 || message.Byte1 == null || message.IsRemoteTransmissionRequest)
      {
        transmission = null;
        return false;
      }
      transmission = new LayerSettingConfigureNodeIdTransmission(message)
      {
        IsSelfInitiated = false,
        NodeId = message.Byte1.Value,
        MasterCobId = masterCobId,
        SlaveCobId = slaveCobId
      };
      message.Description = string.Format("LSS Configure Node Id Transmission START (node id: {0})", transmission.NodeId);
      return true;
    }

    public void HandleTransmission(byte errorCode, byte specificError)
    {
      ErrorCode = errorCode;
      SpecificError = specificError;
      AddPendingSendMessage(new CanOpenMessage
      {
        CanId = this.SlaveCobId,
        Byte0 = 17,
        Byte1 = this.ErrorCode.Value,
        Byte2 = this.SpecificError.Value,
        Description = string.Format("LSS Configure Node Id Transmission END (error code: {0}, specific error: {1})", errorCode, specificError)
      });
      // Defers completion to SendMessages and stops ProcessMessage from accepting a reply for this
      // instance.
      this.IsCompleteAfterSend = true;
    }

    public override bool ProcessMessage(CanOpenMessage message)
    {
      // A reply is accepted only once, only on the slave COB-ID, and only with byte 17 and both
      // result bytes present; otherwise the method returns false and changes no state.
      if (IsComplete || this.IsCompleteAfterSend || message == null || message.CanId != this.SlaveCobId || message.Byte0 != 17 || message.Byte1 == null || message.Byte2 == null || message.IsRemoteTransmissionRequest)
      {
        return false;
      }
      this.ErrorCode = message.Byte1.Value;
      this.SpecificError = message.Byte2.Value;
      this.IsComplete = true;
      this.AddReceivedMessageToLog(message);
      message.Description = string.Format("LSS Configure Node Id Transmission END (error code: {0}, specific error: {1})", this.ErrorCode, this.SpecificError);
      return true;
    }

    public override void SendMessages(Action<CanOpenMessage> sendAction)
    {
      base.SendMessages(sendAction);

      if (this.IsCompleteAfterSend)
      {
        IsComplete = true;
      }
    }

  }
}
