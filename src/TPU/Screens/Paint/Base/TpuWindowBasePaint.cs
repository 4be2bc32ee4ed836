using System;
using PaintIRC5 = global::DRAVEVIO.Robotics.Paint.Controller.IRC5.Paint;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Base
{
    /// <summary>A pendant window that also works on the paint system of the controller.</summary>
    public class TpuWindowBasePaint : global::DRAVEVIO.Robotics.Paint.TPU.TpuWindowBaseRobot
    {
        /// <summary>The controller's paint system, or null without a controller.</summary>
        public PaintIRC5.PaintController PaintController
        {
            get
            {
                global::DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller controller = Controller;
                return controller == null ? null : controller.PaintController;
            }
        }
    }
}
