// Part of the stand-in for the robot controller (a device): in-memory program execution for the pendant screens.
using System;
using System.Collections.Generic;
using System.Threading;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// Program execution of the controller: step mode, cycle, and the pendant's execution keys
    /// (Start, Stop, step forward, step backward) acting on the tasks that have a program pointer.
    /// </summary>
    public partial class Rapid
    {
        /// <summary>Pause between two statements while running, so that the pendant can follow.</summary>
        private const int StatementDelayMs = 150;
        /// <summary>Most statements one step (over, out, to motion) may execute.</summary>
        private const int MaxStatementsPerStep = 100000;

        private readonly object _runSync = new object();
        private ExecutionMode _executionMode = ExecutionMode.StepIn;
        private ExecutionCycle _cycleMode = ExecutionCycle.Once;
        private bool _running;
        private volatile bool _stopRequested;

        /// <summary>Raised after ExecutionMode was set.</summary>
        public event Handler<Rapid, ExecutionMode> ExecutionModeChanged;

        /// <summary>Raised after CycleMode was set.</summary>
        public event Handler<Rapid, ExecutionCycle> ExecutionCycleChanged;

        /// <summary>How far a step (F5) runs: in, over, out, or to the next motion.</summary>
        public ExecutionMode ExecutionMode
        {
            get { return _executionMode; }
            set
            {
                _executionMode = value;
                Handler<Rapid, ExecutionMode> handler = ExecutionModeChanged;
                if ( handler != null ) handler( this, value );
            }
        }

        /// <summary>Once: the execution stops at the end of main; Forever: it goes on from main's start.</summary>
        public ExecutionCycle CycleMode
        {
            get { return _cycleMode; }
            set
            {
                _cycleMode = value;
                Handler<Rapid, ExecutionCycle> handler = ExecutionCycleChanged;
                if ( handler != null ) handler( this, value );
            }
        }

        /// <summary>True while Start or a step executes statements.</summary>
        internal bool IsExecuting
        {
            get
            {
                lock ( _runSync )
                {
                    return _running;
                }
            }
        }

        /// <summary>
        /// Start (Play key): runs the program of each task that has a program pointer, statement
        /// after statement, until Stop, or the end of main with cycle Once.
        /// </summary>
        public void Start()
        {
            List<Task> tasks = BeginRun();
            if ( tasks == null ) return;
            Thread thread = new Thread( () => RunContinuous( tasks ) );
            thread.IsBackground = true;
            thread.Name = "RAPID execution";
            thread.Start();
        }

        /// <summary>Stop key: the running execution stops after the current statement.</summary>
        public void Stop()
        {
            _stopRequested = true;
        }

        /// <summary>
        /// Step forward (F5): one step in ExecutionMode for each task that has a program pointer.
        /// </summary>
        public void StepForward()
        {
            List<Task> tasks = BeginRun();
            if ( tasks == null ) return;
            ExecutionMode mode = _executionMode;
            ThreadPool.QueueUserWorkItem( state => RunStep( tasks, mode ) );
        }

        /// <summary>
        /// Step backward (F6): the program pointer of each task that has one goes to the previous
        /// statement (nothing is undone).
        /// </summary>
        public void StepBackward()
        {
            if ( IsExecuting ) return;
            foreach ( Task task in TasksWithProgramPointer() )
            {
                task.StepBack();
            }
        }

        private List<Task> TasksWithProgramPointer()
        {
            List<Task> result = new List<Task>();
            IList<Task> tasks = Tasks;
            if ( tasks == null ) return result;
            foreach ( Task task in new List<Task>( tasks ) )
            {
                if ( task != null && !string.IsNullOrEmpty( task.ProgramPointer.Module ) ) result.Add( task );
            }
            return result;
        }

        /// <summary>The tasks to execute, marked Running; null when already executing or no task has a program pointer.</summary>
        private List<Task> BeginRun()
        {
            lock ( _runSync )
            {
                if ( _running ) return null;
                List<Task> tasks = TasksWithProgramPointer();
                if ( tasks.Count == 0 ) return null;
                _running = true;
                _stopRequested = false;
                foreach ( Task task in tasks )
                {
                    task.SetExecutionState( ExecutionState.Running );
                }
                return tasks;
            }
        }

        private void EndRun( List<Task> tasks )
        {
            lock ( _runSync )
            {
                foreach ( Task task in tasks )
                {
                    task.SetExecutionState( ExecutionState.Stopped );
                }
                _running = false;
            }
        }

        private void RunContinuous( List<Task> tasks )
        {
            try
            {
                List<Task> active = new List<Task>( tasks );
                while ( active.Count > 0 && !_stopRequested )
                {
                    int waitMs = 0;
                    foreach ( Task task in active.ToArray() )
                    {
                        if ( _stopRequested ) break;
                        ExecutionStepReport report = task.ExecuteNext();
                        if ( report.StopRequested ) _stopRequested = true;
                        if ( report.NoPointer || ( report.ProgramEnded && report.EndStops ) )
                        {
                            active.Remove( task );
                            task.SetExecutionState( ExecutionState.Stopped );
                        }
                        waitMs = System.Math.Max( waitMs, report.WaitMs );
                    }
                    if ( active.Count > 0 ) Pause( StatementDelayMs + waitMs );
                }
            }
            catch ( Exception e )
            {
                System.Diagnostics.Debug.WriteLine( "RAPID execution stopped: " + e );
            }
            finally
            {
                EndRun( tasks );
            }
        }

        private void RunStep( List<Task> tasks, ExecutionMode mode )
        {
            try
            {
                foreach ( Task task in tasks )
                {
                    if ( _stopRequested ) break;
                    StepTask( task, mode );
                }
            }
            catch ( Exception e )
            {
                System.Diagnostics.Debug.WriteLine( "RAPID step stopped: " + e );
            }
            finally
            {
                EndRun( tasks );
            }
        }

        /// <summary>
        /// One step of a task: StepIn executes one statement (a call enters the routine); StepOver
        /// also runs a called routine whole; StepOut runs to the end of the current routine (in
        /// main: to the end of main); StepIntoMotion runs until a move instruction was executed.
        /// </summary>
        private void StepTask( Task task, ExecutionMode mode )
        {
            int startDepth = task.CallDepth;
            bool startedInNoStepIn = task.ProgramPointerInNoStepInModule;
            ExecutionStepReport report = task.ExecuteNext();
            for ( int count = 1; count < MaxStatementsPerStep; count++ )
            {
                if ( report.NoPointer || report.ProgramEnded || report.StopRequested || _stopRequested ) return;
                bool done;
                switch ( mode )
                {
                    case ExecutionMode.StepOver:
                        done = report.Depth <= startDepth;
                        break;
                    case ExecutionMode.StepOut:
                        done = report.Depth < startDepth;
                        break;
                    case ExecutionMode.StepIntoMotion:
                        done = report.WasMove;
                        break;
                    default:
                        done = true;
                        break;
                }
                if ( done && !startedInNoStepIn && report.Depth > startDepth && task.ProgramPointerInNoStepInModule )
                {
                    // a routine of a NOSTEPIN module is not entered: it runs whole
                    done = false;
                }
                if ( report.WaitMs > 0 ) Pause( report.WaitMs );
                if ( done ) return;
                report = task.ExecuteNext();
            }
        }

        /// <summary>Sleeps, waking early on Stop.</summary>
        private void Pause( int milliseconds )
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds( milliseconds );
            while ( !_stopRequested )
            {
                int left = (int)( end - DateTime.UtcNow ).TotalMilliseconds;
                if ( left <= 0 ) return;
                Thread.Sleep( System.Math.Min( left, 20 ) );
            }
        }
    }
}
