/*
 * Shows a scrollable list of icon-and-text items in one or two columns, driven by TPU keys and the
 * mouse. The shared state is the cursor (an item index) and _topLine (the first visible row). The
 * item list's change callback, the key, mouse and resize handlers, and painting all keep both in
 * range through EnsureVisible. Painting copies the items, works out rows from ColumnsPerLine and
 * draws cells from _topLine down, with a vertical bar when the rows overflow. While loading with
 * no items, only a centered placeholder is drawn, and Enter does nothing while loading.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>One entry of a TpuListView: a text, an image of the list's ImageList, and a Tag.</summary>
    public class TpuListViewItem
    {
        private readonly string _text;
        private readonly int _imageIndex;
        private readonly object _tag;

        public TpuListViewItem(string text, int imageIndex, object tag)
        {
            // A null text is stored as empty, so drawing and Select's comparison never see null.
            _text = text ?? string.Empty;
            _imageIndex = imageIndex;
            _tag = tag;
        }

        public string Text
        {
            get { return _text; }
        }

        public int ImageIndex
        {
            get { return _imageIndex; }
        }

        public object Tag
        {
            get { return _tag; }
        }    }

    /// <summary>
    /// A list of items with small icons, laid out in columns (SmallIcon) or one per line (List).
    /// The arrow keys move the cursor, Enter or a double click raises OnEnter.
    /// </summary>
    public class TpuListView : TpuScrollableControlBase
    {
        /// <summary>
        /// SmallIcon gives two columns only when the client area is at least 200 pixels wide; below
        /// that it lays out like List, one item per row.
        /// </summary>
        public enum ViewModes
        {
            SmallIcon,
            List
        }

        public delegate void TpuListView_OnEnter();

        /// <summary>
        /// Built with ItemsChanged as its callback, so the cursor and scroll position are
        /// re-clamped after the item list changes.
        /// </summary>
        private readonly TpuItemList<TpuListViewItem> _items;
        private readonly ImageList _imageList = new ImageList();
        private ViewModes _viewMode = ViewModes.SmallIcon;
        /// <summary>
        /// Index of the current item; kept at 0 when the list is empty.
        /// </summary>
        private int _cursor;
        /// <summary>
        /// Index of the first visible row, not item: the row of an item is its index divided by
        /// ColumnsPerLine.
        /// </summary>
        private int _topLine;
        private bool _loading;

        /// <summary>Raised by Enter (or a double click) on an item.</summary>
        public new event TpuListView_OnEnter OnEnter;

        public TpuListView()
        {
            _items = new TpuItemList<TpuListViewItem>(ItemsChanged);
            BackColor = Color.White;
            _imageList.ColorDepth = ColorDepth.Depth32Bit;
            // Drawing places each icon in a 16x16 box and advances the text 19 pixels, so the
            // image size matches that layout.
            _imageList.ImageSize = new Size(16, 16);
        }

        public TpuItemList<TpuListViewItem> Items
        {
            get { return _items; }
        }

        /// <summary>The images the items refer to by ImageIndex.</summary>
        public ImageList ImageList
        {
            get { return _imageList; }
        }

        public ViewModes ViewMode
        {
            get { return _viewMode; }
            set
            {
                _viewMode = value;
                // Only repaints; the scroll position is re-clamped for the new column count when
                // painting calls EnsureVisible.
                Invalidate();
            }
        }

        /// <summary>The index of the item under the cursor (0 when the list is empty).</summary>
        public new int Cursor
        {
            get { return _cursor; }
            set
            {
                int count = _items.Count;
                // Clamps into the item range: with 5 items, 9 becomes 4 and -3 becomes 0. Unlike
                // MoveCursor, it scrolls and repaints even when the index is unchanged.
                _cursor = count == 0 ? 0 : System.Math.Max(0, System.Math.Min(count - 1, value));
                EnsureVisible();
                TpuInvalidate();
            }
        }

        /// <summary>Shows a "loading" state until FinishedLoading.</summary>
        public void StartLoading()
        {
            _loading = true;
            TpuInvalidate();
        }

        public void FinishedLoading()
        {
            _loading = false;
            // Items may have arrived while loading, so the scroll position is clamped again before
            // the list is drawn.
            EnsureVisible();
            TpuInvalidate();
        }

        /// <summary>Moves the cursor to the first item whose text equals text.</summary>
        public void Select(string text, StringComparison comparison)
        {
            if (text == null)
            {
                return;
            }
            // The scan holds the list's SyncRoot, and setting Cursor for a match scrolls and
            // repaints while the lock is still held. No match leaves the cursor where it was.
            lock (_items.SyncRoot)
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    if (string.Equals(_items[i].Text, text, comparison))
                    {
                        Cursor = i;
                        return;
                    }
                }
            }
        }

        private void ItemsChanged()
        {
            int count = _items.Count;
            // Only a cursor past the end is moved: if the count drops from 10 to 3 with the cursor
            // at 7, it becomes 2; an empty list gives 0.
            if (_cursor >= count)
            {
                _cursor = System.Math.Max(0, count - 1);
            }
            EnsureVisible();
            TpuInvalidate();
        }

        private int ColumnsPerLine
        {
            get { return _viewMode == ViewModes.SmallIcon && ClientSize.Width >= 200 ? 2 : 1; }
        }

        private int LineHeight
        {
            // At least 18 so the 16-pixel icon fits: Font.Height 12 gives 18, Font.Height 20 gives
            // 24.
            get { return System.Math.Max(18, Font.Height + 4); }
        }

        private int VisibleLines
        {
            // At least 1 so the scroll arithmetic still shows the cursor row in a very short
            // control; height 100 with rows of 18 gives 5.
            get { return System.Math.Max(1, ClientSize.Height / LineHeight); }
        }

        private void EnsureVisible()
        {
            int perLine = ColumnsPerLine;
            // Scrolls just enough to bring the cursor row into view: with 2 per row, cursor 9 is
            // row 4; with 3 visible rows and top 0, top becomes 4 - 3 + 1 = 2.
            int line = _cursor / perLine;
            int visible = VisibleLines;
            if (line < _topLine)
            {
                _topLine = line;
            }
            else if (line >= _topLine + visible)
            {
                _topLine = line - visible + 1;
            }
            // Rounds up, so 5 items at 2 per row make 3 rows. Capping top at rows minus visible
            // keeps the last row at the bottom instead of leaving blank rows.
            int lines = (_items.Count + perLine - 1) / perLine;
            int maxTop = System.Math.Max(0, lines - visible);
            if (_topLine > maxTop)
            {
                _topLine = maxTop;
            }
            if (_topLine < 0)
            {
                _topLine = 0;
            }
        }

        private void MoveCursor(int index)
        {
            int count = _items.Count;
            // No-op on an empty list or an unchanged index, so repeated keys at an edge cause no
            // repaint.
            if (count == 0)
            {
                return;
            }
            index = System.Math.Max(0, System.Math.Min(count - 1, index));
            if (index == _cursor)
            {
                return;
            }
            _cursor = index;
            EnsureVisible();
            Invalidate();
        }

        private void RaiseEnter()
        {
            // Enter is ignored while loading or on an empty list; the handler is copied to a local
            // before the null check.
            if (_items.Count == 0 || _loading)
            {
                return;
            }
            TpuListView_OnEnter handler = OnEnter;
            if (handler != null)
            {
                handler();
            }
        }

        protected override bool OnTpuKey(TpuKeyEventArgs e)
        {
            enumKeys key = e.KeyData;
            int perLine = ColumnsPerLine;
            int count = _items.Count;
            // Up and Down move by a whole row and Left and Right by one item, crossing row ends. A
            // key that cannot move falls through to the base handler.
            if (TpuKeyMap.IsUp(key) && _cursor - perLine >= 0)
            {
                MoveCursor(_cursor - perLine);
                return true;
            }
            if (TpuKeyMap.IsDown(key) && _cursor + perLine < count)
            {
                MoveCursor(_cursor + perLine);
                return true;
            }
            // With two columns, Down from a row whose right neighbour below is missing jumps to
            // the last item. With 5 items, cursor 3 is in row 1: 3 + 2 = 5 is not below 5, row 1
            // is below (5 - 1) / 2 = 2, so the cursor goes to 4.
            if (TpuKeyMap.IsDown(key) && perLine > 1 && _cursor / perLine < (count - 1) / perLine)
            {
                MoveCursor(count - 1);
                return true;
            }
            if (TpuKeyMap.IsLeft(key) && _cursor > 0)
            {
                MoveCursor(_cursor - 1);
                return true;
            }
            if (TpuKeyMap.IsRight(key) && _cursor < count - 1)
            {
                MoveCursor(_cursor + 1);
                return true;
            }
            // Enter is always consumed, even when RaiseEnter does nothing.
            if (TpuKeyMap.IsEnter(key))
            {
                RaiseEnter();
                return true;
            }
            if (key == enumKeys.KEY_HOME && count > 0)
            {
                MoveCursor(0);
                return true;
            }
            if (key == enumKeys.KEY_END && count > 0)
            {
                MoveCursor(count - 1);
                return true;
            }
            return base.OnTpuKey(e);
        }

        private int HitTest(Point p)
        {
            int perLine = ColumnsPerLine;
            // The column width always leaves out ScrollBarWidth, and the column is capped at the
            // last one. Example: width 216 with a 16-pixel bar gives 100 per column; x 150 gives
            // column 1; y 40 with rows of 18 and top 2 gives row 4; the index is 9.
            int width = (ClientSize.Width - ScrollBarWidth) / perLine;
            int line = _topLine + p.Y / LineHeight;
            int column = width > 0 ? System.Math.Min(perLine - 1, p.X / width) : 0;
            int index = line * perLine + column;
            // Points below the last item give -1.
            return index < _items.Count ? index : -1;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                int index = HitTest(e.Location);
                // Clicks on empty space below the items leave the cursor alone.
                if (index >= 0)
                {
                    MoveCursor(index);
                }
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // Only raises Enter when the double click lands on an item; the mouse down before it
            // has already moved the cursor there.
            if (e.Button == MouseButtons.Left && HitTest(e.Location) >= 0)
            {
                RaiseEnter();
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            int perLine = ColumnsPerLine;
            int lines = (_items.Count + perLine - 1) / perLine;
            // Scrolls one row per wheel event in the direction of Delta, whatever its size, and
            // keeps top between 0 and rows minus visible rows. The cursor is not moved.
            _topLine = System.Math.Max(0, System.Math.Min(System.Math.Max(0, lines - VisibleLines), _topLine - System.Math.Sign(e.Delta)));
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // A new size can change ColumnsPerLine and VisibleLines, so the cursor row and the
            // scroll limit are recomputed.
            EnsureVisible();
            Invalidate();
        }

        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            base.DoDrawGraphics(e, rcClient);
            Graphics g = e.Graphics;
            // The placeholder is only drawn while no items have arrived; once items exist they are
            // drawn even while loading.
            if (_loading && _items.Count == 0)
            {
                using (StringFormat f = new StringFormat())
                {
                    f.Alignment = StringAlignment.Center;
                    f.LineAlignment = StringAlignment.Center;
                    g.DrawString("...", Font, GdiProxy.GrayBrush, rcClient, f);
                }
                return;
            }

            // Drawing works on a copy, so the row count and indices stay consistent for the whole
            // paint.
            TpuListViewItem[] items = _items.ToArray();
            // Applies any width or view mode change since the last scroll adjustment before the
            // visible range is taken.
            EnsureVisible();
            int perLine = ColumnsPerLine;
            int lines = (items.Length + perLine - 1) / perLine;
            int visible = VisibleLines;
            bool bar = ShowVerticalBar(lines, visible);
            int right = rcClient.Right - (bar ? ScrollBarWidth : 0);
            int width = (right - rcClient.Left) / perLine;
            int lh = LineHeight;
            bool focused = TpuFocused;

            using (StringFormat format = GdiProxy.LineFormat())
            {
                // One row more than VisibleLines is drawn, so a partly visible row at the bottom
                // is painted too.
                for (int line = _topLine; line < lines && line < _topLine + visible + 1; line++)
                {
                    for (int col = 0; col < perLine; col++)
                    {
                        int index = line * perLine + col;
                        if (index >= items.Length)
                        {
                            break;
                        }
                        Rectangle cell = new Rectangle(rcClient.Left + col * width, rcClient.Top + (line - _topLine) * lh, width, lh);
                        bool selected = index == _cursor;
                        if (selected)
                        {
                            // The highlight is inset by one pixel, using the highlight brush when
                            // focused and light gray otherwise.
                            g.FillRectangle(focused ? GdiProxy.HighlightBrush : GdiProxy.LightGrayBrush, cell.Left + 1, cell.Top + 1, cell.Width - 2, cell.Height - 2);
                        }
                        int x = cell.Left + 3;
                        TpuListViewItem item = items[index];
                        // An image index outside the ImageList draws no icon, but the text is
                        // still shifted 19 pixels so names stay aligned.
                        if (item.ImageIndex >= 0 && item.ImageIndex < _imageList.Images.Count)
                        {
                            // Centers the 16-pixel icon vertically: with rows of 18 it starts 1
                            // pixel below the row top.
                            g.DrawImage(_imageList.Images[item.ImageIndex], new Rectangle(x, cell.Top + (lh - 16) / 2, 16, 16));
                        }
                        x += 19;
                        Rectangle textRect = new Rectangle(x, cell.Top, cell.Right - x - 2, lh);
                        using (SolidBrush brush = new SolidBrush(selected && focused ? Color.White : ForeColor))
                        {
                            g.DrawString(item.Text, Font, brush, textRect, format);
                        }
                    }
                }
            }

            if (bar)
            {
                DrawVerticalBar(g, new Rectangle(right, rcClient.Top, ScrollBarWidth, rcClient.Height), _topLine, visible, lines);
            }
        }
    }
}
