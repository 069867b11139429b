/*
 * Server subcommand values for the initiate and end responses of a block upload.
 */
namespace Valrolor.FieldBusCommunication.CanOpen
{
    public enum ServiceDataObjectUploadServerSubCommand
    {
        InitiateUploadResponse = 0x00,
        EndBlockUploadResponse = 0x01
    }
}
