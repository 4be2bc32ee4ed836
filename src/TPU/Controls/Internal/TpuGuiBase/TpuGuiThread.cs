using System;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.Internal.TpuGuiBase
{
    /// <summary>Runs work for a control on its GUI thread.</summary>
    public static class TpuGuiThread
    {
        /// <summary>
        /// Runs action now when called on the control's thread (or when the control has no window
        /// yet), otherwise posts it to that thread. A disposed control drops the action.
        /// </summary>
        public static void Post(Control control, MethodInvoker action)
        {
            if (control == null || action == null || control.IsDisposed)
            {
                return;
            }
            if (!control.InvokeRequired)
            {
                action();
                return;
            }
            if (!control.IsHandleCreated)
            {
                return;
            }
            try
            {
                control.BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
                // The window went away in between.
            }
        }
    }
}
