/*
 * Server subcommand values for block download: the initiate, end and block responses.
 */
namespace Valrolor.FieldBusCommunication.CanOpen
{
    public enum ServiceDataObjectDownloadServerSubCommand
    {
        InitiateDownloadResponse = 0x00,
        EndBlockDownloadResponse = 0x01,
        BlockDownloadResponse = 0x02
    }
}
