// Part of the stand-in for the robot controller (a device): in memory, for the pendant screens.
using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{
    /// <summary>
    /// The controller state. Each real state is one bit; Motors, Stop, Manual and Violation
    /// are masks of several states, for checks such as <c>(state &amp; ControllerState.Stop) != 0</c>.
    /// </summary>
    [Flags]
    public enum ControllerState
    {
        /// <summary>Running, motors off.</summary>
        MotorsOff = 0x02,
        /// <summary>Running, motors on.</summary>
        MotorsOn = 0x04,
        /// <summary>Stopped by a guard (safety) stop.</summary>
        GuardStop = 0x08,
        /// <summary>Stopped by an emergency stop.</summary>
        EmergencyStop = 0x10,
        /// <summary>Emergency stop released, waiting for a reset.</summary>
        EmergencyStopReset = 0x20,
        /// <summary>A system failure stopped the controller.</summary>
        SystemFailure = 0x40,

        /// <summary>Mask: the motors states (MotorsOff, MotorsOn).</summary>
        Motors = MotorsOff | MotorsOn,
        /// <summary>Mask: the safety-chain stops (GuardStop, EmergencyStop, EmergencyStopReset).</summary>
        Stop = GuardStop | EmergencyStop | EmergencyStopReset,
        /// <summary>Mask: the states an operator passes through in manual mode (motors off/on, guard stop).</summary>
        Manual = MotorsOff | MotorsOn | GuardStop,
        /// <summary>Mask: the states in which the controller refuses motion (stops and failure).</summary>
        Violation = Stop | SystemFailure,
    }

    /// <summary>The operating mode selected by the mode key.</summary>
    public enum ControllerMode
    {
        /// <summary>Automatic mode (production).</summary>
        Auto,
        /// <summary>Manual mode, reduced speed.</summary>
        Manual,
    }

    /// <summary>Write access (mastership) held by the pendant.</summary>
    public enum Mastership
    {
        /// <summary>The pendant holds no write access.</summary>
        None,
        /// <summary>The pendant holds write access.</summary>
        Master,
    }

    /// <summary>Return codes of controller calls (as uint); their names build the pendant's messages. Success is 0x48000.</summary>
    public enum RobReturnCodes : uint
    {
        /// <summary>Success.</summary>
        Ok = 0x48000,
        /// <summary>The call is not allowed in the controller's present state (e.g. motors on).</summary>
        IllegalState = 0xC0048402,
        /// <summary>An argument is invalid (e.g. an unknown name).</summary>
        InvalidArgument = 0xC0048403,
        /// <summary>The edit touches the program pointer's statement: asked with RobQueryMode.Ask.</summary>
        QueryRequired = 0xC004900B,
    }

    /// <summary>The stand-in's return codes (the public enums name the ones the pendant uses).</summary>
    internal static class RapidCodes
    {
        internal const uint Success = 0x00048000;
        internal const uint MissingArgument = 0x00048006;
        internal const uint Failure = 0xC004FFFE;
        internal const uint NotDeletable = 0xC004841C;
        internal const uint QueryRequired = 0xC004900B;
        internal const uint SyntaxError = 0xC0048402;
        internal const uint IllegalState = 0xC0048402;
        internal const uint InvalidArgument = 0xC0048403;
        internal const uint NotFound = 0xC0048409;
        internal const uint ReadOnly = 0xC0048410;
        internal const uint FileError = 0xC0048411;
        internal const uint NameExists = 0xC0048412;
        internal const uint InvalidValue = 0xC0048413;
        internal const uint AmbiguousModule = 0xC0049003;
    }
}
