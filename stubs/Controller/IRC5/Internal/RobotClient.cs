// Part of the stand-in for the robot controller (a device): in memory, for the pendant screens.
using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal
{
    /// <summary>
    /// The channel through which the pendant's clients talk to the controller. The stand-in runs
    /// in the same process, so the channel is a direct reference to the controller. One instance
    /// per controller (<c>RobotCommunicationProtocol.Of(controller)</c>).
    /// </summary>
    public sealed class RobotCommunicationProtocol
    {
        internal RobotCommunicationProtocol(IRC5.Controller controller)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }
            Controller = controller;
        }

        /// <summary>The controller at the other end of the channel.</summary>
        internal IRC5.Controller Controller { get; private set; }

        /// <summary>The controller's channel.</summary>
        internal static RobotCommunicationProtocol Of(IRC5.Controller controller)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }
            return controller.Rcp;
        }
    }

    /// <summary>
    /// Base class of the controller objects a client addresses by URL (e.g. a RAPID module,
    /// "/RAPID/T_ROB1/MainModule"). It carries the controller's channel (RCP) and the URL.
    /// For the RAPID part of the stand-in: derive as <c>class Module : RobotClient</c>, call
    /// <c>base(controller)</c> and override <see cref="Url"/>.
    /// </summary>
    public abstract class RobotClient
    {
        /// <summary>A client of that controller.</summary>
        protected RobotClient(IRC5.Controller controller)
        {
            RCP = RobotCommunicationProtocol.Of(controller);
        }

        /// <summary>The channel to the controller.</summary>
        public RobotCommunicationProtocol RCP { get; private set; }

        /// <summary>The client's URL on the controller, e.g. "/RAPID/T_ROB1/MainModule".</summary>
        public abstract string Url { get; }
    }
}
