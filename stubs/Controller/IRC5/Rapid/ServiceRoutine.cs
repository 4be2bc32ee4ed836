// Part of the stand-in for the robot controller (a device): a service routine the operator can call.
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// A service routine: a procedure of the controller's service module (a system module the
    /// task loads from RapidDefs/SrvRoutines.sys), called from the program editor
    /// (Task.CallServiceRoutine).
    /// </summary>
    public class ServiceRoutine
    {
        internal ServiceRoutine(string name, string moduleName)
        {
            Name = name ?? string.Empty;
            ModuleName = moduleName ?? string.Empty;
        }

        /// <summary>The procedure's name.</summary>
        public string Name { get; private set; }

        /// <summary>The name of the system module that holds the routine.</summary>
        public string ModuleName { get; private set; }
    }
}
