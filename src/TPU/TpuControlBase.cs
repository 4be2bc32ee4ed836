using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal.TpuGuiBase;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// Base of every pendant control: owner drawn (DoDrawGraphics), an optional border frame, a
    /// transparent mode that shows the parent's background, and pendant key handling with
    /// navigation to neighbour controls named by their TabIndex (TpuNavigateUp/Down/Left/Right).
    /// </summary>
    public class TpuControlBase : UserControl
    {
        /// <summary>True when the control may take the focus (labels and panels clear it).</summary>
        protected bool m_bTpuCanFocus = true;

        /// <summary>Attributes handed to Graphics.DrawImage by derived controls.</summary>
        protected ImageAttributes m_ImageAttributes = new ImageAttributes();

        private BorderFrame _borderFrame = BorderFrame.None;
        private bool _transparent;
        private int _navigateUp = -1;
        private int _navigateDown = -1;
        private int _navigateLeft = -1;
        private int _navigateRight = -1;

        public TpuControlBase()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.Selectable, true);
            base.AutoScaleMode = AutoScaleMode.None;
        }

        #region Properties

        public BorderFrame BorderFrame
        {
            get { return _borderFrame; }
            set
            {
                _borderFrame = value;
                Invalidate();
            }
        }

        /// <summary>When true the control paints its parent's background instead of its own.</summary>
        public bool Transparent
        {
            get { return _transparent; }
            set
            {
                _transparent = value;
                Invalidate();
            }
        }

        /// <summary>Public form of Control.DoubleBuffered (the designers set it from outside).</summary>
        public new bool DoubleBuffered
        {
            get { return base.DoubleBuffered; }
            set { base.DoubleBuffered = value; }
        }

        /// <summary>TabIndex of the control that the Up key moves to (-1: next lower TabIndex).</summary>
        public int TpuNavigateUp
        {
            get { return _navigateUp; }
            set { _navigateUp = value; }
        }

        public int TpuNavigateDown
        {
            get { return _navigateDown; }
            set { _navigateDown = value; }
        }

        public int TpuNavigateLeft
        {
            get { return _navigateLeft; }
            set { _navigateLeft = value; }
        }

        public int TpuNavigateRight
        {
            get { return _navigateRight; }
            set { _navigateRight = value; }
        }

        /// <summary>True when the control can take the pendant focus now.</summary>
        public bool TpuCanFocus
        {
            get { return m_bTpuCanFocus && Visible && Enabled; }
        }

        /// <summary>True when this control (or a child of it) has the keyboard focus.</summary>
        public bool TpuFocused
        {
            get
            {
                if (Focused || ContainsFocus)
                {
                    return true;
                }
                // The pendant focus is the active control of the window, even while the program's
                // form itself is not the active one.
                ContainerControl container = FocusContainer;
                return container != null && container.ActiveControl == this;
            }
        }

        /// <summary>The container whose ActiveControl gets this control's keys.</summary>
        private ContainerControl FocusContainer
        {
            get
            {
                Control parent = Parent;
                return parent == null ? null : (parent as ContainerControl ?? parent.GetContainerControl() as ContainerControl);
            }
        }

        #endregion Properties

        #region Methods

        public void SetTpuCanFocus(bool canFocus)
        {
            m_bTpuCanFocus = canFocus;
            ApplyCanFocus();
            if (!canFocus && Focused && Parent != null)
            {
                Parent.SelectNextControl(this, true, true, true, true);
            }
            Invalidate();
        }

        /// <summary>Makes the WinForms focus follow m_bTpuCanFocus (tab stop, selectable).</summary>
        private void ApplyCanFocus()
        {
            SetStyle(ControlStyles.Selectable, m_bTpuCanFocus);
            TabStop = m_bTpuCanFocus;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            // Derived constructors set m_bTpuCanFocus after this constructor ran.
            ApplyCanFocus();
            m_FosterHandle = Parent == null || !Parent.IsHandleCreated;
            base.OnHandleCreated(e);
        }

        private bool m_FosterHandle;

        protected override void OnVisibleChanged(EventArgs e)
        {
            // Mono keeps a handle made before the parent's (CreateGraphics in a designer) on its hidden
            // foster window; made again, it goes into the parent's window.
            if (m_FosterHandle && Visible && IsHandleCreated && Parent != null && Parent.IsHandleCreated)
            {
                m_FosterHandle = false;
                RecreateHandle();
            }
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Takes the keyboard focus and makes this the active control of its window, so that the
        /// window hands its keys to this control (also while the form itself is not focused).
        /// </summary>
        private void TpuSetFocus()
        {
            Focus();
            ContainerControl container = FocusContainer;
            if (container != null && container.ActiveControl != this)
            {
                container.ActiveControl = this;
            }
            Invalidate();
        }

        private static TpuControlBase FindFocused(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                TpuControlBase t = c as TpuControlBase;
                if (t != null && t.Focused)
                {
                    return t;
                }
                if (c.ContainsFocus)
                {
                    TpuControlBase inner = FindFocused(c);
                    if (inner != null)
                    {
                        return inner;
                    }
                    if (t != null)
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        /// <summary>Invalidate that may be called from any thread.</summary>
        public void TpuInvalidate()
        {
            TpuGuiThread.Post(this, Invalidate);
        }

        /// <summary>
        /// A pendant key for this control (the framework hands the focused control its keys).
        /// Returns true when the key was used. Unused arrow keys move the focus to the
        /// neighbour named by TpuNavigateUp/Down/Left/Right.
        /// </summary>
        public bool TpuKeyDown(TpuKeyEventArgs e)
        {
            if (e == null)
            {
                return false;
            }
            if (e.Handled)
            {
                return true;
            }
            if (OnTpuKey(e) || TpuNavigate(e.KeyData))
            {
                e.Handled = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hands a pendant key to the focused pendant control inside container (a window or
        /// popup); true when that control used it.
        /// </summary>
        public static bool ForwardTpuKey(ContainerControl container, TpuKeyEventArgs e)
        {
            if (container == null || e == null)
            {
                return false;
            }
            TpuControlBase focused = container.ContainsFocus ? FindFocused(container) : null;
            if (focused != null && focused.TpuCanFocus)
            {
                return focused.TpuKeyDown(e);
            }
            Control active = container.ActiveControl;
            while (active is ContainerControl && !(active is TpuControlBase) && ((ContainerControl)active).ActiveControl != null)
            {
                active = ((ContainerControl)active).ActiveControl;
            }
            TpuControlBase control = active as TpuControlBase;
            if (control == null || !control.TpuCanFocus)
            {
                return false;
            }
            return control.TpuKeyDown(e);
        }

        /// <summary>Derived controls handle their keys here; true = consumed.</summary>
        protected virtual bool OnTpuKey(TpuKeyEventArgs e)
        {
            return false;
        }

        /// <summary>A typed character (pads); true = consumed.</summary>
        public virtual bool TpuKeyChar(char c)
        {
            return false;
        }

        /// <summary>Moves the focus for an arrow key; true when the focus moved.</summary>
        protected bool TpuNavigate(enumKeys key)
        {
            int target;
            switch (key)
            {
                case enumKeys.UpArrowKey:
                    target = _navigateUp;
                    break;
                case enumKeys.DownArrowKey:
                    target = _navigateDown;
                    break;
                case enumKeys.LeftArrowKey:
                    target = _navigateLeft;
                    break;
                case enumKeys.RightArrowKey:
                    target = _navigateRight;
                    break;
                default:
                    return false;
            }
            bool forward = key == enumKeys.DownArrowKey || key == enumKeys.RightArrowKey;

            Control parent = Parent;
            if (parent == null || !m_bTpuCanFocus)
            {
                return false;
            }

            TpuControlBase best = null;
            if (target >= 0)
            {
                foreach (Control c in parent.Controls)
                {
                    TpuControlBase t = c as TpuControlBase;
                    if (t != null && t != this && t.TabIndex == target && t.TpuCanFocus)
                    {
                        best = t;
                        break;
                    }
                }
                if (best == null)
                {
                    return false;
                }
            }
            else
            {
                // The nearest focusable sibling before/after this one in TabIndex order, wrapping.
                TpuControlBase first = null;
                TpuControlBase last = null;
                foreach (Control c in parent.Controls)
                {
                    TpuControlBase t = c as TpuControlBase;
                    if (t == null || t == this || !t.TpuCanFocus)
                    {
                        continue;
                    }
                    if (first == null || t.TabIndex < first.TabIndex)
                    {
                        first = t;
                    }
                    if (last == null || t.TabIndex > last.TabIndex)
                    {
                        last = t;
                    }
                    if (forward ? t.TabIndex > TabIndex && (best == null || t.TabIndex < best.TabIndex)
                        : t.TabIndex < TabIndex && (best == null || t.TabIndex > best.TabIndex))
                    {
                        best = t;
                    }
                }
                if (best == null)
                {
                    best = forward ? first : last;
                }
                if (best == null)
                {
                    return false;
                }
            }
            best.TpuSetFocus();
            Invalidate();
            best.Invalidate();
            return true;
        }

        #endregion Methods

        #region Drawing

        /// <summary>Draws the control's content; rcClient is the client rectangle.</summary>
        protected virtual void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Color back = BackColor;
            if (_transparent)
            {
                Control p = Parent;
                while (p != null && p.BackColor.A < 255)
                {
                    p = p.Parent;
                }
                back = p != null ? p.BackColor : SystemColors.Control;
            }
            using (SolidBrush b = new SolidBrush(back.A == 255 ? back : Color.White))
            {
                e.Graphics.FillRectangle(b, ClientRectangle);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle rc = ClientRectangle;
            if (rc.Width <= 0 || rc.Height <= 0)
            {
                return;
            }
            DrawEventArgs args = new DrawEventArgs(e.Graphics, e.ClipRectangle);
            DoDrawGraphics(args, rc);
            DrawBorderFrame(e.Graphics, rc);
        }

        private void DrawBorderFrame(Graphics g, Rectangle rc)
        {
            if (_borderFrame == BorderFrame.None)
            {
                return;
            }
            Pen pen = GdiProxy.GrayPen;
            int r = rc.Right - 1;
            int b = rc.Bottom - 1;
            if ((_borderFrame & BorderFrame.Top) != 0)
            {
                g.DrawLine(pen, rc.Left, rc.Top, r, rc.Top);
            }
            if ((_borderFrame & BorderFrame.Bottom) != 0)
            {
                g.DrawLine(pen, rc.Left, b, r, b);
            }
            if ((_borderFrame & BorderFrame.Left) != 0)
            {
                g.DrawLine(pen, rc.Left, rc.Top, rc.Left, b);
            }
            if ((_borderFrame & BorderFrame.Right) != 0)
            {
                g.DrawLine(pen, r, rc.Top, r, b);
            }
            if ((_borderFrame & BorderFrame.VerticalCenter) != 0)
            {
                int x = rc.Left + rc.Width / 2;
                g.DrawLine(pen, x, rc.Top, x, b);
            }
        }

        #endregion Drawing

        #region Keyboard and mouse

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                case Keys.Enter:
                case Keys.Home:
                case Keys.End:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
            {
                return;
            }
            enumKeys key;
            if (TpuKeyMap.TryMap(e.KeyCode, out key))
            {
                if (TpuKeyDown(new TpuKeyEventArgs(key)))
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (!e.Handled && TpuKeyChar(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (m_bTpuCanFocus && Enabled && !Focused)
            {
                TpuSetFocus();
            }
            base.OnMouseDown(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Invalidate();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        #endregion Keyboard and mouse

        protected override void Dispose(bool disposing)
        {
            if (disposing && m_ImageAttributes != null)
            {
                m_ImageAttributes.Dispose();
                m_ImageAttributes = null;
            }
            base.Dispose(disposing);
        }
    }
}
