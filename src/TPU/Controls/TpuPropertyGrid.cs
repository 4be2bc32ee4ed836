/*
 * Shows a tree of property items as a scrolled list of rows, each with its name and value and
 * indented by depth. The tree is flattened into _lines every time Lines is read: roots are walked
 * depth first, and only expanded items contribute their children. ShownChildren makes a value item
 * show the children of the last item in its ValueChild chain. The selection is held as an item
 * reference, not a row index, so it survives re-flattening. Key, mouse and paint paths read Lines,
 * find the selection's row and keep _topLine so that row stays in view. Items with shown children
 * expand or collapse; the others raise OnEnter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>
    /// A tree of property items shown as lines "name | value". Up/Down move the selection,
    /// Right/Left expand/collapse a record, Enter on a value (or a double click) raises OnEnter,
    /// Enter on a record expands or collapses it.
    /// </summary>
    public class TpuPropertyGrid : TpuScrollableControlBase
    {
        /// <summary>
        /// One visible row: the item and its nesting depth. Depth sets the 12-pixel indent per
        /// level and lets Left find the row of a parent.
        /// </summary>
        private struct Line
        {
            public ITpuPropertyItem Item;
            public int Depth;
        }

        private readonly TpuPropertyItemCollection _items;
        /// <summary>
        /// Reused for every flattening; it is cleared and refilled, not replaced.
        /// </summary>
        private readonly List<Line> _lines = new List<Line>();
        /// <summary>
        /// An item reference; it can point at an item that no longer has a row, such as one inside
        /// a collapsed record, and then IndexOfSelection gives -1.
        /// </summary>
        private ITpuPropertyItem _selection;
        /// <summary>
        /// Index into the flattened rows of the first row drawn.
        /// </summary>
        private int _topLine;
        private bool _alwaysShowCursor;
        private bool _linesDirty = true;

        /// <summary>Raised when the operator moves the selection.</summary>
        public event Handler<TpuPropertyGrid, ITpuPropertyItem> SelectionChanged;

        /// <summary>Raised by Enter (or a double click) on a value.</summary>
        public new event Handler<TpuPropertyGrid, ITpuPropertyItem> OnEnter;

        public TpuPropertyGrid()
        {
            _items = new TpuPropertyItemCollection(null, this);
            BackColor = Color.White;
        }

        /// <summary>The root items.</summary>
        public TpuPropertyItemCollection Items
        {
            get { return _items; }
        }

        public ITpuPropertyItem Selection
        {
            get { return _selection; }
        }

        /// <summary>Shows the selection also when the grid has no focus.</summary>
        public bool AlwaysShowCursor
        {
            get { return _alwaysShowCursor; }
            set
            {
                _alwaysShowCursor = value;
                Invalidate();
            }
        }

        /// <summary>Selects the first root item.</summary>
        public void SelectRoot()
        {
            // Sets the selection directly, so SelectionChanged is not raised; with no roots the
            // selection becomes null. The scroll position goes back to the top.
            _selection = _items.Count > 0 ? _items[0] : null;
            _topLine = 0;
            _linesDirty = true;
            TpuInvalidate();
        }

        internal void ItemsChanged()
        {
            // The selection is cleared only when the root collection is empty; otherwise it is
            // kept even if its item is gone, and Up then selects the first row.
            if (_items.Count == 0)
            {
                _selection = null;
                _topLine = 0;
            }
            _linesDirty = true;
            TpuInvalidate();
        }

        private static IEnumerable<ITpuPropertyItem> ShownChildren(ITpuPropertyItem item)
        {
            // Follows the ValueChild chain to its end: if A's ValueChild is B and B's ValueChild
            // is null, B's children are shown for A. An item that is not a value item shows its
            // own Children.
            TpuPropertyValueItem valueItem = item as TpuPropertyValueItem;
            while (valueItem != null && valueItem.ValueChild != null)
            {
                valueItem = valueItem.ValueChild;
                item = valueItem;
            }
            return item.Children;
        }

        private static bool HasChildren(ITpuPropertyItem item)
        {
            // An item counts as a record when it has any shown child; the chain is walked again on
            // every call.
            return ShownChildren(item).Any();
        }

        private void BuildLines()
        {
            _lines.Clear();
            foreach (ITpuPropertyItem root in _items)
            {
                AddLines(root, 0);
            }
            _linesDirty = false;
        }

        /// <summary>
        /// Adds the item, then, if it is expanded, its shown children one level deeper, giving
        /// preorder rows: a root at depth 0 is followed by its children at depth 1. Null items are
        /// skipped with their subtrees.
        /// </summary>
        private void AddLines(ITpuPropertyItem item, int depth)
        {
            if (item == null)
            {
                return;
            }
            _lines.Add(new Line { Item = item, Depth = depth });
            if (item.Expanded)
            {
                foreach (ITpuPropertyItem child in ShownChildren(item))
                {
                    AddLines(child, depth + 1);
                }
            }
        }

        private List<Line> Lines
        {
            get
            {
                // Items may have been expanded or changed by the caller: the tree is walked again.
                BuildLines();
                // The same list object is returned on every read, so a later read refills lists
                // that callers still hold. Each key, click, wheel step and paint walks the whole
                // tree once or more.
                return _lines;
            }
        }

        private int IndexOfSelection(List<Line> lines)
        {
            // Matches by reference; -1 when there is no selection or its item has no row.
            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i].Item == _selection)
                {
                    return i;
                }
            }
            return -1;
        }

        private void SetSelection(ITpuPropertyItem item, bool raise)
        {
            // Reselecting the current item does nothing, so no SelectionChanged is raised for it.
            if (item == _selection)
            {
                return;
            }
            _selection = item;
            EnsureVisible(Lines);
            Invalidate();
            if (raise)
            {
                Handler<TpuPropertyGrid, ITpuPropertyItem> handler = SelectionChanged;
                if (handler != null)
                {
                    handler(this, item);
                }
            }
        }

        private int LineHeight
        {
            // Unlike the list view, there is no minimum height; rows are the font height plus 4.
            get { return Font.Height + 4; }
        }

        private int VisibleLines
        {
            get { return System.Math.Max(1, ClientSize.Height / LineHeight); }
        }

        private void EnsureVisible(List<Line> lines)
        {
            int index = IndexOfSelection(lines);
            int visible = VisibleLines;
            if (index >= 0)
            {
                // Scrolls just enough to show the selected row: with 20 rows, 8 visible, top 0 and
                // the selection at 12, top becomes 12 - 8 + 1 = 5. A selection with no row only
                // gets the clamp below.
                if (index < _topLine)
                {
                    _topLine = index;
                }
                else if (index >= _topLine + visible)
                {
                    _topLine = index - visible + 1;
                }
            }
            int maxTop = System.Math.Max(0, lines.Count - visible);
            // Keeps top between 0 and rows minus visible rows, which also pulls the view up after
            // a collapse shortens the list.
            _topLine = System.Math.Max(0, System.Math.Min(_topLine, maxTop));
        }

        private void RaiseEnter(ITpuPropertyItem item)
        {
            Handler<TpuPropertyGrid, ITpuPropertyItem> handler = OnEnter;
            // A null item raises nothing.
            if (handler != null && item != null)
            {
                handler(this, item);
            }
        }

        protected override bool OnTpuKey(TpuKeyEventArgs e)
        {
            enumKeys key = e.KeyData;
            // The rows are read once here; the branches below that expand or collapse read Lines
            // again because the rows after the selection change.
            List<Line> lines = Lines;
            int index = IndexOfSelection(lines);
            if (TpuKeyMap.IsUp(key))
            {
                if (index > 0)
                {
                    SetSelection(lines[index - 1].Item, true);
                    return true;
                }
                // With no shown selection, Up selects the first row; Up on the first row returns
                // false without passing the key to the base handler.
                if (index < 0 && lines.Count > 0)
                {
                    SetSelection(lines[0].Item, true);
                    return true;
                }
                return false;
            }
            if (TpuKeyMap.IsDown(key))
            {
                // With no shown selection the index is -1, so Down selects the first row; on an
                // empty list -1 is not below -1 and false is returned.
                if (index < lines.Count - 1)
                {
                    SetSelection(lines[index + 1].Item, true);
                    return true;
                }
                return false;
            }
            // The remaining keys act on the selected row, so without one they go to the base
            // handler.
            if (index < 0)
            {
                return base.OnTpuKey(e);
            }
            ITpuPropertyItem item = lines[index].Item;
            // Right only expands a collapsed record; on a leaf or an expanded record it falls
            // through to the base handler.
            if (TpuKeyMap.IsRight(key) && HasChildren(item) && !item.Expanded)
            {
                item.Expanded = true;
                EnsureVisible(Lines);
                Invalidate();
                return true;
            }
            if (TpuKeyMap.IsLeft(key))
            {
                if (HasChildren(item) && item.Expanded)
                {
                    item.Expanded = false;
                    EnsureVisible(Lines);
                    Invalidate();
                    return true;
                }
                // Left on a leaf or a collapsed record moves to the closest row above with a
                // smaller depth, its parent: with depths 0, 1, 2, 1 and the selection at index 2,
                // row 1 is selected. A root returns false.
                for (int i = index - 1; i >= 0; i--)
                {
                    if (lines[i].Depth < lines[index].Depth)
                    {
                        SetSelection(lines[i].Item, true);
                        return true;
                    }
                }
                return false;
            }
            if (TpuKeyMap.IsEnter(key))
            {
                // Enter toggles a record and raises OnEnter for a leaf; either way the key is
                // consumed.
                if (HasChildren(item))
                {
                    item.Expanded = !item.Expanded;
                    EnsureVisible(Lines);
                    Invalidate();
                }
                else
                {
                    RaiseEnter(item);
                }
                return true;
            }
            return base.OnTpuKey(e);
        }

        /// <summary>The line under a left click; false when there is none.</summary>
        private bool HitLine(MouseEventArgs e, out Line line)
        {
            line = default(Line);
            if (e.Button != MouseButtons.Left)
            {
                return false;
            }
            List<Line> lines = Lines;
            // The row is counted from the scroll position: with rows of 16 and top 3, a click at y
            // 40 hits row 5. Rows outside the flattened list give false.
            int index = _topLine + e.Y / LineHeight;
            if (index < 0 || index >= lines.Count)
            {
                return false;
            }
            line = lines[index];
            return true;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Line line;
            if (!HitLine(e, out line))
            {
                return;
            }
            // The toggle area runs from the left edge to the end of the box column, indentation
            // included: at depth 1 that is 2 + 12 + 12 = 26 pixels.
            int expanderRight = 2 + line.Depth * 12 + 12;
            if (HasChildren(line.Item) && e.X < expanderRight)
            {
                line.Item.Expanded = !line.Item.Expanded;
                EnsureVisible(Lines);
                Invalidate();
            }
            // Selection follows the toggle, so a click on the box both toggles and selects; if the
            // item was already selected, only the toggle takes effect.
            SetSelection(line.Item, true);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            Line line;
            // A double click on a record raises nothing; only leaves raise OnEnter.
            if (HitLine(e, out line) && !HasChildren(line.Item))
            {
                RaiseEnter(line.Item);
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            List<Line> lines = Lines;
            int maxTop = System.Math.Max(0, lines.Count - VisibleLines);
            // Scrolls three rows per wheel event in the direction of Delta and clamps: top 1
            // scrolled up gives max(0, -2) = 0.
            _topLine = System.Math.Max(0, System.Math.Min(maxTop, _topLine - System.Math.Sign(e.Delta) * 3));
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Only repaints; painting calls EnsureVisible, which re-clamps the scroll position for
            // the new height.
            Invalidate();
        }

        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            base.DoDrawGraphics(e, rcClient);
            Graphics g = e.Graphics;
            List<Line> lines = Lines;
            // The rows are flattened again and the selection brought into view before anything is
            // drawn.
            EnsureVisible(lines);
            int lh = LineHeight;
            int visible = VisibleLines;
            bool bar = ShowVerticalBar(lines.Count, visible);
            int right = rcClient.Right - (bar ? ScrollBarWidth : 0);
            // The name column takes two fifths of the width left of the bar: 250 pixels gives 100.
            int nameWidth = (right - rcClient.Left) * 2 / 5;
            bool focused = TpuFocused;
            bool showCursor = focused || _alwaysShowCursor;

            using (StringFormat format = GdiProxy.LineFormat())
            {
                int y = rcClient.Top;
                // Stops at the bottom edge, so a partly visible last row is still drawn.
                for (int i = _topLine; i < lines.Count && y < rcClient.Bottom; i++)
                {
                    Line line = lines[i];
                    ITpuPropertyItem item = line.Item;
                    Rectangle row = new Rectangle(rcClient.Left, y, right - rcClient.Left, lh);
                    // The selection is highlighted only while focused or with AlwaysShowCursor
                    // set; without focus it uses light gray and keeps the normal text color.
                    bool selected = showCursor && item == _selection;
                    if (selected)
                    {
                        g.FillRectangle(focused ? GdiProxy.HighlightBrush : GdiProxy.LightGrayBrush, row);
                    }
                    // White on a focused selection, gray for read-only items, the control's
                    // ForeColor otherwise.
                    Color textColor = selected && focused ? Color.White : (item.ReadOnly ? Color.Gray : ForeColor);
                    int x = rcClient.Left + 2 + line.Depth * 12;
                    bool hasChildren = HasChildren(item);
                    if (hasChildren)
                    {
                        // An 8x8 box with a horizontal stroke; a vertical stroke is added while
                        // collapsed, so it reads as plus when collapsed and minus when expanded.
                        Rectangle box = new Rectangle(x, y + (lh - 9) / 2, 8, 8);
                        g.FillRectangle(GdiProxy.WhiteBrush, box);
                        g.DrawRectangle(GdiProxy.GrayPen, box);
                        g.DrawLine(GdiProxy.BlackPen, box.Left + 2, box.Top + 4, box.Right - 2, box.Top + 4);
                        if (!item.Expanded)
                        {
                            g.DrawLine(GdiProxy.BlackPen, box.Left + 4, box.Top + 2, box.Left + 4, box.Bottom - 2);
                        }
                    }
                    // Text starts one box column to the right even for leaves, so names at the
                    // same depth line up.
                    x += 12;
                    using (SolidBrush brush = new SolidBrush(textColor))
                    {
                        // The name is clipped at the name column; the width becomes 0 once deep
                        // indentation passes that column.
                        g.DrawString(item.Name ?? string.Empty, Font, brush, new Rectangle(x, y, System.Math.Max(0, rcClient.Left + nameWidth - x), lh), format);
                        string value = item.DisplayValue ?? string.Empty;
                        g.DrawString(":= " + value, Font, brush, new Rectangle(rcClient.Left + nameWidth, y, right - rcClient.Left - nameWidth - 2, lh), format);
                    }
                    // A light separator on the bottom pixel of each row.
                    g.DrawLine(GdiProxy.LightGrayPen, rcClient.Left, y + lh - 1, right - 1, y + lh - 1);
                    y += lh;
                }
            }
            if (bar)
            {
                DrawVerticalBar(g, new Rectangle(right, rcClient.Top, ScrollBarWidth, rcClient.Height), _topLine, visible, lines.Count);
            }
        }
    }
}
