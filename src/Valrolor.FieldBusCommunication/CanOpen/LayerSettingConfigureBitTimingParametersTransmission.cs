/*
 * Models one LSS configure bit timing parameters exchange in two roles. As requester, the public
 * constructor queues a frame on the master COB-ID with command byte 19, the table selector and the
 * table index. ProcessMessage later completes it from the matching reply on the slave COB-ID. As
 * responder, IsTransmissionStart recognizes such a request and builds a non-self-initiated
 * instance, and HandleTransmission queues the reply, which completes the instance once
 * SendMessages has run. ErrorCode and SpecificError stay null until a reply is received or
 * supplied.
 */
using System;

namespace Valrolor.FieldBusCommunication.CanOpen
{
  public class LayerSettingConfigureBitTimingParametersTransmission : CanOpenTransmission
  {
    public LayerSettingConfigureBitTimingParametersTransmission(byte tableSelector, byte tableIndex, ushort masterCobId = 0x7E5, ushort slaveCobId = 0x7E4, Action<ICanOpenTransmission> completeAction = null)
      : base(completeAction)
    {
      this.TableSelector = tableSelector;
      this.TableIndex = tableIndex;
      this.MasterCobId = masterCobId;
      this.SlaveCobId = slaveCobId;
      this.AddPendingSendMessage(new CanOpenMessage
      {
        CanId = this.MasterCobId,
        Byte0 = 19,
        Byte1 = tableSelector,
        Byte2 = tableIndex,
        Description = string.Format("LSS Configure Bit Timing Parameters Transmission START (table selector: {0}, table index: {1})", tableSelector, tableIndex)
      });
    }

    /// <summary>
    /// Used only by IsTransmissionStart: it logs the received request, and the caller's object
    /// initializer fills in the fields.
    /// </summary>
    LayerSettingConfigureBitTimingParametersTransmission(CanOpenMessage message)
      : base(null)
    {
      AddReceivedMessageToLog(message);
    }

    public byte? TableSelector { get; private set; }

    public byte? TableIndex { get; private set; }

    public byte? ErrorCode { get; private set; }

    public byte? SpecificError { get; private set; }

    public ushort MasterCobId { get; private set; }

    public ushort SlaveCobId { get; private set; }

    /// <summary>
    /// Set by HandleTransmission, so that the next SendMessages call finishes the exchange and
    /// ProcessMessage ignores any further replies.
    /// </summary>
    bool IsCompleteAfterSend { get; set; }

    public static bool IsTransmissionStart(CanOpenMessage message, out LayerSettingConfigureBitTimingParametersTransmission transmission, ushort masterCobId = 0x7E5, ushort slaveCobId = 0x7E4)
    {
      // A request needs the master COB-ID, byte 19 in Byte0 and both table bytes, and must not be
      // a remote frame; anything else yields false with a null transmission.
      if (message == null || message.CanId != masterCobId || message.Byte0 != 19 || message.Byte1 == null || message.Byte2 == null || message.IsRemoteTransmissionRequest)
      {
        transmission = null;
        return false;
      }
      transmission = new LayerSettingConfigureBitTimingParametersTransmission(message)
      {
        IsSelfInitiated = false,
        TableSelector = message.Byte1.Value,
        TableIndex = message.Byte2.Value,
        MasterCobId = masterCobId,
        SlaveCobId = slaveCobId
      };
      message.Description = string.Format("LSS Configure Bit Timing Parameters Transmission START (table selector: {0}, table index: {1})", transmission.TableSelector, transmission.TableIndex);
      return true;
    }

    public void HandleTransmission(byte errorCode, byte specificError)
    {
      ErrorCode = errorCode;
      SpecificError = specificError;
      AddPendingSendMessage(new CanOpenMessage
      {
        CanId = this.SlaveCobId,
        Byte0 = 19,
        Byte1 = this.ErrorCode.Value,
        Byte2 = this.SpecificError.Value,
        Description = string.Format("LSS Configure Bit Timing Parameters Transmission END (error code: {0}, specific error: {1})", errorCode, specificError)
      });
      this.IsCompleteAfterSend = true;
    }

    public override bool ProcessMessage(CanOpenMessage message)
    {
      // Only the first matching reply counts: after completion, or after HandleTransmission has
      // queued a reply, every message returns false and the state is left untouched.
      if (IsComplete || this.IsCompleteAfterSend || message == null || message.CanId != this.SlaveCobId || message.Byte0 != 19 || message.Byte1 == null || message.Byte2 == null || message.IsRemoteTransmissionRequest)
      {
        return false;
      }
      this.ErrorCode = message.Byte1.Value;
      this.SpecificError = message.Byte2.Value;
      this.IsComplete = true;
      this.AddReceivedMessageToLog(message);
      message.Description = string.Format("LSS Configure Bit Timing Parameters Transmission END (error code: {0}, specific error: {1})", this.ErrorCode, this.SpecificError);
      return true;
    }

    public override void SendMessages(Action<CanOpenMessage> sendAction)
    {
      base.SendMessages(sendAction);

      // Completion waits for the send, so a responder's reply is passed to sendAction before the
      // exchange reports complete; a requester stays incomplete here until ProcessMessage accepts
      // the reply.
      if (this.IsCompleteAfterSend)
      {
        IsComplete = true;
      }
    }

  }
}
