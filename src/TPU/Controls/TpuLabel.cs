using System.Drawing;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>A text label: one or more lines aligned by Alignment / LineAlignment.</summary>
    public class TpuLabel : TpuControlBase
    {
        private StringAlignment _alignment = StringAlignment.Near;
        private StringAlignment _lineAlignment = StringAlignment.Center;

        public TpuLabel()
        {
            m_bTpuCanFocus = false;
            SetStyle(System.Windows.Forms.ControlStyles.Selectable, false);
            TabStop = false;
            Size = new Size(100, 20);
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

        public override string Text
        {
            get { return base.Text; }
            set
            {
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
            string text = Text;
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            using (StringFormat format = new StringFormat())
            using (SolidBrush brush = new SolidBrush(Enabled ? ForeColor : Color.Gray))
            {
                format.Alignment = _alignment;
                format.LineAlignment = _lineAlignment;
                format.Trimming = StringTrimming.EllipsisCharacter;
                e.Graphics.DrawString(text, Font, brush, rcClient, format);
            }
        }
    }
}
