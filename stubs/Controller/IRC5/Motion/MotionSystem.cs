// Part of the stand-in for the robot controller (a device): in memory, for the pendant screens.
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion
{
    /// <summary>
    /// The motion system: the mechanical units, jogging and the non-motion execution mode. The
    /// stand-in has one robot, ROB_1, in task T_ROB1.
    /// </summary>
    public class MotionSystem
    {
        private readonly object _lock = new object();
        private readonly IRC5.Controller _controller;
        private readonly List<MechanicalUnit> _units = new List<MechanicalUnit>();
        private RobNonMotionExecutionMode _nonMotionMode = RobNonMotionExecutionMode.Motion;

        internal MotionSystem(IRC5.Controller controller)
        {
            _controller = controller;
            _units.Add(new MechanicalUnit(this, "ROB_1", "T_ROB1"));
            Jogging = new Jogging(this, "ROB_1");
        }

        internal IRC5.Controller Controller
        {
            get { return _controller; }
        }

        /// <summary>The jogging settings (which unit the joystick moves).</summary>
        public Jogging Jogging { get; private set; }

        /// <summary>All mechanical units.</summary>
        public MechanicalUnit[] MechanicalUnits
        {
            get { return _units.ToArray(); }
        }

        /// <summary>The mechanical unit of that name (case-insensitive), or null.</summary>
        public MechanicalUnit GetMechanicalUnit(string name)
        {
            if (name == null)
            {
                return null;
            }
            foreach (MechanicalUnit unit in _units)
            {
                if (unit.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return unit;
                }
            }
            return null;
        }

        /// <summary>Whether program execution moves the robot.</summary>
        public RobNonMotionExecutionMode GetNonMotionExecutionMode()
        {
            lock (_lock)
            {
                return _nonMotionMode;
            }
        }

        /// <summary>
        /// Selects whether program execution moves the robot. Refused (IllegalState) while the
        /// motors are on; Ok otherwise.
        /// </summary>
        public uint SetNonMotionExecutionMode(RobNonMotionExecutionMode mode)
        {
            if (_controller.State == ControllerState.MotorsOn)
            {
                return RapidCodes.IllegalState;
            }
            lock (_lock)
            {
                _nonMotionMode = mode;
            }
            return RapidCodes.Success;
        }
    }

    /// <summary>The jogging settings.</summary>
    public class Jogging
    {
        private readonly MotionSystem _motion;
        private string _mechanicalUnit;

        internal Jogging(MotionSystem motion, string mechanicalUnit)
        {
            _motion = motion;
            _mechanicalUnit = mechanicalUnit;
        }

        /// <summary>
        /// The name of the mechanical unit being jogged. Setting an unknown name throws
        /// ArgumentException.
        /// </summary>
        public string MechanicalUnit
        {
            get { return _mechanicalUnit; }
            set
            {
                MechanicalUnit unit = _motion.GetMechanicalUnit(value);
                if (unit == null)
                {
                    throw new ArgumentException("No mechanical unit named '" + value + "'.", "value");
                }
                _mechanicalUnit = unit.Name;
            }
        }
    }
}
