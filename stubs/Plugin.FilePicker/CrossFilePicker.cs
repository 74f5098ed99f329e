// Stand-in for Plugin.FilePicker: no picker is shown; PickFile returns the file named in NextFile (the host or a
// test sets it, and it is used once), or null, as a cancelled pick does, when none is named.
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public FileData(string filePath, string fileName, byte[] dataArray) { FilePath = filePath; FileName = fileName; DataArray = dataArray; }
        public string FilePath { get; }
        public string FileName { get; }
        public byte[] DataArray { get; }
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile(string[] allowedTypes = null);
    }
}

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        /// <summary>Path of the file the next pick returns.</summary>
        public static string NextFile { get; set; }

        public static IFilePicker Current { get; } = new NamedFilePicker();

        sealed class NamedFilePicker : IFilePicker
        {
            public Task<FileData> PickFile(string[] allowedTypes = null)
            {
                string path = NextFile;
                NextFile = null;
                return Task.FromResult(path == null ? null : new FileData(path, Path.GetFileName(path), File.ReadAllBytes(path)));
            }
        }
    }
}
