using System;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// Decides whether a window may be used in the controller's present situation. While a handler of
    /// the active window is not accessible, the shell shows its reason in the message line.
    /// </summary>
    public abstract class TpuAccessibilityHandler : IDisposable
    {
        /// <summary>Raised (on any thread) when IsAccessible may have changed.</summary>
        public event EventHandler AccessibilityChanged;

        /// <summary>True when the window may be used.</summary>
        public abstract bool IsAccessible { get; }

        /// <summary>Why the window is restricted (shown in the message line).</summary>
        public virtual string Reason
        {
            get { return string.Empty; }
        }

        protected void OnAccessibilityChanged()
        {
            EventHandler handler = AccessibilityChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public virtual void Dispose()
        {
        }
    }
}
