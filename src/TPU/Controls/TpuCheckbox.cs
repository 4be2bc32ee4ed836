/*
 * A hand-drawn check box whose state flips from three inputs: the pendant Enter key, the space
 * character and a left click. Each flips only while the box is enabled, and all go through the
 * Checked setter. That setter ignores unchanged values, repaints and raises CheckChanged.
 * SetChecked changes the state silently, for code that loads stored values. Drawing places a
 * square box at the left, a two-stroke tick when checked, the caption to its right, and a dotted
 * focus frame around the caption.
 */
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>A check box; Enter or a click toggles it, and Checked raises CheckChanged.</summary>
    public class TpuCheckbox : TpuControlBase
    {
        public enum TextAlignment
        {
            MiddleLeft,
            MiddleCenter
        }

        private bool _checked;
        private TextAlignment _textAlign = TextAlignment.MiddleLeft;

        /// <summary>Raised with the new state when Checked changes.</summary>
        public event Handler<TpuCheckbox, bool> CheckChanged;

        public TpuCheckbox()
        {
            Size = new Size(120, 20);
        }

        /// <summary>The check state; a change raises CheckChanged.</summary>
        public bool Checked
        {
            get { return _checked; }
            set
            {
                // An equal value returns early, so setting the current state raises no event and
                // does not repaint.
                if (_checked == value)
                {
                    return;
                }
                _checked = value;
                Invalidate();
                Handler<TpuCheckbox, bool> handler = CheckChanged;
                if (handler != null)
                {
                    handler(this, value);
                }
            }
        }

        public TextAlignment TextAlign
        {
            get { return _textAlign; }
            set
            {
                _textAlign = value;
                Invalidate();
            }
        }

        /// <summary>Sets the state without raising CheckChanged.</summary>
        public void SetChecked(bool value)
        {
            // No equality test and no event, so CheckChanged handlers do not run when the state is
            // loaded from data.
            _checked = value;
            Invalidate();
        }

        protected override bool OnTpuKey(TpuKeyEventArgs e)
        {
            if (TpuKeyMap.IsEnter(e.KeyData))
            {
                if (Enabled)
                {
                    Checked = !Checked;
                }
                // Returns true even when disabled, so a disabled box still consumes the Enter key.
                return true;
            }
            return base.OnTpuKey(e);
        }

        public override bool TpuKeyChar(char c)
        {
            if (c == ' ' && Enabled)
            {
                Checked = !Checked;
                return true;
            }
            // A space on a disabled box, and any other character, goes to the base.
            return base.TpuKeyChar(c);
        }

        /// <summary>
        /// WinForms raises a click only after the release completes it. Right clicks and disabled
        /// boxes change nothing.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button == MouseButtons.Left && Enabled)
            {
                Checked = !Checked;
            }
        }

        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            base.DoDrawGraphics(e, rcClient);
            Graphics g = e.Graphics;
            // The box side is 14 pixels, or the height less 2 in a shorter control. For example, a
            // 20-pixel-high control gives 14, centred with (20 - 14) / 2 = 3 pixels above.
            int size = System.Math.Min(14, rcClient.Height - 2);
            Rectangle box = new Rectangle(rcClient.Left + 2, rcClient.Top + (rcClient.Height - size) / 2, size, size);
            g.FillRectangle(Enabled ? GdiProxy.WhiteBrush : GdiProxy.WhiteSmokeBrush, box);
            g.DrawRectangle(Enabled ? GdiProxy.BlackPen : GdiProxy.GrayPen, box);
            if (_checked)
            {
                using (Pen pen = new Pen(Enabled ? Color.Black : Color.Gray, 2))
                {
                    // The tick has two strokes: a short one from the left middle down to just left
                    // of centre near the bottom, then a long one up to the top right, each inset
                    // about 3 pixels.
                    g.DrawLine(pen, box.Left + 3, box.Top + size / 2, box.Left + size / 2 - 1, box.Bottom - 3);
                    g.DrawLine(pen, box.Left + size / 2 - 1, box.Bottom - 3, box.Right - 2, box.Top + 3);
                }
            }

            // The caption starts 5 pixels right of the box and stops 1 pixel short of the right
            // edge.
            Rectangle textRect = new Rectangle(box.Right + 5, rcClient.Top, rcClient.Right - box.Right - 6, rcClient.Height);
            using (StringFormat format = new StringFormat())
            using (SolidBrush brush = new SolidBrush(Enabled ? ForeColor : Color.Gray))
            {
                format.LineAlignment = StringAlignment.Center;
                format.Alignment = _textAlign == TextAlignment.MiddleLeft ? StringAlignment.Near
                    : StringAlignment.Center;
                format.Trimming = StringTrimming.EllipsisCharacter;
                g.DrawString(Text ?? string.Empty, Font, brush, textRect, format);
            }
            if (TpuFocused)
            {
                using (Pen dotted = new Pen(Color.Gray))
                {
                    dotted.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    // The dotted frame surrounds only the caption area, starting 2 pixels left of
                    // it.
                    g.DrawRectangle(dotted, new Rectangle(textRect.Left - 2, rcClient.Top, textRect.Width, rcClient.Height - 1));
                }
            }
        }
    }
}
