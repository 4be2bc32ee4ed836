/*
 * Draws the visible lines of a RAPID program with coloured words, the selection, a replace-mode
 * marker and, when a RapidArguments list is enabled, a popup of its values with a scroll bar at
 * the selection. SetRapidProgram attaches modelUpdated to both sources, so updates from either
 * invalidate, and tells the program how many rows fit. Painting first lays out rows and selection
 * and derives one horizontal offset that brings selection and popup into view, then draws
 * everything shifted by it. Word colours come from a dictionary built on a thread-pool thread once
 * GetTextBrush runs with a module; until then words are black.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.Drawing;
using System;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    /// <summary>
    /// This gui element is used to present a RapidProgram to the operator.
    /// It must have access to a RapidProgram to work.
    /// </summary>
    public class TpuRapidProgramViewer : TpuControlBase
    {
        /// <summary>
        /// Shared by all viewers and never disposed here; data types and instructions use the same
        /// colour.
        /// </summary>
        private static Brush _keywordDataTypes = new SolidBrush(Color.DarkGoldenrod);
        private static Brush _keywordBrush = new SolidBrush(Color.Blue);
        private static Brush _stringBrush = new SolidBrush(Color.FromArgb(163, 21, 21));
        private static Brush _instructionBrush = new SolidBrush(Color.DarkGoldenrod);
        private static Brush _textBrush = new SolidBrush(Color.Black);
        private static Brush _commentBrush = new SolidBrush(Color.Green);

        private readonly StringFormat _stringFormat = 
            new StringFormat {Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Near};
        
        private Brush _selectionFillBrush = new SolidBrush(Color.FromArgb(173, 195, 232));
        private Brush _scrollBarFillBrush = new SolidBrush(Color.FromArgb(76, 132, 205));
        private Brush _insertModeFillBrush = new SolidBrush(Color.FromArgb(76, 132, 205));
        private Pen _selectionBorderPen = GdiProxy.GrayPen;
        /// <summary>
        /// One-pixel gap kept between the popup's right edge and the control's right edge when the
        /// view is scrolled to fit the popup.
        /// </summary>
        private int _verticalSpacer = 1;

        private Brush _backgroundBrush;
        private Font _font;

        private IRapidProgramView _rapidProgram;
        private RapidArguments _rapidVariable;
        private Size _charSize;
        /// <summary>
        /// Width of the popup's scroll bar column: half a character while the list has more entries
        /// than rows shown, otherwise zero.
        /// </summary>
        private int _scrollBarSpacer;
        private string _overlayMessage;
        
        /// <summary>
        /// Text brush dictionary.
        /// </summary>
        private Dictionary<string, Brush> dictKeywords;
        /// <summary>
        /// Set under a lock, so only one background build of the keyword dictionary is started per
        /// program assigned.
        /// </summary>
        private bool _isBrushDictionaryInitialized;
        

        public TpuRapidProgramViewer()
        {
            m_bTpuCanFocus = false;
            BorderFrame = BorderFrame.None;
            Name = "TpuRapidProgramViewer";
            Size = new Size(320, 192);
            Transparent = true;
            DoubleBuffered = true;

            // Setting FontSize measures _charSize, which SetRapidProgram divides by, so it has to
            // happen in the constructor.
            FontSize = 10;
        }

        ~TpuRapidProgramViewer()
        {
            // Only references are cleared here; no brush or font is disposed.
            _backgroundBrush = null;
            _font = null;
            _rapidProgram = null;
            _rapidVariable = null;
            _selectionFillBrush = null;
            _insertModeFillBrush = null;
            _selectionBorderPen = null;
        }

        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                base.BackColor = value;
                // The null check is needed because the brush is only created the first time a
                // colour is set.
                if (_backgroundBrush != null) _backgroundBrush.Dispose();
                _backgroundBrush = new SolidBrush(value);
            }
        }

        public void SetRapidProgram(IRapidProgramView rapidProgram, RapidArguments rapidVariable)
        {
            // Handlers on the previous program and argument list are removed first, so their
            // updates no longer repaint this control.
            if (_rapidProgram != null)
            {
                _rapidProgram.ModelUpdated -= modelUpdated;
                _rapidProgram = null;
            }

            if (_rapidVariable != null)
            {
                _rapidVariable.ModelUpdated -= modelUpdated;
                _rapidVariable = null;
            }

            // dictKeywords itself is not cleared, so words keep the previous program's colours
            // until the new build replaces the dictionary.
            _rapidProgram = rapidProgram;
            _rapidVariable = rapidVariable;
            // The keywords come from the program's task, so they are built again for this one.
            _isBrushDictionaryInitialized = false;

            if (_rapidProgram != null)
            {
                _rapidProgram.ModelUpdated += modelUpdated;
                // Rows that fit are the client height divided by the row height, dropping a
                // partial row: 192 pixels at 16 per row give 12.
                _rapidProgram.SetVisibleLines(ClientRectangle.Height / _charSize.Height);
            }
            if (_rapidVariable != null)
            {
                _rapidVariable.ModelUpdated += modelUpdated;
            }
        }

        public string OverlayMessage
        {
            set
            {
                _overlayMessage = value;
                Invalidate();
            }
            get { return _overlayMessage; }
        }
        
        private void modelUpdated(object sender, EventArgs e)
        {
            // Updates may arrive from other threads; then Invalidate is queued to the control's
            // thread with BeginInvoke.
            if (InvokeRequired)
            {
                BeginInvoke(new GuiDelegate(delegate
                                {
                                    Invalidate();
                                }));
            }
            else
            {
                Invalidate();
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
                if (_font != null) _font.Dispose();
                _font = new Font("Courier New", value);
                using (Graphics g = CreateGraphics())
                {
                    // Courier New is monospaced, so the size of "|" is every character's cell, and
                    // all row and column positions are multiples of it.
                    _charSize = Drawing.Drawing.MeasureStringEx(g, "|", _font);

                    if (_rapidProgram != null)
                    {
                        // The program is told the new row count so its visible lines match the new
                        // font.
                        _rapidProgram.SetVisibleLines(ClientRectangle.Height/_charSize.Height);
                    }
                }

                Invalidate();
            }
        }

        /// <summary>
        /// Draws the control
        /// </summary>
        /// <param name="e">Drawing Event arguments.</param>
        /// <param name="rcClient">Client Rectangle.</param>
        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            base.DoDrawGraphics(e, rcClient);

            if (_rapidProgram == null)
            {
                return;
            }

            Graphics graphics = e.Graphics;
            // A non-empty overlay message hides the program entirely; nothing else is drawn.
            if (!string.IsNullOrEmpty(OverlayMessage))
            {
                graphics.DrawString(OverlayMessage, _font, GetTextBrush(OverlayMessage), rcClient, _stringFormat);
                return;
            }

            int offset = 0;

            string[] lines = _rapidProgram.GetLines();
            // With no enabled argument list, variables holds one empty string and is not drawn.
            string[] variables = new[] { string.Empty };

            if (_rapidVariable != null && _rapidVariable.Enabled)
            {
                variables = _rapidVariable.GetLines();
            }

            Rectangle rect = rcClient;
            // Each row is one character high and starts as wide as the client area; Y and Width
            // are set per line below.
            rect.Height = CharSize.Height;

            Rectangle selectRect = new Rectangle();
            List<Rectangle> selections = new List<Rectangle>();
            List<Rectangle> lineRectangles = new List<Rectangle>();

            int selectionOffset = 0;

            if (!Enabled)
            {
                graphics.FillRectangle(GdiProxy.LightGrayBrush, rcClient);
            }

            if (lines == null)
            {
                return;
            }

            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i] != null)
                {
                    rect.Y = i*(CharSize.Height);
                    rect.Width = lines[i].Length*_charSize.Width;

                    // TopLine + i is the program line of row i; the selection covers whole lines
                    // from Start.Line to End.Line inclusive.
                    if (_rapidProgram.TopLine + i >= _rapidProgram.Selection.Start.Line &&
                        _rapidProgram.TopLine + i <= _rapidProgram.Selection.End.Line)
                    {
                        selectRect = rect;
                        
                        // In a multi-line selection the first line starts at its start column and
                        // every selected line extends to the end of its text; other lines keep the
                        // rectangle's X.
                        if(_rapidProgram.Selection.IsMultiLine())
                        {
                            if(_rapidProgram.TopLine + i == _rapidProgram.Selection.Start.Line)
                            {
                                selectRect.X = (_rapidProgram.Selection.Start.Column - 1)*CharSize.Width;
                            }
                            selectRect.Width = lines[i].Length*CharSize.Width - selectRect.X;
                        }
                        else
                        {
                            // Columns are 1-based. Example: columns 5 to 8 with 8-pixel characters
                            // give X = 32 and Width = 4 * 8 = 32; selectionOffset stays 0 here.
                            selectRect.X = (_rapidProgram.Selection.Start.Column - 1 - selectionOffset)*CharSize.Width;
                            selectRect.Width = (_rapidProgram.Selection.End.Column - _rapidProgram.Selection.Start.Column + 1)*
                                  CharSize.Width;
                        }

                        // A selection that does not fit sets the horizontal offset. If it is wider
                        // than the client, its left edge is scrolled to the left edge; otherwise
                        // its right edge is aligned with the client's right edge, so client right
                        // 320 and selection right 340 give offset 20. With several selected rows,
                        // the last row that does not fit decides.
                        if (!rcClient.Contains(selectRect))
                        {
                            if (selectRect.Width > rcClient.Width)
                            {
                                offset = selectRect.Left;
                            }
                            else
                            {
                                offset = selectRect.Right - rcClient.Right;
                            }
                        }
                        selections.Add(selectRect);
                    }
                }
                // Null lines get a rectangle too, so the drawing loop pairs each line with its row.
                lineRectangles.Add(rect);
            }

            if (_rapidVariable != null && _rapidVariable.Enabled)
            {
                Rectangle variableRect = selectRect;
                
                // The popup starts at the selection's start column in scrolled coordinates; if it
                // ends past the right edge, the offset grows by the overflow plus _verticalSpacer,
                // so program text and popup scroll together. Example: popup right 350 and client
                // right 320 add 31 pixels.
                variableRect.X = (_rapidProgram.Selection.Start.Column - 1)*CharSize.Width - offset;
                if(_rapidVariable.VariableLength > _rapidVariable.VisibleLines)
                {
                    _scrollBarSpacer = _charSize.Width / 2;
                }
                variableRect.Width = _scrollBarSpacer + _rapidVariable.MaxLength*_charSize.Width;
                
                if(variableRect.Right > rcClient.Right)
                {
                    offset = variableRect.Right - rcClient.Right + _verticalSpacer + offset;
                }
            }
            
            int selectRectNo = 0;
            // Selections are filled before the text is drawn, so the text shows on top of the
            // fill.
            foreach (Rectangle select in selections)
            {
                Rectangle selectRect1 = select;
                selectRect1.Offset(-offset, 0);
                graphics.FillRectangle(_selectionFillBrush, selectRect1);

                // The insert marker goes on the first selected row and the overwrite marker on the
                // last, matching the corners DrawInsertModeIndicator picks for each mode.
                if (selectRectNo == 0 && RapidProgram.ReplaceMode == RobReplaceMode.Insert)
                {
                    DrawInsertModeIndicator(graphics, _selectionFillBrush, selectRect1);
                }

                if (selectRectNo == selections.Count - 1 && RapidProgram.ReplaceMode == RobReplaceMode.OverWrite)
                {
                    DrawInsertModeIndicator(graphics, _selectionFillBrush, selectRect1);
                }

                selectRectNo++;
            }

            {
                int index = 0;
                foreach (Rectangle r in lineRectangles)
                {
                    string line = lines[index++];
                    if (line != null)
                    {
                        // Everything from the first "!" to the end of the line counts as a
                        // comment: it is cut from the line and drawn separately in green at its
                        // own column.
                        Match m = Regex.Match(line, "!.*$");
                        if (m.Success)
                        {
                            line = line.Remove(m.Index, m.Length);
                        }

                        string[] items;
                        // The lookbehind splits after each space and keeps the spaces on the
                        // preceding piece, so summed lengths give each piece's column. Example:
                        // "MoveL p10, v100" yields "MoveL ", "p10, " and "v100" at columns 0, 6
                        // and 11.
                        items = Regex.Split(line, @"(?<=[ ])");
                        int offset1 = 0;
                        if (m.Success)
                        {
                            Rectangle textRectangle = new Rectangle(
                                r.X + m.Index * _charSize.Width - offset,
                                r.Y,
                                m.Value.Length * _charSize.Width,
                                _charSize.Height);
                            Drawing.Drawing.DrawText(graphics, m.Value, _font, _commentBrush, textRectangle, _stringFormat);
                        }
                        for (int i = 0; i < items.Length; i++)
                        {
                            Rectangle textRectangle = new Rectangle(
                                r.X + offset1 * _charSize.Width - offset, 
                                r.Y, 
                                items[i].Length * _charSize.Width,
                                _charSize.Height);

                            // Pieces made only of spaces are not drawn but still advance the
                            // column.
                            if (items[i].Trim(' ').Length > 0)
                            {
                                Drawing.Drawing.DrawText(
                                    graphics,
                                    items[i], 
                                    _font,
                                    GetTextBrush(items[i]), 
                                    textRectangle,
                                    _stringFormat);
                            }
                            offset1 = offset1 + items[i].Length;
                        }
                    }
                }

                if (_rapidVariable != null && _rapidVariable.Enabled)
                {
                    // The popup is laid out from selectRect, the last selected row found above,
                    // and the same offset; the lists are cleared to hold the popup's rows.
                    Rectangle variableRect = selectRect;
                    selections.Clear();
                    lineRectangles.Clear();

                    if (_rapidVariable.VariableLength > _rapidVariable.VisibleLines)
                    {
                        _scrollBarSpacer = _charSize.Width/2;
                    }
                    else
                    {
                        _scrollBarSpacer = 0;
                    }
                    variableRect.X = (_rapidProgram.Selection.Start.Column - 1) * CharSize.Width - offset;
                    variableRect.Width = _scrollBarSpacer + _rapidVariable.MaxLength*_charSize.Width;

                    // Make room for left/bottom border of 1 pixel.
                    variableRect.Inflate(1, (System.Math.Abs(_rapidVariable.VisibleLines / 2)) * _charSize.Height + 1);
                    // The box extends VisibleLines / 2 rows above and below the selected row, so
                    // that row sits in the middle. Example: 5 visible entries and 16-pixel rows
                    // add 33 pixels each way, giving 16 + 66 = 82.
                    graphics.FillRectangle(GdiProxy.WhiteBrush, variableRect);

                    // DrawRectangle covers one pixel more than Width and Height, so the box is
                    // shrunk by one for the border and then restored; Inflate(-1, -1) then leaves
                    // the area inside the border.
                    variableRect.Width -= 1;
                    variableRect.Height -= 1;
                    graphics.DrawRectangle(GdiProxy.BlackPen, variableRect);
                    variableRect.Width += 1; 
                    variableRect.Height += 1; 
                    variableRect.Inflate(-1, -1);

                    Rectangle textboxRect = variableRect;
                    // Rows start at the top of the inner area and are shifted right by
                    // _scrollBarSpacer to leave room for the scroll bar.
                    textboxRect.Height = _charSize.Height;
                    textboxRect.X += _scrollBarSpacer;
                    textboxRect.Width += _scrollBarSpacer;
                    

                    for(int i = 0; i < variables.Length; i++)
                    {
                        // Only the entry whose index equals VariableIndex is highlighted, as wide
                        // as its text.
                        if(_rapidVariable.VariableIndex == _rapidVariable.TopLine + i)
                        {
                            Rectangle selectRect1 = textboxRect;
                            selectRect1.Width = variables[i].Length * _charSize.Width;
                            selections.Add(selectRect1);
                        }
                        lineRectangles.Add(textboxRect);
                        textboxRect.Y = textboxRect.Y + CharSize.Height;
                    }

                    // The scroll bar appears only when there are more entries than rows shown; its
                    // track is as tall as the visible rows and half the spacer wide, at the inner
                    // left edge.
                    if(_rapidVariable.VariableLength > _rapidVariable.VisibleLines)
                    {
                        Rectangle scrollBarRect = variableRect;
                        scrollBarRect.Height = _rapidVariable.VisibleLines*_charSize.Height;
                        scrollBarRect.X = variableRect.Left + 1;
                        scrollBarRect.Width = _scrollBarSpacer / 2;
                        graphics.FillRectangle(GdiProxy.WhiteBrush, scrollBarRect);

                        Rectangle scrollBarFillRect = scrollBarRect;
                        int totalLength = _rapidVariable.VariableLength*_charSize.Height;
                        int currentTopLine = _rapidVariable.TopLine * _charSize.Height;
                        int currentVisibleLines = (_rapidVariable.VisibleLines) * _charSize.Height;
                        scrollBarFillRect.Width = _scrollBarSpacer / 2;
                        // The thumb height is the visible fraction of the track, rounded up. For 5
                        // of 20 entries on an 80-pixel track that is 20 pixels.
                        scrollBarFillRect.Height =
                           (int)System.Math.Ceiling((double)currentVisibleLines * scrollBarRect.Height / totalLength);
                        // The thumb's top is the track top plus the scrolled-past fraction of
                        // entries: TopLine 4 of 20 on an 80-pixel track puts it 16 pixels down.
                        scrollBarFillRect.Y =
                            (int)System.Math.Ceiling((double)currentTopLine * scrollBarRect.Height / totalLength + scrollBarRect.Top);
                        graphics.FillRectangle(_scrollBarFillBrush, scrollBarFillRect);
                        scrollBarRect.X -= 1;
                        scrollBarRect.Height -= 1;
                        graphics.DrawRectangle(GdiProxy.LightGrayPen, scrollBarRect);
                    }

                    foreach (Rectangle select in selections)
                    {
                        graphics.FillRectangle(_selectionFillBrush, select);
                    }

                    for (int i = 0; i < lineRectangles.Count; i++)
                    {
                        Rectangle r = lineRectangles[i];
                        // Values are drawn in black, without keyword colouring.
                        Drawing.Drawing.DrawText(graphics, variables[i], _font, GdiProxy.BlackBrush, r, _stringFormat);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the program's text brush dictionary.
        /// </summary>
        private void InitTextBrush()
        {
            Dictionary<string, Brush> keywords = new Dictionary<string, Brush>();
            // Runs on a thread-pool thread, so the program is read once: it may be cleared
            // meanwhile. With no task the dictionary is left as it is and the next paint builds it.
            IRapidProgramView rapidProgram = _rapidProgram;
            Task task = rapidProgram == null ? null : rapidProgram.Task;
            if (task == null)
            {
                _isBrushDictionaryInitialized = false;
                return;
            }

            // Each source only adds names not yet present, so the first source wins: Rapid.xml,
            // then the task's keywords, instruction types, data types and pick list entries. All
            // keys are lowercase to match the lowercase lookup in GetTextBrush.
            InitializeDefinitionFile(keywords);
            foreach (string keyword in task.Rapid.Keywords)
            {
                if (!keywords.ContainsKey(keyword.ToLower()))
                {
                    keywords.Add(keyword.ToLower(), _keywordBrush);
                }
            }

            foreach (string instrtype in task.Rapid.InstructionTypes.Keys)
            {
                if (!keywords.ContainsKey(instrtype.ToLower()))
                {
                    keywords.Add(instrtype.ToLower(), _instructionBrush);
                }
            }

            foreach (string datatype in task.Rapid.DataTypes.Keys)
            {
                if (!keywords.ContainsKey(datatype.ToLower()))
                {
                    keywords.Add(datatype.ToLower(), _keywordDataTypes);
                }
            }
            
            foreach (PickList pickList in task.PickLists)
            {
                // Pick lists marked not in use or without instructions add nothing.
                if (pickList.NotInUse || pickList.Instructions == null)
                {
                    continue;
                }

                string tempkey = string.Empty;
                foreach (PickListEntry entry in pickList.Instructions)
                {
                    tempkey = entry.RapidName.ToLower();
                    if (!keywords.ContainsKey(tempkey))
                    {
                        if (entry.Keyword) //Keywords must be visualy indicated
                        {
                            keywords.Add(tempkey, _keywordBrush);
                        }
                        else
                        {
                            keywords.Add(tempkey, _instructionBrush);
                        }
                    }
                }
            }

            // The dictionary is assigned in one step after filling, so painting never sees it half
            // built; the repaint is then queued to the control's thread so words drawn black are
            // redrawn in colour.
            dictKeywords = keywords; //finaly assign the keyword dictionary
            //Ask GUI to repaint itself, as this data changes on demand.
            BeginInvoke(new System.Action(
                delegate
                {
                    Invalidate();
                }));
        }

        private void InitializeDefinitionFile(Dictionary<string, Brush> keywords)
        {
            // Rapid.xml is looked for in a Resources folder next to the executing assembly.
            string path = Assembly.GetExecutingAssembly().ManifestModule.FullyQualifiedName;
            path = Path.GetDirectoryName(path);
            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced by the XML are not fetched.
            doc.XmlResolver = null;
            // When the file is absent the document stays empty, and the query below finds no
            // keywords.
            if (File.Exists(path + @"\Resources\Rapid.xml"))
            {
                doc.Load(path + @"\Resources\Rapid.xml");
            }
            if (doc == null)
            {
                return;
            }

            XmlNodeList nodes = doc.SelectNodes("/Rapid/Keywords/Keyword");
            foreach (XmlNode node in nodes)
            {
                // Each Keyword element is expected to carry a name attribute; its value is stored
                // lowercase with the keyword brush.
                if (!keywords.ContainsKey(node.Attributes["name"].Value.ToLower()))
                {
                    keywords.Add(node.Attributes["name"].Value.ToLower(), _keywordBrush);
                }
            }
        }

        /// <summary>
        /// Returns the default text brush until the keyword dictionary has been built. The first
        /// call with a valid module after a program is assigned starts that build.
        /// </summary>
        private Brush GetTextBrush(string item)
        {
            Brush result;
            // Lookups use the lowercased, trimmed word, so "MoveL " and "movel" get the same
            // brush.
            item = item.ToLower().Trim();
            
            if (_rapidProgram == null || _rapidProgram.Module == null)
            {
                //No rapid program is shown unless the program module is valid.
                //If there is no rapid program the default font color will be used. 
                return _textBrush;
            }

            // If the dictionary has not been updated yet, use the default font color.
            lock (this)
            {
                // The lock makes checking and setting the flag one step, so concurrent calls start
                // only one build; SetRapidProgram clears the flag, as does InitTextBrush when the
                // program has no task.
                if (!_isBrushDictionaryInitialized)
                {
                    _isBrushDictionaryInitialized = true;
                    ThreadPool.QueueUserWorkItem(delegate 
                    { 
                        InitTextBrush(); 
                    }); //initialize the dictionary
                }
            }

            if (dictKeywords == null)
            {
                return _textBrush;
            }

            result = _textBrush;
            // A comment wins first, then a dictionary entry; a quoted string is checked only when
            // the word is not in the dictionary.
            if (item.Trim().StartsWith("!"))
            {
                return _commentBrush;
            }

            if (dictKeywords.ContainsKey(item.Trim()))
            {
                dictKeywords.TryGetValue(item.Trim(), out result);
            }
            else if (item.Trim().StartsWith("\"") && item.Trim().EndsWith("\""))
            {
                return _stringBrush;
            }

            return result;
        }

        private void DrawInsertModeIndicator(Graphics graphics, Brush brush, Rectangle rect)
        {
            // The bar is one eighth of the row high, and the tick is as wide as the bar and twice
            // its height: a 16-pixel row gives a 2-pixel bar and a 2 by 4 tick.
            Rectangle horizontalLine = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height / 8);
            Rectangle verticalLine = new Rectangle(rect.X, rect.Y, horizontalLine.Height, horizontalLine.Height * 2);

            switch (RapidProgram.ReplaceMode)
            {
                // Overwrite marks the bottom edge and bottom-right corner, Insert marks the top
                // edge and top-left corner, and any other mode draws nothing.
                case RobReplaceMode.OverWrite:
                    horizontalLine.Y = rect.Bottom - horizontalLine.Height;
                    verticalLine.X = rect.Right - verticalLine.Width;
                    verticalLine.Y = rect.Bottom - verticalLine.Height;
                    break;
                case RobReplaceMode.Insert: 
                    horizontalLine.Y = rect.Top; 
                    verticalLine.X = rect.Left; 
                    verticalLine.Y = rect.Top; 
                    break;
                default:
                    return;
            }

            graphics.FillRectangle(_insertModeFillBrush, verticalLine);
            graphics.FillRectangle(_insertModeFillBrush, horizontalLine);
        }
        
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Only a repaint is requested; the program gets the visible row count only from
            // SetRapidProgram and the FontSize setter.
            Invalidate();
        }

        private void InvalidateView()
        {
            this.Invalidate();
        }
    }
}
