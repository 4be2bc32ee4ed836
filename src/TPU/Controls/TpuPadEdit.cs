using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>
    /// A one-line text field that is edited on a pad: Enter, a click or a typed character raise
    /// OnEnter, and the owner opens a pad and writes the result back into Text.
    /// </summary>
    public class TpuPadEdit : TpuControlBase
    {
        private bool _selectionArrows;

        /// <summary>Raised when the field is to be edited.</summary>
        public new event Handler<TpuPadEdit> OnEnter;

        public TpuPadEdit()
        {
            BackColor = Color.White;
            Size = new Size(150, 20);
        }

        /// <summary>Draws a small "..." mark at the right that shows the field opens a pad.</summary>
        public bool SelectionArrows
        {
            get { return _selectionArrows; }
            set
            {
                _selectionArrows = value;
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
                    BeginInvoke(new Action<string>(v => base.Text = v), value);
                    return;
                }
                base.Text = value;
                Invalidate();
            }
        }

        /// <summary>Asks the owner to edit the field, as Enter would.</summary>
        public void PerformEnter()
        {
            if (!Enabled)
            {
                return;
            }
            Handler<TpuPadEdit> handler = OnEnter;
            if (handler != null)
            {
                handler(this);
            }
        }

        protected override bool OnTpuKey(TpuKeyEventArgs e)
        {
            if (TpuKeyMap.IsEnter(e.KeyData))
            {
                PerformEnter();
                return true;
            }
            return base.OnTpuKey(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button == MouseButtons.Left)
            {
                PerformEnter();
            }
        }

        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            base.DoDrawGraphics(e, rcClient);
            Graphics g = e.Graphics;
            Rectangle frame = new Rectangle(rcClient.Left, rcClient.Top, rcClient.Width - 1, rcClient.Height - 1);
            bool focused = TpuFocused;
            if (focused && Enabled)
            {
                g.FillRectangle(GdiProxy.HighlightBrush, frame.Left + 1, frame.Top + 1, frame.Width - 1, frame.Height - 1);
            }
            int markWidth = _selectionArrows ? 14 : 0;
            using (StringFormat format = GdiProxy.LineFormat())
            using (SolidBrush brush = new SolidBrush(!Enabled ? Color.Gray : (focused ? Color.White : ForeColor)))
            {
                Rectangle textRect = new Rectangle(frame.Left + 3, frame.Top, frame.Width - 5 - markWidth, frame.Height + 1);
                g.DrawString(Text ?? string.Empty, Font, brush, textRect, format);
                if (_selectionArrows)
                {
                    format.Alignment = StringAlignment.Center;
                    g.DrawString("...", Font, brush, new Rectangle(frame.Right - markWidth, frame.Top, markWidth, frame.Height + 1), format);
                }
            }
            g.DrawRectangle(focused ? GdiProxy.BlackPen : GdiProxy.GrayPen, frame);
        }
    }
}
