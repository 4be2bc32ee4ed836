// Part of the stand-in for the robot controller (a device): in memory, for the pendant screens.
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Paint.Math;
using RapidTask = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion
{
    /// <summary>
    /// A robot. Its state is the pose of its flange (mounting flange) in the world frame; the
    /// robot's base frame coincides with world. Tool and work object frames come from the
    /// tooldata and wobjdata values declared in the unit's RAPID task; "tool0" (the flange) and
    /// "wobj0" (world) are identities when the task does not declare them.
    /// </summary>
    public class MechanicalUnit
    {
        private readonly object _lock = new object();
        private readonly MotionSystem _motion;
        private Transformation _flange;
        private string _tool = "tool0";
        private string _workobject = "wobj0";

        internal MechanicalUnit(MotionSystem motion, string name, string task)
        {
            _motion = motion;
            Name = name;
            Task = task;
            // Start pose: the flange 1000 mm in front of the base and 1000 mm up, its z axis
            // pointing down (the usual orientation [0,0,1,0] of a tool working on a table).
            _flange = new Transformation(new Vector(1000, 0, 1000), new Rotation(0, 0, 1, 0));
        }

        /// <summary>The unit's name, e.g. "ROB_1".</summary>
        public string Name { get; private set; }

        /// <summary>The name of the RAPID task that moves this unit, e.g. "T_ROB1".</summary>
        public string Task { get; private set; }

        /// <summary>The active tool: the tool of the last move (initially "tool0").</summary>
        public string Tool
        {
            get { lock (_lock) { return _tool; } }
        }

        /// <summary>The active work object: the work object of the last move (initially "wobj0").</summary>
        public string Workobject
        {
            get { lock (_lock) { return _workobject; } }
        }

        /// <summary>The flange pose in the world frame (a copy).</summary>
        internal Transformation FlangePose
        {
            get { lock (_lock) { return new Transformation(_flange); } }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                lock (_lock)
                {
                    _flange = new Transformation(value);
                }
            }
        }

        /// <summary>
        /// The pose of the TCP of <paramref name="tool"/> (null or empty: the active tool) in
        /// the coordinate system <paramref name="cs"/>: World and Base give it in the world frame,
        /// WorkObject in the object frame of <paramref name="workObject"/> (null or empty: the
        /// active work object). Throws ArgumentException for an undeclared tool or work object,
        /// FormatException for a value that cannot be read.
        /// </summary>
        public Transformation GetPosition(CoordinateSystem cs, string workObject, string tool)
        {
            ToolFrame toolFrame = ReadTool(string.IsNullOrEmpty(tool) ? Tool : tool);
            Transformation flange = FlangePose;
            Transformation tcpWorld = toolFrame.RobHold ? flange * toolFrame.Frame : new Transformation(toolFrame.Frame);
            switch (cs)
            {
                case CoordinateSystem.World:
                case CoordinateSystem.Base:
                    return tcpWorld;
                case CoordinateSystem.WorkObject:
                    WobjFrame wobjFrame = ReadWobj(string.IsNullOrEmpty(workObject) ? Workobject : workObject);
                    Transformation wobjWorld = wobjFrame.RobHold ? flange * wobjFrame.Frame : wobjFrame.Frame;
                    return wobjWorld.Inverse() * tcpWorld;
                default:
                    throw new ArgumentException("Unknown coordinate system " + cs + ".", "cs");
            }
        }

        /// <summary>
        /// Moves the robot so that the TCP of <paramref name="tool"/> is at
        /// <paramref name="robTargetPose"/> given in the object frame of <paramref name="wobj"/>,
        /// and makes tool and wobj the active ones. With a stationary tool (tooldata robhold
        /// FALSE) the work object must be held by the robot, and the flange is placed so that the
        /// work object carries the target to the tool. In non-motion execution mode the robot
        /// does not move. Throws ArgumentException for undeclared data or a wrong robhold
        /// combination, FormatException for a value that cannot be read.
        /// </summary>
        internal void MoveTo(Transformation robTargetPose, string tool, string wobj)
        {
            if (robTargetPose == null)
            {
                throw new ArgumentNullException("robTargetPose");
            }
            string toolName = string.IsNullOrEmpty(tool) ? "tool0" : tool;
            string wobjName = string.IsNullOrEmpty(wobj) ? "wobj0" : wobj;
            ToolFrame toolFrame = ReadTool(toolName);
            WobjFrame wobjFrame = ReadWobj(wobjName);
            if (toolFrame.RobHold == wobjFrame.RobHold)
            {
                throw new ArgumentException(toolFrame.RobHold
                    ? "Tool " + toolName + " and work object " + wobjName + " are both held by the robot."
                    : "Tool " + toolName + " and work object " + wobjName + " are both stationary.");
            }
            if (_motion.GetNonMotionExecutionMode() == RobNonMotionExecutionMode.NoMotion)
            {
                return;
            }

            Transformation target = new Transformation(robTargetPose.Translation, robTargetPose.Rotation.Normalized());
            Transformation flange;
            if (toolFrame.RobHold)
            {
                // TCP in world = wobj * target = flange * tframe.
                flange = wobjFrame.Frame * target * toolFrame.Frame.Inverse();
            }
            else
            {
                // The stationary TCP (tframe, in world) seen from the robot-held work object is the
                // target: target = (flange * wobj)^-1 * tframe.
                flange = toolFrame.Frame * target.Inverse() * wobjFrame.Frame.Inverse();
            }
            lock (_lock)
            {
                _flange = flange;
                _tool = toolName;
                _workobject = wobjName;
            }
        }

        /// <summary>The value text of a data in the unit's task, or null.</summary>
        private string GetDataValue(string name)
        {
            IRC5.Controller controller = _motion.Controller;
            RapidTask task = controller.Rapid == null ? null : controller.Rapid.GetTask(Task);
            if (task == null)
            {
                throw new InvalidOperationException("Task " + Task + " of " + Name + " is not loaded.");
            }
            return task.GetDataValue(name);
        }

        private ToolFrame ReadTool(string name)
        {
            string value = GetDataValue(name);
            if (value == null)
            {
                if (name.Equals("tool0", StringComparison.OrdinalIgnoreCase))
                {
                    return new ToolFrame(true, new Transformation());
                }
                throw new ArgumentException("No tooldata named '" + name + "' in task " + Task + ".", "tool");
            }
            // tooldata: [robhold, tframe [trans, rot], tload [...]]
            object record = RecordText.Parse(value);
            return new ToolFrame(RecordText.Bool(record, 0), ToPose(RecordText.List(record, 1)));
        }

        private WobjFrame ReadWobj(string name)
        {
            string value = GetDataValue(name);
            if (value == null)
            {
                if (name.Equals("wobj0", StringComparison.OrdinalIgnoreCase))
                {
                    return new WobjFrame(false, new Transformation());
                }
                throw new ArgumentException("No wobjdata named '" + name + "' in task " + Task + ".", "wobj");
            }
            // wobjdata: [robhold, ufprog, ufmec, uframe [trans, rot], oframe [trans, rot]]
            object record = RecordText.Parse(value);
            Transformation uframe = ToPose(RecordText.List(record, 3));
            Transformation oframe = ToPose(RecordText.List(record, 4));
            return new WobjFrame(RecordText.Bool(record, 0), uframe * oframe);
        }

        /// <summary>A pose record [[x,y,z],[q1,q2,q3,q4]] as a transformation (rotation normalized).</summary>
        internal static Transformation ToPose(List<object> pose)
        {
            List<object> trans = RecordText.List(pose, 0);
            List<object> rot = RecordText.List(pose, 1);
            Rotation rotation = new Rotation(
                RecordText.Number(rot, 0), RecordText.Number(rot, 1), RecordText.Number(rot, 2), RecordText.Number(rot, 3));
            if (rotation.Norm < 1e-9)
            {
                throw new FormatException("The orientation " + rotation + " is not a rotation.");
            }
            return new Transformation(
                new Vector(RecordText.Number(trans, 0), RecordText.Number(trans, 1), RecordText.Number(trans, 2)),
                rotation.Normalized());
        }

        private struct ToolFrame
        {
            public readonly bool RobHold;
            public readonly Transformation Frame;

            public ToolFrame(bool robHold, Transformation frame)
            {
                RobHold = robHold;
                Frame = frame;
            }
        }

        private struct WobjFrame
        {
            public readonly bool RobHold;
            public readonly Transformation Frame;

            public WobjFrame(bool robHold, Transformation frame)
            {
                RobHold = robHold;
                Frame = frame;
            }
        }
    }
}
