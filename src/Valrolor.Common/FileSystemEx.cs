/*
 * Extension helpers that replace a path with a fallback when its directory does not exist.
 */
using System.IO;

namespace Valrolor.Common
{
    public static class FileSystemEx
    {
        public static string? EnsureDirectoryExists(this string? directoryName, string? fallbackDirectoryName)
        {
            if (directoryName == null || !Directory.Exists(directoryName))
            {
                return fallbackDirectoryName;
            }

            return directoryName;
        }

        /// <summary>
        /// Keeps the file name but moves it into fallbackDirectoryName when the file's directory is
        /// missing. For example, "C:\missing\a.txt" with fallback "D:\tmp" gives "D:\tmp\a.txt". A
        /// bare file name has an empty directory part and also gets the fallback.
        /// </summary>
        public static string? EnsureDirectoryOfFilePathExists(this string? filePath, string? fallbackDirectoryName)
        {
            if(filePath == null)
            {
                return fallbackDirectoryName;
            }

            string? returnValue = filePath;
            string? directoryToCheck = Path.GetDirectoryName(filePath);

            if (directoryToCheck == null || !Directory.Exists(directoryToCheck))
            {
                returnValue = Path.Combine(fallbackDirectoryName!, Path.GetFileName(returnValue) ?? "");
            }

            return returnValue;
        }
    }
}
