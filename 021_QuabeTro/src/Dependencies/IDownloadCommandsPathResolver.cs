/*
 * Declares a contract whose implementer supplies a downloads path string.
 */
namespace QuabeTro.Dependencies
{
    public interface IDownloadCommandsPathResolver
    {
        string GetDownloadsPath();
    }
}
