// Part of the stand-in for the robot controller (a device): in-memory program execution for the pendant screens.
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// A place in the program of a task: module, routine and the range of one statement.
    /// The program pointer is the next statement to execute; the motion pointer is the last
    /// move instruction executed. An unset pointer has an empty Module.
    /// </summary>
    public class ExecutionPointer
    {
        /// <summary>An immutable snapshot, so that readers on any thread see a consistent pointer.</summary>
        internal sealed class PointerState
        {
            internal readonly string Module;
            internal readonly string Routine;
            internal readonly TextRange Range;
            internal readonly RobExecutionType Type;

            internal PointerState( string module, string routine, TextRange range, RobExecutionType type )
            {
                Module = module;
                Routine = routine;
                Range = range;
                Type = type;
            }

            internal bool SameAs( PointerState other )
            {
                return other != null &&
                    string.Equals( Module, other.Module ) &&
                    string.Equals( Routine, other.Routine ) &&
                    Type == other.Type &&
                    Range.Start.Line == other.Range.Start.Line &&
                    Range.Start.Column == other.Range.Start.Column &&
                    Range.End.Line == other.Range.End.Line &&
                    Range.End.Column == other.Range.End.Column;
            }
        }

        private readonly Task _task;
        private volatile PointerState _state;

        internal ExecutionPointer( Task task )
        {
            _task = task;
            _state = new PointerState( string.Empty, string.Empty, new TextRange(), RobExecutionType.Normal );
        }

        /// <summary>
        /// Raised after the pointer moved: in order, on a pool thread, after the call that moved it returned.
        /// </summary>
        public event Handler<ExecutionPointer> Changed;

        /// <summary>The task the pointer belongs to.</summary>
        internal Task Task
        {
            get { return _task; }
        }

        /// <summary>The module name; empty when the pointer is not set.</summary>
        public string Module
        {
            get { return _state.Module; }
        }

        /// <summary>The routine name; empty when the pointer is not set.</summary>
        public string Routine
        {
            get { return _state.Routine; }
        }

        /// <summary>The range of the statement the pointer is at.</summary>
        public TextRange Range
        {
            get { return _state.Range; }
        }

        /// <summary>Normal, or Service while a service routine is called.</summary>
        public RobExecutionType Type
        {
            get { return _state.Type; }
        }

        /// <summary>
        /// Moves the pointer to the statement at (or following) the position in the module.
        /// </summary>
        public virtual uint Set( string moduleName, TextPosition position )
        {
            return RapidCodes.Failure;
        }

        /// <summary>
        /// Moves the pointer to the first statement of a routine, url "/RAPID/task/module/routine".
        /// </summary>
        public virtual uint SetUrl( string url )
        {
            return RapidCodes.Failure;
        }

        /// <summary>
        /// Stores a new place; returns true when it differs from the old one (then RaiseChanged is due).
        /// </summary>
        internal bool Update( string module, string routine, TextRange range, RobExecutionType type )
        {
            PointerState next = new PointerState( module ?? string.Empty, routine ?? string.Empty, range, type );
            if ( next.SameAs( _state ) ) return false;
            _state = next;
            return true;
        }

        internal void RaiseChanged()
        {
            Handler<ExecutionPointer> handler = Changed;
            if ( handler != null )
            {
                handler( this );
            }
        }

        public override string ToString()
        {
            PointerState state = _state;
            if ( string.IsNullOrEmpty( state.Module ) ) return "<not set>";
            return string.Format( "{0}/{1}/{2} line {3}", _task.Name, state.Module, state.Routine, state.Range.Start.Line );
        }
    }

    /// <summary>
    /// The program pointer of a task: the next statement to execute. It can be moved by the user.
    /// </summary>
    public class ProgramPointer : ExecutionPointer
    {
        internal ProgramPointer( Task task )
            : base( task )
        {
        }

        public override uint Set( string moduleName, TextPosition position )
        {
            return Task.SetProgramPointer( moduleName, position );
        }

        public override uint SetUrl( string url )
        {
            return Task.SetProgramPointerUrl( url );
        }
    }
}
