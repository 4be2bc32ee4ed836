/*
 * Draws a RapidPickList as a panel with a bold centred header, one line per visible entry with the
 * current entry highlighted, and a scroll bar when the list is longer than the visible lines.
 * SetRapidPickList attaches the model, subscribes to its updates to repaint and tells it how many
 * lines fit. FontSize measures the character cell that all layout uses, so it has to be set before
 * a list is attached, because the line count divides by the cell height. Each paint works out the
 * widest line and, if the panel's width differs, resizes the panel and returns so the next paint
 * draws at the new width.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.Drawing;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
	public class TpuRapidPickListPanel : TpuControlBase
	{
		private readonly StringFormat _stringFormatInstructions = null;
		private readonly StringFormat _stringFormatHeader = null;

		private Brush _backgroundBrush = null;
		private Font _font = null; 
		/// <summary>
		/// Set only by the FontSize setter; until then it is empty and every line height and width
		/// computed from it is zero.
		/// </summary>
		private System.Drawing.Size _charSize = System.Drawing.Size.Empty;
		private Font _fontBold = null; 
		private Brush _selectionFillBrush = new SolidBrush(Color.FromArgb(173,195,232));
		private Brush _scrollBarFillBrush = new SolidBrush(Color.FromArgb(76, 132, 205));
		private Pen _selectionBorderPen = GdiProxy.GrayPen;
		private Brush _textBrush = GdiProxy.GrayBrush;
		private System.Drawing.Size _charSizeHeader = System.Drawing.Size.Empty;

		/// <summary>
		/// The width the last paint fitted the panel to; a paint that computes a different width
		/// resizes and skips drawing.
		/// </summary>
		private Int32 _lastWidth = -1;
		/// <summary>
		/// Half a character wide, used as the left and right text margin and as the scroll bar's
		/// reserved space.
		/// </summary>
		private Int32 _verticalSpacer = 0;
		/// <summary>
		/// Equals _verticalSpacer while the list has more entries than visible lines, otherwise
		/// zero, which shifts the text right to leave room for the scroll bar.
		/// </summary>
		private Int32 _scrollBarSpacer = 0;

		private RapidPickList _rapidPickList = null;

		public TpuRapidPickListPanel()
			: base()
		{
			this.m_bTpuCanFocus = false;
			this.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.VerticalCenter;
			this.Name = "TpuRapidPickListsPanel";
			this.Size = new Size( 60, 192 );
			this.Transparent = true;
			DoubleBuffered = true;

			_backgroundBrush = GdiProxy.WhiteSmokeBrush;
			_font = new Font("Courier New", 10.0f, FontStyle.Regular);
			_fontBold = new Font("Courier New", 10.0f, FontStyle.Bold);

			_stringFormatInstructions = new StringFormat();
			_stringFormatInstructions.Alignment = StringAlignment.Near;
			_stringFormatInstructions.LineAlignment = StringAlignment.Near;

			_stringFormatHeader = new StringFormat();
			_stringFormatHeader.Alignment = StringAlignment.Center;
			_stringFormatHeader.LineAlignment = StringAlignment.Near;

			// The panel starts hidden; ToggleVisible shows or hides it.
			Visible = false;
			_lastWidth = this.Width;
		}

		public void SetRapidPickList( RapidPickList rapidPickList )
		{
			if( _rapidPickList != null )
			{
				// A new delegate over the same method and target compares equal, so this removes
				// the earlier subscription and the old model stops repainting this panel.
				_rapidPickList.ModelUpdated -= new EventHandler( _rapidPickList_ModelUpdated );
				_rapidPickList = null;
			}
			_rapidPickList = rapidPickList;
			if( _rapidPickList != null )
			{
				_rapidPickList.ModelUpdated += new EventHandler( _rapidPickList_ModelUpdated );
				// For example a height of 192, a spacer of 4, a header of 16 and lines of 14 give
				// (192 - 8 - 16) / 14 = 12 visible lines.
				SetVisibleLines();
			}

		}

		public RapidPickList RapidPickList
		{
			get { return _rapidPickList; }
			// Unlike SetRapidPickList, this setter neither subscribes to updates nor sets the
			// visible line count.
			set { _rapidPickList = value; }
		}

		private void _rapidPickList_ModelUpdated( object sender, EventArgs e )
		{
			// Updates may arrive on another thread, so the repaint is posted to the UI thread.
			if( InvokeRequired )
			{
                this.BeginInvoke(new GuiDelegate(delegate
                {
                    Invalidate();
                }));
				return;
			}
			Invalidate();
		}

		public override Color BackColor
		{
			get { return base.BackColor; }
			set 
			{ 
				base.BackColor = value;
				// The shared WhiteSmoke brush is left alone; only a brush created by an earlier
				// call is disposed.
				if( _backgroundBrush != GdiProxy.WhiteSmokeBrush ) _backgroundBrush.Dispose();
				_backgroundBrush = new SolidBrush( value );
			}
		}

		public Boolean ToggleVisible()
		{
			Visible = !Visible;
			return Visible;
		}

		public float FontSize
		{
			get { return _font.Size; }
			set 
			{
				_font.Dispose(); _fontBold.Dispose();
				_font = new Font( "Courier New", value, System.Drawing.FontStyle.Regular );
				_fontBold = new Font( "Courier New", value, System.Drawing.FontStyle.Bold );

				// A fixed-width font is used, so the width of "|" serves as every character's
				// width when sizing lines.
				Graphics g = this.CreateGraphics();
				_charSize = DRAVEVIO.Robotics.Paint.Drawing.Drawing.MeasureStringEx( g, "|", _font );
				_charSizeHeader = DRAVEVIO.Robotics.Paint.Drawing.Drawing.MeasureStringEx( g, "|", _fontBold );
				_verticalSpacer = _charSize.Width / 2;
				if( g != null ) g.Dispose();
				Invalidate();
			}
		}

		public System.Drawing.Size CharSize
		{
			get { return _charSize; }
		}

		private void SetVisibleLines()
		{
			_rapidPickList.SetVisibleLines( (this.ClientRectangle.Height - ( 2 * _verticalSpacer ) - _charSizeHeader.Height ) / _charSize.Height );
		}

		protected override void DoDrawGraphics(DrawEventArgs e, System.Drawing.Rectangle rcClient)
		{
			base.DoDrawGraphics (e, rcClient);

			Graphics g = e.Graphics;

			Int32 maxLenght = 0;

			List<String> lines;

			Rectangle rectangle = rcClient;
			Rectangle activeRectangle;
			List<Rectangle> activeRectangles = new List<Rectangle>();
			List<Rectangle> rectangles = new List<Rectangle>();
			Int32 counter = 0;
			Int32 activeCounter = 0;

			// The background is filled before the null check, so a panel with no list still shows
			// its gradient.
			DRAVEVIO.Robotics.Paint.Drawing.Drawing.GradientFill( g, rcClient, Color.WhiteSmoke, Color.FromArgb( 217, 214, 207 ), FillDirection.DiagonalRight );
			if ( _rapidPickList == null ) return;

			lines = _rapidPickList.GetLines();

			if( _rapidPickList.PickListLength > _rapidPickList.VisibleLines )
			{
				_scrollBarSpacer = _verticalSpacer;
			}
			else
			{
				_scrollBarSpacer = 0;
			}

			Size csize = this.CharSize;

			rectangle.Height = csize.Height;
			rectangle.Inflate( -(_scrollBarSpacer + _verticalSpacer + _verticalSpacer), 0 );

			if ( lines != null ) foreach( String rectangleLine in lines )
			{
				rectangle.X = _scrollBarSpacer + _verticalSpacer;
				// Rows start below the header, one character height apart.
				rectangle.Y = counter * this.CharSize.Height + _charSizeHeader.Height ;
				// For example scroll spacer 4, spacer 4 and ten characters of 8 pixels give 4 + 4
				// + 80 + 4 = 92.
				rectangle.Width = _scrollBarSpacer + _verticalSpacer + rectangleLine.Length * _charSize.Width + _verticalSpacer;
				if( maxLenght < rectangle.Width )
				{
					maxLenght = rectangle.Width;
				}

				// PickListIndex counts from the start of the list, so subtracting TopLine gives
				// its row among the visible lines.
				if( counter == _rapidPickList.PickListIndex - _rapidPickList.TopLine)
				{
					activeRectangle = rectangle;
					// The highlight covers only the text, not the margins.
					activeRectangle.Width = rectangleLine.Length * this.CharSize.Width;
					activeRectangles.Add( activeRectangle );
				}

				rectangles.Add( rectangle );
				counter++;
			}

			foreach( Rectangle activeRect in activeRectangles )
			{
				g.FillRectangle( _selectionFillBrush, activeRect );
				activeCounter++;
			}

			Rectangle headerRectangle = rcClient;
			headerRectangle.Height = _charSizeHeader.Height;

			// The header can be wider than every line, in which case it sets the panel width.
			if( maxLenght < _verticalSpacer + _rapidPickList.PickListHeader.Length * _charSizeHeader.Width + _verticalSpacer )
			{
				maxLenght = _verticalSpacer + _rapidPickList.PickListHeader.Length * _charSizeHeader.Width + _verticalSpacer;
			}

			if( _lastWidth != maxLenght )
			{
				_lastWidth = maxLenght;
				// Setting Width raises OnResize, which repaints too; the next paint finds the
				// width unchanged and draws.
				this.Width = _lastWidth;
				Invalidate();
				return;
			}

			// draw the borders
			// Grey and shadow border on left and top edges
			g.DrawLine( GdiProxy.LightGrayPen, new Point(rcClient.Left, rcClient.Top), new Point(rcClient.Left, rcClient.Bottom-1));
			g.DrawLine( GdiProxy.LightGrayPen, new Point(rcClient.Left + 1, rcClient.Top), new Point(rcClient.Right-1, rcClient.Top));
			g.DrawLine( GdiProxy.WhitePen, new Point(rcClient.Left + 1, rcClient.Top + 1), new Point(rcClient.Left + 1, rcClient.Bottom-2));
			g.DrawLine( GdiProxy.WhitePen, new Point(rcClient.Left + 1, rcClient.Top + 1), new Point(rcClient.Right-3, rcClient.Top + 1));
			// White shadow and grey (75%) border on bottom and right edges
			g.DrawLine( GdiProxy.GrayPen, new Point(rcClient.Left + 1, rcClient.Bottom-2), new Point(rcClient.Right-2, rcClient.Bottom -2));
			g.DrawLine( GdiProxy.Grey25Pen, new Point(rcClient.Left, rcClient.Bottom-1), new Point(rcClient.Right, rcClient.Bottom-1));
			g.DrawLine( GdiProxy.GrayPen, new Point(rcClient.Right-2, rcClient.Bottom -2), new Point(rcClient.Right-2, rcClient.Top+1));
			g.DrawLine( GdiProxy.Grey25Pen, new Point(rcClient.Right-1, rcClient.Bottom-1), new Point(rcClient.Right-1, rcClient.Top));

			try
			{
				DRAVEVIO.Robotics.Paint.Drawing.Drawing.DrawText(g, _rapidPickList.PickListHeader, _fontBold, GdiProxy.BlackBrush, headerRectangle, _stringFormatHeader);
			}
			catch( Exception ex )
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Msg( DRAVEVIO.Robotics.Paint.Logging.Log.Severity.ERROR, this.GetType().ToString() + " DrawText PickListHeader" + ex.ToString() ); 
			}
			try
			{
				// The separator sits two pixels above the header's bottom, inset by the spacer at
				// both ends.
				g.DrawLine( GdiProxy.LightGrayPen, headerRectangle.Left + _verticalSpacer, headerRectangle.Bottom-2, headerRectangle.Right - _verticalSpacer, headerRectangle.Bottom-2);
			}
			catch( Exception ex )
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Msg( DRAVEVIO.Robotics.Paint.Logging.Log.Severity.ERROR, this.GetType().ToString() + " DrawLine HeaderLine" + ex.ToString() ); 
			}

			if( _rapidPickList.PickListLength > _rapidPickList.VisibleLines )
			{
				// scroll bar
				Rectangle scollbar = rcClient;
				scollbar.Y = headerRectangle.Bottom;
				// The track spans exactly the visible lines below the header.
				scollbar.Height = _rapidPickList.VisibleLines * _charSize.Height;
				scollbar.X = rcClient.Left + _scrollBarSpacer;
				scollbar.Width = _scrollBarSpacer / 2;

				g.FillRectangle( GdiProxy.WhiteBrush, scollbar );

				Rectangle scollbarPlacement = scollbar;
				Int32 totalLines = _rapidPickList.PickListLength * _charSize.Height;
				Int32 firstLine = _rapidPickList.TopLine * _charSize.Height;
				Int32 visibleLines = _rapidPickList.VisibleLines * _charSize.Height;

				scollbarPlacement.Width = _scrollBarSpacer / 2;
				// Thumb height is the visible share of the track, rounded up, e.g. 12 of 40 lines on a
				// 168-pixel track gives 51.
				scollbarPlacement.Height = (int)System.Math.Ceiling( (double) visibleLines * scollbar.Height / totalLines);
				// For example TopLine 10 of 40 lines on a 168-pixel track puts the thumb 42 pixels
				// below the track's top.
				scollbarPlacement.Y = (int)System.Math.Ceiling((double)firstLine * scollbar.Height / totalLines + scollbar.Top);

				g.FillRectangle( _scrollBarFillBrush, scollbarPlacement );

				// DrawRectangle draws one pixel wider and taller than its rectangle, so the
				// outline is moved left and shortened to frame the filled track.
				scollbar.X -= 1;
				scollbar.Height -= 1;

				g.DrawRectangle( GdiProxy.LightGrayPen, scollbar );
			}

			if( lines != null )
			{
				// The counter is reused as the index into lines, which rectangles follow in the
				// same order.
				activeCounter = 0;
				foreach( Rectangle lineRectangle in rectangles )
				{
					try
					{
						DRAVEVIO.Robotics.Paint.Drawing.Drawing.DrawText(g, lines[activeCounter], _font, GdiProxy.BlackBrush, lineRectangle, _stringFormatInstructions);
					}
					catch( Exception ex )
					{
						DRAVEVIO.Robotics.Paint.Logging.Log.Msg( DRAVEVIO.Robotics.Paint.Logging.Log.Severity.ERROR, this.GetType().ToString() + " DrawText lines[" + activeCounter.ToString() + "]" + ex.ToString() ); 
					}
					activeCounter++;
				}
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// The panel repaints whenever its size changes, including the width changes made
			// during painting.
			Invalidate();
		}

		private void delayredraw()
		{
			Invalidate();
		}
	}
}
