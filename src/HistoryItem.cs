/*
 * Describes one finished recording and builds it in one of two ways: from the recording's path on
 * disk, reading its creation time and size, or from the strings stored in the history file. Every
 * field is set once, except the viewed flag, which only SetReaded changes. Size turns the byte
 * count into readable text.
 */
using System;
using System.Windows;
using System.IO;

namespace IxveTor
{
    public class HistoryItem
    {
        public string Filename { get; private set; }
        public string Filepath { get; private set; }
        public string DateTime { get; private set; }
        public long FileSize { get; private set; }
        public string Size { get { return ConvertFileSize(FileSize); } }
        public string Duration{ get; private set; }
        public string Resolution{ get; private set; }
        public bool Readed { get; private set; }
        public int RecType { get; private set; }

        public HistoryItem(string fullPath, TimeSpan duration, Size resolution, int recType)
        {
            Filename = Path.GetFileName(fullPath);
            Filepath = Path.GetDirectoryName(fullPath);
            // TimeSpan.MinValue marks an unknown duration and yields empty text, which the manager
            // then leaves out of the file. Otherwise, 1 h 2 min 3 s becomes 01:02:03.
            Duration = duration != TimeSpan.MinValue ? duration.ToString(@"hh\:mm\:ss") : string.Empty;
            // Fractional sizes are truncated, so 1280.7 by 720 becomes 1280x720. Size.Empty gives
            // empty text.
            Resolution = resolution.IsEmpty ? string.Empty : $"{(int)resolution.Width}x{(int)resolution.Height}";
            Readed = false;
            RecType = recType;
            try
            {
                // If reading the file's details throws, for example because the file is missing,
                // the entry keeps "-" as its time and a size of 0 instead of failing.
                FileInfo info = new FileInfo(fullPath);
                DateTime = info.CreationTime.ToString("yyyy/MM/dd HH:mm:ss");
                FileSize = info.Length;
            }
            catch (Exception)
            {
                DateTime = "-";
                FileSize = 0;
            }
        }

        public HistoryItem(string filename, string filepath, string datetime, string filesize, string duration, string resolution, string readed, int rectype)
        {
            Filename = filename;
            Filepath = filepath;
            DateTime = datetime;
            try
            {
                // Empty or non-numeric text throws here and is stored as 0.
                FileSize = long.Parse(filesize);
            }
            catch (Exception)
            {
                FileSize = 0;
            }
            Duration = duration;
            Resolution = resolution;
            // Only the exact text 1 counts as viewed; anything else, including the empty default,
            // is unviewed.
            Readed = (readed == "1");
            RecType = rectype;
        }

        public void SetReaded()
        {
            Readed = true;
        }

        /// <summary>
        /// Each threshold is a strict greater-than, so exactly 1024 bytes prints 1024 B, while 1536
        /// prints 1.50 KB and 5242880 prints 5.00 MB.
        /// </summary>
        private string ConvertFileSize(long size)
        {
            if (size > 1024 * 1024 * 1024)//GB
            {
                return string.Format("{0:F2} GB", 1.0 * size / (1024 * 1024 * 1024));
            }
            else if (size > 1024 * 1024)//MB
            {
                return string.Format("{0:F2} MB", 1.0 * size / (1024 * 1024));
            }
            else if (size > 1024)//KB
            {
                return string.Format("{0:F2} KB", 1.0 * size / 1024);
            }
            else //B
            {
                return string.Format("{0:D} B", size);
            }
        }
    }
}
