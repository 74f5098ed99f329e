namespace QuabeTro
{
    /// <summary>
    /// The phone's folders and files, asked for through DependencyService; each platform
    /// registers its own implementation.
    /// </summary>
    public interface IDirectory
    {
        /// <summary>
        /// Path of the log file.
        /// </summary>
        string GetLogsDir();
        /// <summary>
        /// Path of the app's database file.
        /// </summary>
        string GetDatabasePath();
        /// <summary>
        /// Path of the database file of the given name.
        /// </summary>
        string GetDatabasePath(string name);
        void DeleteFile(string path);
        string GetParamsDir();
        string getProtocolDir();
        string getStatisticDir();
        string CreatePathToFile(string dir, string fileName);
        /// <summary>
        /// Maps a path handed out by the file picker to a real file path, or null.
        /// </summary>
        string GetActualPathFromFile(string path);
    }
}
