/*
 * Lets the operator choose one item of a list, in two layouts picked from the control's height. A
 * box of one line shows the selected item between two arrows, and Left, Right, Enter or a click on
 * an arrow cycle through the items. A taller box lists the items in lines, and Up, Down or a click
 * select one. TpuItemList calls ItemsChanged after each Add or Clear, which clamps the selection
 * and scroll position without raising OnCursorChanged. Every change made by the operator goes
 * through SelectedIndex, which scrolls, repaints and raises the event.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>
    /// A choice of one item out of a list. A one-line list box shows the selected item between
    /// two arrows: Left/Right (or a click on an arrow) step through the items. A taller box shows
    /// the items as lines and Up/Down move the selection. Adding items never raises
    /// OnCursorChanged; the operator's moves and setting SelectedText / SelectedIndex do.
    /// </summary>
    public class TpuListBox : TpuControlBase
    {
        public delegate void TpuListBox_OnCursorChanged(int cursor);

        /// <summary>One item: the text shown and a Tag (a key or an object).</summary>
        public class TpuListBoxItem : TpuListViewItem
        {
            /// <summary>
            /// List box items have no image, so the image index is always -1.
            /// </summary>
            public TpuListBoxItem(string text, object tag)
                : base(text, -1, tag)
            {
            }
        }

        private readonly TpuItemList<TpuListBoxItem> _items;
        /// <summary>
        /// -1 only while the list is empty; ItemsChanged selects item 0 as soon as an item is
        /// added.
        /// </summary>
        private int _selectedIndex = -1;
        /// <summary>
        /// Index of the first item shown in the multi-line layout.
        /// </summary>
        private int _topIndex;

        /// <summary>Raised with the new index when the selection is changed.</summary>
        public event TpuListBox_OnCursorChanged OnCursorChanged;

        public TpuListBox()
        {
            // ItemsChanged runs after every Add and Clear, on whatever thread made the change.
            _items = new TpuItemList<TpuListBoxItem>(ItemsChanged);
            BackColor = Color.White;
            Size = new Size(150, 20);
        }

        public TpuItemList<TpuListBoxItem> Items
        {
            get { return _items; }
        }

        /// <summary>Adds one item per entry (its text is ToString(), its Tag the entry itself).</summary>
        public void AddFrom(ArrayList list)
        {
            // A null list does nothing and null entries are skipped; each added item triggers its
            // own ItemsChanged.
            if (list == null)
            {
                return;
            }
            foreach (object o in list)
            {
                if (o != null)
                {
                    _items.Add(new TpuListBoxItem(o.ToString(), o));
                }
            }
        }

        /// <summary>Index of the selected item, -1 when the list is empty.</summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                int count = _items.Count;
                // Out-of-range values are ignored without an event. Setting the index that is
                // already selected still raises OnCursorChanged.
                if (count == 0 || value < 0 || value >= count)
                {
                    return;
                }
                _selectedIndex = value;
                EnsureVisible();
                TpuInvalidate();
                RaiseCursorChanged();
            }
        }

        public TpuListBoxItem SelectedItem
        {
            // The list's indexer returns null for -1, so SelectedItem is null while nothing is
            // selected.
            get { return _items[_selectedIndex]; }
        }

        /// <summary>
        /// The selected item's text ("" when none). Setting it selects the first item with that
        /// text (case ignored) and raises OnCursorChanged; an unknown text changes nothing.
        /// </summary>
        public string SelectedText
        {
            get
            {
                TpuListBoxItem item = SelectedItem;
                return item != null ? item.Text : string.Empty;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                int count = _items.Count;
                for (int i = 0; i < count; i++)
                {
                    TpuListBoxItem item = _items[i];
                    // Only the first match counts, compared ordinally with case ignored, so with
                    // "Auto" and "AUTO" in the list, setting "auto" selects the first one.
                    if (item != null && string.Equals(item.Text, value, StringComparison.OrdinalIgnoreCase))
                    {
                        SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        private void ItemsChanged()
        {
            int count = _items.Count;
            // Clear resets the selection to -1 and scrolls to the top. The first Add selects item
            // 0, and a shorter list pulls the selection back to its last item; none of these raise
            // OnCursorChanged.
            if (count == 0)
            {
                _selectedIndex = -1;
                _topIndex = 0;
            }
            else if (_selectedIndex < 0)
            {
                _selectedIndex = 0;
            }
            else if (_selectedIndex >= count)
            {
                _selectedIndex = count - 1;
            }
            EnsureVisible();
            TpuInvalidate();
        }

        private void RaiseCursorChanged()
        {
            TpuListBox_OnCursorChanged handler = OnCursorChanged;
            if (handler != null)
            {
                handler(_selectedIndex);
            }
        }

        /// <summary>
        /// Moves the selection by delta, either wrapping or stopping at the ends. SelectedIndex is
        /// set only when the index really changes, so a move that goes nowhere raises no event.
        /// </summary>
        private void Step(int delta, bool wrap)
        {
            int count = _items.Count;
            if (count == 0 || !Enabled)
            {
                return;
            }
            int index = _selectedIndex + delta;
            if (wrap)
            {
                // The double modulo keeps negative results in range: 3 items, index 0, delta -1
                // gives ((-1 % 3) + 3) % 3 = 2.
                index = ((index % count) + count) % count;
            }
            else
            {
                index = System.Math.Max(0, System.Math.Min(count - 1, index));
            }
            if (index != _selectedIndex)
            {
                SelectedIndex = index;
            }
        }

        private int LineHeight
        {
            get { return Font.Height + 2; }
        }

        /// <summary>True when the box is tall enough for more than one line.</summary>
        private bool MultiLine
        {
            // With a 13 px font, lines are 15 px and the box turns multi-line at a height of 32
            // px.
            get { return ClientSize.Height >= 2 * LineHeight + 2; }
        }

        private int VisibleLines
        {
            // Two pixels are taken off for the frame, and at least one line is counted.
            get { return System.Math.Max(1, (ClientSize.Height - 2) / LineHeight); }
        }

        private void EnsureVisible()
        {
            // Nothing to scroll to while the list is empty.
            if (_selectedIndex < 0)
            {
                return;
            }
            // Scrolls only as far as needed: with 4 visible lines, _topIndex 0 and selection 6,
            // _topIndex becomes 3.
            int visible = VisibleLines;
            if (_selectedIndex < _topIndex)
            {
                _topIndex = _selectedIndex;
            }
            else if (_selectedIndex >= _topIndex + visible)
            {
                _topIndex = _selectedIndex - visible + 1;
            }
        }

        protected override bool OnTpuKey(TpuKeyEventArgs e)
        {
            enumKeys key = e.KeyData;
            // A disabled box leaves every key unhandled, without passing it to the base class.
            if (!Enabled)
            {
                return false;
            }
            int count = _items.Count;
            if (MultiLine)
            {
                // Up and Down don't wrap and are only used when the selection can move; at either
                // end the key goes to the base class.
                if (TpuKeyMap.IsUp(key) && _selectedIndex > 0)
                {
                    Step(-1, false);
                    return true;
                }
                if (TpuKeyMap.IsDown(key) && _selectedIndex < count - 1)
                {
                    Step(1, false);
                    return true;
                }
            }
            else
            {
                // In one-line mode Left, Right and Enter cycle with wrap-around, but only when
                // there is more than one item to change to; Enter steps forward.
                if (TpuKeyMap.IsLeft(key) && count > 1)
                {
                    Step(-1, true);
                    return true;
                }
                if (TpuKeyMap.IsRight(key) && count > 1)
                {
                    Step(1, true);
                    return true;
                }
                if (TpuKeyMap.IsEnter(key) && count > 1)
                {
                    Step(1, true);
                    return true;
                }
            }
            return base.OnTpuKey(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left || !Enabled)
            {
                return;
            }
            if (MultiLine)
            {
                // The 1 px frame is removed before the line is computed; a click below the last
                // item, or on the item already selected, changes nothing.
                int index = _topIndex + (e.Y - 1) / LineHeight;
                if (index >= 0 && index < _items.Count && index != _selectedIndex)
                {
                    SelectedIndex = index;
                }
            }
            else
            {
                int arrow = ArrowWidth;
                // In one-line mode only the arrow zones at the two ends, each ArrowWidth + 2 px
                // wide, react to a click; a click on the text between them does nothing.
                if (e.X < arrow + 2)
                {
                    Step(-1, true);
                }
                else if (e.X > ClientSize.Width - arrow - 2)
                {
                    Step(1, true);
                }
            }
        }

        private int ArrowWidth
        {
            // The arrow zone is the height minus 6, at least 8 px: a 20 px high box gives 14 px.
            get { return System.Math.Max(8, ClientSize.Height - 6); }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // A new height can change the number of visible lines and even the layout, so the
            // scroll position is checked again.
            EnsureVisible();
            Invalidate();
        }

        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            base.DoDrawGraphics(e, rcClient);
            Graphics g = e.Graphics;
            // The frame is one pixel smaller than the client area so that DrawRectangle stays
            // inside it.
            Rectangle frame = new Rectangle(rcClient.Left, rcClient.Top, rcClient.Width - 1, rcClient.Height - 1);
            bool focused = TpuFocused;
            Color textColor = Enabled ? ForeColor : Color.Gray;

            using (StringFormat format = GdiProxy.LineFormat())
            {

                if (MultiLine)
                {
                    int lh = LineHeight;
                    int visible = VisibleLines;
                    for (int i = 0; i < visible; i++)
                    {
                        int index = _topIndex + i;
                        TpuListBoxItem item = _items[index];
                        // The list's indexer returns null past the end, which ends drawing after
                        // the last item.
                        if (item == null)
                        {
                            break;
                        }
                        Rectangle line = new Rectangle(frame.Left + 1, frame.Top + 1 + i * lh, frame.Width - 1, lh);
                        bool selected = index == _selectedIndex;
                        if (selected)
                        {
                            // The selected line is highlighted only while focused and enabled, and
                            // greyed otherwise; its text is white only in the highlighted case.
                            g.FillRectangle(focused && Enabled ? GdiProxy.HighlightBrush : GdiProxy.LightGrayBrush, line);
                        }
                        using (SolidBrush brush = new SolidBrush(selected && focused && Enabled ? Color.White : textColor))
                        {
                            Rectangle textRect = line;
                            textRect.Inflate(-2, 0);
                            g.DrawString(item.Text, Font, brush, textRect, format);
                        }
                    }
                }
                else
                {
                    int arrow = ArrowWidth;
                    if (focused && Enabled)
                    {
                        // In one-line mode a focused, enabled box fills the whole text area
                        // between the arrows with the highlight colour.
                        g.FillRectangle(GdiProxy.HighlightBrush, frame.Left + arrow + 2, frame.Top + 1, frame.Width - 2 * arrow - 3, frame.Height - 1);
                    }
                    TpuListBoxItem item = SelectedItem;
                    if (item != null)
                    {
                        format.Alignment = StringAlignment.Center;
                        Rectangle textRect = new Rectangle(frame.Left + arrow + 2, frame.Top, frame.Width - 2 * arrow - 3, frame.Height + 1);
                        using (SolidBrush brush = new SolidBrush(focused && Enabled ? Color.White : textColor))
                        {
                            g.DrawString(item.Text, Font, brush, textRect, format);
                        }
                    }
                    // The arrows are drawn only when there is more than one item, matching the
                    // keys and clicks that step only in that case.
                    if (_items.Count > 1)
                    {
                        Brush arrowBrush = Enabled ? GdiProxy.BlackBrush : GdiProxy.LightGrayBrush;
                        int cy = frame.Top + frame.Height / 2;
                        // Half the arrow height, at least 3 px: a 19 px frame gives (19 - 6) / 2 =
                        // 6, so each triangle is 6 px wide and 12 px high.
                        int h = System.Math.Max(3, (frame.Height - 6) / 2);
                        int lx = frame.Left + 3;
                        g.FillPolygon(arrowBrush, new Point[] { new Point(lx, cy), new Point(lx + h, cy - h), new Point(lx + h, cy + h) });
                        int rx = frame.Right - 3;
                        g.FillPolygon(arrowBrush, new Point[] { new Point(rx, cy), new Point(rx - h, cy - h), new Point(rx - h, cy + h) });
                    }
                }
            }
            // The frame is black while the box is focused and grey otherwise.
            g.DrawRectangle(focused ? GdiProxy.BlackPen : GdiProxy.GrayPen, frame);
        }
    }
}
