using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using FileServices = DRAVEVIO.Robotics.Paint.IO.FileServices.FileServices;
using FileEntry = DRAVEVIO.Robotics.Paint.IO.FileServices.FileInfo;
using DirectoryEntry = DRAVEVIO.Robotics.Paint.IO.FileServices.DirectoryInfo;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// Browses a folder of the controller's file system and chooses a file. It opens in
    /// rootPath/folder; folders are shown first ("[name]"), then files, and ".." goes up (never
    /// above rootPath). Enter (or OK) on a folder opens it, on a file chooses it: Selection is then
    /// that file, DialogResult OK. Cancel leaves Selection null.
    /// </summary>
    public class TpuPopupBrowser : TpuPopupListBase
    {
        private const int NoImage = -1;

        private readonly FileServices _fileServices;
        private readonly string _root;
        private string _current;
        private FileEntry _selection;

        /// <summary>An entry of the list: a folder (Directory set), a file, or the way up.</summary>
        private class Entry
        {
            public string Path;
            public FileEntry File;
            public bool IsUp;
        }

        public TpuPopupBrowser(FileServices fileServices, string rootPath, string folder, string title)
            : base("TpuPopupBrowser", 300, title, "listFiles", true)
        {
            _fileServices = fileServices;
            _root = Normalize(rootPath);
            _current = string.IsNullOrEmpty(folder) ? _root : Combine(_root, folder);
        }

        /// <summary>The chosen file after OK, else null.</summary>
        public FileEntry Selection
        {
            get { return _selection; }
        }

        protected override void TpuActivate()
        {
            base.TpuActivate();
            if (_fileServices != null && !_fileServices.DirectoryExists(_current))
            {
                _current = _root;
            }
            Fill(null);
            TpuFocusControl(List);
        }

        /// <summary>Lists the current folder; select names the entry to put the cursor on.</summary>
        private void Fill(string select)
        {
            List.Items.Clear();
            Subtitle.Text = DisplayPath(_current);
            if (!string.Equals(_current, _root, StringComparison.Ordinal))
            {
                List.Items.Add(new TpuListViewItem("..", NoImage, new Entry { Path = Parent(_current), IsUp = true }));
            }
            if (_fileServices != null)
            {
                ICollection<DirectoryEntry> dirs = _fileServices.GetDirectories(_current, null);
                if (dirs != null)
                {
                    foreach (DirectoryEntry dir in dirs)
                    {
                        List.Items.Add(new TpuListViewItem("[" + dir.Name + "]", NoImage, new Entry { Path = Normalize(dir.FullPath) }));
                    }
                }
                ICollection<FileEntry> files = _fileServices.GetFiles(_current, null);
                if (files != null)
                {
                    foreach (FileEntry file in files)
                    {
                        List.Items.Add(new TpuListViewItem(file.Name, NoImage, new Entry { Path = file.FullPath, File = file }));
                    }
                }
            }
            List.Cursor = 0;
            if (select != null)
            {
                List.Select(select, StringComparison.Ordinal);
            }
            List.Invalidate();
        }

        protected override void CancelPopup()
        {
            _selection = null;
            base.CancelPopup();
        }

        /// <summary>Opens the folder under the cursor, or chooses the file under it.</summary>
        protected override void Choose()
        {
            if (List.Items.Count == 0)
            {
                return;
            }
            Entry entry = List.Items[List.Cursor].Tag as Entry;
            if (entry == null)
            {
                return;
            }
            if (entry.File != null)
            {
                _selection = entry.File;
                Finish(DialogResult.OK);
                return;
            }
            string from = _current;
            _current = entry.Path;
            Fill(entry.IsUp ? "[" + LastName(from) + "]" : null);
            TpuFocusControl(List);
        }

        private string DisplayPath(string path)
        {
            if (path.StartsWith(_root, StringComparison.Ordinal))
            {
                return "HOME" + path.Substring(_root.Length);
            }
            return path;
        }

        private string Parent(string path)
        {
            int i = path.LastIndexOf('/');
            string parent = i > 0 ? path.Substring(0, i) : path;
            return parent.Length < _root.Length ? _root : parent;
        }

        private static string LastName(string path)
        {
            int i = path.LastIndexOf('/');
            return i >= 0 ? path.Substring(i + 1) : path;
        }

        private static string Normalize(string path)
        {
            string p = (path ?? string.Empty).Replace('\\', '/');
            while (p.Length > 1 && p.EndsWith("/", StringComparison.Ordinal))
            {
                p = p.Substring(0, p.Length - 1);
            }
            return p;
        }

        private static string Combine(string root, string folder)
        {
            return Normalize(root + "/" + folder.Replace('\\', '/').Trim('/'));
        }
    }
}
