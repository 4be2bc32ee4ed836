// Part of the stand-in for the robot controller (a device): in-memory program execution for the pendant screens.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;
using DRAVEVIO.Robotics.Paint.Math;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// What one executed statement did (filled by Task.ExecuteNext).
    /// </summary>
    internal sealed class ExecutionStepReport
    {
        /// <summary>The task had no program pointer: nothing was executed.</summary>
        internal bool NoPointer;
        /// <summary>A move instruction was executed.</summary>
        internal bool WasMove;
        /// <summary>Time the statement asks to wait (WaitTime), in milliseconds.</summary>
        internal int WaitMs;
        /// <summary>A Stop (or Break) instruction, or an execution error: the execution stops.</summary>
        internal bool StopRequested;
        /// <summary>The end of the program (main, or the called service routine) was reached.</summary>
        internal bool ProgramEnded;
        /// <summary>The program end also ends the execution (cycle Once, EXIT, service routine).</summary>
        internal bool EndStops;
        /// <summary>Number of routines on the call stack after the statement.</summary>
        internal int Depth;
    }

    /// <summary>
    /// Program execution of a task: the program pointer (with its call stack), the motion pointer,
    /// the execution state and the service routine calls.
    /// </summary>
    public partial class Task
    {
        private const int MaxCallDepth = 64;
        private readonly EventQueue _pointerEvents = new EventQueue( EventQueue.LinkDelayMilliseconds );

        /// <summary>A routine on the call stack and the statement it is at.</summary>
        private sealed class CallFrame
        {
            internal string Module;
            internal string Routine;
            internal TextRange Range;

            internal CallFrame( string module, string routine, TextRange range )
            {
                Module = module;
                Routine = routine;
                Range = range;
            }

            internal CallFrame Clone()
            {
                return new CallFrame( Module, Routine, Range );
            }
        }

        private readonly object _executionSync = new object();
        private ProgramPointer _programPointer;
        private ExecutionPointer _motionPointer;
        /// <summary>The call stack; the last frame is the program pointer.</summary>
        private List<CallFrame> _frames = new List<CallFrame>();
        /// <summary>The normal program's call stack while a service routine is called.</summary>
        private List<CallFrame> _savedFrames;
        private CallFrame _motionFrame;
        private RobExecutionType _pointerType = RobExecutionType.Normal;
        private volatile ExecutionState _executionState = ExecutionState.Stopped;
        /// <summary>
        /// Values assigned while running to data other than PERS (value texts of num, bool and string
        /// data; poses of robtarget data), in front of the declared values. They stay after the run.
        /// </summary>
        private readonly Dictionary<string, string> _runtimeValues = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );
        private readonly Dictionary<string, Transformation> _runtimePoses = new Dictionary<string, Transformation>( StringComparer.OrdinalIgnoreCase );
        /// <summary>The last known text of the modules the pointers are in (to follow edits).</summary>
        private readonly Dictionary<Module, List<string>> _textSnapshots = new Dictionary<Module, List<string>>();
        private readonly EventQueue _textChanges = new EventQueue( 0 );

        #region public members

        /// <summary>
        /// The program pointer: the next statement to execute (Module is empty when it is not set).
        /// </summary>
        public ExecutionPointer ProgramPointer
        {
            get
            {
                EnsurePointers();
                return _programPointer;
            }
        }

        /// <summary>
        /// The motion pointer: the last move instruction executed (Module is empty before the first).
        /// </summary>
        public ExecutionPointer MotionPointer
        {
            get
            {
                EnsurePointers();
                return _motionPointer;
            }
        }

        /// <summary>Running while the task executes statements (Start or a step).</summary>
        public ExecutionState ExecutionState
        {
            get { return _executionState; }
        }

        /// <summary>Normal, or Service while a service routine is called.</summary>
        public RobExecutionType GetExecutionType()
        {
            return ProgramPointer.Type;
        }

        /// <summary>
        /// Sets the program pointer to the first statement of main (and forgets the call stack,
        /// a called service routine and the values assigned while running).
        /// </summary>
        public uint ResetProgramPointer()
        {
            uint result = RapidCodes.Failure;
            ChangePointers( () =>
            {
                CallFrame main = FindMainFrame();
                if ( _executionState != ExecutionState.Running && main != null )
                {
                    _frames = new List<CallFrame> { main };
                    _savedFrames = null;
                    _pointerType = RobExecutionType.Normal;
                    ClearRuntimeValues();
                    result = RapidCodes.Success;
                }
            } );
            return result;
        }

        /// <summary>
        /// Calls a service routine: the program pointer goes to its first statement (type Service);
        /// the next Start or step runs it. At its end (or on CancelRoutine) the program pointer
        /// goes back to where it was.
        /// </summary>
        public uint CallServiceRoutine( ServiceRoutine serviceRoutine )
        {
            if ( serviceRoutine == null || string.IsNullOrEmpty( serviceRoutine.Name ) ) return RapidCodes.Failure;
            uint result = RapidCodes.Failure;
            ChangePointers( () =>
            {
                if ( _executionState != ExecutionState.Running && _pointerType != RobExecutionType.Service )
                {
                    CallFrame routine = FindRoutineFrame( serviceRoutine.Name, serviceRoutine.ModuleName, true );
                    if ( routine == null && LoadServiceModule() )
                    {
                        routine = FindRoutineFrame( serviceRoutine.Name, serviceRoutine.ModuleName, true );
                    }
                    if ( routine != null )
                    {
                        _savedFrames = CloneFrames( _frames );
                        _frames = new List<CallFrame> { routine };
                        _pointerType = RobExecutionType.Service;
                        result = RapidCodes.Success;
                    }
                }
            } );
            return result;
        }

        /// <summary>
        /// Cancels a called service routine: the execution stops and the program pointer goes back
        /// to where it was before the call.
        /// </summary>
        public uint CancelRoutine()
        {
            if ( _pointerType != RobExecutionType.Service ) return RapidCodes.Failure;
            Rapid rapid = Rapid;
            if ( rapid != null ) rapid.Stop();
            ChangePointers( () =>
            {
                if ( _pointerType == RobExecutionType.Service )
                {
                    RestoreNormalProgram();
                }
            } );
            return RapidCodes.Success;
        }

        #endregion

        #region internal members (program pointer moves, execution)

        internal void SetExecutionState( ExecutionState state )
        {
            _executionState = state;
        }

        /// <summary>Number of routines on the call stack.</summary>
        internal int CallDepth
        {
            get
            {
                lock ( _executionSync )
                {
                    return _frames.Count;
                }
            }
        }

        /// <summary>
        /// True when the program pointer is in a module with the attribute NOSTEPIN (its routines
        /// are run whole by a step).
        /// </summary>
        internal bool ProgramPointerInNoStepInModule
        {
            get
            {
                lock ( _executionSync )
                {
                    if ( _frames.Count == 0 ) return false;
                    Module module = GetModule( _frames[ _frames.Count - 1 ].Module );
                    return module != null && module.IsNoStepIn();
                }
            }
        }

        /// <summary>ProgramPointer.Set: the statement at (or following) the position, in the routine around it.</summary>
        internal uint SetProgramPointer( string moduleName, TextPosition position )
        {
            uint result = RapidCodes.Failure;
            ChangePointers( () =>
            {
                Module module = GetModule( moduleName );
                if ( module != null && _executionState != ExecutionState.Running )
                {
                    RapidNode routine = module.NodeAt( position );
                    while ( routine != null && routine.Kind != NodeKind.Routine ) routine = routine.Parent;
                    TextRange[] statements = routine == null || routine.Name == null ? null : module.GetStatementRanges( routine.Name );
                    if ( statements != null && statements.Length > 0 )
                    {
                        TextRange range = statements[ IndexOfStatement( statements, position ) ];
                        CallFrame top = _frames.Count > 0 ? _frames[ _frames.Count - 1 ] : null;
                        if ( top != null && SameText( top.Module, module.Name ) && SameText( top.Routine, routine.Name ) )
                        {
                            top.Range = range;
                        }
                        else
                        {
                            _frames = new List<CallFrame> { new CallFrame( module.Name, routine.Name, range ) };
                            LeaveServiceRoutine();
                        }
                        result = RapidCodes.Success;
                    }
                }
            } );
            return result;
        }

        /// <summary>ProgramPointer.SetUrl: the first statement of the routine "/RAPID/task/module/routine" (or "/RAPID/task/routine").</summary>
        internal uint SetProgramPointerUrl( string url )
        {
            List<string> parts = new List<string>( ( url ?? string.Empty ).Split( new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries ) );
            if ( parts.Count > 0 && SameText( parts[ 0 ], "RAPID" ) ) parts.RemoveAt( 0 );
            if ( parts.Count < 2 || parts.Count > 3 || !SameText( parts[ 0 ], Name ) ) return RapidCodes.Failure;
            string moduleName = parts.Count == 3 ? parts[ 1 ] : null;
            string routineName = parts[ parts.Count - 1 ];

            uint result = RapidCodes.Failure;
            ChangePointers( () =>
            {
                CallFrame frame = _executionState == ExecutionState.Running ? null : FindRoutineFrame( routineName, moduleName );
                if ( frame != null && ( moduleName == null || SameText( frame.Module, moduleName ) ) )
                {
                    _frames = new List<CallFrame> { frame };
                    LeaveServiceRoutine();
                    if ( SameText( routineName, "main" ) )
                    {
                        ClearRuntimeValues();
                    }
                    result = RapidCodes.Success;
                }
            } );
            return result;
        }

        /// <summary>
        /// Executes the statement at the program pointer and moves the pointer on: into a called
        /// procedure, to the next statement, back to the caller at the end of a routine, or at the
        /// end of the program to the first statement of main.
        /// </summary>
        internal ExecutionStepReport ExecuteNext()
        {
            ExecutionStepReport report = new ExecutionStepReport();
            ChangePointers( () =>
            {
                Module module;
                TextRange[] statements;
                int index;
                if ( !ValidateFrames() || !ResolveFrame( _frames[ _frames.Count - 1 ], out module, out statements, out index ) )
                {
                    report.NoPointer = true;
                }
                else
                {
                    CallFrame top = _frames[ _frames.Count - 1 ];
                    ExecutionStatement statement = ExecutionStatement.Of( module, statements[ index ] );
                    ExecuteStatement( statement, top, module, report );
                }
                report.Depth = _frames.Count;
            } );
            return report;
        }

        /// <summary>Moves the program pointer to the previous statement (or back to the caller's call).</summary>
        internal void StepBack()
        {
            ChangePointers( () =>
            {
                Module module;
                TextRange[] statements;
                int index;
                if ( ValidateFrames() && ResolveFrame( _frames[ _frames.Count - 1 ], out module, out statements, out index ) )
                {
                    if ( index > 0 )
                    {
                        _frames[ _frames.Count - 1 ].Range = statements[ index - 1 ];
                    }
                    else if ( _frames.Count > 1 )
                    {
                        _frames.RemoveAt( _frames.Count - 1 );
                    }
                }
            } );
        }

        #endregion

        #region execution of one statement

        private void ExecuteStatement( ExecutionStatement statement, CallFrame top, Module module, ExecutionStepReport report )
        {
            switch ( statement.Kind )
            {
                case ExecutionStatementKind.Call:
                    CallFrame callee = FindRoutineFrame( statement.Name, module.Name, true );
                    if ( callee == null )
                    {
                        Advance( report );
                    }
                    else if ( _frames.Count >= MaxCallDepth )
                    {
                        // too deep (a recursion): the execution stops at the call
                        report.StopRequested = true;
                    }
                    else
                    {
                        _frames.Add( callee );
                    }
                    break;
                case ExecutionStatementKind.Move:
                    if ( !ExecuteMove( statement ) )
                    {
                        // an execution error: the execution stops with the program pointer at the move
                        report.StopRequested = true;
                        break;
                    }
                    _motionFrame = top.Clone();
                    report.WasMove = true;
                    Advance( report );
                    break;
                case ExecutionStatementKind.Assign:
                    ExecuteAssignment( statement );
                    Advance( report );
                    break;
                case ExecutionStatementKind.WaitTime:
                    List<ExecutionArgument> arguments = statement.RequiredArguments;
                    double? seconds = arguments.Count > 0 ? Evaluator.EvaluateNumber( arguments[ 0 ].Value ) : null;
                    if ( seconds != null && seconds.Value > 0 )
                    {
                        report.WaitMs = (int)System.Math.Min( seconds.Value * 1000.0, int.MaxValue );
                    }
                    Advance( report );
                    break;
                case ExecutionStatementKind.Return:
                    EndOfRoutine( report );
                    break;
                case ExecutionStatementKind.Exit:
                    EndOfProgram( report, true );
                    break;
                case ExecutionStatementKind.ExitCycle:
                    EndOfProgram( report, false );
                    break;
                case ExecutionStatementKind.Stop:
                    Advance( report );
                    report.StopRequested = true;
                    break;
                default:
                    Advance( report );
                    break;
            }
        }

        /// <summary>Moves the top frame to its next statement, or ends its routine.</summary>
        private void Advance( ExecutionStepReport report )
        {
            Module module;
            TextRange[] statements;
            int index;
            CallFrame top = _frames[ _frames.Count - 1 ];
            if ( ResolveFrame( top, out module, out statements, out index ) && index + 1 < statements.Length )
            {
                top.Range = statements[ index + 1 ];
            }
            else
            {
                EndOfRoutine( report );
            }
        }

        /// <summary>Returns to the caller (after its call statement), or ends the program.</summary>
        private void EndOfRoutine( ExecutionStepReport report )
        {
            if ( _frames.Count > 1 )
            {
                _frames.RemoveAt( _frames.Count - 1 );
                Advance( report );
            }
            else
            {
                EndOfProgram( report, false );
            }
        }

        /// <summary>
        /// The end of the program: a service routine returns to the normal program; otherwise the
        /// program pointer goes to the first statement of main (the execution stops for cycle Once).
        /// </summary>
        private void EndOfProgram( ExecutionStepReport report, bool exit )
        {
            report.ProgramEnded = true;
            if ( _pointerType == RobExecutionType.Service )
            {
                RestoreNormalProgram();
                report.EndStops = true;
                return;
            }
            CallFrame restart = FindMainFrame();
            if ( restart == null && _frames.Count > 0 )
            {
                // no main: the routine the program pointer was set to starts over
                restart = FindRoutineFrame( _frames[ 0 ].Routine, _frames[ 0 ].Module );
            }
            _frames = restart == null ? new List<CallFrame>() : new List<CallFrame> { restart };
            Rapid rapid = Rapid;
            report.EndStops = exit || rapid == null || rapid.CycleMode == ExecutionCycle.Once;
        }

        /// <summary>
        /// Moves the task's mechanical unit to the target (in non-motion execution mode it stays).
        /// False on an execution error (an unreadable target, undeclared tool or work object).
        /// </summary>
        private bool ExecuteMove( ExecutionStatement statement )
        {
            Transformation pose = Evaluator.EvaluatePose( statement.MoveTarget );
            if ( pose == null )
            {
                // An undeclared target is an execution error. A joint target (MoveAbsJ) or an
                // expression the stand-in does not evaluate leaves the robot where it is.
                string target = statement.MoveTarget;
                if ( string.IsNullOrEmpty( target ) ) return false;
                if ( string.Equals( statement.Name, "MoveAbsJ", StringComparison.OrdinalIgnoreCase ) ) return true;
                bool plainName = Regex.IsMatch( target, @"^[A-Za-z_][A-Za-z0-9_]*$" );
                return !plainName || GetDataValue( target ) != null;
            }
            global::DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion.MechanicalUnit unit = null;
            foreach ( var candidate in Rapid.Controller.Motion.MechanicalUnits )
            {
                if ( candidate != null && SameText( candidate.Task, Name ) )
                {
                    unit = candidate;
                    break;
                }
            }
            if ( unit == null ) return true;
            try
            {
                unit.MoveTo( pose, statement.MoveTool, statement.MoveWorkObject );
                return true;
            }
            catch ( Exception e )
            {
                System.Diagnostics.Debug.WriteLine( "RAPID execution: " + statement.Name + " failed: " + e.Message );
                return false;
            }
        }

        private void ExecuteAssignment( ExecutionStatement statement )
        {
            string value = Evaluator.EvaluateValue( statement.Value );
            if ( value != null )
            {
                _runtimePoses.Remove( statement.Name );
                bool persistent = WritePersistent( statement.Name, value );
                lock ( _runtimeValues )
                {
                    if ( persistent )
                    {
                        _runtimeValues.Remove( statement.Name );
                    }
                    else
                    {
                        _runtimeValues[ statement.Name ] = value;
                    }
                }
                return;
            }
            Transformation pose = Evaluator.EvaluatePose( statement.Value );
            if ( pose != null )
            {
                _runtimePoses[ statement.Name ] = pose;
                ForgetRuntimeValue( statement.Name );
            }
        }

        /// <summary>
        /// A PERS data keeps its value in the program: the new value is written into its
        /// declaration. False for other data (their values live only while the program runs).
        /// </summary>
        private bool WritePersistent( string dataName, string valueText )
        {
            Module module;
            RapidNode declaration;
            Module current = _frames.Count > 0 ? GetModule( _frames[ _frames.Count - 1 ].Module ) : null;
            if ( !FindData( dataName, current, TextPosition.Empty, out module, out declaration ) || declaration.Keyword != "PERS" ) return false;
            try
            {
                return module.SetDataValue( dataName, valueText ) == RapidCodes.Success;
            }
            catch ( Exception e )
            {
                System.Diagnostics.Debug.WriteLine( "RAPID execution: writing " + dataName + " failed: " + e.Message );
                return false;
            }
        }

        private ExecutionEvaluator Evaluator
        {
            get { return new ExecutionEvaluator( ValueData, PoseData ); }
        }

        private string ValueData( string name )
        {
            return RuntimeValue( name ) ?? GetDataValue( name );
        }

        /// <summary>The value text a run assigned to the data of that name (not a PERS), or null.</summary>
        internal string RuntimeValue( string name )
        {
            string value;
            lock ( _runtimeValues )
            {
                return _runtimeValues.TryGetValue( name, out value ) ? value : null;
            }
        }

        /// <summary>The data's declared value is its current one again (it was written).</summary>
        internal void ForgetRuntimeValue( string name )
        {
            lock ( _runtimeValues )
            {
                _runtimeValues.Remove( name );
            }
        }

        private Transformation PoseData( string name )
        {
            Transformation pose;
            if ( _runtimePoses.TryGetValue( name, out pose ) ) return pose;
            return ExecutionEvaluator.ParsePose( GetDataValue( name ) );
        }

        private void ClearRuntimeValues()
        {
            lock ( _runtimeValues )
            {
                _runtimeValues.Clear();
            }
            _runtimePoses.Clear();
        }

        #endregion

        #region call stack helpers

        /// <summary>Runs a change of the call stack under the lock, then raises the events of the pointers it moved.</summary>
        private void ChangePointers( Action change )
        {
            List<ExecutionPointer> changed = new List<ExecutionPointer>();
            lock ( _executionSync )
            {
                EnsurePointers();
                change();
                SyncPointers( changed );
            }
            FirePointerEvents( changed );
        }

        private void EnsurePointers()
        {
            if ( _programPointer != null ) return;
            lock ( _executionSync )
            {
                if ( _programPointer != null ) return;
                _motionPointer = new ExecutionPointer( this );
                _programPointer = new ProgramPointer( this );
                Changed += Task_ChangedForExecution;
            }
        }

        private static List<CallFrame> CloneFrames( List<CallFrame> frames )
        {
            List<CallFrame> copy = new List<CallFrame>();
            foreach ( CallFrame frame in frames ) copy.Add( frame.Clone() );
            return copy;
        }

        private void RestoreNormalProgram()
        {
            _frames = _savedFrames ?? new List<CallFrame>();
            _savedFrames = null;
            _pointerType = RobExecutionType.Normal;
            ValidateFrames();
        }

        /// <summary>The program pointer was moved by the user out of a called service routine.</summary>
        private void LeaveServiceRoutine()
        {
            _savedFrames = null;
            _pointerType = RobExecutionType.Normal;
        }

        /// <summary>
        /// Checks every frame against the current program text (snapping it to a statement); a frame
        /// whose module or routine is gone drops it and the frames above it. False when no frame is left.
        /// </summary>
        private bool ValidateFrames()
        {
            Module module;
            TextRange[] statements;
            int index;
            for ( int i = 0; i < _frames.Count; i++ )
            {
                if ( !ResolveFrame( _frames[ i ], out module, out statements, out index ) )
                {
                    _frames.RemoveRange( i, _frames.Count - i );
                    break;
                }
            }
            if ( _frames.Count == 0 && _pointerType == RobExecutionType.Service )
            {
                RestoreNormalProgram();
            }
            if ( _motionFrame != null && !ResolveFrame( _motionFrame, out module, out statements, out index ) )
            {
                _motionFrame = null;
            }
            return _frames.Count > 0;
        }

        /// <summary>Finds the frame's statement in the current text and snaps the frame's range to it.</summary>
        private bool ResolveFrame( CallFrame frame, out Module module, out TextRange[] statements, out int index )
        {
            statements = null;
            index = -1;
            module = GetModule( frame.Module );
            if ( module == null ) return false;
            statements = module.GetStatementRanges( frame.Routine );
            if ( statements == null || statements.Length == 0 ) return false;
            index = IndexOfStatement( statements, frame.Range.Start );
            frame.Range = statements[ index ];
            return true;
        }

        /// <summary>The statement starting at the position, else containing it, else the first after it, else the last.</summary>
        private static int IndexOfStatement( TextRange[] statements, TextPosition position )
        {
            for ( int i = 0; i < statements.Length; i++ )
            {
                if ( statements[ i ].Start.CompareTo( position ) == 0 ) return i;
            }
            for ( int i = 0; i < statements.Length; i++ )
            {
                if ( statements[ i ].Contains( position ) ) return i;
            }
            for ( int i = 0; i < statements.Length; i++ )
            {
                if ( statements[ i ].Start.CompareTo( position ) > 0 ) return i;
            }
            return statements.Length - 1;
        }

        /// <summary>
        /// A frame at the first statement of the routine as Task.FindRoutine finds it from the named
        /// module (a PROC when procedureOnly). Null when there is no such routine with statements.
        /// </summary>
        private CallFrame FindRoutineFrame( string routineName, string moduleName, bool procedureOnly = false )
        {
            Module module;
            RapidNode routine;
            if ( !FindRoutine( routineName, GetModule( moduleName ), out module, out routine ) || procedureOnly && routine.Keyword != "PROC" ) return null;
            TextRange[] statements = module.GetStatementRanges( routine.Name );
            return statements.Length > 0 ? new CallFrame( module.Name, routine.Name, statements[ 0 ] ) : null;
        }

        private CallFrame FindMainFrame()
        {
            return FindRoutineFrame( "main", null );
        }

        #endregion

        #region pointer events and following edits

        /// <summary>Copies the call stack to the pointers; collects the pointers that moved.</summary>
        private void SyncPointers( List<ExecutionPointer> changed )
        {
            CallFrame top = _frames.Count > 0 ? _frames[ _frames.Count - 1 ] : null;
            if ( top == null )
            {
                if ( _programPointer.Update( null, null, new TextRange(), _pointerType ) ) changed.Add( _programPointer );
            }
            else if ( _programPointer.Update( top.Module, top.Routine, top.Range, _pointerType ) )
            {
                changed.Add( _programPointer );
            }
            if ( _motionFrame == null )
            {
                if ( _motionPointer.Update( null, null, new TextRange(), RobExecutionType.Normal ) ) changed.Add( _motionPointer );
            }
            else if ( _motionPointer.Update( _motionFrame.Module, _motionFrame.Routine, _motionFrame.Range, RobExecutionType.Normal ) )
            {
                changed.Add( _motionPointer );
            }
            WatchModules();
        }

        /// <summary>Raises the events of the moved pointers in order, after the call that moved them returned.</summary>
        private void FirePointerEvents( List<ExecutionPointer> changed )
        {
            foreach ( ExecutionPointer pointer in changed )
            {
                _pointerEvents.Post( pointer.RaiseChanged );
            }
        }

        /// <summary>Keeps a copy of the text of each module a pointer is in, to move the pointers with edits.</summary>
        private void WatchModules()
        {
            List<CallFrame> frames = new List<CallFrame>( _frames );
            if ( _savedFrames != null ) frames.AddRange( _savedFrames );
            if ( _motionFrame != null ) frames.Add( _motionFrame );
            foreach ( CallFrame frame in frames )
            {
                Module module = GetModule( frame.Module );
                if ( module != null && !_textSnapshots.ContainsKey( module ) )
                {
                    _textSnapshots[ module ] = module.Lines;
                    module.TextChanged += Module_TextChangedForExecution;
                }
            }
        }

        /// <summary>
        /// A module was loaded, renamed or deleted: pointers in a module that is gone are lost.
        /// Checked on a pool thread, so that the thread raising the event is never blocked.
        /// </summary>
        private void Task_ChangedForExecution( Task sender )
        {
            ThreadPool.QueueUserWorkItem( state =>
            {
                ChangePointers( () =>
                {
                    ValidateFrames();
                    if ( _savedFrames != null ) ValidateSavedFrames();
                } );
            } );
        }

        /// <summary>
        /// An edit of a module: the pointers below the edited lines move with their statements.
        /// The work is queued, so that the editing thread is never blocked by the execution.
        /// </summary>
        private void Module_TextChangedForExecution( Module sender, ulong changeCount )
        {
            List<string> lines = sender.Lines;
            _textChanges.Post( () => ChangePointers( () => ApplyTextChange( sender, lines ) ) );
        }

        private void ApplyTextChange( Module module, List<string> now )
        {
            List<string> old;
            if ( !_textSnapshots.TryGetValue( module, out old ) ) return;
            _textSnapshots[ module ] = now;
            int prefix = 0;
            while ( prefix < old.Count && prefix < now.Count && old[ prefix ] == now[ prefix ] ) prefix++;
            int suffix = 0;
            while ( suffix < old.Count - prefix && suffix < now.Count - prefix &&
                old[ old.Count - 1 - suffix ] == now[ now.Count - 1 - suffix ] ) suffix++;
            int delta = now.Count - old.Count;
            if ( delta != 0 )
            {
                List<CallFrame> frames = new List<CallFrame>( _frames );
                if ( _savedFrames != null ) frames.AddRange( _savedFrames );
                if ( _motionFrame != null ) frames.Add( _motionFrame );
                foreach ( CallFrame frame in frames )
                {
                    if ( !SameText( frame.Module, module.Name ) ) continue;
                    int line = frame.Range.Start.Line - 1;
                    if ( line >= prefix && line >= old.Count - suffix )
                    {
                        frame.Range = new TextRange(
                            frame.Range.Start.Line + delta, frame.Range.Start.Column,
                            frame.Range.End.Line + delta, frame.Range.End.Column );
                    }
                }
            }
            ValidateFrames();
            if ( _savedFrames != null ) ValidateSavedFrames();
        }

        /// <summary>The normal program's stack (kept during a service routine) is checked as well; its lost frames are dropped.</summary>
        private void ValidateSavedFrames()
        {
            List<CallFrame> current = _frames;
            RobExecutionType type = _pointerType;
            CallFrame motion = _motionFrame;
            _frames = _savedFrames;
            _pointerType = RobExecutionType.Normal;
            ValidateFrames();
            _savedFrames = _frames;
            _frames = current;
            _pointerType = type;
            _motionFrame = motion;
        }

        #endregion
    }
}
