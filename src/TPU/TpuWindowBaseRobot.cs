using System;
using System.Windows.Forms;
using IRC5 = global::DRAVEVIO.Robotics.Paint.Controller.IRC5;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>A pendant window that works on the robot controller.</summary>
    public class TpuWindowBaseRobot : TpuWindowBase
    {
        /// <summary>The controller's success return code.</summary>
        public const uint RobReturnSuccess = (uint)IRC5.RobReturnCodes.Ok;

        private static IRC5.Controller s_DefaultController;
        private IRC5.Controller m_Controller;

        public TpuWindowBaseRobot()
        {
            m_Controller = s_DefaultController;
        }

        /// <summary>The controller that windows created from now on work with (set by the shell).</summary>
        public static IRC5.Controller DefaultController
        {
            get { return s_DefaultController; }
            set { s_DefaultController = value; }
        }

        /// <summary>The controller of this window (already set in the constructor; may be null).</summary>
        public IRC5.Controller Controller
        {
            get { return m_Controller ?? s_DefaultController; }
            set { m_Controller = value; }
        }

        /// <summary>The string table for controller values (enum members).</summary>
        public static TpuResources RobotResources
        {
            get { return TpuResources.Default; }
        }

        /// <summary>The RAPID task of the mechanical unit selected for jogging, or null.</summary>
        public IRC5.Rapid.Task ActiveTask
        {
            get
            {
                IRC5.Controller controller = Controller;
                if (controller == null)
                {
                    return null;
                }
                string unit = controller.Motion.Jogging.MechanicalUnit;
                IRC5.Motion.MechanicalUnit mechanicalUnit = controller.Motion.GetMechanicalUnit(unit);
                if (mechanicalUnit == null)
                {
                    return null;
                }
                return controller.Rapid.GetTask(mechanicalUnit.Task);
            }
        }

        /// <summary>A readable text for a controller return code.</summary>
        public static string FormatRobReturnCode(uint code)
        {
            string name = null;
            if (Enum.IsDefined(typeof(IRC5.RobReturnCodes), code))
            {
                name = ((IRC5.RobReturnCodes)code).ToString();
                string key = "RobReturnCode." + name;
                if (TpuResources.Default.Contains(key))
                {
                    return string.Format(TpuResources.Default.GetString(key), code);
                }
            }
            return string.Format(TpuResources.Default.GetString("RobReturnCode"), code, name ?? string.Empty);
        }

        /// <summary>Shows a return code that is not success in a message popup (any thread).</summary>
        public void TpuShowRobReturnCode(uint code)
        {
            if (code == RobReturnSuccess)
            {
                return;
            }
            RunOnGui(delegate
            {
                Buttons icon = (code & 0x80000000u) != 0 ? Buttons.Error : Buttons.Warning;
                TpuShowPopup(new TpuPopupMessage(FormatRobReturnCode(code), Buttons.OK | icon, Buttons.OK, code));
            });
        }
    }
}
