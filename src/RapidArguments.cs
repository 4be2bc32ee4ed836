/*
 * Keeps the selection and scroll state of a list of RAPID variables that could fill the argument
 * at the RapidObject given to SetSelection, for a screen that draws a window of names and listens
 * to ModelUpdated. SetSelection records the object and the initial name, then ReadData loads
 * candidates from the program module, filtered by the argument's parameter mode, and the matching
 * name is centred in the window. Navigate moves the index with wrap-around and scrolls _topLine so
 * the index stays in the window, and GetLines returns the names in that window. ReadData sets an
 * event that the Enabled setter waits on before it enables.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using Internal = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    public class RapidArguments
    {
        #region Fields

        /// <summary>
        /// Raised after a selection, scroll, window size or Enabled change; setting DataType
        /// reloads the list without raising it.
        /// </summary>
        public event EventHandler ModelUpdated;

        /// <summary>
        /// Auto-reset signal, set by each ReadData call; each enabling through the Enabled setter
        /// consumes one signal.
        /// </summary>
        private AutoResetEvent _variablesUpdated = new AutoResetEvent(false);
        private string _dataType = string.Empty;
        private List<Variable> _variables;
        /// <summary>
        /// Index of the selected entry in _variables; Navigate wraps it into 0.._variableLength-1,
        /// and it stays 0 on an empty list.
        /// </summary>
        private int _variableIndex;
        /// <summary>
        /// Count of _variables as of the last ReadData; Navigate bounds against this value, and
        /// assigning Variables does not change it.
        /// </summary>
        private int _variableLength;
        private int _visibleLines;
        private int _topLine;
        /// <summary>
        /// Length of the longest variable name, recomputed by ReadData; names "a" and "speed1" give
        /// 6.
        /// </summary>
        private int _maxLength;
        private string _initialSelectedName = string.Empty;
        private RapidProgram _rapidProgram;
        private bool _enabled;
        private RobObject _robObject;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="RapidArguments"/> class.
        /// </summary>
        /// <param name="rapidProgram">
        /// RapidProgram.
        /// </param>
        public RapidArguments(RapidProgram rapidProgram)
        {
            _rapidProgram = rapidProgram;
            _variables = new List<Variable>();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the MaxLength.
        /// </summary>
        public int MaxLength
        {
            get { return _maxLength; }
            set { _maxLength = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Enabled is enabled.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (value)
                {
                    // Waits up to two seconds for ReadData to have signalled; the result is
                    // ignored, so the flag is set and the event raised even on timeout.
                    _variablesUpdated.WaitOne(2000, false);
                }
                _enabled = value;
                FireModelUpdated();
            }
        }

        /// <summary>
        /// Gets or sets the data type.
        /// </summary>
        public string DataType
        {
            get { return _dataType; }
            set
            {
                _dataType = value;
                // Reloads the candidates at once; ReadData reads _robObject, so SetSelection must
                // have set it first.
                ReadData();
            }
        }

        public string InitialSelectedName
        {
            get { return _initialSelectedName; }
        }

        public int VariableIndex
        {
            get { return _variableIndex; }
        }

        public int VariableLength
        {
            get { return _variableLength; }
        }

        public int VisibleLines
        {
            get { return _visibleLines; }
        }

        public int TopLine
        {
            get { return _topLine; }
        }

        public List<Variable> Variables
        {
            get
            {
                return _variables;
            }
            set
            {
                // Replaces the list without touching _variableLength or _maxLength, which only
                // ReadData recomputes.
                _variables = value;
            }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Gets the selected variable.
        /// </summary>
        /// <returns>
        /// A variable.
        /// </returns>
        public Variable GetSelectedVariable()
        {
            // Returns null instead of throwing; on an empty list, index 0 fails the check because
            // 0 > -1.
            if (_variableIndex < 0 ||
                _variableIndex > _variables.Count - 1)
            {
                return null;
            }

            return _variables[_variableIndex];
        }

        /// <summary>
        /// Sets the selection.
        /// </summary>
        /// <param name="robObject">The <see cref="RobObject"/>.</param>
        /// <param name="value">Name of a variable.</param>
        /// <returns>Returns false if there are no variables; otherwise true.</returns>
        public bool SetSelection(RobObject robObject, string value)
        {
            // Resets the window before reading, so a name that is not found leaves the first entry
            // selected at the top.
            _variableIndex = 0;
            _topLine = 0;
            _robObject = robObject;
            _initialSelectedName = value;
            ReadData();

            if (_variables.Count == 0)
            {
                // With no candidates, disabling raises ModelUpdated through the Enabled setter,
                // and the method returns false.
                Enabled = false;
                return Enabled;
            }

            for (int i = 0; i < _variables.Count; i++)
            {
                // Names match without regard to case, and the first match wins.
                if (_variables[i].Name.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    _variableIndex = i;
                    // Centres the match: with 6 visible lines and a match at 10, top becomes 7, so
                    // rows 7..12 show it fourth.
                    _topLine = _variableIndex - System.Math.Abs(_visibleLines / 2);

                    // Keeps the window from running past the end: with 20 variables and a match at
                    // 18, top is 15, clamped to 14, so rows 14..19 fill the window.
                    if (_topLine > _variables.Count - _visibleLines)
                    {
                        _topLine = _variables.Count - _visibleLines;
                    }

                    // Runs after the end clamp, so short lists (4 variables and 6 lines give -2)
                    // and matches near the top start at 0.
                    if (_topLine < 0)
                    {
                        _topLine = 0;
                    }

                    break;
                }
            }

            // Also raised when no name matched, with the first entry selected.
            FireModelUpdated();

            return true;
        }

        /// <summary>
        /// Gets the lines.
        /// </summary>
        /// <returns>
        /// Array with lines.
        /// </returns>
        public string[] GetLines()
        {
            List<string> lines = new List<string>();

            // Walks the window from _topLine and skips indices past the end, so near the end or on
            // a short list fewer than _visibleLines names come back.
            for (int i = _topLine; i < _visibleLines + _topLine; i++)
            {
                if (i >= 0 &&
                    i <= _variables.Count - 1)
                {
                    lines.Add(_variables[i].Name);
                }
            }

            return lines.ToArray();
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Reads the data.
        /// </summary>
        private void ReadData()
        {
            // Both _maxLength and _variableLength are recomputed from the new list; a missing
            // symbol empties the list.
            _maxLength = 0;

            lock (_variables)
            {
                // Signals the Enabled setter at the start of the read, before the list is
                // replaced.
                _variablesUpdated.Set();
                // The symbol at the start of the object's text range scopes the GetVariables call
                // below, together with that same position.
                Internal.RobSymbolBase rsb = _rapidProgram.Module.GetSymbol(_robObject.TextRange.Start);

                if (rsb == null)
                {
                    _variables.Clear();
                    _variableLength = 0;
                    return;
                }

                // Default search kind, used when no routine argument contains the object or no
                // used parameter has the argument's number.
                SymbolType symbolType = SymbolType.RAPID_DATA;
                Instruction instruction = new Instruction(_rapidProgram, _robObject);

                // Finds the argument whose range contains the object, then the used parameter with
                // the same number, and maps its mode to the symbol types to search; both loops
                // stop at the first hit.
                foreach (RoutineArgument ra in instruction.InitialRoutineArguments)
                {
                    if (ra.TextRange.Contains(_robObject.TextRange))
                    {
                        foreach (Internal.Parameter parameter in instruction.ParametersUsed)
                        {
                            if (parameter.ParNum == ra.ParNo)
                            {
                                symbolType = Task.GetSearchSymbolTypes(parameter.Mode);
                                break;
                            }
                        }
                        break;
                    }
                }

                _variables = _rapidProgram.Module.GetVariables(rsb, _robObject.TextRange.Start, symbolType, false);
            }

            // Outside the lock, the longest name sets _maxLength.
            foreach (Variable variable in _variables)
            {
                if (_maxLength < variable.Name.Length)
                {
                    _maxLength = variable.Name.Length;
                }
            }

            _variableLength = _variables.Count;
        }

        /// <summary>
        /// Fires the event for notifying the screen to update itself.
        /// </summary>
        private void FireModelUpdated()
        {
            // Raised only when a handler is attached, with empty arguments.
            if (ModelUpdated != null)
            {
                ModelUpdated(this, new EventArgs());
            }
        }

        #endregion Private methods

        #region Internal methods

        /// <summary>
        /// Sets the visible lines.
        /// Specifies how many lines hat should be displayed.
        /// </summary>
        /// <param name="numberOfLines">
        /// The number of lines that are to be shown.</param>
        public void SetVisibleLines(int numberOfLines)
        {
            // Stores the window size without reclamping _topLine; the next Navigate or
            // SetSelection uses it.
            _visibleLines = numberOfLines;
            FireModelUpdated();
        }

        /// <summary>
        /// Moves the variable index in the given direction and keeps it within the visible lines.
        /// </summary>
        /// <param name="direction">Up, Down, Left, Right, ShiftUp, ShiftDown, ShiftLeft, ShiftRight</param>
        public void Navigate(NavigationDirection direction)
        {
            switch (direction)
            {
                #region Up and down

                case NavigationDirection.Up:
                    // Up and Down move by one; Left, Right and their shift variants move by a
                    // whole window.
                    _variableIndex--;
                    break;

                case NavigationDirection.Down:
                    _variableIndex++;
                    break;

                #endregion Up and down

                #region Left and right

                case NavigationDirection.Left:
                case NavigationDirection.ShiftLeft:
                    _variableIndex = _variableIndex - _visibleLines;
                    break;

                case NavigationDirection.Right:
                case NavigationDirection.ShiftRight:
                    // Paging past the end wraps instead of stopping: with 10 variables and 4
                    // lines, index 8 plus 4 is 12, which the check below resets to 0.
                    _variableIndex = _variableIndex + _visibleLines;
                    break;

                #endregion Left and right

                #region Down and Up

                case NavigationDirection.ShiftUp:
                    _variableIndex = 0;
                    break;

                case NavigationDirection.ShiftDown:
                    // ShiftDown uses the live list count, not _variableLength.
                    _variableIndex = _variables.Count - 1;
                    break;

                    #endregion Down and Up
            }

            // Past the end, the selection returns to the first entry with the window at the top;
            // on an empty list this leaves index 0.
            if (_variableIndex > _variableLength - 1)
            {
                _variableIndex = 0;
                _topLine = 0;
            }

            // Before the start, the selection wraps to the last entry at the bottom of the window:
            // 10 variables and 4 lines give index 9 and top 6, so rows 6..9 show.
            if (_variableIndex < 0)
            {
                _variableIndex = _variableLength - 1;

                _topLine = (_variableIndex - _visibleLines) + 1;

                if (_topLine < 0)
                {
                    _topLine = 0;
                }
            }

            // Upward moves scroll only when the index is above the window, and the selected row
            // becomes the top row.
            if (direction == NavigationDirection.Up ||
                direction == NavigationDirection.Left ||
                direction == NavigationDirection.ShiftLeft ||
                direction == NavigationDirection.ShiftUp)
            {
                if (_variableIndex < _topLine)
                {
                    _topLine = _variableIndex;
                }
            }

            // Downward moves scroll when the index falls below the window, and the selected row
            // becomes the bottom row: with 4 lines and top 0, index 4 gives top 1.
            if (direction == NavigationDirection.Down ||
                direction == NavigationDirection.Right ||
                direction == NavigationDirection.ShiftRight ||
                direction == NavigationDirection.ShiftDown)
            {
                if (_variableIndex >= _visibleLines + _topLine)
                {
                    _topLine = _variableIndex - _visibleLines + 1;
                }
            }

            // Every move raises ModelUpdated, even when the index did not change.
            FireModelUpdated();
        }

        #endregion Internal methods
    }
}
