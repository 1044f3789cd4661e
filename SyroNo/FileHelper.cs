using System.Reflection;

namespace SyroNo
{
    public static class FileHelper
    {
        /// <summary>
        /// This is the roaming application data folder, named after the entry assembly.
        /// "NoAssembly" is used when there is no entry assembly.
        /// </summary>
        public static string GetLocalDataFolder() => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            Assembly.GetEntryAssembly()?.GetName().Name ?? "NoAssembly");

        /// <summary>
        /// If fileName is rooted, Path.Combine returns it unchanged, so the data folder is ignored.
        /// </summary>
        public static string GetLocalDataPath(string fileName, bool assureFolderExists = true)
        {
            string localDataFolder = GetLocalDataFolder();

            if (assureFolderExists && !Directory.Exists(localDataFolder))
            {
                // Any missing parent folders are created as well.
                Directory.CreateDirectory(localDataFolder);
            }

            return Path.Combine(localDataFolder, fileName);
        }

        public static void CopyDirectory(string sourceDir, string destinationDir, bool recursive)
        {
            // https://docs.microsoft.com/en-us/dotnet/standard/io/how-to-copy-directories
            // Get information about the source directory
            var dir = new DirectoryInfo(sourceDir);

            // Check if the source directory exists
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException($"Source directory not found: {dir.FullName}");
            }

            // Cache directories before we start copying
            DirectoryInfo[] dirs = dir.GetDirectories();

            // Create the destination directory
            Directory.CreateDirectory(destinationDir);

            // Get the files in the source directory and copy to the destination directory
            foreach (FileInfo file in dir.GetFiles())
            {
                string targetFilePath = Path.Combine(destinationDir, file.Name);
                // Without overwrite, an existing target file throws and stops the copy partway
                // through.
                file.CopyTo(targetFilePath);
            }

            // If recursive and copying subdirectories, recursively call this method
            if (recursive)
            {
                foreach (DirectoryInfo subDir in dirs)
                {
                    string newDestinationDir = Path.Combine(destinationDir, subDir.Name);
                    CopyDirectory(subDir.FullName, newDestinationDir, true);
                }
            }
        }
    }
}
