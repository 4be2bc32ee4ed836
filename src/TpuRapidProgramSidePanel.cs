/*
 * Draws the gutter beside a RAPID program view: the numbers of the lines currently shown, one
 * image marking the task's program pointer at the right edge and another marking the motion
 * pointer at the left edge. SetRapidProgram subscribes to the view's ModelUpdated event and runs
 * the handler once straight away. The handler, on the control's thread, recomputes the panel width
 * and the number text through CalculateWidth and then invalidates. DoDrawGraphics only draws that
 * cached text and the pointer images, so it relies on CalculateWidth having run for the current
 * TopLine and VisibleLines.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.Drawing;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    /// <summary>
    /// Summary description for TpuRapidProgramSidePanel.
    /// </summary>
    public class TpuRapidProgramSidePanel : TpuControlBase
    {
        private readonly StringFormat _stringFormat = 
            new StringFormat {Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Near};
        private Brush _backgroundBrush;
        private Font _font;
        /// <summary>
        /// Height and width of one character of _font, measured in the FontSize setter and used for
        /// the panel width and the pointer rows.
        /// </summary>
        private Size _charSize;
        private IRapidProgramView _rapidProgram;
        private ImageList _lstImages;
        private Brush _textBrush = GdiProxy.GrayBrush;
        /// <summary>
        /// Newline-separated numbers for the rows shown; CalculateWidth is the only code that
        /// rebuilds it, and DoDrawGraphics draws it as it is.
        /// </summary>
        private string _linenumbers = string.Empty;
        
        public TpuRapidProgramSidePanel()
        {
            InitializeComponent();

            m_bTpuCanFocus = false;
            BorderFrame = BorderFrame.None;
            Name = "TpuRapidProgramSidePanel";
            Size = new Size(60, 172);
            Transparent = false;
            DoubleBuffered = true;

            _backgroundBrush = GdiProxy.WhiteSmokeBrush;
            // _font must exist before FontSize is set, because the setter disposes the current
            // font without a null check.
            _font = new Font("Courier New", 10);
            // Setting FontSize replaces the font just created and measures _charSize, which the
            // width and row positions depend on.
            FontSize = 10;
        }

        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                base.BackColor = value;
                // Painting uses this brush rather than BackColor, so it has to be replaced
                // whenever the colour changes. The shared default brush is not ours to dispose.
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
                _font = new Font("Courier New", value);
                
                // Courier New is monospaced, so the size of "|" serves for every digit; the width
                // is recomputed only after _charSize is updated, and with no program assigned
                // CalculateWidth keeps the current width.
                using (Graphics g = CreateGraphics())
                {
                    _charSize = Drawing.Drawing.MeasureStringEx(g, "|", _font);
                    Width = CalculateWidth();
                }

                Invalidate();
            }
        }

        public void SetRapidProgram(IRapidProgramView rapidProgram)
        {
            // The old view's handler is detached first, so a replaced view no longer resizes or
            // repaints this panel.
            if (_rapidProgram != null)
            {
                _rapidProgram.ModelUpdated -= _rapidProgram_ModelUpdated;
                _rapidProgram = null;
            }

            _rapidProgram = rapidProgram;
            
            if (_rapidProgram != null)
            {
                _rapidProgram.ModelUpdated += _rapidProgram_ModelUpdated;
                // Running the handler at once computes the width and number text for the new view
                // instead of waiting for its first update; with null the old text stays but
                // DoDrawGraphics draws nothing.
                _rapidProgram_ModelUpdated(this, new EventArgs());
            }
        }

        /// <summary>
        /// Calculates the line number panel width. 
        /// It is based on the number of digits in the last line number visible.
        /// </summary>
        /// <returns>The valid panel display width.</returns>
        private int CalculateWidth()
        {
            // Without a view the width is left as it is and _linenumbers is not touched.
            if (_rapidProgram == null)
            {
                return Width;
            }

            StringBuilder sb = new StringBuilder();

            // The loop appends each visible line number from TopLine upward, one per row, and
            // leaves maxLineNumber one past the last line shown.
            int maxLineNumber = _rapidProgram.TopLine;
            
            for (; maxLineNumber < _rapidProgram.TopLine + _rapidProgram.VisibleLines; maxLineNumber++)
            {
                sb.Append(maxLineNumber);
                sb.Append('\n');
            }
            
            _linenumbers = sb.ToString();
            
            // The digit count of that number plus two characters of margin sets the width.
            // Example: TopLine 95 and VisibleLines 10 list 95 to 104 and leave 105, so with
            // 8-pixel characters the width is (3 + 2) * 8 = 40.
            return (maxLineNumber.ToString().Length + 2) * _charSize.Width;

        }

            private void _rapidProgram_ModelUpdated(object sender, EventArgs e)
            {
                // When the event comes from another thread the delegate is queued to the control's
                // thread with BeginInvoke; otherwise it runs directly.
                GuiDelegate invoker = GetGuiInvokeDelegate();
                if (InvokeRequired)
                {
                    BeginInvoke(invoker);
                }
                else
                {
                    invoker();
                }
            }

            private GuiDelegate GetGuiInvokeDelegate()
            {
                return delegate 
                {
                    // Widens when the numbers shown gain a digit; never narrows below the width
                    // the window laid the viewer out against.
                    Width = System.Math.Max(Width, CalculateWidth());
                    Invalidate();
                };
            }
        
        /// <summary>
        /// Draws the control
        /// </summary>
        /// <param name="e">Drawing Event arguments.</param>
        /// <param name="rcClient">Client Rectangle.</param>
        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            base.DoDrawGraphics(e, rcClient);

            // With no view there are no numbers or pointers to draw; a hidden panel also skips
            // drawing.
            if (_rapidProgram == null)
            {
                return;
            }

            if(!Visible)
            {
                return;
            }
            Graphics graphics = e.Graphics;

            //render background panel
            if (!Enabled)
            {
                // A disabled panel is filled light gray instead of with the background brush.
                graphics.FillRectangle(GdiProxy.LightGrayBrush, rcClient);
            }
            else
            {
                graphics.FillRectangle(_backgroundBrush, rcClient);
            }
            
            // _linenumbers holds one number per row, so each number lands in the row of its line
            // at _charSize.Height per row.
            Drawing.Drawing.DrawText(graphics, _linenumbers, _font, _textBrush, rcClient);
            
            if(_rapidProgram != null && _rapidProgram.Module != null && _rapidProgram.Module.Task != null)
            {
                // One rectangle serves both pointers; every field is reassigned before each image
                // is drawn.
                Rectangle pointer = new Rectangle();
                
                ExecutionPointer programPointer = _rapidProgram.Module.Task.ProgramPointer;
                
                // Program pointer (image 0) is drawn on the right edge, vertically centred in its
                // row. Only the lines shown, TopLine to TopLine + VisibleLines - 1, are considered.
                if(IsPPInsideCurrentModule(programPointer))
                {
                    // print program pointer.
                    if(programPointer.Range.Start.Line >= _rapidProgram.TopLine && 
                       programPointer.Range.Start.Line < _rapidProgram.TopLine + _rapidProgram.VisibleLines)
                    {
                        // Images[0] is the first image added in InitializeComponent, from the
                        // ProgramPointerRunning16 resource; Images[1] below comes from Robot16.
                        pointer.X = rcClient.Right - _lstImages.Images[0].Width;
                        pointer.Y =
                        (_rapidProgram.Module.Task.ProgramPointer.Range.Start.Line - _rapidProgram.TopLine)*
                        _charSize.Height + (_charSize.Height/2 - _lstImages.Images[0].Height/2);
                        pointer.Width = _lstImages.Images[0].Width;
                        pointer.Height = _lstImages.Images[0].Height;
                        
                        Rectangle clip = e.ClipRectangle;
                        // Drawing is skipped when the image lies outside the region being
                        // repainted.
                        if (clip.IntersectsWith(pointer))
                        {
                            graphics.DrawImage(_lstImages.Images[0], pointer, 0, 0, pointer.Width, pointer.Height, GraphicsUnit.Pixel, m_ImageAttributes);
                        }
                    }
                }
                
                ExecutionPointer motionPointer = _rapidProgram.Module.Task.MotionPointer;
                
                // print motion pointer if it is in the current module.
                if (IsPPInsideCurrentModule(motionPointer) &&
                    motionPointer.Range.Start.Line >= _rapidProgram.TopLine &&
                    motionPointer.Range.Start.Line < _rapidProgram.TopLine + _rapidProgram.VisibleLines)
                {
                    // The motion pointer sits at the left edge and is top-aligned in its row
                    // rather than centred.
                    pointer.X = 0;
                    pointer.Y = (motionPointer.Range.Start.Line - _rapidProgram.TopLine) * _charSize.Height;
                    pointer.Width = _lstImages.Images[1].Width;
                    pointer.Height = _lstImages.Images[1].Height;

                    if (e.ClipRectangle.IntersectsWith(pointer))
                    {
                        graphics.DrawImage(_lstImages.Images[1], pointer, 0, 0, pointer.Width, pointer.Height, GraphicsUnit.Pixel, m_ImageAttributes);
                    }
                }
            }
        }
        
        /// <summary>
        /// Checks if an execution pointer (program or motion pointer) is inside the current module.
        /// </summary>
        /// <param name="pp">The execution pointer to check.</param>
        /// <returns>True if inside, false otherwise.</returns>
        private bool IsPPInsideCurrentModule(ExecutionPointer pp)
        {
            // Any null along the way gives false; module names are compared ignoring case, so
            // "MainModule" matches a view module named "mainmodule".
            return pp != null && pp.Module != null && _rapidProgram != null && _rapidProgram.Module != null
                   && pp.Module.Equals(_rapidProgram.Module.Name, StringComparison.OrdinalIgnoreCase);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Repaints the whole panel after any size change, including the Width changes made by
            // CalculateWidth.
            Invalidate();
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TpuRapidProgramSidePanel));
            this._lstImages = new System.Windows.Forms.ImageList();
            this.SuspendLayout();
            // 
            // _lstImages
            // 
            this._lstImages.Images.Clear();
            this._lstImages.Images.Add(((System.Drawing.Image)(resources.GetObject("ProgramPointerRunning16"))));
            this._lstImages.Images.Add(((System.Drawing.Image)(resources.GetObject("Robot16"))));
            this.ResumeLayout(false);
        }
        #endregion
    }
}
