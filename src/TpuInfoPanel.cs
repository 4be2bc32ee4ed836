/*
 * Draws a one-line strip in a fixed-width font, with one text aligned left and another aligned
 * right. The right text is drawn first. Its measured width is then removed from the rectangle
 * given to the left text, so a long left text cannot run under it. Changing the font size rebuilds
 * the font and resizes the strip to the height of one character.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.ComponentModel;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.Drawing;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
	public class TpuInfoPanel: DRAVEVIO.Robotics.Paint.TPU.TpuControlBase
	{
		private readonly StringFormat	_stringFormatLeft;
		private readonly StringFormat	_stringFormatRight;
		private Brush	_backgroundBrush;
		private Brush	_textBrush = GdiProxy.GrayBrush;
		private Font	_font;

		private string _leftText	= string.Empty;
		private string _rightText	= string.Empty;

		private Size _charSize;
		public TpuInfoPanel()
		{
			m_bTpuCanFocus = false;

			BorderFrame = BorderFrame.Bottom;	// top left right bottom
			
			Name = "TpuInfoPanel";
			Size = new Size(320, 20);	
			
			Transparent = false;

			DoubleBuffered = true;

			_backgroundBrush = GdiProxy.WhiteSmokeBrush;
			_font = new Font("Courier New", 10.0f, FontStyle.Regular);

			// Rebuilds the font and sets the height from the measured character, replacing the
			// height of 20 set above.
			FontSize = 10;
			
			_stringFormatLeft = new StringFormat();
			_stringFormatLeft.Alignment = StringAlignment.Near;
			_stringFormatLeft.LineAlignment = StringAlignment.Center;

			_stringFormatRight = new StringFormat();
			_stringFormatRight.Alignment = StringAlignment.Far;
			_stringFormatRight.LineAlignment = StringAlignment.Center;
		}

		public void SetInfoTextLeft(string text)
		{
			_leftText = text;
			Invalidate();
		}

		public void SetInfoTextRight(string text)
		{
			_rightText = text;
			Invalidate();
		}

		public override Color BackColor
		{
			get { return base.BackColor; }

			set
			{
				base.BackColor = value;
				// A new brush is created on each change; the old one is disposed unless it is the
				// shared default.
				if (_backgroundBrush != GdiProxy.WhiteSmokeBrush) _backgroundBrush.Dispose();
				_backgroundBrush = new SolidBrush(value);
			}
		}

		public Size CharSize
		{
			get { return _charSize; }
		}

		public float FontSize
		{
			get { return _font.Size; }
			set 
			{
				_font.Dispose();
				_font = new Font("Courier New", value, FontStyle.Regular);

				Graphics g = CreateGraphics();
				// The height of the measured "|" sets both CharSize and the control's height.
				_charSize = Drawing.Drawing.MeasureStringEx(g, "|", _font);
				Height = _charSize.Height;
				g.Dispose();

				Invalidate();
			}
		}
    

		protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
		{
			base.DoDrawGraphics (e, rcClient);

			if (!Visible) return;

			Graphics g = e.Graphics;

			// When the panel is transparent, the background is not filled.
			if (!this.Transparent) g.FillRectangle(_backgroundBrush, rcClient);

			// right first
      Drawing.Drawing.DrawText(g, _rightText, _font, _textBrush, rcClient, _stringFormatRight);
			
			int rightWidth = Drawing.Drawing.MeasureStringEx(g, _rightText, _font).Width; 

			// text left
			Rectangle r = rcClient;
			r.Width = rcClient.Width - rightWidth;
      Drawing.Drawing.DrawText(g, _leftText, _font, _textBrush, r, _stringFormatLeft);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			// The text alignment depends on the client width, so the panel is redrawn whenever it
			// is resized.
			Invalidate();
		}
	}
}
