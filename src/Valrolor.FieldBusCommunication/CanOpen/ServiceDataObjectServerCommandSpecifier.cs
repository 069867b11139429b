namespace Valrolor.FieldBusCommunication.CanOpen
{
    /// <summary>
    /// SDO server command specifier values, hex and binary shown below each.
    /// </summary>
    public enum ServiceDataObjectServerCommandSpecifier
    {
        UploadSegmentResponse = 0x00,
        // 0x00
        // 0b0000_0000

        DownloadSegmentResponse = 0x01,
        // 0x01
        // 0b0000_0001

        InitiateUploadResponse = 0x02,
        // 0x02
        // 0b0000_0010

        InitiateDownloadResponse = 0x03,
        // 0x03
        // 0b0000_0011

        BlockDownload = 0x05,
        // 0x05
        // 0b0000_0101

        BlockUpload = 0x06,
        // 0x06
        // 0b0000_0110
    }
}
