/*
 * Lays out the common frame of the list popups once in the constructor and leaves the behaviour to
 * subclasses through Choose and CancelPopup. Each activation starts a fresh showing, so Finish can
 * close the popup again, and reloads the button texts through GetString. A subclass calls
 * base.TpuActivate before filling List, so the showing is already started when the operator can
 * choose.
 */
using System;
using System.Drawing;
using DRAVEVIO.Robotics.Paint.TPU.Controls;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// Common part of the list popups: a title, an optional grey subtitle, a list and OK / Cancel
    /// below it. Enter on the list or OK calls Choose; Cancel calls CancelPopup.
    /// </summary>
    public abstract class TpuPopupListBase : TpuPopupBase
    {
        private readonly TpuLabel _subtitle;
        private readonly TpuListView _list;
        private readonly TpuButton _btnOK;
        private readonly TpuButton _btnCancel;

        /// <summary>
        /// Width sets the popup width; the height is fixed at 172, and the title, subtitle and list
        /// are each 10 pixels narrower than the popup.
        /// </summary>
        protected TpuPopupListBase(string name, int width, string title, string listName, bool subtitle)
        {
            SuspendLayout();
            Size = new Size(width, 172);
            Name = name;
            BorderFrame = BorderFrame.All;

            TpuLabel lblTitle = new TpuLabel();
            lblTitle.Name = "lblTitle";
            lblTitle.Text = title ?? string.Empty;
            lblTitle.Font = new Font("Tahoma", 9F, FontStyle.Bold);
            lblTitle.Location = new Point(4, 2);
            lblTitle.Size = new Size(width - 10, 18);
            lblTitle.Transparent = true;
            lblTitle.TabIndex = 0;
            Controls.Add(lblTitle);

            // Tab indexes run title 0, subtitle 1 when present, then list, OK and Cancel; the
            // navigation targets set at the end refer to these indexes.
            int tab = 1;
            if (subtitle)
            {
                _subtitle = new TpuLabel();
                _subtitle.Name = "lblPath";
                _subtitle.Location = new Point(4, 20);
                _subtitle.Size = new Size(width - 10, 16);
                _subtitle.Transparent = true;
                _subtitle.ForeColor = Color.DimGray;
                _subtitle.TabIndex = tab++;
                Controls.Add(_subtitle);
            }

            // With a subtitle the list starts at 38 and is 100 high, without one at 22 and 116
            // high; either way it ends at 138, just above the buttons at 142.
            int top = subtitle ? 38 : 22;
            _list = new TpuListView();
            _list.Name = listName;
            _list.ViewMode = TpuListView.ViewModes.List;
            _list.Location = new Point(4, top);
            _list.Size = new Size(width - 10, 138 - top);
            _list.BorderFrame = BorderFrame.All;
            _list.TabIndex = tab;
            _list.OnEnter += Choose;
            Controls.Add(_list);

            // OK spans width - 150 to width - 82 and Cancel width - 76 to width - 8, leaving a
            // 6-pixel gap and an 8-pixel right margin.
            _btnOK = AddButton("btnOK", "OK", width - 150, tab + 1);
            _btnOK.OnEnter += (sender, e) => Choose();
            _btnCancel = AddButton("btnCancel", "Cancel", width - 76, tab + 2);
            _btnCancel.OnEnter += (sender, e) => CancelPopup();

            // Down from the list goes to OK, up from either button back to the list, and left and
            // right move between the two buttons.
            _list.TpuNavigateDown = _btnOK.TabIndex;
            _btnOK.TpuNavigateUp = _list.TabIndex;
            _btnCancel.TpuNavigateUp = _list.TabIndex;
            _btnOK.TpuNavigateRight = _btnCancel.TabIndex;
            _btnCancel.TpuNavigateLeft = _btnOK.TabIndex;
            ResumeLayout(false);
        }

        private TpuButton AddButton(string name, string text, int left, int tabIndex)
        {
            TpuButton button = new TpuButton();
            button.Name = name;
            button.Text = text;
            button.Location = new Point(left, 142);
            button.Size = new Size(68, 24);
            button.TabIndex = tabIndex;
            Controls.Add(button);
            return button;
        }

        /// <summary>The grey line under the title (null when not asked for).</summary>
        protected TpuLabel Subtitle
        {
            get { return _subtitle; }
        }

        protected TpuListView List
        {
            get { return _list; }
        }

        /// <summary>Enter on the list or OK.</summary>
        protected abstract void Choose();

        /// <summary>The Cancel button.</summary>
        protected virtual void CancelPopup()
        {
            // Finish acts once per showing, so a second Cancel after the popup finished is
            // ignored.
            Finish(DialogResult.Cancel);
        }

        protected override void TpuActivate()
        {
            base.TpuActivate();
            // Without this, a second showing could not be closed by Finish, which returns early
            // once a showing has finished.
            StartShowing();
            _btnOK.Text = GetString("OK");
            _btnCancel.Text = GetString("Cancel");
        }
    }
}
