using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using DRAVEVIO.Robotics.Paint.TPU.Controls;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// Chooses one entry of a list. Selection, set before showing, marks the entry that
    /// Equals it; after OK it is the chosen entry itself. Enter or OK chooses, Cancel leaves.
    /// </summary>
    public class TpuPopupSelect : TpuPopupBase
    {
        private readonly List<object> _entries = new List<object>();
        private readonly TpuLabel _lblTitle;
        private readonly TpuListView _list;
        private readonly TpuButton _btnOK;
        private readonly TpuButton _btnCancel;
        private object _selection;
        private bool _finished;

        public TpuPopupSelect(string title, IEnumerable items)
        {
            if (items != null)
            {
                foreach (object item in items)
                {
                    if (item != null)
                    {
                        _entries.Add(item);
                    }
                }
            }

            SuspendLayout();
            Size = new Size(280, 172);
            Name = "TpuPopupSelect";
            BorderFrame = BorderFrame.All;

            _lblTitle = new TpuLabel();
            _lblTitle.Name = "lblTitle";
            _lblTitle.Text = title ?? string.Empty;
            _lblTitle.Font = new Font("Tahoma", 9F, FontStyle.Bold);
            _lblTitle.Location = new Point(4, 2);
            _lblTitle.Size = new Size(270, 18);
            _lblTitle.Transparent = true;
            _lblTitle.TabIndex = 0;

            _list = new TpuListView();
            _list.Name = "listEntries";
            _list.ViewMode = TpuListView.ViewModes.List;
            _list.Location = new Point(4, 22);
            _list.Size = new Size(270, 116);
            _list.BorderFrame = BorderFrame.All;
            _list.TabIndex = 1;
            _list.OnEnter += new TpuListView.TpuListView_OnEnter(List_OnEnter);

            _btnOK = new TpuButton();
            _btnOK.Name = "btnOK";
            _btnOK.Text = "OK";
            _btnOK.Location = new Point(130, 142);
            _btnOK.Size = new Size(68, 24);
            _btnOK.TabIndex = 2;
            _btnOK.OnEnter += new EventHandler<TpuButton, TpuKeyEventArgs>(BtnOK_OnEnter);

            _btnCancel = new TpuButton();
            _btnCancel.Name = "btnCancel";
            _btnCancel.Text = "Cancel";
            _btnCancel.Location = new Point(204, 142);
            _btnCancel.Size = new Size(68, 24);
            _btnCancel.TabIndex = 3;
            _btnCancel.OnEnter += new EventHandler<TpuButton, TpuKeyEventArgs>(BtnCancel_OnEnter);

            _list.TpuNavigateDown = _btnOK.TabIndex;
            _btnOK.TpuNavigateUp = _list.TabIndex;
            _btnCancel.TpuNavigateUp = _list.TabIndex;
            _btnOK.TpuNavigateRight = _btnCancel.TabIndex;
            _btnCancel.TpuNavigateLeft = _btnOK.TabIndex;

            Controls.Add(_lblTitle);
            Controls.Add(_list);
            Controls.Add(_btnOK);
            Controls.Add(_btnCancel);

            foreach (object entry in _entries)
            {
                _list.Items.Add(new TpuListViewItem(entry.ToString(), -1, entry));
            }
            ResumeLayout(false);
        }

        /// <summary>The entry to mark when shown; after OK the chosen entry.</summary>
        public object Selection
        {
            get { return _selection; }
            set { _selection = value; }
        }

        protected override void TpuActivate()
        {
            base.TpuActivate();
            _finished = false;
            DialogResult = DialogResult.None;
            _btnOK.Text = GetString("OK");
            _btnCancel.Text = GetString("Cancel");
            int index = -1;
            if (_selection != null)
            {
                for (int i = 0; i < _entries.Count; i++)
                {
                    if (_entries[i].Equals(_selection))
                    {
                        index = i;
                        break;
                    }
                }
            }
            _list.Cursor = index >= 0 ? index : 0;
            TpuFocusControl(_list);
        }

        private void List_OnEnter()
        {
            Choose();
        }

        private void BtnOK_OnEnter(TpuButton sender, TpuKeyEventArgs e)
        {
            Choose();
        }

        private void BtnCancel_OnEnter(TpuButton sender, TpuKeyEventArgs e)
        {
            Finish(DialogResult.Cancel);
        }

        private void Choose()
        {
            if (_entries.Count == 0)
            {
                return;
            }
            int index = System.Math.Max(0, System.Math.Min(_entries.Count - 1, _list.Cursor));
            _selection = _entries[index];
            Finish(DialogResult.OK);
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
    }
}
