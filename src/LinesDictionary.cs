/*
 * Keeps a thread-shared cache of a controller module's text, keyed by 1-based line number and
 * filled on demand. A miss in GetLine fetches a window of about twenty lines around the requested
 * line and stores each returned line not already cached. GetLines, GetText and
 * GetPositionOfSignificantText all read through GetLine, so they fill the cache as a side effect.
 * The cache is emptied by SetModule, Clear and the module's TextChanged event. The module's own
 * text range bounds every lookup. One lock guards the cache and that range, and because C# locks
 * are reentrant, these methods can call each other and GetLine can call itself.
 */
using System.Collections.Generic;
using System.Text;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using System;
using System.Linq;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    #region public class

    /// <summary>
    /// Exception thrown by <see cref="LinesDictionary"/>
    /// </summary>
    public class LinesDictionaryException : Exception
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the exception
        /// </summary>
        /// <param name="message">The exception messagge to be passed on</param>
        public LinesDictionaryException(string message)
            : base(message)
        {
        }

        #endregion Constructor
    }

    /// <summary>
    /// High-speed accessor to Rapid module data
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class encapsulates a cache of the lines of a module.
    /// </para>
    /// <para>
    /// It provides support for converting lines of rapid code and rapid text ranges to
    /// strings
    /// </para>
    /// </remarks>
    internal class LinesDictionary : ILines
    {
        #region Private fields

        private Module _module;
        private readonly int TOP_LINE_BUFFER = 9;
        private readonly int BOTTOM_LINE_BUFFER = 10;

        private TextRange _moduleTextRange;

        private Dictionary<int, string> _lines = new Dictionary<int, string>();
        /// <summary>
        /// Guards _lines and _moduleTextRange against concurrent readers and the TextChanged
        /// handler.
        /// </summary>
        object _lockObject = new object();

        private int _visibleLines = 10;

        #endregion

        #region constructors

        public LinesDictionary()
        {
        }

        public LinesDictionary(Module module)
        {
            SetModule(module, 1, 10);
        }

        #endregion


        #region First-chance initialisation code

        private void Initialize()
        {
            TextRange[] ranges = new TextRange[] { new TextRange(1, 1, -1, -1) };
            if (_module != null)
                ranges = _module.GetSymbolDecl(_module.RobSymbol.Url);
            if (ranges != null)
            {
                // Only the first declaration range is kept. If the call returns null, the previous
                // range stays.
                _moduleTextRange = ranges[0];
            }
        }
        #endregion

        /// <summary>
        /// Gets a line. Line index can be outside of cache, and will be
        /// fetched and placed in cache transparently
        /// </summary>
        public string GetLine(int lineNumber)
        {
            lock (_lockObject)
            {
                // Lines outside the module's range return null without touching the controller.
                if (!_moduleTextRange.Contains(new TextPosition(lineNumber, 1)))
                {
                    return null;
                }

                if (_lines.Keys.Contains(lineNumber))
                {
                    return _lines[lineNumber];
                }

                // Fetches a window around the line. The recursive call below then finds the line
                // in the cache and returns it.
                UpdateCache(lineNumber);

                if (!_lines.Keys.Contains(lineNumber))
                {
                    // Reached when UpdateCache added nothing for this line, for example after
                    // three communication errors.
                    throw new LinesDictionaryException("Could not find line");
                }
                return GetLine(lineNumber);
            }
        }

        public string[] GetLines(int topLine, int lines)
        {
            lock (_lockObject)
            {
                List<string> returnVal = new List<string>();

                for (int i = topLine; i < topLine + lines && i <= this._moduleTextRange.End.Line; i++)
                {
                    returnVal.Add(GetLine(i));
                }
                return returnVal.ToArray();
            }
        }

        /// <summary>
        /// Scans from start for the first character that is not a space, tab, backslash, comma or
        /// semicolon, and returns its 1-based position. Down and the default directions move
        /// forward through the line and then onto the next line at column 1. Up moves to earlier
        /// lines but still scans each line forward from column 1. Left starts one character before
        /// start and scans backward, then continues from the end of the previous line. If nothing
        /// is found, the returned line lies just outside the module range.
        /// </summary>
        public TextPosition GetPositionOfSignificantText(TextPosition start, NavigationDirection direction)
        {
            lock (_lockObject)
            {
                int indexLine = start.Line;
                int indexElement = start.Column - 1;
                int increaseRow = 1;
                int increaseColumn = 1;

                switch (direction)
                {
                    case NavigationDirection.Up:
                    case NavigationDirection.ShiftUp:
                        {
                            increaseRow = -1;
                            break;
                        }
                    case NavigationDirection.Left:
                        {
                            increaseRow = -1;
                            increaseColumn = -1;
                            // Converts to the character left of the caret. A start column of 3
                            // begins the backward scan at index 1, which is column 2.
                            indexElement--;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }

                while ((indexLine <= this._moduleTextRange.End.Line) && (indexLine >= this._moduleTextRange.Start.Line))
                {
                    string tempString = GetLine(indexLine);
                    while ((indexElement < tempString.Length) && (indexElement >= 0))
                        if (tempString[indexElement] == ' ' || tempString[indexElement] == '\t' || tempString[indexElement] == '\\' || tempString[indexElement] == ',' || tempString[indexElement] == ';')
                        {
                            indexElement += increaseColumn;
                        }
                        else
                        {
                            return new TextPosition(indexLine, indexElement + 1);
                        }

                    if (direction == NavigationDirection.Left && indexLine + increaseRow >= 0)
                    {
                        string tempLeftString = GetLine(indexLine + increaseRow);
                        if (tempLeftString != null)
                        {
                            indexElement = tempLeftString.Length - 1;
                        }
                        else { indexElement = 0; }
                    }
                    else
                    {
                        indexElement = 0;
                    }

                    indexLine += increaseRow;
                }

                return new TextPosition(indexLine, indexElement + 1);
            }
        }

        /// <summary>
        /// End.Column counts as inclusive and 1-based. On one line, "MoveL p10, v100;" with columns
        /// 7 to 9 is cut to "MoveL p10" and then to "p10". Every piece, including the last, is
        /// followed by a line terminator. Lines between the first and last are copied whole.
        /// </summary>
        public string GetText(TextRange textRange)
        {
            lock (_lockObject)
            {
                StringBuilder returnVal = new StringBuilder();

                string tempString = GetLine(textRange.Start.Line);
                if (textRange.End.Line - textRange.Start.Line == 0) // means start and end are on the same line
                {
                    tempString = tempString.Substring(0, textRange.End.Column);
                }

                returnVal.AppendLine(tempString.Substring(textRange.Start.Column - 1));

                for (int i = textRange.Start.Line + 1; i <= textRange.End.Line - 1; i++)
                {
                    returnVal.AppendLine(GetLine(i));
                }
                

                if (textRange.End.Line - textRange.Start.Line > 0) // means the range spans several lines
                {
                    tempString = GetLine(textRange.End.Line);
                    returnVal.AppendLine(tempString.Substring(0, textRange.End.Column));
                }

                return returnVal.ToString();
            }
        }

        #region public methods

        /// <summary>
        /// Sets up <see cref="_lines"/> dictionary to contain all lines of module argument but only 
        /// selected lines for good performance
        /// </summary>
        /// <param name="module">selects module</param>
        /// <param name="selectedLine"></param>
        /// <param name="visibleLines">visible lines on display</param>
        public void SetModule(Module module, int selectedLine, int visibleLines)
        {
            // The lock keeps readers from seeing a cleared cache paired with the old range, or a
            // new module paired with a stale range.
            lock (_lockObject)
            {
                ClearLines();
                _visibleLines = visibleLines;

                // The handler moves from the old module to the new one, so only the current
                // module's edits clear the cache.
                if (_module != null) _module.TextChanged -= new Handler<Module, ulong>(_module_TextChanged);
                _module = module;
                if (_module != null) _module.TextChanged += new Handler<Module, ulong>(_module_TextChanged);
                Initialize();
            }
        }

        public void UpdateSelectedLine(int selectedLine)
        {
        }

        public TextRange GetModuleTextRange()
        {
            lock (_lockObject)
            {
                return _moduleTextRange;
            }
        }

        #endregion

        #region private methods


        private void UpdateCache(int lineNumber)
        {
            RobRetrievalStatus retrievalStatus = default(RobRetrievalStatus);

            TextRange dataModuleTextRange = new TextRange(lineNumber - TOP_LINE_BUFFER, 1, lineNumber + BOTTOM_LINE_BUFFER, -1);
            if (dataModuleTextRange.Start.Line < 1)
                dataModuleTextRange.Start.Line = 1;

            int retries = 3;
            string returnVal = string.Empty;

            // Tries up to three times, and only while the controller reports a communication
            // error.
            for (; retries > 0; retries--)
            {
                returnVal = _module.GetText(ref dataModuleTextRange, ref retrievalStatus);
                if (retrievalStatus != RobRetrievalStatus.CommunicationError)
                    break;
            }

            // Gives up without caching, which makes GetLine throw.
            if (retrievalStatus == RobRetrievalStatus.CommunicationError)
                return;

            // Normalizes line breaks to LF before splitting, and replaces each tab with one space.
            returnVal = returnVal.Replace("\r\n", "\n").Replace('\t', ' ');

            if (retrievalStatus != RobRetrievalStatus.SuccessValueToBeTruncated)
            {
                // The range passed by reference may have been changed by GetText. Unless the reply
                // was truncated, its end is pulled back one line before lines are stored.
                dataModuleTextRange.End.Line--;
                dataModuleTextRange.End.Column = -1;
            }

            string[] lines = returnVal.Split(new char[] { '\n' });

            for (int i = dataModuleTextRange.Start.Line; i <= dataModuleTextRange.End.Line; i++)
            {
                if (!_lines.Keys.Contains(i) && IndexInsideLines(dataModuleTextRange, lines, i))
                {
                    _lines.Add(i, lines[i - dataModuleTextRange.Start.Line]);
                }
            }
        }

        private static bool IndexInsideLines(TextRange range, string[] lines, int i)
        {
            // True when i maps to an index inside the split array, measured from the window's
            // first line.
            return i - range.Start.Line >= 0 && i - range.Start.Line < lines.Length;
        }

        #endregion

        #region event handling

        /// <summary>
        /// Any edit to the module clears the cache, so later reads fetch fresh text.
        /// </summary>
        void _module_TextChanged(Module sender, ulong value)
        {
            ClearLines();
        }
        #endregion

        private void ClearLines()
        {
            lock (_lockObject)
            {
                _lines.Clear();
            }
        }

        #region ILines Members

        public void Clear()
        {
            ClearLines();
        }

        #endregion
    }

    #endregion
}
