/*
 * Edits one number in a pad popup built on TpuPopupPadBase. The base calls LayoutKeys to build the
 * keys, InitialText for the starting text and DefaultInfo for the hint line. It uses AcceptChar to
 * filter typed characters and Accept to check the final text. Accept returns null when it stores
 * the number in Value, else an error text. Label, Min, Max and Value stay set on an instance until
 * the caller changes them.
 */
using System;
using System.Drawing;
using System.Globalization;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// The number pad (one shared instance): the caller sets Label, Min, Max, Value and Tag and
    /// shows it. OK accepts a number within [Min, Max] into Value; DialogResult tells OK or Cancel.
    /// Digits, '.', '-', '+' and 'E' can be clicked or typed.
    /// </summary>
    public class TpuPopupNumPad : TpuPopupPadBase
    {
        /// <summary>
        /// Backing field passed by reference to Shared for the Instance property.
        /// </summary>
        private static TpuPopupNumPad s_Instance;

        private string _label = string.Empty;
        /// <summary>
        /// With these defaults both limits count as unset, so DefaultInfo shows no Min/Max line.
        /// </summary>
        private double _min = double.MinValue;
        private double _max = double.MaxValue;
        private double _value;

        public TpuPopupNumPad()
            : base(new Size(240, 172))
        {
            Name = "TpuPopupNumPad";
        }

        /// <summary>The shared number pad.</summary>
        public static TpuPopupNumPad Instance
        {
            get { return Shared(ref s_Instance); }
        }

        /// <summary>Takes the key texts from the string table.</summary>
        public void SetResources(TpuResources resources)
        {
            SetKeyTexts(resources);
        }

        /// <summary>The title of the pad (what is edited).</summary>
        public string Label
        {
            get { return _label; }
            set
            {
                _label = value ?? string.Empty;
                Surface.Title = _label;
            }
        }

        public double Min
        {
            get { return _min; }
            set { _min = value; }
        }

        public double Max
        {
            get { return _max; }
            set { _max = value; }
        }

        /// <summary>The number shown when the pad opens, and the accepted number after OK.</summary>
        public double Value
        {
            get { return _value; }
            set { _value = value; }
        }

        protected override void LayoutKeys()
        {
            Surface.PadKeys.Clear();
            Surface.Title = _label;
            int w = ClientSize.Width;
            // The number display spans the width, inset 4 pixels, above the key rows.
            Surface.DisplayBounds = new Rectangle(4, 20, w - 8, 22);
            // Row n starts at 60 + 28n (60, 88, 116, 144); the last row ends at 169, inside the
            // 172-pixel height.
            int top = 60;
            int h = 25;
            int gap = 3;
            AddKeyRow(4, top, w - 8, h, gap, "7", "7", "8", "8", "9", "9", "<-", TpuPadSurface.CmdBack);
            AddKeyRow(4, top + (h + gap), w - 8, h, gap, "4", "4", "5", "5", "6", "6", "-", "-");
            AddKeyRow(4, top + 2 * (h + gap), w - 8, h, gap, "1", "1", "2", "2", "3", "3", ".", ".");
            AddKeyRow(4, top + 3 * (h + gap), w - 8, h, gap, "0", "0", "E", "E", OkText, TpuPadSurface.CmdOk, CancelText, TpuPadSurface.CmdCancel);
            Surface.Invalidate();
        }

        protected override string InitialText()
        {
            return FormatNumber(_value);
        }

        protected override string DefaultInfo()
        {
            // Limits beyond the int range count as unset. For example, Min 0 with the default Max
            // gives "Min: 0   Max: -".
            bool noMin = _min <= int.MinValue;
            bool noMax = _max >= int.MaxValue;
            if (noMin && noMax)
            {
                return string.Empty;
            }
            return "Min: " + (noMin ? "-" : FormatNumber(_min)) + "   Max: " + (noMax ? "-" : FormatNumber(_max));
        }

        protected override bool AcceptChar(char c)
        {
            // A comma is let through because Accept turns it into a point. 'e', 'E' and '+' allow
            // exponent forms such as 1E+3.
            return char.IsDigit(c) || c == '.' || c == ',' || c == '-' || c == '+' || c == 'e' || c == 'E';
        }

        protected override string Accept(string text)
        {
            double value;
            // For example, " 1,5 " becomes "1.5" and parses as 1.5.
            string s = (text ?? string.Empty).Trim().Replace(',', '.');
            // A huge exponent such as 1E400 can parse to infinity, so it is rejected here too.
            if (s.Length == 0 || !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                || double.IsNaN(value) || double.IsInfinity(value))
            {
                return "Not a number: " + text;
            }
            // Both bounds are inclusive. On any error Value keeps its old number.
            if (value < _min || value > _max)
            {
                return "Out of range: " + FormatNumber(_min) + " .. " + FormatNumber(_max);
            }
            _value = value;
            return null;
        }

        private static string FormatNumber(double value)
        {
            // "R" keeps enough digits that the text parses back to the same double, with '.' as
            // the decimal point.
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
