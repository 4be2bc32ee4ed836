// Part of the stand-in for the robot controller (a device): in memory, for the pendant screens.
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Paint
{
    /// <summary>
    /// The paint system: the paint mechanical unit of the robot, with its applicator, and the
    /// colour (material) change unit.
    /// </summary>
    public class PaintController
    {
        internal PaintController(IRC5.Controller controller)
        {
            Controller = controller;
            ActiveMechanicalUnit = new PaintMechanicalUnit(this);
            ActiveMaterialChange = new MaterialChange();
        }

        internal IRC5.Controller Controller { get; private set; }

        /// <summary>The paint mechanical unit being worked with (the robot ROB_1).</summary>
        public PaintMechanicalUnit ActiveMechanicalUnit { get; private set; }

        /// <summary>The active colour change unit.</summary>
        public MaterialChange ActiveMaterialChange { get; private set; }
    }

    /// <summary>A robot seen by the paint system: its applicator.</summary>
    public class PaintMechanicalUnit
    {
        internal PaintMechanicalUnit(PaintController paint)
        {
            ActiveApplicator = new Applicator(paint);
        }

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

        internal Applicator(PaintController paint)
        {
            _paint = paint;
        }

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
    }
}
