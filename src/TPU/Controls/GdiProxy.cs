using System.Drawing;
using DRAVEVIO.Robotics.Paint.TPU.GUI.Controls;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>Shared pens and brushes for the owner-drawn controls (never disposed).</summary>
    public static class GdiProxy
    {
        public static readonly Pen BlackPen = new Pen(Color.Black);
        public static readonly Pen GrayPen = new Pen(Color.Gray);
        public static readonly Pen LightGrayPen = new Pen(Color.LightGray);
        public static readonly Pen WhitePen = new Pen(Color.White);
        /// <summary>A dark gray (25 % white) pen for shadows.</summary>
        public static readonly Pen Grey25Pen = new Pen(TpuColors.Shadow);

        public static readonly Brush BlackBrush = new SolidBrush(Color.Black);
        public static readonly Brush GrayBrush = new SolidBrush(Color.Gray);
        public static readonly Brush LightGrayBrush = new SolidBrush(Color.LightGray);
        public static readonly Brush WhiteBrush = new SolidBrush(Color.White);
        public static readonly Brush WhiteSmokeBrush = new SolidBrush(Color.WhiteSmoke);
        public static readonly Brush HighlightBrush = new SolidBrush(TpuColors.Highlight);
        public static readonly Brush HeaderBrush = new SolidBrush(TpuColors.Header);

        /// <summary>A new format for one line of text: centred vertically, no wrap, cut with an ellipsis.</summary>
        public static StringFormat LineFormat()
        {
            StringFormat format = new StringFormat();
            format.LineAlignment = StringAlignment.Center;
            format.FormatFlags = StringFormatFlags.NoWrap;
            format.Trimming = StringTrimming.EllipsisCharacter;
            return format;
        }
    }
}
