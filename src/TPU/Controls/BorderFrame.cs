using System;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>The lines a control draws around itself (top, left, right, bottom).</summary>
    [Flags]
    public enum BorderFrame
    {
        None = 0,
        Top = 1,
        Left = 2,
        Right = 4,
        Bottom = 8,
        /// <summary>A vertical line through the middle of the control.</summary>
        VerticalCenter = 16,
        All = Top | Left | Right | Bottom
    }

    /// <summary>How a TpuRectangle draws its frame.</summary>
    public enum RectangleStyle
    {
        /// <summary>A frame round the whole control, with the Text as a caption in the top line.</summary>
        Around,
        /// <summary>A plain frame round the whole control.</summary>
        Rectangle,
        /// <summary>Only a line at the bottom.</summary>
        LineBot
    }
}
