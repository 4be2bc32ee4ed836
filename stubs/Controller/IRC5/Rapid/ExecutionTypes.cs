// Part of the stand-in for the robot controller (a device): in-memory program execution for the pendant screens.
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// How far one step key (F5) runs the program.
    /// </summary>
    public enum ExecutionMode
    {
        /// <summary>One statement; a call enters the called routine.</summary>
        StepIn = 0,
        /// <summary>One statement; a call runs the called routine whole.</summary>
        StepOver = 1,
        /// <summary>Runs to the end of the current routine and stops in the caller.</summary>
        StepOut = 2,
        /// <summary>Runs until the next move instruction has been executed.</summary>
        StepIntoMotion = 3,
        /// <summary>Same as StepIntoMotion.</summary>
        Motion = StepIntoMotion
    }

    /// <summary>
    /// What happens at the end of the program (main).
    /// </summary>
    public enum ExecutionCycle
    {
        /// <summary>The execution stops at the end of main.</summary>
        Once = 0,
        /// <summary>The execution goes on from the first statement of main.</summary>
        Forever = 1
    }

    /// <summary>
    /// The execution state of a task.
    /// </summary>
    public enum ExecutionState
    {
        Stopped = 0,
        Running = 1
    }

    /// <summary>
    /// The kind of execution the program pointer is in.
    /// </summary>
    public enum RobExecutionType
    {
        /// <summary>Not known (must be 0).</summary>
        Undefined = 0,
        /// <summary>The normal program.</summary>
        Normal = 1,
        /// <summary>A service routine called from the pendant.</summary>
        Service = 2
    }
}
