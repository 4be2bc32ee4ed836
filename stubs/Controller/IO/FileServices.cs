// Part of the stand-in for the robot controller (a device): in memory, for the pendant screens.
using System;
using System.Collections.Generic;
using System.IO;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using RobotController = DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller;

namespace DRAVEVIO.Robotics.Paint.IO.FileServices
{
    /// <summary>
    /// File services on the controller's file system, which is its HOME folder. Paths may start
    /// with "%HOME%" or be full paths inside HOME; '\' and '/' both separate. Paths outside HOME
    /// do not exist for the controller.
    /// </summary>
    public class FileServices
    {
        private readonly RobotController _controller;

        internal FileServices(RobotController controller)
        {
            _controller = controller;
        }

        /// <summary>True if the path names an existing directory of the controller's file system.</summary>
        public bool DirectoryExists(string path)
        {
            string local = ToLocal(path);
            return local != null && Directory.Exists(local);
        }

        /// <summary>True if the path names an existing file of the controller's file system.</summary>
        public bool FileExists(string path)
        {
            string local = ToLocal(path);
            return local != null && File.Exists(local);
        }

        /// <summary>
        /// The files of a directory, sorted by name. pattern is a wildcard such as "*.mod"; null
        /// or empty lists every file. A missing directory gives an empty list.
        /// </summary>
        public ICollection<FileInfo> GetFiles(string path, string pattern)
        {
            List<FileInfo> result = new List<FileInfo>();
            string local = ToLocal(path);
            if (local == null || !Directory.Exists(local))
            {
                return result;
            }
            foreach (string file in Directory.GetFiles(local, string.IsNullOrEmpty(pattern) ? "*" : pattern))
            {
                result.Add(new FileInfo(new System.IO.FileInfo(file)));
            }
            result.Sort(delegate(FileInfo a, FileInfo b) { return string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase); });
            return result;
        }

        /// <summary>
        /// The subdirectories of a directory, sorted by name. pattern as for <see cref="GetFiles"/>.
        /// </summary>
        public ICollection<DirectoryInfo> GetDirectories(string path, string pattern)
        {
            List<DirectoryInfo> result = new List<DirectoryInfo>();
            string local = ToLocal(path);
            if (local == null || !Directory.Exists(local))
            {
                return result;
            }
            foreach (string dir in Directory.GetDirectories(local, string.IsNullOrEmpty(pattern) ? "*" : pattern))
            {
                result.Add(new DirectoryInfo(new System.IO.DirectoryInfo(dir)));
            }
            result.Sort(delegate(DirectoryInfo a, DirectoryInfo b) { return string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase); });
            return result;
        }

        /// <summary>
        /// Deletes a file. Returns Ok, or InvalidArgument when the path is outside HOME or no file.
        /// </summary>
        public uint DeleteFile(string path)
        {
            string local = ToLocal(path);
            if (local == null || !File.Exists(local))
            {
                return RapidCodes.InvalidArgument;
            }
            File.Delete(local);
            return RapidCodes.Success;
        }

        /// <summary>
        /// The local path of a controller path ('/' separators, no trailing '/'), or null when the
        /// path is empty or lies outside HOME.
        /// </summary>
        internal string ToLocal(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string translated = _controller.TranslatePath(path);
            string full;
            try
            {
                full = Path.GetFullPath(translated).Replace('\\', '/').TrimEnd('/');
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (NotSupportedException)
            {
                return null;
            }
            string home = _controller.HomeFolder;
            if (full.Equals(home, StringComparison.Ordinal) || full.StartsWith(home + "/", StringComparison.Ordinal))
            {
                return full;
            }
            return null;
        }
    }

    /// <summary>A file of the controller's file system.</summary>
    public class FileInfo
    {
        internal FileInfo(System.IO.FileInfo info)
        {
            Name = info.Name;
            FullPath = info.FullName.Replace('\\', '/');
        }

        /// <summary>The file name with its extension.</summary>
        public string Name { get; private set; }

        /// <summary>The full path of the file ('/' separators).</summary>
        public string FullPath { get; private set; }
    }

    /// <summary>A directory of the controller's file system.</summary>
    public class DirectoryInfo
    {
        internal DirectoryInfo(System.IO.DirectoryInfo info)
        {
            Name = info.Name;
            FullPath = info.FullName.Replace('\\', '/').TrimEnd('/');
        }

        /// <summary>The directory name.</summary>
        public string Name { get; private set; }

        /// <summary>The full path of the directory ('/' separators).</summary>
        public string FullPath { get; private set; }
    }
}
