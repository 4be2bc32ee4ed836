using System;
using System.Collections.Generic;
using System.Drawing;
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
    public class TpuPopupBrowser : TpuPopupBase
    {
        private const int ImageFolder = -1;

        private readonly FileServices _fileServices;
        private readonly string _root;
        private string _current;
        private readonly TpuLabel _lblTitle;
        private readonly TpuLabel _lblPath;
        private readonly TpuListView _list;
        private readonly TpuButton _btnOK;
        private readonly TpuButton _btnCancel;
        private FileEntry _selection;
        private bool _finished;

        /// <summary>An entry of the list: a folder (Directory set), a file, or the way up.</summary>
        private class Entry
        {
            public string Path;
            public FileEntry File;
            public bool IsUp;
        }

        public TpuPopupBrowser(FileServices fileServices, string rootPath, string folder, string title)
        {
            _fileServices = fileServices;
            _root = Normalize(rootPath);
            _current = string.IsNullOrEmpty(folder) ? _root : Combine(_root, folder);

            SuspendLayout();
            Size = new Size(300, 172);
            Name = "TpuPopupBrowser";
            BorderFrame = BorderFrame.All;

            _lblTitle = new TpuLabel();
            _lblTitle.Name = "lblTitle";
            _lblTitle.Text = title ?? string.Empty;
            _lblTitle.Font = new Font("Tahoma", 9F, FontStyle.Bold);
            _lblTitle.Location = new Point(4, 2);
            _lblTitle.Size = new Size(290, 18);
            _lblTitle.Transparent = true;
            _lblTitle.TabIndex = 0;

            _lblPath = new TpuLabel();
            _lblPath.Name = "lblPath";
            _lblPath.Location = new Point(4, 20);
            _lblPath.Size = new Size(290, 16);
            _lblPath.Transparent = true;
            _lblPath.ForeColor = Color.DimGray;
            _lblPath.TabIndex = 1;

            _list = new TpuListView();
            _list.Name = "listFiles";
            _list.ViewMode = TpuListView.ViewModes.List;
            _list.Location = new Point(4, 38);
            _list.Size = new Size(290, 100);
            _list.BorderFrame = BorderFrame.All;
            _list.TabIndex = 2;
            _list.OnEnter += new TpuListView.TpuListView_OnEnter(List_OnEnter);

            _btnOK = new TpuButton();
            _btnOK.Name = "btnOK";
            _btnOK.Text = "OK";
            _btnOK.Location = new Point(150, 142);
            _btnOK.Size = new Size(68, 24);
            _btnOK.TabIndex = 3;
            _btnOK.OnEnter += new EventHandler<TpuButton, TpuKeyEventArgs>(BtnOK_OnEnter);

            _btnCancel = new TpuButton();
            _btnCancel.Name = "btnCancel";
            _btnCancel.Text = "Cancel";
            _btnCancel.Location = new Point(224, 142);
            _btnCancel.Size = new Size(68, 24);
            _btnCancel.TabIndex = 4;
            _btnCancel.OnEnter += new EventHandler<TpuButton, TpuKeyEventArgs>(BtnCancel_OnEnter);

            _list.TpuNavigateDown = _btnOK.TabIndex;
            _btnOK.TpuNavigateUp = _list.TabIndex;
            _btnCancel.TpuNavigateUp = _list.TabIndex;
            _btnOK.TpuNavigateRight = _btnCancel.TabIndex;
            _btnCancel.TpuNavigateLeft = _btnOK.TabIndex;

            Controls.Add(_lblTitle);
            Controls.Add(_lblPath);
            Controls.Add(_list);
            Controls.Add(_btnOK);
            Controls.Add(_btnCancel);
            ResumeLayout(false);
        }

        /// <summary>The chosen file after OK, else null.</summary>
        public FileEntry Selection
        {
            get { return _selection; }
        }

        /// <summary>The folder shown now ('/' separators).</summary>
        public string CurrentFolder
        {
            get { return _current; }
        }

        protected override void TpuActivate()
        {
            base.TpuActivate();
            _finished = false;
            DialogResult = DialogResult.None;
            _btnOK.Text = GetString("OK");
            _btnCancel.Text = GetString("Cancel");
            if (_fileServices != null && !_fileServices.DirectoryExists(_current))
            {
                _current = _root;
            }
            Fill(null);
            TpuFocusControl(_list);
        }

        /// <summary>Lists the current folder; select names the entry to put the cursor on.</summary>
        private void Fill(string select)
        {
            _list.Items.Clear();
            _lblPath.Text = DisplayPath(_current);
            if (!string.Equals(_current, _root, StringComparison.Ordinal))
            {
                _list.Items.Add(new TpuListViewItem("..", ImageFolder, new Entry { Path = Parent(_current), IsUp = true }));
            }
            if (_fileServices != null)
            {
                ICollection<DirectoryEntry> dirs = _fileServices.GetDirectories(_current, null);
                if (dirs != null)
                {
                    foreach (DirectoryEntry dir in dirs)
                    {
                        _list.Items.Add(new TpuListViewItem("[" + dir.Name + "]", ImageFolder, new Entry { Path = Normalize(dir.FullPath) }));
                    }
                }
                ICollection<FileEntry> files = _fileServices.GetFiles(_current, null);
                if (files != null)
                {
                    foreach (FileEntry file in files)
                    {
                        _list.Items.Add(new TpuListViewItem(file.Name, ImageFolder, new Entry { Path = file.FullPath, File = file }));
                    }
                }
            }
            _list.Cursor = 0;
            if (select != null)
            {
                _list.Select(select, StringComparison.Ordinal);
            }
            _list.Invalidate();
        }

        private void List_OnEnter()
        {
            Open();
        }

        private void BtnOK_OnEnter(TpuButton sender, TpuKeyEventArgs e)
        {
            Open();
        }

        private void BtnCancel_OnEnter(TpuButton sender, TpuKeyEventArgs e)
        {
            _selection = null;
            Finish(DialogResult.Cancel);
        }

        /// <summary>Opens the folder under the cursor, or chooses the file under it.</summary>
        private void Open()
        {
            if (_list.Items.Count == 0)
            {
                return;
            }
            Entry entry = _list.Items[_list.Cursor].Tag as Entry;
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
            TpuFocusControl(_list);
        }

        private void Finish(DialogResult result)
        {
            if (_finished)
            {
                return;
            }
            _finished = true;
            DialogResult = result;
            TpuFinishPopup();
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
