// Part of the stand-in for the robot controller (a device): in-memory program execution for the pendant screens.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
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
        internal const uint ExecutionSuccess = 0x48000;
        internal const uint ExecutionFailure = 0xC004FFFE;
        private const int ExecMaxCallDepth = 64;
        private readonly EventQueue _execEvents = new EventQueue();

        private static readonly Regex s_execRoutineHeader = new Regex(
            @"^[ \t]*(?:(?:LOCAL|TASK)[ \t]+)?(?:PROC|TRAP|FUNC[ \t]+[A-Za-z_][A-Za-z0-9_]*)[ \t]+(?<name>[A-Za-z_][A-Za-z0-9_]*)",
            RegexOptions.Multiline | RegexOptions.IgnoreCase );
        private static readonly Regex s_execNoStepInHeader = new Regex(
            @"^\s*MODULE\s+[A-Za-z_][A-Za-z0-9_]*\s*\([^)]*\bNOSTEPIN\b", RegexOptions.IgnoreCase | RegexOptions.Multiline );
        private static readonly Regex s_execProcHeader = new Regex(
            @"^[ \t]*(?:LOCAL[ \t]+)?PROC[ \t]+(?<name>[A-Za-z_][A-Za-z0-9_]*)",
            RegexOptions.Multiline | RegexOptions.IgnoreCase );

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
        private readonly Dictionary<string, double[]> _execRuntimePoses = new Dictionary<string, double[]>( StringComparer.OrdinalIgnoreCase );
        /// <summary>The last known text of the modules the pointers are in (to follow edits).</summary>
        private readonly Dictionary<Module, string[]> _execTextSnapshots = new Dictionary<Module, string[]>();
        private readonly Queue<KeyValuePair<Module, string>> _execTextChanges = new Queue<KeyValuePair<Module, string>>();
        private bool _execProcessingTextChanges;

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
            uint result = ExecutionFailure;
            ChangeExecPointers( () =>
            {
                ExecFrame main = FindExecMainFrame();
                if ( _execExecutionState != ExecutionState.Running && main != null )
                {
                    _execFrames = new List<ExecFrame> { main };
                    _execSavedFrames = null;
                    _execPointerType = RobExecutionType.Normal;
                    ClearExecRuntimeValues();
                    result = ExecutionSuccess;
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
            if ( serviceRoutine == null || string.IsNullOrEmpty( serviceRoutine.Name ) ) return ExecutionFailure;
            uint result = ExecutionFailure;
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
                        result = ExecutionSuccess;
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
            if ( _execPointerType != RobExecutionType.Service ) return ExecutionFailure;
            Rapid rapid = Rapid;
            if ( rapid != null ) rapid.Stop();
            ChangeExecPointers( () =>
            {
                if ( _execPointerType == RobExecutionType.Service )
                {
                    RestoreExecNormalProgram();
                }
            } );
            return ExecutionSuccess;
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
                    Module module = ExecFindModule( _execFrames[ _execFrames.Count - 1 ].Module );
                    return module != null && s_execNoStepInHeader.IsMatch( module.Text ?? string.Empty );
                }
            }
        }

        /// <summary>ProgramPointer.Set: the statement at (or following) the position, in the routine around it.</summary>
        internal uint SetProgramPointer( string moduleName, TextPosition position )
        {
            uint result = ExecutionFailure;
            ChangeExecPointers( () =>
            {
                Module module = ExecFindModule( moduleName );
                if ( module != null && _execExecutionState != ExecutionState.Running )
                {
                    string routine = ExecRoutineAt( module, position );
                    TextRange[] statements = routine == null ? null : module.GetStatementRanges( routine );
                    if ( statements != null && statements.Length > 0 )
                    {
                        TextRange range = statements[ ExecIndexOfStatement( statements, position ) ];
                        ExecFrame top = _execFrames.Count > 0 ? _execFrames[ _execFrames.Count - 1 ] : null;
                        if ( top != null && ExecSameName( top.Module, module.Name ) && ExecSameName( top.Routine, routine ) )
                        {
                            top.Range = range;
                        }
                        else
                        {
                            _execFrames = new List<ExecFrame> { new ExecFrame( module.Name, routine, range ) };
                            LeaveExecServiceRoutine();
                        }
                        result = ExecutionSuccess;
                    }
                }
            } );
            return result;
        }

        /// <summary>ProgramPointer.SetUrl: the first statement of the routine "/RAPID/task/module/routine" (or "/RAPID/task/routine").</summary>
        internal uint SetProgramPointerUrl( string url )
        {
            List<string> parts = new List<string>( ( url ?? string.Empty ).Split( new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries ) );
            if ( parts.Count > 0 && ExecSameName( parts[ 0 ], "RAPID" ) ) parts.RemoveAt( 0 );
            if ( parts.Count < 2 || parts.Count > 3 || !ExecSameName( parts[ 0 ], Name ) ) return ExecutionFailure;
            string moduleName = parts.Count == 3 ? parts[ 1 ] : null;
            string routineName = parts[ parts.Count - 1 ];

            uint result = ExecutionFailure;
            ChangeExecPointers( () =>
            {
                ExecFrame frame = _execExecutionState == ExecutionState.Running ? null : FindExecRoutineFrame( routineName, moduleName );
                if ( frame != null && ( moduleName == null || ExecSameName( frame.Module, moduleName ) ) )
                {
                    _execFrames = new List<ExecFrame> { frame };
                    LeaveExecServiceRoutine();
                    if ( ExecSameName( routineName, "main" ) )
                    {
                        ClearExecRuntimeValues();
                    }
                    result = ExecutionSuccess;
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
            double[] pose = ExecEvaluator.EvaluatePose( statement.MoveTarget );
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
                if ( candidate != null && ExecSameName( candidate.Task, Name ) )
                {
                    unit = candidate;
                    break;
                }
            }
            if ( unit == null ) return true;
            try
            {
                Transformation target = new Transformation(
                    new Vector( pose[ 0 ], pose[ 1 ], pose[ 2 ] ),
                    new Rotation( pose[ 3 ], pose[ 4 ], pose[ 5 ], pose[ 6 ] ) );
                unit.MoveTo( target, statement.MoveTool, statement.MoveWorkObject );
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
            double[] pose = ExecEvaluator.EvaluatePose( statement.Value );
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
            if ( !Regex.IsMatch( dataName, @"^[A-Za-z_][A-Za-z0-9_]*$" ) ) return false;
            Regex declaration = new Regex(
                @"^[ \t]*(?:(?:LOCAL|TASK)[ \t]+)?PERS[ \t]+[A-Za-z_][A-Za-z0-9_]*[ \t]+" + dataName + @"[ \t]*(?::=|;)",
                RegexOptions.Multiline | RegexOptions.IgnoreCase );
            List<Module> modules = ExecModules();
            Module current = _execFrames.Count > 0 ? ExecFindModule( _execFrames[ _execFrames.Count - 1 ].Module ) : null;
            if ( current != null )
            {
                modules.Remove( current );
                modules.Insert( 0, current );
            }
            foreach ( Module module in modules )
            {
                if ( module != null && declaration.IsMatch( module.Text ?? string.Empty ) )
                {
                    try
                    {
                        return module.SetDataValue( dataName, valueText ) == ExecutionSuccess;
                    }
                    catch ( Exception e )
                    {
                        System.Diagnostics.Debug.WriteLine( "RAPID execution: writing " + dataName + " failed: " + e.Message );
                        return false;
                    }
                }
            }
            return false;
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

        private double[] ExecPoseData( string name )
        {
            double[] pose;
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
            module = ExecFindModule( frame.Module );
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
                if ( ExecCompare( statements[ i ].Start, position ) == 0 ) return i;
            }
            for ( int i = 0; i < statements.Length; i++ )
            {
                if ( ExecCompare( statements[ i ].Start, position ) <= 0 && ExecCompare( position, statements[ i ].End ) <= 0 ) return i;
            }
            for ( int i = 0; i < statements.Length; i++ )
            {
                if ( ExecCompare( statements[ i ].Start, position ) > 0 ) return i;
            }
            return statements.Length - 1;
        }

        private static int ExecCompare( TextPosition a, TextPosition b )
        {
            if ( a.Line != b.Line ) return a.Line < b.Line ? -1 : 1;
            if ( a.Column != b.Column ) return a.Column < b.Column ? -1 : 1;
            return 0;
        }

        private static bool ExecSameName( string a, string b )
        {
            return string.Equals( a, b, StringComparison.OrdinalIgnoreCase );
        }

        private List<Module> ExecModules()
        {
            for ( int attempt = 0; attempt < 3; attempt++ )
            {
                try
                {
                    IList<Module> modules = ModuleList;
                    return modules == null ? new List<Module>() : new List<Module>( modules );
                }
                catch ( InvalidOperationException )
                {
                    // the list changed while it was copied
                }
            }
            return new List<Module>();
        }

        private Module ExecFindModule( string moduleName )
        {
            if ( string.IsNullOrEmpty( moduleName ) ) return null;
            foreach ( Module module in ExecModules() )
            {
                if ( module != null && ExecSameName( module.Name, moduleName ) ) return module;
            }
            return null;
        }

        /// <summary>The routine (PROC, FUNC, TRAP) of the module whose range holds the position, or null.</summary>
        private static string ExecRoutineAt( Module module, TextPosition position )
        {
            foreach ( string routine in ExecRoutineNames( module, s_execRoutineHeader ) )
            {
                TextRange range = module.GetRoutineRange( routine );
                if ( ExecCompare( range.Start, position ) <= 0 && ExecCompare( position, range.End ) <= 0 ) return routine;
            }
            return null;
        }

        private static List<string> ExecRoutineNames( Module module, Regex header )
        {
            List<string> names = new List<string>();
            string text = module.Text ?? string.Empty;
            foreach ( Match match in header.Matches( text ) )
            {
                names.Add( match.Groups[ "name" ].Value );
            }
            return names;
        }

        private ExecFrame FindExecRoutineFrame( string routineName, string moduleName )
        {
            return FindExecRoutineFrame( routineName, moduleName, false );
        }

        /// <summary>
        /// A frame at the first statement of the routine; the named module is searched first (or
        /// only, when procedureOnly is false and a module is named). Null when there is no such
        /// routine with statements.
        /// </summary>
        private ExecFrame FindExecRoutineFrame( string routineName, string moduleName, bool procedureOnly )
        {
            if ( string.IsNullOrEmpty( routineName ) ) return null;
            List<Module> modules = ExecModules();
            if ( moduleName != null )
            {
                Module named = ExecFindModule( moduleName );
                modules.Remove( named );
                if ( named != null ) modules.Insert( 0, named );
                if ( !procedureOnly ) modules = named == null ? new List<Module>() : new List<Module> { named };
            }
            foreach ( Module module in modules )
            {
                if ( module == null ) continue;
                foreach ( string name in ExecRoutineNames( module, procedureOnly ? s_execProcHeader : s_execRoutineHeader ) )
                {
                    if ( !ExecSameName( name, routineName ) ) continue;
                    TextRange[] statements = module.GetStatementRanges( name );
                    if ( statements != null && statements.Length > 0 )
                    {
                        return new ExecFrame( module.Name, name, statements[ 0 ] );
                    }
                    if ( procedureOnly && statements != null )
                    {
                        // an empty procedure: the call has no effect
                        return null;
                    }
                }
            }
            return null;
        }

        private ExecFrame FindExecMainFrame()
        {
            return FindExecRoutineFrame( "main", null );
        }

        private static string[] ExecSplitLines( string text )
        {
            string[] lines = ( text ?? string.Empty ).Split( '\n' );
            for ( int i = 0; i < lines.Length; i++ )
            {
                lines[ i ] = lines[ i ].TrimEnd( '\r' );
            }
            return lines;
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
                Module module = ExecFindModule( frame.Module );
                if ( module != null && !_execTextSnapshots.ContainsKey( module ) )
                {
                    _execTextSnapshots[ module ] = ExecSplitLines( module.Text );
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
            string text = sender.Text;
            lock ( _execTextChanges )
            {
                _execTextChanges.Enqueue( new KeyValuePair<Module, string>( sender, text ) );
                if ( _execProcessingTextChanges ) return;
                _execProcessingTextChanges = true;
            }
            ThreadPool.QueueUserWorkItem( ProcessExecTextChanges );
        }

        private void ProcessExecTextChanges( object state )
        {
            while ( true )
            {
                KeyValuePair<Module, string> change;
                lock ( _execTextChanges )
                {
                    if ( _execTextChanges.Count == 0 )
                    {
                        _execProcessingTextChanges = false;
                        return;
                    }
                    change = _execTextChanges.Dequeue();
                }
                ChangeExecPointers( () =>
                {
                    ApplyExecTextChange( change.Key, ExecSplitLines( change.Value ) );
                } );
            }
        }

        private void ApplyExecTextChange( Module module, string[] now )
        {
            string[] old;
            if ( !_execTextSnapshots.TryGetValue( module, out old ) ) return;
            _execTextSnapshots[ module ] = now;
            int prefix = 0;
            while ( prefix < old.Length && prefix < now.Length && old[ prefix ] == now[ prefix ] ) prefix++;
            int suffix = 0;
            while ( suffix < old.Length - prefix && suffix < now.Length - prefix &&
                old[ old.Length - 1 - suffix ] == now[ now.Length - 1 - suffix ] ) suffix++;
            int delta = now.Length - old.Length;
            if ( delta != 0 )
            {
                List<ExecFrame> frames = new List<ExecFrame>( _execFrames );
                if ( _execSavedFrames != null ) frames.AddRange( _execSavedFrames );
                if ( _execMotionFrame != null ) frames.Add( _execMotionFrame );
                foreach ( ExecFrame frame in frames )
                {
                    if ( !ExecSameName( frame.Module, module.Name ) ) continue;
                    int line = frame.Range.Start.Line - 1;
                    if ( line >= prefix && line >= old.Length - suffix )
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
