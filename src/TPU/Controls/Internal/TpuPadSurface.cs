/*
 * Draws a pad popup and turns every way of using it into a single command string. The pad's layout
 * fills PadKeys and DisplayBounds. DoDrawGraphics paints the title above the display box, then the
 * scrolled text with its caret or mark, the info line under the box, and the keys. Four input
 * paths end in Send, which raises PadCommand: OnKeyDown for Delete and Escape, OnTpuKey for
 * pendant keys, TpuKeyChar for characters, and mouse-down followed by mouse-up on the same key. No
 * code here changes the edited text. The owner sets Display, Caret, Marked and SetInfo in response
 * to each command.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.Internal
{
    /// <summary>One key of a pad: where it is, what it shows and the command it sends.</summary>
    public class TpuPadKey
    {
        public TpuPadKey(Rectangle bounds, string label, string command)
        {
            Bounds = bounds;
            Label = label;
            Command = command;
        }

        /// <summary>
        /// In client coordinates. KeyAt hit-tests against it and DoDrawGraphics fills it, so where
        /// keys overlap, the one earlier in PadKeys wins.
        /// </summary>
        public Rectangle Bounds { get; set; }

        public string Label { get; set; }

        /// <summary>A text to insert (one character) or a command word such as "OK" or "BACK".</summary>
        public string Command { get; set; }
    }

    /// <summary>
    /// The face of a pad popup: a title, the edited text with its caret, an info line and keys.
    /// A click on a key, a typed character or an editing key is turned into a command for the
    /// pad (PadCommand): a one-character text to insert, or OK, CANCEL, BACK, DEL, LEFT, RIGHT,
    /// HOME, END.
    /// </summary>
    public class TpuPadSurface : TpuControlBase
    {
        /// <summary>
        /// These are sent through PadCommand. A key whose Command is CmdOk or CmdCancel is drawn in
        /// the header colour.
        /// </summary>
        public const string CmdOk = "OK";
        public const string CmdCancel = "CANCEL";
        public const string CmdBack = "BACK";
        public const string CmdDelete = "DEL";
        public const string CmdLeft = "LEFT";
        public const string CmdRight = "RIGHT";
        public const string CmdHome = "HOME";
        public const string CmdEnd = "END";

        /// <summary>
        /// The list order sets both the hit-test priority and the drawing order.
        /// </summary>
        private readonly List<TpuPadKey> _keys = new List<TpuPadKey>();
        private string _title = string.Empty;
        private string _display = string.Empty;
        /// <summary>
        /// This may exceed the text length. Drawing clamps it with Math.Min, so a caret past the
        /// end sits after the last character.
        /// </summary>
        private int _caret = -1;
        private string _info = string.Empty;
        private bool _infoIsError;
        /// <summary>
        /// The key under the last left mouse-down, or null. It is drawn gray and sends its command
        /// only if the mouse-up lands inside it.
        /// </summary>
        private TpuPadKey _pressed;
        /// <summary>
        /// Both fonts belong to this control and are disposed in Dispose. MeasureWidth measures
        /// with the display font, so the caret position follows that font.
        /// </summary>
        private Font _displayFont;
        private Font _titleFont;

        /// <summary>Raised with the command of a key, a typed character or an editing key.</summary>
        public event Action<string> PadCommand;

        public TpuPadSurface()
        {
            BackColor = Color.White;
            _displayFont = new Font("Courier New", 11F, FontStyle.Regular);
            _titleFont = new Font("Tahoma", 9F, FontStyle.Bold);
        }

        /// <summary>
        /// Returns the live list, not a copy. Changes made through it show at the next repaint,
        /// because nothing here invalidates when the list changes.
        /// </summary>
        public List<TpuPadKey> PadKeys
        {
            get { return _keys; }
        }

        /// <summary>The area of the edited text (set by the pad's layout).</summary>
        public Rectangle DisplayBounds { get; set; }

        public string Title
        {
            get { return _title; }
            set
            {
                // Null becomes empty, so drawing can take Length and Substring without checks.
                _title = value ?? string.Empty;
                Invalidate();
            }
        }

        public string Display
        {
            get { return _display; }
            set
            {
                _display = value ?? string.Empty;
                Invalidate();
            }
        }

        /// <summary>The caret position in Display; -1 hides it.</summary>
        public int Caret
        {
            get { return _caret; }
            set
            {
                // No range check. Any negative value hides the caret, because drawing only places
                // a caret when it is >= 0 and otherwise scrolls by the whole text.
                _caret = value;
                Invalidate();
            }
        }

        /// <summary>True when the whole text is marked (the next typed character replaces it).</summary>
        public bool Marked { get; set; }

        /// <summary>
        /// isError picks dark red instead of gray for the line under the display box. An empty info
        /// text hides that line.
        /// </summary>
        public void SetInfo(string info, bool isError)
        {
            _info = info ?? string.Empty;
            _infoIsError = isError;
            Invalidate();
        }

        /// <summary>
        /// The single exit for every command. The handler is copied before the null test, and an
        /// empty or null command, such as a key with no Command, raises nothing.
        /// </summary>
        private void Send(string command)
        {
            Action<string> handler = PadCommand;
            if (handler != null && !string.IsNullOrEmpty(command))
            {
                handler(command);
            }
        }

        /// <summary>
        /// Makes Escape, Back, Delete and Tab count as input keys, so they reach this control
        /// instead of being used for dialog keys or focus moves. Masking with KeyCode drops
        /// modifiers, so Shift+Tab counts too.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Escape:
                case Keys.Back:
                case Keys.Delete:
                case Keys.Tab:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Only Delete and Escape are handled here. SuppressKeyPress stops the matching
            // KeyPress, so the same key is not reported again as a character.
            string command = e.KeyCode == Keys.Delete ? CmdDelete : e.KeyCode == Keys.Escape ? CmdCancel : null;
            if (command != null)
            {
                Send(command);
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }
            base.OnKeyDown(e);
        }

        protected override bool OnTpuKey(TpuKeyEventArgs e)
        {
            enumKeys key = e.KeyData;
            // Enter sends OK, Cancel sends CANCEL, and Left, Right, Home and End send their
            // editing commands. Any other key gives null and falls through.
            string command = TpuKeyMap.IsEnter(key) ? CmdOk
                : TpuKeyMap.IsCancel(key) ? CmdCancel
                : TpuKeyMap.IsLeft(key) ? CmdLeft
                : TpuKeyMap.IsRight(key) ? CmdRight
                : key == enumKeys.KEY_HOME ? CmdHome
                : key == enumKeys.KEY_END ? CmdEnd
                : null;
            if (command != null)
            {
                Send(command);
                return true;
            }
            // Up/Down are used too, so that they never move the focus out of the pad.
            return TpuKeyMap.IsUp(key) || TpuKeyMap.IsDown(key);
        }

        /// <summary>
        /// Backspace sends BACK, carriage return or line feed sends OK, and character 27 sends
        /// CANCEL. Any other non-control character is sent as a one-character insert, for example
        /// 'a' sends "a". Remaining control characters such as Tab return false and stay unhandled.
        /// </summary>
        public override bool TpuKeyChar(char c)
        {
            switch (c)
            {
                case '\b':
                    Send(CmdBack);
                    return true;
                case '\r':
                case '\n':
                    Send(CmdOk);
                    return true;
                case (char)27:
                    Send(CmdCancel);
                    return true;
            }
            if (!char.IsControl(c))
            {
                Send(c.ToString());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Searches linearly in list order and returns the first key containing p, or null for a
        /// point between keys.
        /// </summary>
        private TpuPadKey KeyAt(Point p)
        {
            foreach (TpuPadKey key in _keys)
            {
                if (key.Bounds.Contains(p))
                {
                    return key;
                }
            }
            return null;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                // A press on empty space stores null, which disarms any key armed earlier.
                _pressed = KeyAt(e.Location);
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // The pressed state is cleared on any button's release. A command is sent only when
            // the release is inside the key that was pressed, so sliding off a key cancels it.
            TpuPadKey pressed = _pressed;
            _pressed = null;
            Invalidate();
            if (pressed != null && pressed.Bounds.Contains(e.Location))
            {
                Send(pressed.Command);
            }
        }

        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            // Draws in a fixed order: title, display box, text, caret, info line, keys. Later
            // items paint over earlier ones where they overlap.
            base.DoDrawGraphics(e, rcClient);
            Graphics g = e.Graphics;
            Rectangle display = DisplayBounds;

            using (StringFormat format = GdiProxy.LineFormat())
            {

                // The title band runs from the client top down to the display's top edge. If the
                // display starts above the client top, its height is clamped to 0. For example,
                // with a client top of 0 and a display top of 30, the band is 30 pixels high.
                Rectangle titleRect = new Rectangle(rcClient.Left + 4, rcClient.Top, rcClient.Width - 8, System.Math.Max(0, display.Top - rcClient.Top));
                g.DrawString(_title, _titleFont, GdiProxy.BlackBrush, titleRect, format);

                // The edited text, scrolled so that the caret stays visible.
                g.FillRectangle(GdiProxy.WhiteBrush, display);
                // Width and height less one keep the right and bottom lines inside the box.
                g.DrawRectangle(TpuFocused ? GdiProxy.BlackPen : GdiProxy.GrayPen, display.Left, display.Top, display.Width - 1, display.Height - 1);
                string text = _display;
                int caret = System.Math.Min(_caret, text.Length);
                // Leading characters are dropped one at a time until the text from start to the
                // caret fits in room, or the whole text if the caret is hidden. For example, a
                // 100-pixel box gives room 92. If the characters before the caret measure 99,
                // start moves right until the rest measures 92 or less.
                int start = 0;
                int room = display.Width - 8;
                while (start < text.Length && MeasureWidth(g, text.Substring(start, System.Math.Max(0, (caret < 0 ? text.Length : caret) - start))) > room)
                {
                    start++;
                }
                // Everything from start onward is drawn, so text after the caret may run past the
                // box. The layout rectangle clips it and NoWrap keeps it on one line.
                string shown = text.Substring(start);
                Rectangle textRect = new Rectangle(display.Left + 3, display.Top, display.Width - 6, display.Height);
                // A typographic format, like the one MeasureWidth uses, so the drawn characters
                // line up with the measured caret position.
                using (StringFormat textFormat = (StringFormat)StringFormat.GenericTypographic.Clone())
                {
                    textFormat.LineAlignment = StringAlignment.Center;
                    textFormat.FormatFlags |= StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
                    // A marked text is drawn white on a highlight bar as wide as the text plus one
                    // pixel, capped at room. For example, a 40-pixel text gives a 41-pixel bar.
                    if (Marked && shown.Length > 0)
                    {
                        int w = System.Math.Min(room, MeasureWidth(g, shown) + 1);
                        g.FillRectangle(GdiProxy.HighlightBrush, textRect.Left, textRect.Top + 3, w, textRect.Height - 6);
                        g.DrawString(shown, _displayFont, GdiProxy.WhiteBrush, textRect, textFormat);
                    }
                    else
                    {
                        g.DrawString(shown, _displayFont, GdiProxy.BlackBrush, textRect, textFormat);
                    }
                }
                // The caret is hidden while the text is marked. Its x is the measured width of the
                // visible characters before it.
                if (caret >= 0 && !Marked)
                {
                    int x = textRect.Left + MeasureWidth(g, text.Substring(start, caret - start));
                    g.DrawLine(GdiProxy.BlackPen, x, display.Top + 3, x, display.Bottom - 4);
                }

                if (_info.Length > 0)
                {
                    // Placed directly under the display box, one control-font line plus 2 pixels
                    // high.
                    Rectangle infoRect = new Rectangle(display.Left, display.Bottom, display.Width, Font.Height + 2);
                    using (SolidBrush brush = new SolidBrush(_infoIsError ? Color.DarkRed : Color.Gray))
                    {
                        g.DrawString(_info, Font, brush, infoRect, format);
                    }
                }

                // The shared format becomes centred only now, after the title and info line have
                // used it left-aligned.
                format.Alignment = StringAlignment.Center;
                foreach (TpuPadKey key in _keys)
                {
                    Rectangle r = key.Bounds;
                    bool pressed = key == _pressed;
                    bool ok = key.Command == CmdOk;
                    bool cancel = key.Command == CmdCancel;
                    // A held key is gray with a white label. OK and CANCEL keys use the header
                    // colour, and all other keys use white smoke.
                    Brush face = pressed ? GdiProxy.GrayBrush : (ok || cancel ? GdiProxy.HeaderBrush : GdiProxy.WhiteSmokeBrush);
                    g.FillRectangle(face, r);
                    g.DrawRectangle(GdiProxy.GrayPen, r.Left, r.Top, r.Width - 1, r.Height - 1);
                    g.DrawString(key.Label, Font, pressed ? GdiProxy.WhiteBrush : GdiProxy.BlackBrush, r, format);
                }
            }
        }

        /// <summary>
        /// Returns the width in whole pixels, rounded up, in the display font. Trailing spaces are
        /// counted so a typed space still moves the caret. Null or empty gives 0.
        /// </summary>
        private int MeasureWidth(Graphics g, string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return 0;
            }
            using (StringFormat f = StringFormat.GenericTypographic)
            {
                f.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                return (int)System.Math.Ceiling(g.MeasureString(s, _displayFont, int.MaxValue, f).Width);
            }
        }

        /// <summary>
        /// Only the two fonts belong to this control. The GdiProxy pens and brushes are shared and
        /// not disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _displayFont.Dispose();
                _titleFont.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
