/*
 * Exposes a window of lines from the module that holds a task's program pointer, and raises
 * ModelUpdated when that window or the motion pointer moves. The task's pointer Changed events are
 * subscribed only while ModelUpdated has listeners. A program pointer change switches the module
 * and sets Selection. Setting Selection recomputes the top line so the selected line sits near the
 * middle of the window.
 */
using System;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    /// <summary>
    /// Updates module contents to match task program pointer.
    /// </summary>
    internal class TaskProgramView : IRapidProgramView
    {
        #region Private fields

        protected readonly int TOP_LINE_BUFFER = 2;

        protected TextRange _moduleTextRange;
        protected Task _task;
        protected int _selectedLine = 1;
        protected TextRange _selection;
        protected int _topLine = 1;
        protected int _visibleLines = 12;
        protected Module _module;
        protected TextRange _previousMotionRange= new TextRange();

        #endregion

        #region Constructor

        public TaskProgramView(Task task)
        {
            SetTask(task);
        }

        #endregion

        #region Properties

        public virtual int VisibleLines { get { return _visibleLines; } }

        public virtual Module Module { get { return _module; } }

        public virtual Task Task { get { return _task; } }

        public virtual int SelectedLine { get { return _selectedLine; } }

        public virtual int TopLine { get { return _topLine; } }

        public virtual TextRange Selection
        {
            get { return _selection; }
            // Setting this recenters the window and always raises ModelUpdated, even when the
            // value has not changed.
            set 
            {
                _selection = value;
                _selectedLine = value.Start.Line;
                UpdateTopLine();
                FireModelUpdated();
            }
        }

        #endregion

        /// <summary>
        /// Fetches _visibleLines lines starting at _topLine directly from the module, with no
        /// caching. Returns null when no module is known.
        /// </summary>
        public string[] GetLines()
        {
            if (_module == null)
            {
                return null;
            }

            TextRange textRange = new TextRange(_topLine, 1, _topLine + _visibleLines - 1, -1);
            string returnVal = _module.GetText(ref textRange);

            returnVal = returnVal.Replace("\r\n", "\n").Replace('\t', ' ');

            // When the returned range ends at column 0, the text ends with a line break. Removing
            // it stops Split from adding an empty last element.
            if (textRange.End.Column == 0)
            {
                returnVal = returnVal.Substring(0, returnVal.Length - 1);  //Remove the trailing new line
            }

            return returnVal.Split(new char[] {'\n'});
        }

        public void SetVisibleLines(int numberOfLines)
        {
            _visibleLines = numberOfLines;
            _topLine = -1;					// force an adjustment to the top of our sliding window of lines
            UpdateTopLine();
            FireModelUpdated();
        }

        #region private methods

        private void ProgramPointer_Changed(ExecutionPointer sender)
        {
            TextRange selection = sender.Range;
            _module = _task.GetModule(sender.Module);
            Selection = selection;
        }

        /// <summary>
        /// Raises ModelUpdated only when the motion pointer's range actually changes.
        /// </summary>
        void MotionPointer_Changed(ExecutionPointer sender)
        {
            if (!_previousMotionRange.Equals(sender.Range))
            {
                _previousMotionRange = sender.Range;
                FireModelUpdated();
            }
        }

        private void UpdateTopLine()
        {
            _topLine = _selectedLine - ((_visibleLines / 2) - 1);

            if (_topLine < 1)
            {
                _topLine = 1;
            }
        }

        private event EventHandler _modelUpdated;

        public event EventHandler ModelUpdated
        {
            add 
            {
                // The first listener hooks the pointer events, and removing the last listener
                // unhooks them.
                if (_modelUpdated == null)
                {
                    ConnectToPpEvents();
                }

                _modelUpdated += value;
            }
            remove 
            {
                _modelUpdated -= value;
                
                if (_modelUpdated == null)
                {
                    RemovePpEvents();
                }
            }
        }

        private void FireModelUpdated()
        {
            // If anyone is listening, then let them know
            if (_modelUpdated != null)
            {
                _modelUpdated(this, new EventArgs());
            }
        }

        internal void SetTask(Task task)
        {
            // Detaches from the old task before replacing it, so its pointers no longer call this
            // view.
            RemovePpEvents();

            _task = task;

            if (_modelUpdated != null)
            {
                ConnectToPpEvents();
            }

            // The module and selection are read once from the new task's current pointer; with no
            // listeners the pointer events stay unhooked.
            if (_task != null && _task.ProgramPointer != null)
            {
                ProgramPointer_Changed(_task.ProgramPointer);
            }
        }

        private void ConnectToPpEvents()
        {
            // Only the program pointer is checked for null, and the motion pointer is subscribed
            // under the same condition.
            if (_task != null && _task.ProgramPointer != null)
            {
                _task.ProgramPointer.Changed += new Handler<ExecutionPointer>(ProgramPointer_Changed);
                _task.MotionPointer.Changed += new Handler<ExecutionPointer>(MotionPointer_Changed);
            }
        }
        private void RemovePpEvents()
        {
            if (_task != null && _task.ProgramPointer != null)
            {
                _task.ProgramPointer.Changed -= new Handler<ExecutionPointer>(ProgramPointer_Changed);
                _task.MotionPointer.Changed -= new Handler<ExecutionPointer>(MotionPointer_Changed);
            }
        }

        #endregion

    }
}
