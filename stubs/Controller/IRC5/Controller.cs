// Part of the stand-in for the robot controller (a device): in memory, for the pendant screens.
using System;
using System.IO;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Paint;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using RapidDomain = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Rapid;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{
    /// <summary>
    /// The robot controller: its state and operating mode, the speed ratio, write access
    /// (mastership), the user's grants, the file system on its HOME folder, the RAPID domain,
    /// the motion system and the paint system.
    /// </summary>
    public class Controller
    {
        private readonly object _lock = new object();
        private int _speedRatio = 100;
        private bool _isMaster;

        /// <summary>
        /// Starts the controller on a HOME folder: the file system, the motion system (unit ROB_1
        /// of task T_ROB1), the paint system, then the RAPID domain, which loads its tasks.
        /// </summary>
        public Controller(string homeFolder)
        {
            if (homeFolder == null)
            {
                throw new ArgumentNullException("homeFolder");
            }
            HomeFolder = Path.GetFullPath(homeFolder).Replace('\\', '/').TrimEnd('/');
            Rcp = new RobotCommunicationProtocol(this);
            UAS = new UserAuthorizationSystem();
            FileServices = new FileServices(this);
            FileSystem = new FileSystem(FileServices);
            Motion = new MotionSystem(this);
            PaintController = new PaintController(this);
            Rapid = new RapidDomain(this);
        }

        /// <summary>The local folder that stands for the controller's HOME (no trailing '/').</summary>
        public string HomeFolder { get; private set; }

        /// <summary>The channel through which clients (RAPID modules, symbol helpers) reach this controller.</summary>
        internal RobotCommunicationProtocol Rcp { get; private set; }

        /// <summary>The RAPID domain (tasks, modules, execution).</summary>
        public RapidDomain Rapid { get; private set; }

        /// <summary>The motion system (mechanical units, jogging, non-motion execution).</summary>
        public MotionSystem Motion { get; private set; }

        /// <summary>The paint system (paint mechanical unit and its applicator).</summary>
        public PaintController PaintController { get; private set; }

        /// <summary>The user authorization system, with the logged-on user's grants.</summary>
        public UserAuthorizationSystem UAS { get; private set; }

        /// <summary>File services on the controller's file system (HOME).</summary>
        public FileServices FileServices { get; private set; }

        /// <summary>The controller's file system.</summary>
        public FileSystem FileSystem { get; private set; }

        /// <summary>
        /// Translates a controller path: a leading "%HOME%" becomes <see cref="HomeFolder"/>;
        /// backslashes become '/'. Other paths are returned with '/' separators.
        /// </summary>
        public string TranslatePath(string path)
        {
            if (path == null)
            {
                return null;
            }
            string result = path.Replace('\\', '/');
            const string home = "%HOME%";
            if (result.StartsWith(home, StringComparison.OrdinalIgnoreCase))
            {
                result = HomeFolder + result.Substring(home.Length);
            }
            return result;
        }

        #region State and mode

        /// <summary>The controller state (the stand-in's motors stay off).</summary>
        public ControllerState State
        {
            get { return ControllerState.MotorsOff; }
        }

        /// <summary>Raised after the controller state has changed (the stand-in's state never changes).</summary>
        public event Handler<Controller, ControllerState> StateChanged { add { } remove { } }

        /// <summary>The operating mode (the key switch on the cabinet).</summary>
        public ControllerMode Mode
        {
            get { return ControllerMode.Manual; }
        }

        /// <summary>Raised after the operating mode has changed (the stand-in's mode never changes).</summary>
        public event Handler<Controller, ControllerMode> ModeChanged { add { } remove { } }

        #endregion

        #region Speed ratio

        /// <summary>
        /// The speed ratio in percent (0..100) applied to every programmed speed. Values out of
        /// range are limited to 0..100.
        /// </summary>
        public int SpeedRatio
        {
            get { lock (_lock) { return _speedRatio; } }
            set
            {
                int ratio = System.Math.Max(0, System.Math.Min(100, value));
                lock (_lock)
                {
                    if (_speedRatio == ratio)
                    {
                        return;
                    }
                    _speedRatio = ratio;
                }
                Handler<Controller, int> handler = SpeedRatioChanged;
                if (handler != null)
                {
                    handler(this, ratio);
                }
            }
        }

        /// <summary>Raised after the speed ratio has changed; the value is the new ratio in percent.</summary>
        public event Handler<Controller, int> SpeedRatioChanged;

        #endregion

        #region Mastership

        /// <summary>True while this client (the pendant) holds write access to the controller.</summary>
        public bool IsMaster
        {
            get { lock (_lock) { return _isMaster; } }
        }

        /// <summary>Raised after write access has been taken or given back.</summary>
        public event Handler<Controller, Mastership> MasterChanged;

        /// <summary>
        /// Requests write access. The pendant is the controller's only client, so the request is
        /// granted; result is Ok.
        /// </summary>
        public bool RequestMaster(out uint result)
        {
            lock (_lock)
            {
                if (_isMaster)
                {
                    result = RapidCodes.Success;
                    return true;
                }
                _isMaster = true;
            }
            result = RapidCodes.Success;
            RaiseMasterChanged(Mastership.Master);
            return true;
        }

        /// <summary>Requests write access (see <see cref="RequestMaster(out uint)"/>).</summary>
        public bool RequestMaster()
        {
            uint result;
            return RequestMaster(out result);
        }

        /// <summary>Gives write access back.</summary>
        public void ReleaseMaster()
        {
            lock (_lock)
            {
                if (!_isMaster)
                {
                    return;
                }
                _isMaster = false;
            }
            RaiseMasterChanged(Mastership.None);
        }

        private void RaiseMasterChanged(Mastership value)
        {
            Handler<Controller, Mastership> handler = MasterChanged;
            if (handler != null)
            {
                handler(this, value);
            }
        }

        #endregion
    }
}
