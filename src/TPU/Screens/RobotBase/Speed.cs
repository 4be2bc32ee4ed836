using System;
using IRC5 = global::DRAVEVIO.Robotics.Paint.Controller.IRC5;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.RobotBase
{
    /// <summary>
    /// The speed ratio keys: a fixed ratio, or one step up or down (steps of 1% up to 5%, then of 5%).
    /// </summary>
    public static class Speed
    {
        /// <summary>Sets the speed ratio in percent (limited to 0..100); returns the new ratio.</summary>
        public static int Ratio(IRC5.Controller controller, int percent)
        {
            if (controller == null)
            {
                return 0;
            }
            controller.SpeedRatio = System.Math.Max(0, System.Math.Min(100, percent));
            return controller.SpeedRatio;
        }

        /// <summary>One step up; returns the new ratio.</summary>
        public static int Increase(IRC5.Controller controller)
        {
            if (controller == null)
            {
                return 0;
            }
            return Ratio(controller, Next(controller.SpeedRatio));
        }

        /// <summary>One step down; returns the new ratio.</summary>
        public static int Decrease(IRC5.Controller controller)
        {
            if (controller == null)
            {
                return 0;
            }
            return Ratio(controller, Previous(controller.SpeedRatio));
        }

        /// <summary>The ratio one step above.</summary>
        public static int Next(int ratio)
        {
            if (ratio < 5)
            {
                return ratio + 1;
            }
            return System.Math.Min(100, (ratio / 5) * 5 + 5);
        }

        /// <summary>The ratio one step below.</summary>
        public static int Previous(int ratio)
        {
            if (ratio <= 5)
            {
                return System.Math.Max(0, ratio - 1);
            }
            return ((ratio - 1) / 5) * 5;
        }
    }
}
