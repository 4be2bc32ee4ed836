/*
 * Shows a scrollable table of text cells with fixed header rows and columns, a cursor moved by
 * keys or clicks, and notification on Enter or double click. TpuGridItems holds the rows as arrays
 * of TpuGridItem under one lock (SyncRoot), and every change to cells, columns or rows calls back
 * into the grid through RequestRepaint or ItemsChanged. ItemsChanged re-clamps the cursor and then
 * repaints. RequestRepaint may run on worker threads, and it merges their requests into one posted
 * Invalidate. _topRow is the first data row shown below the header rows: EnsureVisible keeps it in
 * range and keeps the cursor on screen, and painting, keys and mouse all read it. Painting holds
 * SyncRoot for the whole draw, so the unlocked accessors ColumnWidth, ColumnAlignment and Cell are
 * only called inside that lock.
 */
global using TpuGrid = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>
    /// A table of text cells. The first RowsHeader rows (and ColumnsHeader columns) are headers;
    /// the cursor (Row, Column) is moved with the arrow keys or a click, Enter or a double click
    /// raises OnEnter. Cells may be filled from any thread; the grid repaints on the GUI thread.
    /// </summary>
    public class TpuGrid : TpuScrollableControlBase
    {
        /// <summary>
        /// Handler for OnEnter; it takes no arguments, so a receiver reads Row and Column itself.
        /// </summary>
        public delegate void TpuGrid_OnEnter();

        public delegate void TpuGrid_OnCursorChanged(Point cursor);

        /// <summary>One cell.</summary>
        public class TpuGridItem
        {
            /// <summary>
            /// The grid to notify on every visible change; Changed checks for null, so a cell
            /// without an owner is simply never repainted.
            /// </summary>
            private readonly TpuGrid _owner;
            private string _text = string.Empty;
            private object _tag;
            private int _imageIndex = -1;
            private Color _color = Color.Empty;

            internal TpuGridItem(TpuGrid owner)
            {
                _owner = owner;
            }

            public string Text
            {
                get { return _text; }
                set
                {
                    // Null is stored as an empty string, so Text is never null and DrawCell treats
                    // both the same way, as no text.
                    _text = value ?? string.Empty;
                    Changed();
                }
            }

            /// <summary>
            /// DrawCell never draws the tag, so setting it requests no repaint.
            /// </summary>
            public object Tag
            {
                get { return _tag; }
                set { _tag = value; }
            }

            /// <summary>Index into the grid's ImageList drawn before the text; -1 for none.</summary>
            public int ImageIndex
            {
                get { return _imageIndex; }
                set
                {
                    // Any value is stored; DrawCell draws no image for a negative index or one at
                    // or past the ImageList's image count.
                    _imageIndex = value;
                    Changed();
                }
            }

            /// <summary>Text colour; Color.Empty uses the grid's ForeColor.</summary>
            public Color Color
            {
                get { return _color; }
                set
                {
                    _color = value;
                    Changed();
                }
            }

            /// <summary>
            /// Goes through RequestRepaint rather than Invalidate, so cells can be edited from
            /// worker threads.
            /// </summary>
            private void Changed()
            {
                if (_owner != null)
                {
                    _owner.RequestRepaint();
                }
            }        }

        /// <summary>Width and text alignment of one column.</summary>
        public class TpuGridColumnInfo
        {
            public enum TextAlignment
            {
                Near,
                /// <summary>
                /// centerLeft shares Near's value, so DrawCell maps both to StringAlignment.Near.
                /// </summary>
                centerLeft = Near,
                Center,
                Far
            }

            private readonly TpuGrid _owner;
            private int _width;
            private TextAlignment _alignment = TextAlignment.Near;

            internal TpuGridColumnInfo(TpuGrid owner, int width)
            {
                _owner = owner;
                _width = width;
            }

            public int Width
            {
                get { return _width; }
                set
                {
                    // Negative widths become 0; DrawRow skips a 0-width column and HitTest can
                    // never land in it, so such a column is hidden.
                    _width = System.Math.Max(0, value);
                    _owner.RequestRepaint();
                }
            }

            public TextAlignment Alignment
            {
                get { return _alignment; }
                set
                {
                    _alignment = value;
                    _owner.RequestRepaint();
                }
            }
        }

        /// <summary>The rows and columns of the grid.</summary>
        public class TpuGridItems
        {
            private readonly TpuGrid _owner;
            /// <summary>
            /// Every row array holds exactly Columns entries: SetSize, AddRow and GetColumnInfo all
            /// build rows with NewRow at the current column count. Cell and the indexer depend on
            /// this and index a row without a length check.
            /// </summary>
            private readonly List<TpuGridItem[]> _rows = new List<TpuGridItem[]>();
            private readonly List<TpuGridColumnInfo> _columns = new List<TpuGridColumnInfo>();
            /// <summary>
            /// The grid takes this same lock in DoDrawGraphics and HitTest, so cells, rows and
            /// columns can't change in the middle of a paint or a hit test.
            /// </summary>
            internal readonly object SyncRoot = new object();

            internal TpuGridItems(TpuGrid owner)
            {
                _owner = owner;
            }

            public int Rows
            {
                get
                {
                    lock (SyncRoot)
                    {
                        return _rows.Count;
                    }
                }
            }

            public int Columns
            {
                get
                {
                    lock (SyncRoot)
                    {
                        return _columns.Count;
                    }
                }
            }

            /// <summary>The cell at (column, row), or null outside the grid.</summary>
            public TpuGridItem this[int column, int row]
            {
                get
                {
                    lock (SyncRoot)
                    {
                        // Out-of-range coordinates, including negative ones, return null instead
                        // of throwing.
                        if (row < 0 || row >= _rows.Count || column < 0 || column >= _columns.Count)
                        {
                            return null;
                        }
                        return _rows[row][column];
                    }
                }
            }

            /// <summary>Removes all rows and columns.</summary>
            public void Clear()
            {
                lock (SyncRoot)
                {
                    _rows.Clear();
                    _columns.Clear();
                }
                // Called after the lock is released; it re-clamps the cursor and repaints. With no
                // rows left, NormalizeCursor leaves the cursor where it was.
                _owner.ItemsChanged();
            }

            /// <summary>Makes an empty grid of columns x rows (columns share the width evenly).</summary>
            public void SetSize(int columns, int rows)
            {
                // Negative sizes become 0, so SetSize(-1, 5) gives an empty grid with no columns
                // and five empty rows.
                columns = System.Math.Max(0, columns);
                rows = System.Math.Max(0, rows);
                // Read before taking the lock, from the current client width; for example a 200 px
                // wide grid with 3 columns gives (199) / 3 = 66 px each.
                int width = _owner.DefaultColumnWidth(columns);
                lock (SyncRoot)
                {
                    _columns.Clear();
                    for (int c = 0; c < columns; c++)
                    {
                        _columns.Add(new TpuGridColumnInfo(_owner, width));
                    }
                    _rows.Clear();
                    for (int r = 0; r < rows; r++)
                    {
                        // Every row gets new cell objects, so items handed out before SetSize no
                        // longer belong to the grid.
                        _rows.Add(NewRow(columns));
                    }
                }
                _owner.ItemsChanged();
            }

            /// <summary>Width and alignment of a column (created when it does not exist yet).</summary>
            public TpuGridColumnInfo GetColumnInfo(int column)
            {
                lock (SyncRoot)
                {
                    // Negative columns throw; any column past the end is created rather than
                    // rejected.
                    if (column < 0)
                    {
                        throw new ArgumentOutOfRangeException("column");
                    }
                    // Each missing column is added with width 0, and every existing row is copied
                    // into an array one longer, so existing cells keep their objects and the new
                    // slot gets a fresh cell. For example, GetColumnInfo(3) on a 2-column grid
                    // runs this loop twice, once for column 2 and once for column 3.
                    while (_columns.Count <= column)
                    {
                        _columns.Add(new TpuGridColumnInfo(_owner, 0));
                        for (int r = 0; r < _rows.Count; r++)
                        {
                            TpuGridItem[] old = _rows[r];
                            TpuGridItem[] row = NewRow(_columns.Count);
                            Array.Copy(old, row, old.Length);
                            _rows[r] = row;
                        }
                    }
                    // Growing the columns requests no repaint here; the new columns have width 0
                    // and only show once their Width is set, which repaints.
                    return _columns[column];
                }
            }

            /// <summary>Adds an empty row at the end and returns the new row count.</summary>
            public int AddRow()
            {
                int count;
                lock (SyncRoot)
                {
                    // A new row is as wide as the current column count; before any column exists
                    // it is an empty array.
                    _rows.Add(NewRow(_columns.Count));
                    count = _rows.Count;
                }
                _owner.ItemsChanged();
                // The count is read inside the lock, so the new row's index is count - 1 even if
                // another thread adds a row right afterwards.
                return count;
            }

            /// <summary>Keeps the first keepRows rows and removes the rest.</summary>
            public void TruncRows(int keepRows)
            {
                lock (SyncRoot)
                {
                    // TruncRows(0) or a negative value removes every row but keeps the columns; a
                    // value at or above the row count removes nothing.
                    keepRows = System.Math.Max(0, keepRows);
                    if (keepRows < _rows.Count)
                    {
                        _rows.RemoveRange(keepRows, _rows.Count - keepRows);
                    }
                }
                // Runs even when nothing was removed, so it always re-clamps the cursor and
                // repaints.
                _owner.ItemsChanged();
            }

            /// <summary>
            /// These three accessors take no lock and check no range; callers must already hold
            /// SyncRoot and pass valid indexes.
            /// </summary>
            internal int ColumnWidth(int column)
            {
                return _columns[column].Width;
            }

            internal TpuGridColumnInfo.TextAlignment ColumnAlignment(int column)
            {
                return _columns[column].Alignment;
            }

            internal TpuGridItem Cell(int column, int row)
            {
                return _rows[row][column];
            }

            private TpuGridItem[] NewRow(int columns)
            {
                TpuGridItem[] row = new TpuGridItem[columns];
                for (int c = 0; c < columns; c++)
                {
                    row[c] = new TpuGridItem(_owner);
                }
                return row;
            }
        }

        private readonly TpuGridItems _items;
        private ImageList _imageList = new ImageList();
        /// <summary>
        /// Fill colour of the data area only; header rows are filled by DrawRow with the header
        /// brush.
        /// </summary>
        private Color _background = Color.White;
        private int _row;
        private int _column;
        private int _rowsHeader;
        private int _columnsHeader;
        private bool _wholeLineSelection;
        /// <summary>
        /// Index of the first data row drawn under the header rows; EnsureVisible keeps it at or
        /// above _rowsHeader and at most the last full page.
        /// </summary>
        private int _topRow;
        /// <summary>
        /// 1 while a posted repaint is waiting, 0 otherwise; only read and written through
        /// Interlocked.
        /// </summary>
        private int _repaintPending;

        /// <summary>Raised by Enter (or a double click) on the grid.</summary>
        public new event TpuGrid_OnEnter OnEnter;

        /// <summary>Raised when the operator moves the cursor; the point is (Column, Row).</summary>
        public event TpuGrid_OnCursorChanged OnCursorChanged;

        public TpuGrid()
        {
            // _items has to exist before Size is set, because a resize runs OnResize, which calls
            // EnsureVisible, which reads _items.
            _items = new TpuGridItems(this);
            BackColor = Color.White;
            Size = new Size(200, 100);
        }

        #region Properties

        public TpuGridItems Items
        {
            get { return _items; }
        }

        public ImageList ImageList
        {
            get { return _imageList; }
            set
            {
                // Null is replaced by an empty list, so ImageList never returns null.
                _imageList = value ?? new ImageList();
                Invalidate();
            }
        }

        /// <summary>Background of the data cells.</summary>
        public Color Background
        {
            get { return _background; }
            set
            {
                _background = value;
                Invalidate();
            }
        }

        /// <summary>The cursor row (rows below RowsHeader are header rows).</summary>
        public int Row
        {
            get { return _row; }
            set
            {
                // Only clamped at 0, not against the row count, and OnCursorChanged is not raised.
                // Up and End later bring a row past the end back into range.
                _row = System.Math.Max(0, value);
                EnsureVisible();
                RequestRepaint();
            }
        }

        /// <summary>The cursor column.</summary>
        public int Column
        {
            get { return _column; }
            set
            {
                // Clamped at 0 only; it does not scroll and does not raise OnCursorChanged.
                _column = System.Math.Max(0, value);
                RequestRepaint();
            }
        }

        /// <summary>The number of header rows at the top (they never scroll).</summary>
        public int RowsHeader
        {
            get { return _rowsHeader; }
            set
            {
                _rowsHeader = System.Math.Max(0, value);
                // Raising the header count can push the cursor down onto the new first data row.
                NormalizeCursor();
                RequestRepaint();
            }
        }

        /// <summary>The number of header columns at the left.</summary>
        public int ColumnsHeader
        {
            get { return _columnsHeader; }
            set
            {
                _columnsHeader = System.Math.Max(0, value);
                RequestRepaint();
            }
        }

        /// <summary>True when the cursor marks the whole row, not one cell.</summary>
        public bool WholeLineSelection
        {
            get { return _wholeLineSelection; }
            set
            {
                _wholeLineSelection = value;
                Invalidate();
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>Same as Items.SetSize.</summary>
        public void SetSize(int columns, int rows)
        {
            _items.SetSize(columns, rows);
        }

        /// <summary>
        /// Repaints the whole control through RequestRepaint, so it can be called from any thread.
        /// </summary>
        public void InvalidateCell(int column, int row)
        {
            RequestRepaint();
        }

        internal int DefaultColumnWidth(int columns)
        {
            if (columns <= 0)
            {
                return 0;
            }
            // One pixel is kept back from the width, and each column is at least 1 px wide; 0
            // columns give 0.
            return System.Math.Max(1, (ClientSize.Width - 1) / columns);
        }

        internal void ItemsChanged()
        {
            // The cursor is clamped before the repaint, so the repaint already shows the corrected
            // position.
            NormalizeCursor();
            RequestRepaint();
        }

        /// <summary>Keeps the cursor on a data row when there are data rows.</summary>
        private void NormalizeCursor()
        {
            // With 1 header row and 5 rows, a cursor on row 0 moves to 1 and one on row 9 moves to
            // 4. With no data rows the row is left alone, but EnsureVisible still clamps _topRow.
            int rows = _items.Rows;
            if (rows > _rowsHeader)
            {
                if (_row < _rowsHeader)
                {
                    _row = _rowsHeader;
                }
                else if (_row >= rows)
                {
                    _row = rows - 1;
                }
            }
            EnsureVisible();
        }

        /// <summary>Repaints soon; safe from any thread and coalesced.</summary>
        internal void RequestRepaint()
        {
            if (IsDisposed)
            {
                return;
            }
            // On the GUI thread, or on any thread when InvokeRequired is false, the grid is
            // invalidated right away.
            if (!InvokeRequired)
            {
                Invalidate();
                return;
            }
            // Without a handle BeginInvoke has no window to post to, so a request from another
            // thread is dropped.
            if (!IsHandleCreated)
            {
                return;
            }
            // Only the caller that changes the flag from 0 to 1 posts a repaint. Calls that come
            // while that post is waiting do nothing, so a worker that fills 1000 cells posts one
            // repaint, not 1000.
            if (Interlocked.Exchange(ref _repaintPending, 1) == 0)
            {
                try
                {
                    BeginInvoke(new MethodInvoker(delegate
                    {
                        // The flag is cleared before Invalidate, so a change made from now on
                        // posts a new repaint instead of being lost.
                        Interlocked.Exchange(ref _repaintPending, 0);
                        Invalidate();
                    }));
                }
                catch (InvalidOperationException)
                {
                    // BeginInvoke throws InvalidOperationException when the handle is gone. The
                    // flag is reset so that later requests can still post.
                    Interlocked.Exchange(ref _repaintPending, 0);
                }
            }
        }

        private int RowHeight
        {
            // Font height plus 4 px of padding; for example a 13 px font gives 17 px rows.
            get { return Font.Height + 4; }
        }

        private int VisibleDataRows
        {
            get
            {
                // Only header rows that exist take space. With a 100 px client height, 17 px rows
                // and one header row, this gives (100 - 17) / 17 = 4 data rows; the result is
                // never less than 1.
                int header = System.Math.Min(_rowsHeader, _items.Rows) * RowHeight;
                return System.Math.Max(1, (ClientSize.Height - header) / RowHeight);
            }
        }

        /// <summary>
        /// Scrolls as little as possible to show the cursor row. With 1 header row, 4 visible rows,
        /// 10 rows, _topRow 1 and the cursor on 7, 7 &gt;= 1 + 4 gives _topRow = 7 - 4 + 1 = 4. A
        /// cursor on a header row does not scroll.
        /// </summary>
        private void EnsureVisible()
        {
            int rows = _items.Rows;
            int visible = VisibleDataRows;
            if (_topRow < _rowsHeader)
            {
                _topRow = _rowsHeader;
            }
            if (_row >= _rowsHeader)
            {
                if (_row < _topRow)
                {
                    _topRow = _row;
                }
                else if (_row >= _topRow + visible)
                {
                    _topRow = _row - visible + 1;
                }
            }
            // The last top row that still fills the page: 10 rows with 4 visible gives 6. With
            // fewer rows than a page it falls back to _rowsHeader, for example Max(1, -1) = 1.
            int maxTop = System.Math.Max(_rowsHeader, rows - visible);
            if (_topRow > maxTop)
            {
                _topRow = maxTop;
            }
        }

        /// <summary>
        /// Used by keys and mouse; it does no range checks, so callers pass positions already
        /// inside the grid. An unchanged position raises no event.
        /// </summary>
        private void MoveCursor(int column, int row)
        {
            if (column == _column && row == _row)
            {
                return;
            }
            _column = column;
            _row = row;
            EnsureVisible();
            Invalidate();
            // The handler is copied to a local, so an unsubscribe on another thread can't null it
            // between the check and the call.
            TpuGrid_OnCursorChanged handler = OnCursorChanged;
            if (handler != null)
            {
                handler(new Point(_column, _row));
            }
        }

        private void RaiseEnter()
        {
            TpuGrid_OnEnter handler = OnEnter;
            if (handler != null)
            {
                handler();
            }
        }

        #endregion Methods

        #region Keys and mouse

        /// <summary>
        /// Returns true when the grid used the key. Up, Down, Left and Right return false when the
        /// cursor can't move, without passing the key to the base class.
        /// </summary>
        protected override bool OnTpuKey(TpuKeyEventArgs e)
        {
            enumKeys key = e.KeyData;
            int rows = _items.Rows;
            int columns = _items.Columns;
            if (TpuKeyMap.IsUp(key))
            {
                // Up stops at the first data row. Min(_row, rows) brings back a cursor that is
                // past the end: on row 12 of 10 rows it moves to 9.
                if (_row > _rowsHeader && rows > _rowsHeader)
                {
                    MoveCursor(_column, System.Math.Min(_row, rows) - 1);
                    return true;
                }
                return false;
            }
            if (TpuKeyMap.IsDown(key))
            {
                if (_row < rows - 1)
                {
                    // From a header row, Down jumps to the first data row: with 2 header rows and
                    // the cursor on 0, Max(1, 2) gives 2.
                    MoveCursor(_column, System.Math.Max(_row + 1, _rowsHeader));
                    return true;
                }
                return false;
            }
            // In whole-line mode Left and Right are not used here and fall through to the checks
            // below and then to the base class.
            if (!_wholeLineSelection)
            {
                if (TpuKeyMap.IsLeft(key) && _column > _columnsHeader)
                {
                    MoveCursor(_column - 1, _row);
                    return true;
                }
                if (TpuKeyMap.IsRight(key) && _column < columns - 1)
                {
                    // Max moves a cursor that is in a header column straight into the first data
                    // column.
                    MoveCursor(System.Math.Max(_column + 1, _columnsHeader), _row);
                    return true;
                }
            }
            if (TpuKeyMap.IsEnter(key))
            {
                RaiseEnter();
                return true;
            }
            // Home and End act only when data rows exist: Home goes to the first data row and End
            // to the last row.
            if (key == enumKeys.KEY_HOME && rows > _rowsHeader)
            {
                MoveCursor(_column, _rowsHeader);
                return true;
            }
            if (key == enumKeys.KEY_END && rows > _rowsHeader)
            {
                MoveCursor(_column, rows - 1);
                return true;
            }
            return base.OnTpuKey(e);
        }

        /// <summary>
        /// Maps a client point to a cell. It returns false only for a point below the last row; the
        /// column falls back to the current cursor column.
        /// </summary>
        private bool HitTest(Point p, out int column, out int row)
        {
            column = -1;
            row = -1;
            int rh = RowHeight;
            int rows = _items.Rows;
            int headerRows = System.Math.Min(_rowsHeader, rows);
            int y = p.Y;
            if (y < headerRows * rh)
            {
                // Header rows never scroll, so y maps straight to their index.
                row = y / rh;
            }
            else
            {
                // Data rows are counted from _topRow: with 17 px rows, 1 header row and _topRow 4,
                // y = 40 gives 4 + (40 - 17) / 17 = 5.
                row = _topRow + (y - headerRows * rh) / rh;
                if (row >= rows)
                {
                    return false;
                }
            }
            int x = 0;
            lock (_items.SyncRoot)
            {
                for (int c = 0; c < _items.Columns; c++)
                {
                    int w = _items.ColumnWidth(c);
                    if (p.X >= x && p.X < x + w)
                    {
                        column = c;
                        break;
                    }
                    x += w;
                }
            }
            // A click to the right of every column, such as in the stretched part of the last
            // column, keeps the current column.
            if (column < 0)
            {
                column = _column;
            }
            return true;
        }

        /// <summary>A left click on a data row of a grid that may take the focus.</summary>
        private bool HitData(MouseEventArgs e, out int column, out int row)
        {
            column = row = -1;
            // HitTest runs only for a left click on a control that may take the focus, and a hit
            // on a header row doesn't count.
            return e.Button == MouseButtons.Left && m_bTpuCanFocus && HitTest(e.Location, out column, out row) && row >= _rowsHeader;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            int column, row;
            if (HitData(e, out column, out row))
            {
                // A click on a header column puts the cursor on the first data column, or keeps
                // the current column in whole-line mode.
                if (column < _columnsHeader)
                {
                    column = _wholeLineSelection ? _column : _columnsHeader;
                }
                MoveCursor(_wholeLineSelection ? _column : column, row);
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            int column, row;
            if (HitData(e, out column, out row))
            {
                // The cursor was already moved by the mouse-down of the same double click, so
                // handlers see the clicked cell.
                RaiseEnter();
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            int rows = _items.Rows;
            int visible = VisibleDataRows;
            // Only the sign of Delta is used: each wheel event scrolls 3 rows, up for a positive
            // delta. The cursor does not move.
            int top = _topRow - System.Math.Sign(e.Delta) * 3;
            int maxTop = System.Math.Max(_rowsHeader, rows - visible);
            // Keeps _topRow between the first data row and maxTop, in the same way as
            // EnsureVisible.
            _topRow = System.Math.Max(_rowsHeader, System.Math.Min(maxTop, top));
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // A new height changes VisibleDataRows, so _topRow is clamped again.
            EnsureVisible();
            Invalidate();
        }

        #endregion Keys and mouse

        #region Drawing

        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            base.DoDrawGraphics(e, rcClient);
            Graphics g = e.Graphics;
            int rh = RowHeight;

            // Held for the whole paint so that threads filling cells can't change rows or columns
            // while DrawRow reads them without locking.
            lock (_items.SyncRoot)
            {
                int rows = _items.Rows;
                // _topRow is re-checked against the current row count, since rows may have been
                // removed since the last clamp.
                EnsureVisible();
                int headerRows = System.Math.Min(_rowsHeader, rows);
                int visible = VisibleDataRows;
                bool bar = ShowVerticalBar(rows - headerRows, visible);
                // When ShowVerticalBar asks for a scroll bar, ScrollBarWidth is taken from the
                // right edge for it.
                int right = rcClient.Right - (bar ? ScrollBarWidth : 0);

                using (SolidBrush back = new SolidBrush(_background))
                {
                    // Fills only the area below the header rows; header rows are filled by
                    // DrawRow.
                    g.FillRectangle(back, rcClient.Left, rcClient.Top + headerRows * rh, right - rcClient.Left, rcClient.Height);
                }

                int y = rcClient.Top;
                // Header rows are drawn first, always from the top, whatever _topRow is.
                for (int r = 0; r < headerRows; r++)
                {
                    DrawRow(g, r, y, rh, right, true);
                    y += rh;
                }
                // Data rows start at _topRow and continue while the top of a row is still inside
                // the client area, so a partly visible last row is drawn too.
                for (int r = _topRow; r < rows && y < rcClient.Bottom; r++)
                {
                    DrawRow(g, r, y, rh, right, false);
                    y += rh;
                }

                if (bar)
                {
                    Rectangle barRect = new Rectangle(right, rcClient.Top + headerRows * rh, ScrollBarWidth, rcClient.Height - headerRows * rh);
                    // The bar's position is counted in data rows: _topRow 4 with 1 header row is
                    // shown as position 3.
                    DrawVerticalBar(g, barRect, _topRow - _rowsHeader, visible, rows - headerRows);
                }
            }
        }

        private void DrawRow(Graphics g, int row, int y, int rh, int right, bool header)
        {
            int columns = _items.Columns;
            // The cursor is drawn only on a data row, and only when the control may take the
            // focus.
            bool cursorRow = !header && row == _row && m_bTpuCanFocus;
            bool focused = TpuFocused;
            Rectangle rowRect = new Rectangle(0, y, right, rh);

            if (header)
            {
                g.FillRectangle(GdiProxy.HeaderBrush, rowRect);
                g.DrawLine(GdiProxy.GrayPen, 0, y + rh - 1, right - 1, y + rh - 1);
            }
            else
            {
                g.DrawLine(GdiProxy.LightGrayPen, 0, y + rh - 1, right - 1, y + rh - 1);
            }

            int x = 0;
            for (int c = 0; c < columns; c++)
            {
                int w = _items.ColumnWidth(c);
                // The last column is stretched to the right edge: with columns of 66 px each in a
                // 199 px area, the third column draws from 132 to 199.
                if (c == columns - 1 && x + w < right)
                {
                    w = right - x;
                }
                // A zero-width column draws nothing, not even its separator line.
                if (w <= 0)
                {
                    continue;
                }
                // Cells are cut at the right edge and are one pixel shorter than the row, which
                // leaves room for the bottom line.
                Rectangle cell = new Rectangle(x, y, System.Math.Min(w, right - x), rh - 1);
                if (cell.Width <= 0)
                {
                    break;
                }
                bool selected = cursorRow && (_wholeLineSelection || c == _column);
                // Header columns inside data rows get a light shade unless the cursor is on them.
                if (!header && c < _columnsHeader && !selected)
                {
                    g.FillRectangle(GdiProxy.WhiteSmokeBrush, cell);
                }
                if (selected)
                {
                    // The cursor cell is highlighted when the grid has the focus and greyed when
                    // it doesn't; its text is only drawn inverted while focused.
                    g.FillRectangle(focused ? GdiProxy.HighlightBrush : GdiProxy.LightGrayBrush, cell);
                }
                DrawCell(g, _items.Cell(c, row), _items.ColumnAlignment(c), cell, selected && focused);
                if (c > 0)
                {
                    // A vertical separator is drawn on the left edge of every column except the
                    // first.
                    g.DrawLine(GdiProxy.LightGrayPen, x, y, x, y + rh - 2);
                }
                x += w;
                if (x >= right)
                {
                    break;
                }
            }
        }

        private void DrawCell(Graphics g, TpuGridItem item, TpuGridColumnInfo.TextAlignment alignment, Rectangle cell, bool inverted)
        {
            Rectangle textRect = cell;
            textRect.Inflate(-2, 0);
            if (item.ImageIndex >= 0 && _imageList != null && item.ImageIndex < _imageList.Images.Count)
            {
                Image image = _imageList.Images[item.ImageIndex];
                // The icon is at most 16 px square and centred vertically; a 17 px row gives a 16
                // px cell and a 14 px icon. The text starts 2 px after it.
                int size = System.Math.Min(16, cell.Height - 2);
                g.DrawImage(image, new Rectangle(textRect.Left, cell.Top + (cell.Height - size) / 2, size, size));
                textRect.X += size + 2;
                textRect.Width -= size + 2;
            }
            if (string.IsNullOrEmpty(item.Text) || textRect.Width <= 0)
            {
                return;
            }
            // Inverted cells use white text; otherwise the cell's own colour, or ForeColor when
            // the cell's colour is Color.Empty.
            Color color = inverted ? Color.White : (item.Color.IsEmpty ? ForeColor : item.Color);
            using (StringFormat format = GdiProxy.LineFormat())
            using (SolidBrush brush = new SolidBrush(color))
            {
                format.Alignment = alignment == TpuGridColumnInfo.TextAlignment.Center ? StringAlignment.Center
                    : alignment == TpuGridColumnInfo.TextAlignment.Far ? StringAlignment.Far : StringAlignment.Near;
                g.DrawString(item.Text, Font, brush, textRect, format);
            }
        }

        #endregion Drawing
    }
}
