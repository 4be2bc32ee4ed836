// Part of the stand-in for the robot controller (a device): in memory, for the pendant screens.

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion
{
    /// <summary>The coordinate system a position is given in.</summary>
    public enum CoordinateSystem
    {
        /// <summary>The world frame.</summary>
        World,
        /// <summary>The robot's base frame (the stand-in's robot base coincides with world).</summary>
        Base,
        /// <summary>The work object's object frame.</summary>
        WorkObject,
    }

    /// <summary>Whether program execution moves the robot.</summary>
    public enum RobNonMotionExecutionMode
    {
        /// <summary>Move instructions move the robot.</summary>
        Motion,
        /// <summary>The program runs without moving the robot.</summary>
        NoMotion,
    }
}
