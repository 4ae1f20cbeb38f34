/*
 * Deletes and moves files and tells the caller how it went, with the same results as
 * SettingsManager.TryWriteAccess.
 */
using System;
using System.IO;
using Microsoft.VisualBasic.FileIO;

namespace IxveTor
{
    public static class FileHelper
    {
        /// <summary>
        /// Without the recycle bin, File.Delete treats a missing file as done and reports Success;
        /// the recycle-bin path through FileSystem.DeleteFile throws FileNotFoundException for it,
        /// which is an IOException and so comes back as IOExceptionOccured.
        /// </summary>
        public static FileOperationResult DeleteFile(string path, bool sendToRecycleBin = false)
        {
            return Run(() =>
            {
                if (sendToRecycleBin)
                    FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                else
                    File.Delete(path);
            });
        }

        /// <summary>
        /// An existing target is replaced.
        /// </summary>
        public static FileOperationResult MoveFile(string from, string to)
        {
            // The third argument allows overwriting the target.
            return Run(() => FileSystem.MoveFile(from, to, true));
        }

        /// <summary>
        /// The specific catches come before the general one; anything else, such as an
        /// ArgumentException for an empty path, becomes OtherExceptionOccured.
        /// </summary>
        private static FileOperationResult Run(Action action)
        {
            try
            {
                action();
                return FileOperationResult.Success;
            }
            catch (UnauthorizedAccessException)
            {
                return FileOperationResult.UnauthorizedAccessOccured;
            }
            catch (IOException)
            {
                return FileOperationResult.IOExceptionOccured;
            }
            catch (Exception)
            {
                return FileOperationResult.OtherExceptionOccured;
            }
        }
    }
}
