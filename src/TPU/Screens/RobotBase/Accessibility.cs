/*
 * Two accessibility handlers gate a window on the controller, one on its state and one on its
 * operating mode. Each subscribes to the controller's change event in its constructor and
 * re-raises it as AccessibilityChanged so that IsAccessible is read again. Each unsubscribes in
 * Dispose, so a handler must be disposed to drop the controller's reference to it. A null
 * controller makes the window always accessible and subscribes nothing.
 */
using System;
using IRC5 = global::DRAVEVIO.Robotics.Paint.Controller.IRC5;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.RobotBase
{
    /// <summary>
    /// Restricts a window to the given controller states (a state or a mask of states such as
    /// ControllerState.Motors): it is accessible only while the controller is in one of them.
    /// </summary>
    public class AccessibilityRestrictorControllerState : TpuAccessibilityHandler
    {
        private readonly IRC5.Controller m_Controller;
        private readonly IRC5.ControllerState m_States;

        public AccessibilityRestrictorControllerState(IRC5.Controller controller, IRC5.ControllerState states)
        {
            m_Controller = controller;
            m_States = states;
            if (m_Controller != null)
            {
                m_Controller.StateChanged += Controller_StateChanged;
            }
        }

        public override bool IsAccessible
        {
            // The state is tested as bit flags: the window is accessible when any bit of the
            // current state is in m_States, so a mask of several states passes in any one of them.
            get { return m_Controller == null || (m_Controller.State & m_States) != 0; }
        }

        public override string Reason
        {
            // The localized message is formatted with the localized name of the current state.
            get { return string.Format(TpuResources.Default.GetString("Accessibility.ControllerState"), TpuResources.Default.GetString(m_Controller.State)); }
        }

        private void Controller_StateChanged(IRC5.Controller sender, IRC5.ControllerState value)
        {
            OnAccessibilityChanged();
        }

        public override void Dispose()
        {
            if (m_Controller != null)
            {
                m_Controller.StateChanged -= Controller_StateChanged;
            }
        }
    }

    /// <summary>Restricts a window to the given operating mode: it is accessible only in that mode.</summary>
    public class AccessibilityControllerMode : TpuAccessibilityHandler
    {
        private readonly IRC5.Controller m_Controller;
        private readonly IRC5.ControllerMode m_Mode;

        public AccessibilityControllerMode(IRC5.Controller controller, IRC5.ControllerMode mode)
        {
            m_Controller = controller;
            m_Mode = mode;
            if (m_Controller != null)
            {
                m_Controller.ModeChanged += Controller_ModeChanged;
            }
        }

        public override bool IsAccessible
        {
            // Unlike the state restrictor, this one takes no mask: it requires exactly one mode.
            get { return m_Controller == null || m_Controller.Mode == m_Mode; }
        }

        public override string Reason
        {
            // The localized message is formatted with the localized name of the current mode.
            get { return string.Format(TpuResources.Default.GetString("Accessibility.ControllerMode"), TpuResources.Default.GetString(m_Controller.Mode)); }
        }

        private void Controller_ModeChanged(IRC5.Controller sender, IRC5.ControllerMode value)
        {
            OnAccessibilityChanged();
        }

        public override void Dispose()
        {
            if (m_Controller != null)
            {
                m_Controller.ModeChanged -= Controller_ModeChanged;
            }
        }
    }
}
