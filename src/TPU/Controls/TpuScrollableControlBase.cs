using System.Drawing;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>
    /// A control whose content can be taller than the control: it keeps the first visible line
    /// and draws a slim scroll bar when the content does not fit.
    /// </summary>
    public class TpuScrollableControlBase : TpuControlBase
    {
        public enum enumScrollBars
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Both = Horizontal | Vertical
        }

        private enumScrollBars _scrollBars = enumScrollBars.Vertical;

        protected const int ScrollBarWidth = 8;

        /// <summary>Which scroll bars are drawn when the content does not fit.</summary>
        public enumScrollBars ScrollBars
        {
            get { return _scrollBars; }
            set
            {
                _scrollBars = value;
                Invalidate();
            }
        }

        /// <summary>True when a vertical bar is wanted for the given line counts.</summary>
        protected bool ShowVerticalBar(int totalLines, int visibleLines)
        {
            return (_scrollBars & enumScrollBars.Vertical) != 0 && totalLines > visibleLines && visibleLines > 0;
        }

        /// <summary>Draws a vertical scroll bar in rc for the visible window [first, first+visible) of total.</summary>
        protected void DrawVerticalBar(Graphics g, Rectangle rc, int first, int visible, int total)
        {
            if (total <= 0 || rc.Height <= 2)
            {
                return;
            }
            g.FillRectangle(GdiProxy.WhiteSmokeBrush, rc);
            g.DrawRectangle(GdiProxy.LightGrayPen, rc.Left, rc.Top, rc.Width - 1, rc.Height - 1);
            int h = System.Math.Max(6, rc.Height * System.Math.Min(visible, total) / total);
            int y = rc.Top + (rc.Height - h) * first / System.Math.Max(1, total - visible);
            if (total <= visible)
            {
                y = rc.Top;
            }
            g.FillRectangle(GdiProxy.GrayBrush, rc.Left + 1, y, rc.Width - 2, h);
        }
    }
}
