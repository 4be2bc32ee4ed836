// Part of the stand-in for the robot controller (a device): in-memory RAPID program model for the pendant screens.
using System;
using System.Collections.Generic;
using System.IO;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;
using RI = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// A RAPID module of a task: its text as lines, edits of text ranges (each edit counts up the change
    /// count and raises TextChanged), its file, and the parsed program objects (ModuleObjects.cs).
    /// </summary>
    public partial class Module : RobotClient, IComparable<Module>, IComparable
    {
        private readonly object _lock = new object();
        private List<string> _lines;
        private RapidParseResult _parse;
        private ulong _changeCount;
        private bool _isChanged;
        private string _name;
        private RI.Module _robSymbol;

        // Text change events are raised in order on a pool thread, as a controller sends them.
        private readonly EventQueue _events = new EventQueue(EventQueue.LinkDelayMilliseconds);

        internal Module(Task task, string text, string filePath)
            : base(task.Rapid.Controller)
        {
            Task = task;
            FilePath = filePath;
            _lines = SplitLines(text ?? string.Empty);
            // The line break that ends the file does not start another line of the module.
            if (_lines.Count > 1 && _lines[_lines.Count - 1].Length == 0)
            {
                _lines.RemoveAt(_lines.Count - 1);
            }
            _name = Tree.Name;
        }

        #region properties

        /// <summary>The module's name (from its MODULE line).</summary>
        public string Name
        {
            get { return _name ?? string.Empty; }
        }

        internal void SetName(string name)
        {
            _name = name;
        }

        /// <summary>The task the module is loaded in.</summary>
        public Task Task { get; private set; }

        /// <summary>"/RAPID/T_ROB1/MainModule".</summary>
        public override string Url
        {
            get { return Task.Url + "/" + Name; }
        }

        /// <summary>The local file the module was loaded from and is saved to.</summary>
        internal string FilePath { get; private set; }

        /// <summary>The module as a symbol, with its attributes.</summary>
        public RI.Module RobSymbol
        {
            get
            {
                lock (_lock)
                {
                    if (_robSymbol == null || !string.Equals(_robSymbol.Url, Url, StringComparison.Ordinal))
                    {
                        bool ignore = _robSymbol != null && _robSymbol.IgnoreChanges;
                        _robSymbol = new RI.Module(Name, Url, Task.Name);
                        _robSymbol.IgnoreChanges = ignore;
                    }
                    string attributes = (Tree.Keyword ?? string.Empty).ToUpperInvariant();
                    _robSymbol.SysModule = attributes.Contains("SYSMODULE");
                    _robSymbol.NoView = attributes.Contains("NOVIEW");
                    _robSymbol.NoStepIn = attributes.Contains("NOSTEPIN");
                    _robSymbol.ViewOnly = attributes.Contains("VIEWONLY");
                    _robSymbol.ReadOnly = attributes.Contains("READONLY");
                    return _robSymbol;
                }
            }
        }

        /// <summary>Program module, or system module (SYSMODULE attribute).</summary>
        public ModuleType Type
        {
            get { return RobSymbol.SysModule ? ModuleType.System : ModuleType.Programme; }
        }

        public bool IsViewOnly()
        {
            return RobSymbol.ViewOnly;
        }

        public bool IsReadOnly()
        {
            return RobSymbol.ReadOnly;
        }

        public bool IsNoStepIn()
        {
            return RobSymbol.NoStepIn;
        }

        /// <summary>True when the text was changed after it was loaded or saved.</summary>
        public bool IsChanged
        {
            get
            {
                lock (_lock)
                {
                    return _isChanged;
                }
            }
        }

        internal void MarkChanged()
        {
            lock (_lock)
            {
                _isChanged = true;
            }
        }

        /// <summary>The number of edits made so far.</summary>
        public ulong ChangeCount
        {
            get
            {
                lock (_lock)
                {
                    return _changeCount;
                }
            }
        }

        /// <summary>Raised (on a pool thread) after each edit with the edit's change count.</summary>
        public event Handler<Module, ulong> TextChanged;

        /// <summary>The whole text, lines joined with "\r\n".</summary>
        internal string Text
        {
            get
            {
                lock (_lock)
                {
                    return string.Join("\r\n", _lines.ToArray());
                }
            }
        }

        /// <summary>A copy of the lines.</summary>
        internal List<string> Lines
        {
            get
            {
                lock (_lock)
                {
                    return new List<string>(_lines);
                }
            }
        }

        /// <summary>The range of the whole text.</summary>
        public TextRange TextRange
        {
            get
            {
                lock (_lock)
                {
                    int last = System.Math.Max(1, _lines.Count);
                    int col = _lines.Count == 0 ? 0 : _lines[_lines.Count - 1].Length;
                    return new TextRange(1, 1, last, col);
                }
            }
        }

        /// <summary>The parse of the current text (parsed again after each edit).</summary>
        internal RapidParseResult Parse
        {
            get
            {
                lock (_lock)
                {
                    if (_parse == null)
                    {
                        _parse = RapidParser.Parse(_lines);
                    }
                    return _parse;
                }
            }
        }

        /// <summary>The parse tree's root (the module node).</summary>
        internal RapidNode Tree
        {
            get { return Parse.Root; }
        }

        #endregion

        #region text

        internal static List<string> SplitLines(string text)
        {
            return new List<string>(text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'));
        }

        /// <summary>
        /// The text of a range (lines joined with "\r\n"). The range is clipped to the text; a negative end
        /// line or column means "to the end". status: Successful, or Range_PartialRangeRetrieved when the
        /// range reached past the text (the range is then left as asked).
        /// </summary>
        public string GetText(ref TextRange range, ref RobRetrievalStatus status)
        {
            lock (_lock)
            {
                int sLine;
                int sCol;
                int eLine;
                int eColExcl;
                bool partial;
                Clip(range, out sLine, out sCol, out eLine, out eColExcl, out partial);
                status = partial ? RobRetrievalStatus.Range_PartialRangeRetrieved : RobRetrievalStatus.Successful;
                if (sLine > eLine || (sLine == eLine && sCol > eColExcl))
                {
                    return string.Empty;
                }
                return TextOfLines(_lines, new TextRange(sLine, sCol, eLine, eColExcl - 1));
            }
        }

        /// <summary>The text of a range.</summary>
        public string GetText(ref TextRange range)
        {
            RobRetrievalStatus status = RobRetrievalStatus.Successful;
            return GetText(ref range, ref status);
        }

        /// <summary>The text of a range.</summary>
        public string GetText(TextRange range)
        {
            return GetText(ref range);
        }

        /// <summary>
        /// Clips a range to the text: 1-based start line/column, end line and exclusive end column
        /// (column after the last character).
        /// </summary>
        private void Clip(TextRange range, out int sLine, out int sCol, out int eLine, out int eColExcl, out bool partial)
        {
            partial = false;
            int count = System.Math.Max(1, _lines.Count);
            if (_lines.Count == 0)
            {
                _lines.Add(string.Empty);
            }
            sLine = System.Math.Max(1, range.Start.Line);
            sCol = System.Math.Max(1, range.Start.Column);
            if (sLine > count)
            {
                partial = true;
                sLine = count;
                sCol = _lines[count - 1].Length + 1;
            }
            eLine = range.End.Line;
            if (eLine < 0 || eLine > count)
            {
                partial = eLine > count;
                eLine = count;
                eColExcl = _lines[count - 1].Length + 1;
            }
            else if (eLine == 0)
            {
                eLine = sLine;
                eColExcl = sCol;
            }
            else if (range.End.Column < 0)
            {
                eColExcl = _lines[eLine - 1].Length + 1;
            }
            else if (range.End.Column == 0)
            {
                // Ends at the line break before End.Line.
                if (eLine > sLine)
                {
                    eLine--;
                    eColExcl = _lines[eLine - 1].Length + 2;
                }
                else
                {
                    eColExcl = sCol;
                }
            }
            else
            {
                eColExcl = System.Math.Min(range.End.Column + 1, _lines[eLine - 1].Length + 1);
            }
            sCol = System.Math.Min(sCol, _lines[sLine - 1].Length + 1);
        }

        private int Offset(List<string> lines, int line, int column)
        {
            int offset = 0;
            for (int i = 0; i < line - 1 && i < lines.Count; i++)
            {
                offset += lines[i].Length + 1;
            }
            return offset + column - 1;
        }

        /// <summary>The text of a range of the module (whole lines, "\n" between them) for the parser's ranges.</summary>
        internal string TextOf(TextRange range)
        {
            return GetText(ref range);
        }

        /// <summary>
        /// Replaces the text of the range (End inclusive; column -1 = end of line). Replacing whole lines
        /// (column 1 to -1) with nothing removes the lines. Fails in a read-only module; an edit that would
        /// change the statement of the program pointer asks first (Ask), is refused (Cancel) or done (Force).
        /// </summary>
        public uint Replace(TextRange range, string text, RobQueryMode mode, out ulong changeCount)
        {
            changeCount = 0;
            if (IsReadOnly() || IsViewOnly())
            {
                return RapidCodes.ReadOnly;
            }
            text = text ?? string.Empty;
            lock (_lock)
            {
                int sLine;
                int sCol;
                int eLine;
                int eColExcl;
                bool partial;
                Clip(range, out sLine, out sCol, out eLine, out eColExcl, out partial);
                if (sLine > eLine || (sLine == eLine && sCol > eColExcl))
                {
                    eLine = sLine;
                    eColExcl = sCol;
                }
                bool emptyEdit = sLine == eLine && eColExcl <= sCol;
                uint query = emptyEdit ? RapidCodes.Success : QueryProgramPointer(new TextRange(sLine, sCol, eLine, eColExcl - 1), mode);
                if (query != RapidCodes.Success)
                {
                    return query;
                }
                string all = string.Join("\n", _lines.ToArray());
                int from = Offset(_lines, sLine, sCol);
                int to = Offset(_lines, eLine, eColExcl);
                bool wholeLines = text.Length == 0 && range.Start.Column == 1 && range.End.Column < 0;
                if (wholeLines)
                {
                    if (to < all.Length)
                    {
                        to++;
                    }
                    else if (from > 0)
                    {
                        from--;
                    }
                }
                from = System.Math.Max(0, System.Math.Min(from, all.Length));
                to = System.Math.Max(from, System.Math.Min(to, all.Length));
                string now = all.Substring(0, from) + text.Replace("\r\n", "\n").Replace('\r', '\n') + all.Substring(to);
                // An edit of a data declaration (a new value) makes its text the data's current value again.
                foreach (RapidNode c in Tree.Children)
                {
                    if (c.Kind == NodeKind.DataDecl && c.Name != null && Task != null && c.Range.Contains(range.Start))
                    {
                        Task.ForgetRuntimeValue(c.Name);
                    }
                }
                changeCount = Commit(now);
            }
            QueueTextChanged(changeCount);
            return RapidCodes.Success;
        }

        /// <summary>Deletes the text of the range (whole lines when the range is column 1 to -1).</summary>
        public uint Delete(TextRange range, RobQueryMode mode, out ulong changeCount)
        {
            return Replace(range, string.Empty, mode, out changeCount);
        }

        /// <summary>
        /// Inserts text at a position: before it (InsertPreviousLine / InsBefore), after the statement that
        /// holds it (InsertNextLine / InsAfter), or in place of the object at it (Replace).
        /// </summary>
        public uint Insert(RobReplaceMode mode, TextPosition position, string text, RobQueryMode queryMode, out ulong changeCount)
        {
            changeCount = 0;
            switch (mode)
            {
                case RobReplaceMode.Replace:
                {
                    RapidNode node = NodeAt(position);
                    if (node == null || node.Kind == NodeKind.Module)
                    {
                        return Replace(new TextRange(position, new TextPosition(position.Line, position.Column - 1)), text, queryMode, out changeCount);
                    }
                    return Replace(node.Range, text, queryMode, out changeCount);
                }
                case RobReplaceMode.InsertNextLine:
                {
                    TextPosition at = EndOfStatementAt(position);
                    return Replace(new TextRange(at, new TextPosition(at.Line, at.Column - 1)), text, queryMode, out changeCount);
                }
                default:
                    return Replace(new TextRange(position, new TextPosition(position.Line, position.Column - 1)), text, queryMode, out changeCount);
            }
        }

        /// <summary>Inserts text before the range's start (the caller passes ROB_REPLACE_MODE_INSERT_PRE).</summary>
        public uint Insert(RobReplaceMode mode, TextRange range, string text, RobQueryMode queryMode, out ulong changeCount)
        {
            return Replace(new TextRange(range.Start, new TextPosition(range.Start.Line, range.Start.Column - 1)), text, queryMode, out changeCount);
        }

        /// <summary>The position just after the statement (or declaration) that holds the position, else the end of its line.</summary>
        private TextPosition EndOfStatementAt(TextPosition position)
        {
            RapidNode node = NodeAt(position);
            while (node != null && !node.IsStatement)
            {
                node = node.Parent;
            }
            if (node != null)
            {
                return new TextPosition(node.Range.End.Line, node.Range.End.Column + 1);
            }
            List<string> lines = Lines;
            int line = System.Math.Min(System.Math.Max(1, position.Line), System.Math.Max(1, lines.Count));
            return new TextPosition(line, (lines.Count == 0 ? 0 : lines[line - 1].Length) + 1);
        }

        /// <summary>Finds the text from the position on (case-insensitive); TextPosition.Empty when not found.</summary>
        public TextPosition SearchText(TextPosition from, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return TextPosition.Empty;
            }
            List<string> lines = Lines;
            int line = System.Math.Max(1, from.Line);
            int col = System.Math.Max(1, from.Column);
            for (; line <= lines.Count; line++, col = 1)
            {
                string s = lines[line - 1];
                if (col - 1 > s.Length)
                {
                    continue;
                }
                int i = s.IndexOf(text, col - 1, StringComparison.OrdinalIgnoreCase);
                if (i >= 0)
                {
                    return new TextPosition(line, i + 1);
                }
            }
            return TextPosition.Empty;
        }

        private ulong Commit(string text)
        {
            _lines = SplitLines(text);
            _parse = null;
            _changeCount++;
            _isChanged = true;
            if (!string.IsNullOrEmpty(Tree.Name))
            {
                _name = Tree.Name;
            }
            return _changeCount;
        }

        private void QueueTextChanged(ulong changeCount)
        {
            _events.Post(delegate { RaiseTextChanged(changeCount); });
        }

        private void RaiseTextChanged(ulong changeCount)
        {
            Handler<Module, ulong> handler = TextChanged;
            if (handler == null)
            {
                return;
            }
            foreach (Handler<Module, ulong> h in handler.GetInvocationList())
            {
                try
                {
                    h(this, changeCount);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine("Module.TextChanged handler failed: " + e);
                }
            }
        }

        /// <summary>
        /// Checks an edit of the range against the task's program pointer: Success when the PP is elsewhere
        /// or the mode is Force; otherwise "query required" (Ask) or "not allowed" (Cancel).
        /// </summary>
        private uint QueryProgramPointer(TextRange edited, RobQueryMode mode)
        {
            if (mode == RobQueryMode.Forced)
            {
                return RapidCodes.Success;
            }
            ExecutionPointer pp = Task.ProgramPointer;
            if (pp == null || string.IsNullOrEmpty(pp.Module) || !string.Equals(pp.Module, Name, StringComparison.OrdinalIgnoreCase))
            {
                return RapidCodes.Success;
            }
            TextRange ppRange = pp.Range;
            if (ppRange.Start.Line == 0)
            {
                return RapidCodes.Success;
            }
            // Only an edit that overlaps the PP's statement (not an insertion next to it) matters.
            if (!(edited.Contains(ppRange.Start) || ppRange.Contains(edited.Start)))
            {
                return RapidCodes.Success;
            }
            return mode == RobQueryMode.Cancel ? RapidCodes.NotDeletable : RapidCodes.QueryRequired;
        }

        #endregion

        #region file

        /// <summary>The folder of the module's file ('/' separators); GetModuleFileName gives the file's name.</summary>
        public string GetFullPath()
        {
            if (string.IsNullOrEmpty(FilePath))
            {
                throw new InvalidOperationException("Module " + Name + " has no file.");
            }
            string folder = Path.GetDirectoryName(FilePath);
            return (folder ?? string.Empty).Replace('\\', '/');
        }

        /// <summary>Saves the module to its file.</summary>
        public uint Save()
        {
            if (string.IsNullOrEmpty(FilePath))
            {
                return RapidCodes.FileError;
            }
            return SaveTo(FilePath);
        }

        /// <summary>
        /// Saves the module into a folder ("%HOME%/programs" or a local folder) as name.mod (name.sys for
        /// a system module); a path ending in .mod/.sys is taken as the file. The file becomes the module's file.
        /// </summary>
        public uint Save(string directoryPath)
        {
            if (string.IsNullOrEmpty(directoryPath))
            {
                return Save();
            }
            string local = Task.Rapid.Controller.TranslatePath(directoryPath);
            string file;
            string ext = Path.GetExtension(local);
            if (string.Equals(ext, ".mod", StringComparison.OrdinalIgnoreCase) || string.Equals(ext, ".sys", StringComparison.OrdinalIgnoreCase))
            {
                file = local;
            }
            else
            {
                file = Path.Combine(local, Name + ((Type & ModuleType.System) != 0 ? ".sys" : ".mod"));
            }
            uint result = SaveTo(file);
            if (result == RapidCodes.Success)
            {
                FilePath = file;
            }
            return result;
        }

        private uint SaveTo(string file)
        {
            try
            {
                string folder = Path.GetDirectoryName(file);
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                string text = Text;
                File.WriteAllText(file, text.EndsWith("\r\n", StringComparison.Ordinal) ? text : text + "\r\n");
            }
            catch (IOException)
            {
                return RapidCodes.FileError;
            }
            catch (UnauthorizedAccessException)
            {
                return RapidCodes.FileError;
            }
            lock (_lock)
            {
                _isChanged = false;
            }
            return RapidCodes.Success;
        }

        #endregion

        #region syntax

        /// <summary>The syntax errors of the module, with their positions.</summary>
        public IList<SyntaxError> CheckSyntax()
        {
            List<SyntaxError> list = new List<SyntaxError>();
            foreach (RapidParseError e in Parse.Errors)
            {
                list.Add(new SyntaxError(Name, e.Position, e.Message));
            }
            return list;
        }

        #endregion

        public int CompareTo(Module other)
        {
            if (other == null)
            {
                return 1;
            }
            return string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as Module);
        }
    }
}
