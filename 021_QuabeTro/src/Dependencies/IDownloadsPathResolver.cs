/*
 * Declares a single-method contract that returns a downloads path string.
 */
namespace QuabeTro.Dependencies
{
    public interface IDownloadsPathResolver
    {
        string GetDownloadsPath();
    }
}
