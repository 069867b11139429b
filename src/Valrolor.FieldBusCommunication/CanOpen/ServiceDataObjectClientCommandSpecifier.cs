namespace Valrolor.FieldBusCommunication.CanOpen
{
    /// <summary>
    /// SDO client command specifier values; the comments show each value in hex and binary.
    /// </summary>
    public enum ServiceDataObjectClientCommandSpecifier
    {
        DownloadSegmentRequest = 0x00,
        // 0x00
        // 0b0000_0000

        InitiateDownloadRequest = 0x01,
        // 0x01
        // 0b0000_0001

        InitiateUploadRequest = 0x02,
        // 0x02
        // 0b0000_0010

        UploadSegmentRequest = 0x03,
        // 0x03
        // 0b0000_0011

        BlockUpload = 0x05,
        // 0x05
        // 0b0000_0101

        BlockDownload = 0x06
        // 0x06
        // 0b0000_0110
    }
}
