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
        private const int ExecMaxCallDepth = 64;
        private readonly EventQueue _execEvents = new EventQueue( EventQueue.LinkDelayMilliseconds );

        /// <summary>A routine on the call stack and the statement it is at.</summary>
        private sealed class ExecFrame
        {
            internal string Module;
            internal string Routine;
            internal TextRange Range;

            internal ExecFrame( string module, string routine, TextRange range )
            {
                Module = module;
                Routine = routine;
                Range = range;
            }

            internal ExecFrame Clone()
            {
                return new ExecFrame( Module, Routine, Range );
            }
        }

        private readonly object _execSync = new object();
        private ProgramPointer _execProgramPointer;
        private ExecutionPointer _execMotionPointer;
        /// <summary>The call stack; the last frame is the program pointer.</summary>
        private List<ExecFrame> _execFrames = new List<ExecFrame>();
        /// <summary>The normal program's call stack while a service routine is called.</summary>
        private List<ExecFrame> _execSavedFrames;
        private ExecFrame _execMotionFrame;
        private RobExecutionType _execPointerType = RobExecutionType.Normal;
        private volatile ExecutionState _execExecutionState = ExecutionState.Stopped;
        /// <summary>
        /// Values assigned while running to data other than PERS (value texts of num, bool and string
        /// data; poses of robtarget data), in front of the declared values. They stay after the run.
        /// </summary>
        private readonly Dictionary<string, string> _execRuntimeValues = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );
        private readonly Dictionary<string, Transformation> _execRuntimePoses = new Dictionary<string, Transformation>( StringComparer.OrdinalIgnoreCase );
        /// <summary>The last known text of the modules the pointers are in (to follow edits).</summary>
        private readonly Dictionary<Module, List<string>> _execTextSnapshots = new Dictionary<Module, List<string>>();
        private readonly EventQueue _execTextChanges = new EventQueue( 0 );

        #region public members

        /// <summary>
        /// The program pointer: the next statement to execute (Module is empty when it is not set).
        /// </summary>
        public ExecutionPointer ProgramPointer
        {
            get
            {
                EnsureExecPointers();
                return _execProgramPointer;
            }
        }

        /// <summary>
        /// The motion pointer: the last move instruction executed (Module is empty before the first).
        /// </summary>
        public ExecutionPointer MotionPointer
        {
            get
            {
                EnsureExecPointers();
                return _execMotionPointer;
            }
        }

        /// <summary>Running while the task executes statements (Start or a step).</summary>
        public ExecutionState ExecutionState
        {
            get { return _execExecutionState; }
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
            ChangeExecPointers( () =>
            {
                ExecFrame main = FindExecMainFrame();
                if ( _execExecutionState != ExecutionState.Running && main != null )
                {
                    _execFrames = new List<ExecFrame> { main };
                    _execSavedFrames = null;
                    _execPointerType = RobExecutionType.Normal;
                    ClearExecRuntimeValues();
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
            ChangeExecPointers( () =>
            {
                if ( _execExecutionState != ExecutionState.Running && _execPointerType != RobExecutionType.Service )
                {
                    ExecFrame routine = FindExecRoutineFrame( serviceRoutine.Name, serviceRoutine.ModuleName, true );
                    if ( routine == null && LoadServiceModule() )
                    {
                        routine = FindExecRoutineFrame( serviceRoutine.Name, serviceRoutine.ModuleName, true );
                    }
                    if ( routine != null )
                    {
                        _execSavedFrames = CloneExecFrames( _execFrames );
                        _execFrames = new List<ExecFrame> { routine };
                        _execPointerType = RobExecutionType.Service;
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
            if ( _execPointerType != RobExecutionType.Service ) return RapidCodes.Failure;
            Rapid rapid = Rapid;
            if ( rapid != null ) rapid.Stop();
            ChangeExecPointers( () =>
            {
                if ( _execPointerType == RobExecutionType.Service )
                {
                    RestoreExecNormalProgram();
                }
            } );
            return RapidCodes.Success;
        }

        #endregion

        #region internal members (program pointer moves, execution)

        internal void SetExecutionState( ExecutionState state )
        {
            _execExecutionState = state;
        }

        /// <summary>Number of routines on the call stack.</summary>
        internal int CallDepth
        {
            get
            {
                lock ( _execSync )
                {
                    return _execFrames.Count;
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
                lock ( _execSync )
                {
                    if ( _execFrames.Count == 0 ) return false;
                    Module module = GetModule( _execFrames[ _execFrames.Count - 1 ].Module );
                    return module != null && module.IsNoStepIn();
                }
            }
        }

        /// <summary>ProgramPointer.Set: the statement at (or following) the position, in the routine around it.</summary>
        internal uint SetProgramPointer( string moduleName, TextPosition position )
        {
            uint result = RapidCodes.Failure;
            ChangeExecPointers( () =>
            {
                Module module = GetModule( moduleName );
                if ( module != null && _execExecutionState != ExecutionState.Running )
                {
                    RapidNode routine = module.NodeAt( position );
                    while ( routine != null && routine.Kind != NodeKind.Routine ) routine = routine.Parent;
                    TextRange[] statements = routine == null || routine.Name == null ? null : module.GetStatementRanges( routine.Name );
                    if ( statements != null && statements.Length > 0 )
                    {
                        TextRange range = statements[ ExecIndexOfStatement( statements, position ) ];
                        ExecFrame top = _execFrames.Count > 0 ? _execFrames[ _execFrames.Count - 1 ] : null;
                        if ( top != null && SameText( top.Module, module.Name ) && SameText( top.Routine, routine.Name ) )
                        {
                            top.Range = range;
                        }
                        else
                        {
                            _execFrames = new List<ExecFrame> { new ExecFrame( module.Name, routine.Name, range ) };
                            LeaveExecServiceRoutine();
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
            ChangeExecPointers( () =>
            {
                ExecFrame frame = _execExecutionState == ExecutionState.Running ? null : FindExecRoutineFrame( routineName, moduleName );
                if ( frame != null && ( moduleName == null || SameText( frame.Module, moduleName ) ) )
                {
                    _execFrames = new List<ExecFrame> { frame };
                    LeaveExecServiceRoutine();
                    if ( SameText( routineName, "main" ) )
                    {
                        ClearExecRuntimeValues();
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
            ChangeExecPointers( () =>
            {
                Module module;
                TextRange[] statements;
                int index;
                if ( !ValidateExecFrames() || !ExecResolve( _execFrames[ _execFrames.Count - 1 ], out module, out statements, out index ) )
                {
                    report.NoPointer = true;
                }
                else
                {
                    ExecFrame top = _execFrames[ _execFrames.Count - 1 ];
                    ExecutionStatement statement = ExecutionStatement.Of( module, statements[ index ] );
                    ExecuteStatement( statement, top, module, report );
                }
                report.Depth = _execFrames.Count;
            } );
            return report;
        }

        /// <summary>Moves the program pointer to the previous statement (or back to the caller's call).</summary>
        internal void StepBack()
        {
            ChangeExecPointers( () =>
            {
                Module module;
                TextRange[] statements;
                int index;
                if ( ValidateExecFrames() && ExecResolve( _execFrames[ _execFrames.Count - 1 ], out module, out statements, out index ) )
                {
                    if ( index > 0 )
                    {
                        _execFrames[ _execFrames.Count - 1 ].Range = statements[ index - 1 ];
                    }
                    else if ( _execFrames.Count > 1 )
                    {
                        _execFrames.RemoveAt( _execFrames.Count - 1 );
                    }
                }
            } );
        }

        #endregion

        #region execution of one statement

        private void ExecuteStatement( ExecutionStatement statement, ExecFrame top, Module module, ExecutionStepReport report )
        {
            switch ( statement.Kind )
            {
                case ExecutionStatementKind.Call:
                    ExecFrame callee = FindExecRoutineFrame( statement.Name, module.Name, true );
                    if ( callee == null )
                    {
                        ExecAdvance( report );
                    }
                    else if ( _execFrames.Count >= ExecMaxCallDepth )
                    {
                        // too deep (a recursion): the execution stops at the call
                        report.StopRequested = true;
                    }
                    else
                    {
                        _execFrames.Add( callee );
                    }
                    break;
                case ExecutionStatementKind.Move:
                    if ( !ExecuteMove( statement ) )
                    {
                        // an execution error: the execution stops with the program pointer at the move
                        report.StopRequested = true;
                        break;
                    }
                    _execMotionFrame = top.Clone();
                    report.WasMove = true;
                    ExecAdvance( report );
                    break;
                case ExecutionStatementKind.Assign:
                    ExecuteAssignment( statement );
                    ExecAdvance( report );
                    break;
                case ExecutionStatementKind.WaitTime:
                    List<ExecutionArgument> arguments = statement.RequiredArguments;
                    double? seconds = arguments.Count > 0 ? ExecEvaluator.EvaluateNumber( arguments[ 0 ].Value ) : null;
                    if ( seconds != null && seconds.Value > 0 )
                    {
                        report.WaitMs = (int)System.Math.Min( seconds.Value * 1000.0, int.MaxValue );
                    }
                    ExecAdvance( report );
                    break;
                case ExecutionStatementKind.Return:
                    ExecEndOfRoutine( report );
                    break;
                case ExecutionStatementKind.Exit:
                    ExecProgramEnd( report, true );
                    break;
                case ExecutionStatementKind.ExitCycle:
                    ExecProgramEnd( report, false );
                    break;
                case ExecutionStatementKind.Stop:
                    ExecAdvance( report );
                    report.StopRequested = true;
                    break;
                default:
                    ExecAdvance( report );
                    break;
            }
        }

        /// <summary>Moves the top frame to its next statement, or ends its routine.</summary>
        private void ExecAdvance( ExecutionStepReport report )
        {
            Module module;
            TextRange[] statements;
            int index;
            ExecFrame top = _execFrames[ _execFrames.Count - 1 ];
            if ( ExecResolve( top, out module, out statements, out index ) && index + 1 < statements.Length )
            {
                top.Range = statements[ index + 1 ];
            }
            else
            {
                ExecEndOfRoutine( report );
            }
        }

        /// <summary>Returns to the caller (after its call statement), or ends the program.</summary>
        private void ExecEndOfRoutine( ExecutionStepReport report )
        {
            if ( _execFrames.Count > 1 )
            {
                _execFrames.RemoveAt( _execFrames.Count - 1 );
                ExecAdvance( report );
            }
            else
            {
                ExecProgramEnd( report, false );
            }
        }

        /// <summary>
        /// The end of the program: a service routine returns to the normal program; otherwise the
        /// program pointer goes to the first statement of main (the execution stops for cycle Once).
        /// </summary>
        private void ExecProgramEnd( ExecutionStepReport report, bool exit )
        {
            report.ProgramEnded = true;
            if ( _execPointerType == RobExecutionType.Service )
            {
                RestoreExecNormalProgram();
                report.EndStops = true;
                return;
            }
            ExecFrame restart = FindExecMainFrame();
            if ( restart == null && _execFrames.Count > 0 )
            {
                // no main: the routine the program pointer was set to starts over
                restart = FindExecRoutineFrame( _execFrames[ 0 ].Routine, _execFrames[ 0 ].Module );
            }
            _execFrames = restart == null ? new List<ExecFrame>() : new List<ExecFrame> { restart };
            Rapid rapid = Rapid;
            report.EndStops = exit || rapid == null || rapid.CycleMode == ExecutionCycle.Once;
        }

        /// <summary>
        /// Moves the task's mechanical unit to the target (in non-motion execution mode it stays).
        /// False on an execution error (an unreadable target, undeclared tool or work object).
        /// </summary>
        private bool ExecuteMove( ExecutionStatement statement )
        {
            Transformation pose = ExecEvaluator.EvaluatePose( statement.MoveTarget );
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
            string value = ExecEvaluator.EvaluateValue( statement.Value );
            if ( value != null )
            {
                _execRuntimePoses.Remove( statement.Name );
                bool persistent = ExecWritePersistent( statement.Name, value );
                lock ( _execRuntimeValues )
                {
                    if ( persistent )
                    {
                        _execRuntimeValues.Remove( statement.Name );
                    }
                    else
                    {
                        _execRuntimeValues[ statement.Name ] = value;
                    }
                }
                return;
            }
            Transformation pose = ExecEvaluator.EvaluatePose( statement.Value );
            if ( pose != null )
            {
                _execRuntimePoses[ statement.Name ] = pose;
                ForgetExecRuntimeValue( statement.Name );
            }
        }

        /// <summary>
        /// A PERS data keeps its value in the program: the new value is written into its
        /// declaration. False for other data (their values live only while the program runs).
        /// </summary>
        private bool ExecWritePersistent( string dataName, string valueText )
        {
            Module module;
            RapidNode declaration;
            Module current = _execFrames.Count > 0 ? GetModule( _execFrames[ _execFrames.Count - 1 ].Module ) : null;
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

        private ExecutionEvaluator ExecEvaluator
        {
            get { return new ExecutionEvaluator( ExecValueData, ExecPoseData ); }
        }

        private string ExecValueData( string name )
        {
            return ExecRuntimeValue( name ) ?? GetDataValue( name );
        }

        /// <summary>The value text a run assigned to the data of that name (not a PERS), or null.</summary>
        internal string ExecRuntimeValue( string name )
        {
            string value;
            lock ( _execRuntimeValues )
            {
                return _execRuntimeValues.TryGetValue( name, out value ) ? value : null;
            }
        }

        /// <summary>The data's declared value is its current one again (it was written).</summary>
        internal void ForgetExecRuntimeValue( string name )
        {
            lock ( _execRuntimeValues )
            {
                _execRuntimeValues.Remove( name );
            }
        }

        private Transformation ExecPoseData( string name )
        {
            Transformation pose;
            if ( _execRuntimePoses.TryGetValue( name, out pose ) ) return pose;
            return ExecutionEvaluator.ParsePose( GetDataValue( name ) );
        }

        private void ClearExecRuntimeValues()
        {
            lock ( _execRuntimeValues )
            {
                _execRuntimeValues.Clear();
            }
            _execRuntimePoses.Clear();
        }

        #endregion

        #region call stack helpers

        /// <summary>Runs a change of the call stack under the lock, then raises the events of the pointers it moved.</summary>
        private void ChangeExecPointers( Action change )
        {
            List<ExecutionPointer> changed = new List<ExecutionPointer>();
            lock ( _execSync )
            {
                EnsureExecPointers();
                change();
                SyncExecPointers( changed );
            }
            FirePointerEvents( changed );
        }

        private void EnsureExecPointers()
        {
            if ( _execProgramPointer != null ) return;
            lock ( _execSync )
            {
                if ( _execProgramPointer != null ) return;
                _execMotionPointer = new ExecutionPointer( this );
                _execProgramPointer = new ProgramPointer( this );
                Changed += Task_ChangedForExecution;
            }
        }

        private static List<ExecFrame> CloneExecFrames( List<ExecFrame> frames )
        {
            List<ExecFrame> copy = new List<ExecFrame>();
            foreach ( ExecFrame frame in frames ) copy.Add( frame.Clone() );
            return copy;
        }

        private void RestoreExecNormalProgram()
        {
            _execFrames = _execSavedFrames ?? new List<ExecFrame>();
            _execSavedFrames = null;
            _execPointerType = RobExecutionType.Normal;
            ValidateExecFrames();
        }

        /// <summary>The program pointer was moved by the user out of a called service routine.</summary>
        private void LeaveExecServiceRoutine()
        {
            _execSavedFrames = null;
            _execPointerType = RobExecutionType.Normal;
        }

        /// <summary>
        /// Checks every frame against the current program text (snapping it to a statement); a frame
        /// whose module or routine is gone drops it and the frames above it. False when no frame is left.
        /// </summary>
        private bool ValidateExecFrames()
        {
            Module module;
            TextRange[] statements;
            int index;
            for ( int i = 0; i < _execFrames.Count; i++ )
            {
                if ( !ExecResolve( _execFrames[ i ], out module, out statements, out index ) )
                {
                    _execFrames.RemoveRange( i, _execFrames.Count - i );
                    break;
                }
            }
            if ( _execFrames.Count == 0 && _execPointerType == RobExecutionType.Service )
            {
                RestoreExecNormalProgram();
            }
            if ( _execMotionFrame != null && !ExecResolve( _execMotionFrame, out module, out statements, out index ) )
            {
                _execMotionFrame = null;
            }
            return _execFrames.Count > 0;
        }

        /// <summary>Finds the frame's statement in the current text and snaps the frame's range to it.</summary>
        private bool ExecResolve( ExecFrame frame, out Module module, out TextRange[] statements, out int index )
        {
            statements = null;
            index = -1;
            module = GetModule( frame.Module );
            if ( module == null ) return false;
            statements = module.GetStatementRanges( frame.Routine );
            if ( statements == null || statements.Length == 0 ) return false;
            index = ExecIndexOfStatement( statements, frame.Range.Start );
            frame.Range = statements[ index ];
            return true;
        }

        /// <summary>The statement starting at the position, else containing it, else the first after it, else the last.</summary>
        private static int ExecIndexOfStatement( TextRange[] statements, TextPosition position )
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
        private ExecFrame FindExecRoutineFrame( string routineName, string moduleName, bool procedureOnly = false )
        {
            Module module;
            RapidNode routine;
            if ( !FindRoutine( routineName, GetModule( moduleName ), out module, out routine ) || procedureOnly && routine.Keyword != "PROC" ) return null;
            TextRange[] statements = module.GetStatementRanges( routine.Name );
            return statements.Length > 0 ? new ExecFrame( module.Name, routine.Name, statements[ 0 ] ) : null;
        }

        private ExecFrame FindExecMainFrame()
        {
            return FindExecRoutineFrame( "main", null );
        }

        #endregion

        #region pointer events and following edits

        /// <summary>Copies the call stack to the pointers; collects the pointers that moved.</summary>
        private void SyncExecPointers( List<ExecutionPointer> changed )
        {
            ExecFrame top = _execFrames.Count > 0 ? _execFrames[ _execFrames.Count - 1 ] : null;
            if ( top == null )
            {
                if ( _execProgramPointer.Update( null, null, new TextRange(), _execPointerType ) ) changed.Add( _execProgramPointer );
            }
            else if ( _execProgramPointer.Update( top.Module, top.Routine, top.Range, _execPointerType ) )
            {
                changed.Add( _execProgramPointer );
            }
            if ( _execMotionFrame == null )
            {
                if ( _execMotionPointer.Update( null, null, new TextRange(), RobExecutionType.Normal ) ) changed.Add( _execMotionPointer );
            }
            else if ( _execMotionPointer.Update( _execMotionFrame.Module, _execMotionFrame.Routine, _execMotionFrame.Range, RobExecutionType.Normal ) )
            {
                changed.Add( _execMotionPointer );
            }
            WatchExecModules();
        }

        /// <summary>Raises the events of the moved pointers in order, after the call that moved them returned.</summary>
        private void FirePointerEvents( List<ExecutionPointer> changed )
        {
            foreach ( ExecutionPointer pointer in changed )
            {
                _execEvents.Post( pointer.RaiseChanged );
            }
        }

        /// <summary>Keeps a copy of the text of each module a pointer is in, to move the pointers with edits.</summary>
        private void WatchExecModules()
        {
            List<ExecFrame> frames = new List<ExecFrame>( _execFrames );
            if ( _execSavedFrames != null ) frames.AddRange( _execSavedFrames );
            if ( _execMotionFrame != null ) frames.Add( _execMotionFrame );
            foreach ( ExecFrame frame in frames )
            {
                Module module = GetModule( frame.Module );
                if ( module != null && !_execTextSnapshots.ContainsKey( module ) )
                {
                    _execTextSnapshots[ module ] = module.Lines;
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
                ChangeExecPointers( () =>
                {
                    ValidateExecFrames();
                    if ( _execSavedFrames != null ) ValidateSavedExecFrames();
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
            _execTextChanges.Post( () => ChangeExecPointers( () => ApplyExecTextChange( sender, lines ) ) );
        }

        private void ApplyExecTextChange( Module module, List<string> now )
        {
            List<string> old;
            if ( !_execTextSnapshots.TryGetValue( module, out old ) ) return;
            _execTextSnapshots[ module ] = now;
            int prefix = 0;
            while ( prefix < old.Count && prefix < now.Count && old[ prefix ] == now[ prefix ] ) prefix++;
            int suffix = 0;
            while ( suffix < old.Count - prefix && suffix < now.Count - prefix &&
                old[ old.Count - 1 - suffix ] == now[ now.Count - 1 - suffix ] ) suffix++;
            int delta = now.Count - old.Count;
            if ( delta != 0 )
            {
                List<ExecFrame> frames = new List<ExecFrame>( _execFrames );
                if ( _execSavedFrames != null ) frames.AddRange( _execSavedFrames );
                if ( _execMotionFrame != null ) frames.Add( _execMotionFrame );
                foreach ( ExecFrame frame in frames )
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
            ValidateExecFrames();
            if ( _execSavedFrames != null ) ValidateSavedExecFrames();
        }

        /// <summary>The normal program's stack (kept during a service routine) is checked as well; its lost frames are dropped.</summary>
        private void ValidateSavedExecFrames()
        {
            List<ExecFrame> current = _execFrames;
            RobExecutionType type = _execPointerType;
            ExecFrame motion = _execMotionFrame;
            _execFrames = _execSavedFrames;
            _execPointerType = RobExecutionType.Normal;
            ValidateExecFrames();
            _execSavedFrames = _execFrames;
            _execFrames = current;
            _execPointerType = type;
            _execMotionFrame = motion;
        }

        #endregion
    }
}
