namespace Valrolor.FieldBusCommunication.CanOpen
{
    /// <summary>
    /// Default COB-IDs of the predefined connection set and the size of a standard CAN frame.
    /// </summary>
    public static class CanOpenConstants
    {
        public const ushort SdoServerCobId = 0x580;

        public const ushort SdoClientCobId = 0x600;

        public const ushort SynchronizationObjectCobId = 0x80;

        public const int StandardCanMessageSize = 8;
    }
}
