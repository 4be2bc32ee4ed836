using System.Drawing;

namespace DRAVEVIO.Robotics.Paint.TPU.GUI.Controls
{
    /// <summary>The colours of the pendant controls.</summary>
    public static class TpuColors
    {
        /// <summary>Background of the cursor line of a focused list or grid.</summary>
        public static readonly Color Highlight = Color.FromArgb(49, 106, 197);

        /// <summary>Background of header rows and of the OK / Cancel pad keys.</summary>
        public static readonly Color Header = Color.FromArgb(217, 214, 207);

        /// <summary>Face of a push button.</summary>
        public static readonly Color ButtonFace = Color.FromArgb(236, 233, 216);

        /// <summary>Shadow lines.</summary>
        public static readonly Color Shadow = Color.FromArgb(64, 64, 64);
    }
}
