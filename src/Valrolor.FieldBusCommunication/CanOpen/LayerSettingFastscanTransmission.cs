/*
 * Builds or recognizes a single LSS fastscan frame, a one-way message whose reply is not handled
 * here. The outgoing frame holds command byte 81, then the 32-bit id number split over Byte1 to
 * Byte4, then the checked bit, LssSub and LssNext. A self-initiated instance completes once
 * SendMessages has run. An instance that IsTransmissionStart creates from a received frame is
 * complete at once.
 */
using System;
using System.Linq;

namespace Valrolor.FieldBusCommunication.CanOpen
{
  public class LayerSettingFastscanTransmission : CanOpenTransmission
  {

    public LayerSettingFastscanTransmission(UInt32 idNumber, byte bitChecked, byte lssSub, byte lssNext, ushort masterCobId = 0x7E5, Action<ICanOpenTransmission> completeAction = null)
      : base(completeAction)
    {
      IdNumber = idNumber;
      BitChecked = bitChecked;
      LssSub = lssSub;
      LssNext = lssNext;
      MasterCobId = masterCobId;

      // BitConverter uses the machine's byte order; on a little-endian host, 0x12345678 gives
      // Byte1 0x78, Byte2 0x56, Byte3 0x34 and Byte4 0x12.
      var bytes = BitConverter.GetBytes(IdNumber);
      AddPendingSendMessage(new CanOpenMessage
      {
        CanId = MasterCobId,
        Byte0 = 81,
        Byte1 = bytes.First(),
        Byte2 = bytes.Skip(1).First(),
        Byte3 = bytes.Skip(2).First(),
        Byte4 = bytes.Skip(3).First(),
        Byte5 = BitChecked,
        Byte6 = LssSub,
        Byte7 = LssNext,
        Description = string.Format("LSS Fastscan Transmission (id number: {0}, bit checked: {1}, lss sub: {2}, lss next: {3})", idNumber, bitChecked, lssSub, lssNext)
      });
    }

    LayerSettingFastscanTransmission(CanOpenMessage message)
      : base(null)
    {
      AddReceivedMessageToLog(message);
    }

    public UInt32 IdNumber { get; private set; }
    public byte BitChecked { get; private set; }
    public byte LssSub { get; private set; }
    public byte LssNext { get; private set; }
    public ushort MasterCobId { get; private set; }

    public static bool IsTransmissionStart(CanOpenMessage message, out LayerSettingFastscanTransmission transmission, ushort masterCobId = 0x7E5)
    {
      // All seven data bytes must be present, since each one is read below.
      if (message == null || message.CanId != masterCobId || message.Byte0 != 81 || message.Byte1 == null || message.Byte2 == null || message.Byte3 == null || message.Byte4 == null || message.Byte5 == null || message.Byte6 == null || message.Byte7 == null || message.IsRemoteTransmissionRequest)
      {
        transmission = null;
        return false;
      }

      transmission = new LayerSettingFastscanTransmission(message)
      {
        IsSelfInitiated = false,
        IdNumber = BitConverter.ToUInt32(new byte[] { message.Byte1.Value, message.Byte2.Value, message.Byte3.Value, message.Byte4.Value }, 0),
        BitChecked = message.Byte5.Value,
        LssSub = message.Byte6.Value,
        LssNext = message.Byte7.Value,
        MasterCobId = masterCobId,
        IsComplete = true
      };
      message.Description = string.Format("LSS Fastscan Transmission (id number: {0}, bit checked: {1}, lss sub: {2}, lss next: {3})", transmission.IdNumber, transmission.BitChecked, transmission.LssSub, transmission.LssNext);
      return true;
    }

    public override void SendMessages(Action<CanOpenMessage> sendAction)
    {
      base.SendMessages(sendAction);
      // No reply is awaited, so sending the frame ends the exchange.
      IsComplete = true;
    }
  }
}
