/*
 * Holds a task's pick list of instructions for a screen: the entry names shown as lines, the
 * header, the selected index and the scroll window. UpdatePickListContent rebuilds this state from
 * _pickList and resets the selection. It runs on construction, when the window size or list type
 * changes, and when Left or Right switches to the neighbouring list type that is in use. Navigate
 * moves the selection with wrap-around, keeps it inside the window and raises ModelUpdated.
 * OnEnter inserts the selected entry into the RAPID program through an Insert command.
 */
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Paint;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.TPU.GUI.Controls;
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    public class RapidPickList
    {
        #region Fields

        /// <summary>
        /// Raised by SetVisibleLines and Navigate; SetPickListType does not raise it.
        /// </summary>
        public event EventHandler ModelUpdated;

        /// <summary>
        /// Display names of the current list's entries, in order, rebuilt under a lock by
        /// UpdatePickListContent.
        /// </summary>
        private readonly List<string> _lines = new List<string>();

        private string _pickListHeader;

        /// <summary>
        /// Requested type until a list loads, then the type the loaded list reports.
        /// </summary>
        private RobPickListType _robPickListType = RobPickListType.ROB_PICK_LIST_ALL;

        /// <summary>
        /// Loaded list; SetPickListType sets it to null so that the reload it starts fetches again.
        /// </summary>
        private PickList _pickList;

        /// <summary>
        /// Selected entry, reset to 0 whenever the content is rebuilt.
        /// </summary>
        private int _pickListIndex;

        private int _pickListLength;

        private Task _task;

        private int _visibleLines;

        private int _topLine;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="RapidPickList"/> class.
        /// </summary>
        /// <param name="task">
        /// Task.
        /// </param>
        public RapidPickList(Task task)
        {
            _task = task;
            UpdatePickListContent();

            // Until SetVisibleLines is called, the window covers every entry of the first list.
            _visibleLines = _lines.Count;
        }

        #endregion Constructors

        #region Properties

        public RobPickListType RobPickListType
        {
            get
            {
                return _robPickListType;
            }
        }

        public string PickListHeader
        {
            get { return _pickListHeader; }
        }

        public int PickListIndex
        {
            get { return _pickListIndex; }
        }

        public int PickListLength
        {
            get { return _pickListLength; }
        }

        public int VisibleLines
        {
            get { return _visibleLines; }
        }

        public int TopLine
        {
            get { return _topLine; }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Gets the selected pick list entry.
        /// </summary>
        /// <returns>Returns a <see cref="PickListEntry"/>.</returns>
        public PickListEntry GetSelectedPickListEntry()
        {
            // Null when the index is outside the entries, as with index 0 on an empty list;
            // OnEnter passes that result on.
            if (_pickListIndex < 0 ||
                _pickListIndex > _pickList.Instructions.Length - 1)
            {
                return null;
            }

            return _pickList.Instructions[_pickListIndex];
        }

        /// <summary>
        /// Gets a pick list instruction.
        /// </summary>
        /// <param name="instructionRapidName">
        /// Instruction RAPID name.
        /// </param>
        /// <returns>
        /// Returns a <see cref="PickListEntry"/>.
        /// </returns>
        public PickListEntry GetPickListInstruction(string instructionRapidName)
        {
            // Returns the first entry whose RAPID name matches without regard to case, or null if
            // none does.
            foreach (PickListEntry pickListEntry in _pickList.Instructions)
            {
                if (pickListEntry.RapidName.Equals(instructionRapidName, StringComparison.OrdinalIgnoreCase))
                {
                    return pickListEntry;
                }
            }
            return null;
        }

        private PickList NavigateNext(RobPickListType robPickListType)
        {
            // Fetches the list of the next type in the cycle; a list that is not in use is skipped
            // by recursing from the type it reports.
            PickList pickList = _task.GetPickList(NextRobPickListType(robPickListType));

            if (pickList.NotInUse)
            {
                // The recursive call already stores and loads the list it ends on; the lines below
                // repeat that with the same list.
                pickList = NavigateNext(pickList.PickListType);
            }

            _pickList = pickList;

            UpdatePickListContent();

            return pickList;
        }

        private PickList NavigatePrevious(RobPickListType robPickListType)
        {
            PickList pickList = _task.GetPickList(PreviousRobPickListType(robPickListType));

            if (pickList.NotInUse)
            {
                // Skips lists that are not in use, stepping backwards from the type each one
                // reports.
                pickList = NavigatePrevious(pickList.PickListType);
            }

            _pickList = pickList;
            UpdatePickListContent();

            return pickList;
        }

        private RobPickListType NextRobPickListType(RobPickListType target)
        {
            // Types cycle through 1..20: 5 gives 6, and 20 wraps to 1.
            int type = (int)target;
            type++;
            if (type <= 20)
                return (RobPickListType)type;
            else
                return (RobPickListType)1;
        }

        private RobPickListType PreviousRobPickListType(RobPickListType target)
        {
            // Reverse of the cycle: 6 gives 5, and 1 wraps to 20.
            int type = (int)target;
            type--;
            if (type >= 1)
                return (RobPickListType)type;
            else
                return (RobPickListType)20;
        }

        /// <summary>
        /// Gets the lines.
        /// </summary>
        /// <returns>
        /// Array of the lines.
        /// </returns>
        public List<string> GetLines()
        {
            List<string> lines = new List<string>();

            // Same window as the selection uses: from _topLine, _visibleLines entries, skipping
            // indices past the end; each call returns a new list.
            for (int i = _topLine; i < _visibleLines + _topLine; i++)
            {
                if (i >= 0 &&
                    i <= _lines.Count - 1)
                {
                    lines.Add(_lines[i]);
                }
            }

            return lines;
        }

        /// <summary>
        /// Gets the pick list content.
        /// </summary>
        private void UpdatePickListContent()
        {
            // Any rebuild puts the selection and the window at the first entry.
            _pickListIndex = 0;
            _topLine = 0;

            // The list is fetched only when none is loaded; SetPickListType clears _pickList so
            // that the requested type is fetched.
            if (_pickList == null)
            {
                _pickList = _task.GetPickList(_robPickListType);
            }

            lock (_lines)
            {
                _lines.Clear();

                // Header, entries, type and length all come from the one list, so they stay
                // consistent with each other.
                _pickListHeader = _pickList.Name;

                foreach (PickListEntry entry in _pickList.Instructions)
                {
                    _lines.Add(entry.PickListName);
                }

                // Adopts the type the list reports; Left and Right step from this type.
                _robPickListType = _pickList.PickListType;
                _pickListLength = _pickList.Instructions.Length;
            }
        }

        /// <summary>
        /// Fires the event for notifying the screen to update itself.
        /// </summary>
        private void FireModelUpdated()
        {
            if (ModelUpdated != null)
            {
                ModelUpdated(this, new EventArgs());
            }
        }

        #endregion Public methods
        #region Internal methods

        /// <summary>
        /// Sets the visible lines.
        /// Specifies how many lines hat should be displayed.
        /// </summary>
        /// <param name="numberOfLines">
        /// The number of lines that are to be shown.</param>
        public void SetVisibleLines(int numberOfLines)
        {
            _visibleLines = numberOfLines;
            // Rebuilding keeps the loaded list, because it is not null, but resets the selection
            // and window to the top.
            UpdatePickListContent();
            FireModelUpdated();
        }

        /// <summary>
        /// Sets the pick list type.
        /// </summary>
        /// <param name="robPickListType">
        /// Value from <see cref="RobPickListType"/>.
        /// </param>
        public void SetPickListType(RobPickListType robPickListType)
        {
            _robPickListType = robPickListType;
            // Clearing forces UpdatePickListContent to fetch the requested type instead of reusing
            // the loaded list.
            _pickList = null;

            UpdatePickListContent();
        }

        /// <summary>
        /// Makes a move in two different ways. Either up and down or right and left. One time with 
        /// shifting.
        /// </summary>
        /// <param name="direction">The direction, Up, Down, Left, Right, ShiftUp, ShiftDown</param>
        public void Navigate(NavigationDirection direction)
        {
            switch (direction)
            {
                #region Up and Down

                case NavigationDirection.Up:
                    _pickListIndex--;
                    break;

                case NavigationDirection.Down:
                    _pickListIndex++;
                    break;

                #endregion Up and Down

                #region Left and Right

                case NavigationDirection.Left:
                    // Left and Right change the list, not the index; the rebuild already sets
                    // index and top to 0, so the checks below leave them there.
                    NavigatePrevious(_robPickListType);
                    break;

                case NavigationDirection.Right:
                    NavigateNext(_robPickListType);
                    break;

                #endregion Left and Right

                #region ShiftDown and ShiftUp

                // ShiftDown jumps to the last entry and ShiftUp to the first; ShiftLeft and
                // ShiftRight match no case and only raise the event.
                case NavigationDirection.ShiftDown:
                    _pickListIndex = _pickListLength - 1;
                    break;

                case NavigationDirection.ShiftUp:
                    _pickListIndex = 0;
                    break;

                #endregion ShiftDown and ShiftUp
            }

            // Past the end, the selection wraps to the first entry at the top; on an empty list,
            // Down leaves index 0.
            if (_pickListIndex > _pickListLength - 1)
            {
                _pickListIndex = 0;
                _topLine = 0;
            }

            // Before the start, the selection wraps to the last entry at the bottom of the window:
            // 12 entries and 5 lines give index 11 and top 7, so rows 7..11 show.
            if (_pickListIndex < 0)
            {
                _pickListIndex = _pickListLength - 1;
                _topLine = _pickListIndex - _visibleLines + 1;

                if (_topLine < 0)
                {
                    _topLine = 0;
                }
            }

            // Upward moves scroll only when the index rises above the window, and the selected row
            // becomes the top row.
            if (direction == NavigationDirection.Up ||
                direction == NavigationDirection.ShiftUp)
            {
                if (_pickListIndex < _topLine)
                {
                    _topLine = _pickListIndex;
                }
            }

            if (direction == NavigationDirection.Down ||
                direction == NavigationDirection.ShiftDown)
            {
                // Below the window, the selected row becomes the bottom row: with 5 lines and top
                // 0, index 5 gives top 1.
                if (_pickListIndex >= _visibleLines + _topLine)
                {
                    _topLine = _pickListIndex - _visibleLines + 1;
                }
            }

            FireModelUpdated();
        }

        /// <summary>
        /// Handles the enter key by inserting the selected instruction.
        /// </summary>
        /// <param name="rapidProgram"></param>
        /// <returns>The result of the insert command.</returns>
        public uint OnEnter(RapidProgram rapidProgram)
        {
            // Without a current RAPID object, nothing is inserted and E_OK is returned.
            if (rapidProgram.CurrentRobObject != null)
            {
                var command = default(CommandBase);
                var pickListEntry = default(PickListEntry);

                pickListEntry = this.GetSelectedPickListEntry();

                // The selected entry may be null when the index is out of range; it is passed to
                // Insert as it is.
                command = new Insert(rapidProgram, pickListEntry);


                // A failed command returns its own result code; a successful one falls through to
                // E_OK.
                if (!command.Execute())
                {
                    return command.Result;
                }
            }
            return (uint)RsiErrCodes.E_OK;
        }
        #endregion Internal methods
    }
}
