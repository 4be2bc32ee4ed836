// Part of the stand-in for the robot controller (a device): in memory, for the pendant screens.
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Paint
{
    /// <summary>
    /// The paint system: one paint mechanical unit per robot, each with its applicators, and
    /// the colour (material) change unit.
    /// </summary>
    public class PaintController
    {
        private readonly List<PaintMechanicalUnit> _units = new List<PaintMechanicalUnit>();

        internal PaintController(IRC5.Controller controller)
        {
            Controller = controller;
            PaintMechanicalUnit robot = new PaintMechanicalUnit(this, "ROB_1", new string[] { "Gun1" });
            _units.Add(robot);
            ActiveMechanicalUnit = robot;
            ActiveMaterialChange = new MaterialChange("CCV1");
        }

        internal IRC5.Controller Controller { get; private set; }

        /// <summary>All paint mechanical units.</summary>
        public PaintMechanicalUnit[] MechanicalUnits
        {
            get { return _units.ToArray(); }
        }

        /// <summary>The paint mechanical unit being worked with (the robot ROB_1).</summary>
        public PaintMechanicalUnit ActiveMechanicalUnit { get; private set; }

        /// <summary>The active colour change unit.</summary>
        public MaterialChange ActiveMaterialChange { get; private set; }
    }

    /// <summary>A robot seen by the paint system: its applicators.</summary>
    public class PaintMechanicalUnit
    {
        private readonly List<Applicator> _applicators = new List<Applicator>();

        internal PaintMechanicalUnit(PaintController paint, string name, string[] applicators)
        {
            Name = name;
            foreach (string applicator in applicators)
            {
                _applicators.Add(new Applicator(paint, applicator));
            }
            ActiveApplicator = _applicators.Count > 0 ? _applicators[0] : null;
        }

        /// <summary>The name of the mechanical unit, e.g. "ROB_1".</summary>
        public string Name { get; private set; }

        /// <summary>The applicator in use.</summary>
        public Applicator ActiveApplicator { get; private set; }
    }

    /// <summary>
    /// A paint applicator (gun). When disabled, the program runs without painting; it starts
    /// disabled until the operator enables it.
    /// </summary>
    public class Applicator
    {
        private readonly object _lock = new object();
        private readonly PaintController _paint;
        private bool _enabled;

        internal Applicator(PaintController paint, string name)
        {
            _paint = paint;
            Name = name;
        }

        /// <summary>The applicator's name, e.g. "Gun1".</summary>
        public string Name { get; private set; }

        /// <summary>True if the applicator paints.</summary>
        public bool Enabled
        {
            get { lock (_lock) { return _enabled; } }
        }

        /// <summary>Raised after the applicator was enabled (true) or disabled (false).</summary>
        public event Handler<Applicator, bool> EnabledChanged;

        /// <summary>
        /// Enables the applicator. Refused (false) while the controller is stopped by its safety
        /// chain or has failed.
        /// </summary>
        public bool Enable()
        {
            if ((_paint.Controller.State & (ControllerState.Stop | ControllerState.SystemFailure)) != 0)
            {
                return false;
            }
            SetEnabled(true);
            return true;
        }

        /// <summary>Disables the applicator (always possible).</summary>
        public bool Disable()
        {
            SetEnabled(false);
            return true;
        }

        private void SetEnabled(bool value)
        {
            lock (_lock)
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
            }
            Handler<Applicator, bool> handler = EnabledChanged;
            if (handler != null)
            {
                handler(this, value);
            }
        }
    }

    /// <summary>A colour (material) change unit.</summary>
    public class MaterialChange
    {
        internal MaterialChange(string name)
        {
            Name = name;
        }

        /// <summary>The unit's name, e.g. "CCV1".</summary>
        public string Name { get; private set; }
    }
}
