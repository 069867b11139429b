/*
 * Client subcommand values for block upload: initiate, end, block response, and the request that
 * starts the upload.
 */
namespace Valrolor.FieldBusCommunication.CanOpen
{
    public enum ServiceDataObjectUploadClientSubCommand
    {
        InitiateUploadRequest = 0x00,
        EndBlockUploadRequest = 0x01,
        BlockUploadResponse = 0x02,
        StartUpload = 0x03
    }
}
