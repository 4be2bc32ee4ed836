/*
 * Bundles a Graphics surface with its clip rectangle into one immutable event argument. The
 * constructor stores both values, and the two read-only properties return them unchanged to each
 * drawing override.
 */
using System;
using System.Drawing;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>What TpuControlBase.DoDrawGraphics draws with.</summary>
    public class DrawEventArgs : EventArgs
    {
        private readonly Graphics _graphics;
        private readonly Rectangle _clipRectangle;

        public DrawEventArgs(Graphics graphics, Rectangle clipRectangle)
        {
            _graphics = graphics;
            _clipRectangle = clipRectangle;
        }

        public Graphics Graphics
        {
            get { return _graphics; }
        }

        public Rectangle ClipRectangle
        {
            get { return _clipRectangle; }
        }
    }
}
