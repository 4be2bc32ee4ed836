using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DRAVEVIO.Robotics.Paint.Drawing
{
    /// <summary>Direction of a two-colour gradient.</summary>
    public enum FillDirection
    {
        /// <summary>From the top left corner (first colour) to the bottom right corner (second colour).</summary>
        DiagonalRight,
    }

    /// <summary>
    /// Text and fill helpers for the screens. Text is laid out in whole-pixel cells: a line is
    /// MeasureStringEx(g, "|", font).Height high, and with a fixed-pitch font every character takes
    /// MeasureStringEx(g, "|", font).Width pixels. So text drawn by DrawText lines up with the
    /// positions that callers compute from those cell sizes (line * height, column * width), also
    /// when the text is drawn in pieces.
    /// </summary>
    public static class Drawing
    {
        private static readonly object s_Lock = new object();
        private static readonly Dictionary<string, FontMetrics> s_Metrics = new Dictionary<string, FontMetrics>();

        private class FontMetrics
        {
            public bool FixedPitch;
            public float Advance;
            public Size Cell;
        }

        /// <summary>
        /// The size in whole pixels (rounded up) that text takes in font without GDI+'s extra
        /// padding; the height is one line per text line. With a fixed-pitch font the width is
        /// the cell width times the length of the longest line.
        /// </summary>
        public static Size MeasureStringEx(Graphics g, string text, Font font)
        {
            if (g == null)
            {
                throw new ArgumentNullException("g");
            }
            if (font == null)
            {
                throw new ArgumentNullException("font");
            }
            FontMetrics metrics = GetMetrics(g, font);
            string[] lines = SplitLines(text ?? string.Empty);
            int width = 0;
            foreach (string line in lines)
            {
                int w;
                if (metrics.FixedPitch)
                {
                    w = line.Length * metrics.Cell.Width;
                }
                else
                {
                    w = (int)System.Math.Ceiling(MeasureTypographic(g, line, font).Width);
                }
                width = System.Math.Max(width, w);
            }
            return new Size(width, lines.Length * metrics.Cell.Height);
        }

        /// <summary>Draws text in rect, top left aligned (see the 6-argument overload).</summary>
        public static void DrawText(Graphics g, string text, Font font, Brush brush, Rectangle rect)
        {
            DrawText(g, text, font, brush, rect, null);
        }

        /// <summary>
        /// Draws text (several lines if it holds line breaks) in rect, clipped to it. Alignment and
        /// LineAlignment of format place the text (Near when format is null); each line takes one
        /// cell height, and the characters of a fixed-pitch font sit on the cell grid.
        /// </summary>
        public static void DrawText(Graphics g, string text, Font font, Brush brush, Rectangle rect, StringFormat format)
        {
            if (g == null || font == null || brush == null || string.IsNullOrEmpty(text) || rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }
            FontMetrics metrics = GetMetrics(g, font);
            string[] lines = SplitLines(text);
            StringAlignment alignment = format == null ? StringAlignment.Near : format.Alignment;
            StringAlignment lineAlignment = format == null ? StringAlignment.Near : format.LineAlignment;

            int totalHeight = lines.Length * metrics.Cell.Height;
            int y = rect.Y;
            if (lineAlignment == StringAlignment.Center)
            {
                y = rect.Y + (rect.Height - totalHeight) / 2;
            }
            else if (lineAlignment == StringAlignment.Far)
            {
                y = rect.Bottom - totalHeight;
            }

            GraphicsState state = g.Save();
            try
            {
                g.SetClip(rect, CombineMode.Intersect);
                using (StringFormat typographic = (StringFormat)StringFormat.GenericTypographic.Clone())
                {
                    typographic.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
                    foreach (string line in lines)
                    {
                        if (y + metrics.Cell.Height > rect.Y && y < rect.Bottom && line.Length > 0)
                        {
                            DrawLine(g, line, font, brush, rect, y, alignment, metrics, typographic);
                        }
                        y += metrics.Cell.Height;
                    }
                }
            }
            finally
            {
                g.Restore(state);
            }
        }

        /// <summary>Fills rect with a linear gradient from colour from to colour to.</summary>
        public static void GradientFill(Graphics g, Rectangle rect, Color from, Color to, FillDirection direction)
        {
            if (g == null || rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }
            float angle;
            switch (direction)
            {
                case FillDirection.DiagonalRight:
                default:
                    angle = 45.0f;
                    break;
            }
            // The brush rectangle is one pixel larger so that the last row and column get the
            // end colour and no wrapped-around start colour.
            Rectangle brushRect = new Rectangle(rect.X, rect.Y, rect.Width + 1, rect.Height + 1);
            using (LinearGradientBrush brush = new LinearGradientBrush(brushRect, from, to, angle, true))
            {
                g.FillRectangle(brush, rect);
            }
        }

        private static void DrawLine(Graphics g, string line, Font font, Brush brush, Rectangle rect, int y,
            StringAlignment alignment, FontMetrics metrics, StringFormat typographic)
        {
            float lineWidth = metrics.FixedPitch
                ? line.Length * metrics.Cell.Width
                : MeasureTypographic(g, line, font).Width;
            float x = rect.X;
            if (alignment == StringAlignment.Center)
            {
                x = rect.X + (rect.Width - lineWidth) / 2.0f;
            }
            else if (alignment == StringAlignment.Far)
            {
                x = rect.Right - lineWidth;
            }

            if (!metrics.FixedPitch || System.Math.Abs(metrics.Advance - metrics.Cell.Width) < 0.01f)
            {
                // The font's own advance already matches the cells: one call for the line.
                g.DrawString(line, font, brush, x, y, typographic);
                return;
            }

            // Fixed pitch with a fractional advance: each character in its own cell, so that
            // columns stay where callers expect them.
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == ' ' || c == '\t')
                {
                    continue;
                }
                float cx = x + i * metrics.Cell.Width;
                if (cx > rect.Right)
                {
                    break;
                }
                if (cx + metrics.Cell.Width < rect.X)
                {
                    continue;
                }
                g.DrawString(c.ToString(), font, brush, cx, y, typographic);
            }
        }

        private static string[] SplitLines(string text)
        {
            return text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        }

        private static SizeF MeasureTypographic(Graphics g, string text, Font font)
        {
            if (text.Length == 0)
            {
                return SizeF.Empty;
            }
            using (StringFormat typographic = (StringFormat)StringFormat.GenericTypographic.Clone())
            {
                typographic.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
                return g.MeasureString(text, font, new PointF(0, 0), typographic);
            }
        }

        private static FontMetrics GetMetrics(Graphics g, Font font)
        {
            string key = font.Name + "|" + font.SizeInPoints.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + "|" + ((int)font.Style).ToString(System.Globalization.CultureInfo.InvariantCulture)
                + "|" + g.DpiX.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + "|" + g.DpiY.ToString(System.Globalization.CultureInfo.InvariantCulture);
            lock (s_Lock)
            {
                FontMetrics metrics;
                if (s_Metrics.TryGetValue(key, out metrics))
                {
                    return metrics;
                }
                metrics = new FontMetrics();
                // Ten characters are measured at once, so that the advance has sub-pixel accuracy.
                float narrow = MeasureTypographic(g, "iiiiiiiiii", font).Width / 10.0f;
                float wide = MeasureTypographic(g, "WWWWWWWWWW", font).Width / 10.0f;
                float bar = MeasureTypographic(g, "||||||||||", font).Width / 10.0f;
                metrics.FixedPitch = narrow > 0.0f && System.Math.Abs(narrow - wide) < 0.05f * wide;
                metrics.Advance = metrics.FixedPitch ? wide : bar;
                int cellWidth = System.Math.Max(1, (int)System.Math.Round(metrics.Advance));
                int cellHeight = System.Math.Max(1, (int)System.Math.Ceiling(font.GetHeight(g)));
                metrics.Cell = new Size(cellWidth, cellHeight);
                s_Metrics[key] = metrics;
                return metrics;
            }
        }
    }
}
