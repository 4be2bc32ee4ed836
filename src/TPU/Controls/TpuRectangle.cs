/*
 * Draws a one-pixel frame in Color, either a full rectangle or, for LineBot, a line along the
 * bottom, and puts the Text caption at the top left of full frames. Each property setter
 * invalidates, so a change shows on the next paint.
 */
using System.Drawing;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>A frame (round the control, or a bottom line) with an optional caption (Text).</summary>
    public class TpuRectangle : TpuControlBase
    {
        private Color _color = Color.Black;
        private RectangleStyle _style = RectangleStyle.Around;

        public TpuRectangle()
        {
            // Clearing the base focus flag, the Selectable style and TabStop keeps the frame out
            // of keyboard focus and tab order.
            m_bTpuCanFocus = false;
            SetStyle(System.Windows.Forms.ControlStyles.Selectable, false);
            TabStop = false;
        }

        /// <summary>The colour of the frame lines.</summary>
        public Color Color
        {
            get { return _color; }
            set
            {
                _color = value;
                Invalidate();
            }
        }

        public RectangleStyle Style
        {
            get { return _style; }
            set
            {
                _style = value;
                Invalidate();
            }
        }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                Invalidate();
            }
        }

        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            base.DoDrawGraphics(e, rcClient);
            Graphics g = e.Graphics;
            using (Pen pen = new Pen(_color))
            {
                if (_style == RectangleStyle.LineBot)
                {
                    // Bottom is exclusive, so the last row is Bottom - 1; a client rectangle 20
                    // high at top 0 gets its line at y 19.
                    int y = rcClient.Bottom - 1;
                    g.DrawLine(pen, rcClient.Left, y, rcClient.Right - 1, y);
                }
                else
                {
                    // DrawRectangle covers width + 1 pixels, so the minus one keeps the right and
                    // bottom edges inside the client area.
                    g.DrawRectangle(pen, rcClient.Left, rcClient.Top, rcClient.Width - 1, rcClient.Height - 1);
                }
            }

            string text = Text;
            // Every style except LineBot draws a full frame, so only those styles get a caption.
            if (!string.IsNullOrEmpty(text) && _style != RectangleStyle.LineBot)
            {
                using (SolidBrush brush = new SolidBrush(ForeColor))
                using (StringFormat format = new StringFormat())
                {
                    format.Trimming = StringTrimming.EllipsisCharacter;
                    format.FormatFlags = StringFormatFlags.NoWrap;
                    // The caption box sits 4 px in from each side and 3 px down, and is one font
                    // line plus 2 px tall. On a 100 px wide control it is 92 px wide, and longer
                    // text ends in an ellipsis instead of wrapping.
                    Rectangle r = new Rectangle(rcClient.Left + 4, rcClient.Top + 3, rcClient.Width - 8, Font.Height + 2);
                    g.DrawString(text, Font, brush, r, format);
                }
            }
        }
    }
}
