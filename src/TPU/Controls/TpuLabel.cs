/*
 * Draws a control's Text inside a rectangle, with horizontal and vertical alignment and an
 * ellipsis when the text doesn't fit. TpuTextControlBase keeps the two alignments and repaints
 * when they change. TpuLabel is a label that never takes the focus: it draws its text grey while
 * disabled and can be given text from any thread.
 */
using System.Drawing;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>A control that draws its Text aligned by Alignment / LineAlignment.</summary>
    public abstract class TpuTextControlBase : TpuControlBase
    {
        private StringAlignment _alignment;
        /// <summary>
        /// Text is centred vertically by default; the horizontal alignment comes from the subclass
        /// constructor.
        /// </summary>
        private StringAlignment _lineAlignment = StringAlignment.Center;

        protected TpuTextControlBase(StringAlignment alignment)
        {
            _alignment = alignment;
        }

        public StringAlignment Alignment
        {
            get { return _alignment; }
            set
            {
                _alignment = value;
                Invalidate();
            }
        }

        public StringAlignment LineAlignment
        {
            get { return _lineAlignment; }
            set
            {
                _lineAlignment = value;
                Invalidate();
            }
        }

        /// <summary>Draws Text (when there is any) in r.</summary>
        protected void DrawText(Graphics g, Color color, Rectangle r)
        {
            string text = Text;
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            using (StringFormat format = new StringFormat())
            using (SolidBrush brush = new SolidBrush(color))
            {
                format.Alignment = _alignment;
                format.LineAlignment = _lineAlignment;
                // Text that doesn't fit is cut with an ellipsis instead of running out of the
                // rectangle.
                format.Trimming = StringTrimming.EllipsisCharacter;
                g.DrawString(text, Font, brush, r, format);
            }
        }
    }

    /// <summary>A text label: one or more lines aligned by Alignment / LineAlignment.</summary>
    public class TpuLabel : TpuTextControlBase
    {
        public TpuLabel()
            : base(StringAlignment.Near)
        {
            // A label can't be focused or tabbed to.
            m_bTpuCanFocus = false;
            SetStyle(System.Windows.Forms.ControlStyles.Selectable, false);
            TabStop = false;
            Size = new Size(100, 20);
        }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                // From another thread, once the handle exists, the new text is posted to the GUI
                // thread and the setter returns before it is applied. Without a handle it is set
                // directly.
                if (InvokeRequired && IsHandleCreated)
                {
                    BeginInvoke(new System.Action<string>(v => base.Text = v), value);
                    return;
                }
                base.Text = value;
                Invalidate();
            }
        }

        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            base.DoDrawGraphics(e, rcClient);
            // A disabled label draws grey text instead of ForeColor.
            DrawText(e.Graphics, Enabled ? ForeColor : Color.Gray, rcClient);
        }
    }
}
