/*
 * Copies a FileInfo's path, name, extension, times and length into fields once, at construction.
 * Name and ToString give a display label, and Description gives the last write time plus a rounded
 * size.
 */
using System;
using System.IO;

namespace Artemis.App.Models
{
    public class FileListItem
    {
        public String FullName;
        public String FileName;
        public String Extension;
        public DateTime CreationTime;
        public DateTime LastWriteTime;
        public long Length;

        public FileListItem(System.IO.FileInfo file)
        {
            FullName = file.FullName;
            Extension = file.Extension;
            LastWriteTime = file.LastWriteTime;
            CreationTime = file.CreationTime;
            FileName = file.Name;
            Length = file.Length;
        }

        public string Name => ToString();
        /// <summary>
        /// The last write time comes first, then a wide gap, then the Size() text, so 2048 bytes
        /// ends in "Size: 2kB".
        /// </summary>
        public string Description => string.Format("{0}       Size: {1}", LastWriteTime.ToString("dd.MM.yyyy HH:mm"), Size());

        /// <summary>
        /// Integer division truncates the value: 1572864 bytes gives "1MB", 1500 gives "1kB" and
        /// 1023 gives "1023B".
        /// </summary>
        private string Size()
        {
            if (Length > 1048575)
            {
                return (Length / (1024 * 1024)).ToString() + "MB";
            }
            else if (Length > 1023)
            {
                return (Length / 1024).ToString() + "kB";
            }
            else
            {
                return Length.ToString() + "B";
            }
        }

        /// <summary>
        /// When FileName is null or empty, the full path is returned instead.
        /// </summary>
        public override string ToString()
        {
            string result = "";

            if (!string.IsNullOrEmpty (FileName)) {
                result = FileName;
            }
            else
            {
                result = FullName;
            }
            return result;
        }
    }
}
