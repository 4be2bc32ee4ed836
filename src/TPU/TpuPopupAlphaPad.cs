/*
 * Builds the on-screen keyboard of the text pad on top of the shared pad base and its surface.
 * LayoutKeys rebuilds four rows of character keys from the active character set plus one row of
 * command keys, and the Shift and symbol commands flip their flag and lay the keys out again.
 * Opening the pad resets both flags and starts editing from Value; Accept stores the edited text
 * back into Value. Typed characters are let through unless they are control characters.
 */
using System;
using System.Drawing;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// The text pad (one shared instance): the caller sets Text (the title), Value and Tag and shows
    /// it. OK stores the edited text in Value; Cancel leaves Value as it was. Letters, digits and
    /// symbols can be clicked (Shift and the symbol key switch the keys) or typed.
    /// </summary>
    public class TpuPopupAlphaPad : TpuPopupPadBase
    {
        private const string CmdShift = "SHIFT";
        private const string CmdSymbols = "SYM";

        private static TpuPopupAlphaPad s_Instance;

        /// <summary>
        /// Each row holds ten characters; lower and upper sets share the digit row and differ in
        /// the letters and in the comma versus semicolon of the last row.
        /// </summary>
        private static readonly string[] s_Lower = { "1234567890", "qwertyuiop", "asdfghjkl_", "zxcvbnm,.:" };
        private static readonly string[] s_Upper = { "1234567890", "QWERTYUIOP", "ASDFGHJKL_", "ZXCVBNM;.:" };
        private static readonly string[] s_Symbols = { "!\"#$%&/()=", "?+-*\\<>[]{", "}@'^~|;,.:", "0123456789" };

        private string _value = string.Empty;
        private bool _shift;
        private bool _symbols;

        public TpuPopupAlphaPad()
            : base(new Size(320, 192))
        {
            Name = "TpuPopupAlphaPad";
        }

        /// <summary>The shared text pad.</summary>
        public static TpuPopupAlphaPad Instance
        {
            get { return Shared(ref s_Instance); }
        }

        /// <summary>The text shown when the pad opens, and the accepted text after OK.</summary>
        public string Value
        {
            get { return _value; }
            // Null is stored as an empty string, so Value never returns null.
            set { _value = value ?? string.Empty; }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // Keeps the shown title in step when the caller sets Text after the keys were laid
            // out.
            Surface.Title = Text;
        }

        protected override void LayoutKeys()
        {
            Surface.PadKeys.Clear();
            Surface.Title = Text;
            int w = ClientSize.Width;
            Surface.DisplayBounds = new Rectangle(4, 20, w - 8, 22);
            // Symbols win over Shift: with both flags on, the symbol rows are shown.
            string[] rows = _symbols ? s_Symbols : (_shift ? s_Upper : s_Lower);
            int top = 58;
            int h = 22;
            int gap = 2;
            for (int r = 0; r < rows.Length; r++)
            {
                string row = rows[r];
                // AddKeyRow takes label and command pairs, so each character is both its own label
                // and its own command; a row of 10 characters gives 20 strings.
                string[] keys = new string[row.Length * 2];
                for (int i = 0; i < row.Length; i++)
                {
                    keys[2 * i] = row[i].ToString();
                    keys[2 * i + 1] = row[i].ToString();
                }
                // With top 58, height 22 and gap 2, the rows start at y 58, 82, 106 and 130, and
                // the command row at 58 + 4 * 24 = 154, ending at 176 inside the pad height of
                // 192.
                AddKeyRow(4, top + r * (h + gap), w - 8, h, gap, keys);
            }
            int y = top + rows.Length * (h + gap);
            // The Shift label shows the state by its case, and the symbol key names the set it
            // switches to.
            AddKeyRow(4, y, w - 8, h, gap,
                _shift ? "SHIFT" : "shift", CmdShift,
                _symbols ? "abc" : "#+=", CmdSymbols,
                "Space", " ",
                "<", TpuPadSurface.CmdLeft,
                ">", TpuPadSurface.CmdRight,
                "<-", TpuPadSurface.CmdBack,
                OkText, TpuPadSurface.CmdOk,
                CancelText, TpuPadSurface.CmdCancel);
            Surface.Invalidate();
        }

        protected override bool OnSpecialCommand(string command)
        {
            switch (command)
            {
                case CmdShift:
                    _shift = !_shift;
                    // Toggling Shift either way leaves the symbol set, so the next layout shows
                    // letters.
                    _symbols = false;
                    LayoutKeys();
                    return true;
                case CmdSymbols:
                    _symbols = !_symbols;
                    // Leaves _shift as it is, so quitting the symbol set returns to the same
                    // letter case.
                    LayoutKeys();
                    return true;
            }
            // Other commands are left for the base class to handle.
            return false;
        }

        protected override string InitialText()
        {
            // The instance is shared, so each opening starts with lowercase letters whatever was
            // toggled last time.
            _shift = false;
            _symbols = false;
            return _value;
        }

        protected override bool AcceptChar(char c)
        {
            // Rejects control characters such as backspace or carriage return arriving as chars;
            // everything else, space included, is accepted.
            return !char.IsControl(c);
        }

        protected override string Accept(string text)
        {
            _value = text ?? string.Empty;
            return null;
        }
    }
}
