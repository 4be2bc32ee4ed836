/*
 * A hand-drawn push button that turns either the pendant Enter key or a completed left click into
 * one OnEnter event. Mouse-down on an enabled button sets a pressed flag that darkens the face.
 * Mouse-up clears it and presses only if released inside the button. Press is the shared path, and
 * it does nothing while the button is disabled, so PerformPress on a disabled button raises
 * nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;
using DRAVEVIO.Robotics.Paint.TPU.GUI.Controls;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>
    /// A push button. Enter (while focused) or a click raises OnEnter with the key that
    /// pressed it (EnterKey for a click).
    /// </summary>
    public class TpuButton : TpuTextControlBase
    {
        private bool _pressed;

        /// <summary>Raised when the button is pressed (Enter key or mouse click).</summary>
        public new event EventHandler<TpuButton, TpuKeyEventArgs> OnEnter;

        public TpuButton()
            : base(StringAlignment.Center)
        {
            BackColor = TpuColors.ButtonFace;
            Size = new Size(75, 24);
        }

        /// <summary>Presses the button as the Enter key would.</summary>
        public void PerformPress()
        {
            Press(new TpuKeyEventArgs(enumKeys.EnterKey));
        }

        private void Press(TpuKeyEventArgs e)
        {
            if (!Enabled)
            {
                return;
            }
            // Copies the handler before the null test, as the other controls do.
            EventHandler<TpuButton, TpuKeyEventArgs> handler = OnEnter;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected override bool OnTpuKey(TpuKeyEventArgs e)
        {
            // Returns true even on a disabled button, where Press does nothing, so the Enter key
            // is consumed either way. Other keys go to the base.
            if (TpuKeyMap.IsEnter(e.KeyData))
            {
                Press(e);
                return true;
            }
            return base.OnTpuKey(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left && Enabled)
            {
                _pressed = true;
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (_pressed)
            {
                _pressed = false;
                Invalidate();
                // Releasing outside the button cancels the press but still repaints the face as
                // released.
                if (ClientRectangle.Contains(e.Location))
                {
                    Press(new TpuKeyEventArgs(enumKeys.EnterKey));
                }
            }
        }

        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            base.DoDrawGraphics(e, rcClient);
            Graphics g = e.Graphics;
            Rectangle face = new Rectangle(rcClient.X, rcClient.Y, rcClient.Width - 1, rcClient.Height - 1);
            // A BackColor with alpha below 255 falls back to the standard button face.
            Color back = BackColor.A == 255 ? BackColor : TpuColors.ButtonFace;
            if (_pressed)
            {
                // The held face is drawn slightly darker with ControlPaint.Dark.
                back = ControlPaint.Dark(back, 0.1f);
            }
            using (SolidBrush b = new SolidBrush(back))
            {
                g.FillRectangle(b, face);
            }
            g.DrawRectangle(TpuFocused ? GdiProxy.BlackPen : GdiProxy.GrayPen, face);
            // Focus adds an inner black line, giving a two-pixel frame. This is done only when the
            // face is over 4 pixels each way.
            if (TpuFocused && face.Width > 4 && face.Height > 4)
            {
                Rectangle inner = face;
                inner.Inflate(-1, -1);
                g.DrawRectangle(GdiProxy.BlackPen, inner);
            }

            // Text is white on faces with brightness under 0.4. Disabled text is gray whatever the
            // face.
            bool dark = back.GetBrightness() < 0.4f;
            Rectangle r = face;
            r.Inflate(-3, -1);
            DrawText(g, !Enabled ? Color.Gray : (dark ? Color.White : ForeColor), r);
        }
    }
}
