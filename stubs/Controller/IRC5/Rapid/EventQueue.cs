// Part of the stand-in for the robot controller (a device): it delivers its events as a controller does.
using System;
using System.Collections.Generic;
using System.Threading;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// Raises posted events one after another, in the order they were posted, on a pool thread,
    /// each some time after the call that posted it has returned, as they come over a controller's link.
    /// </summary>
    internal sealed class EventQueue
    {
        private const int LinkDelayMilliseconds = 20;

        private readonly Queue<KeyValuePair<DateTime, Action>> _pending = new Queue<KeyValuePair<DateTime, Action>>();
        private bool _raising;

        internal void Post(Action raise)
        {
            lock (_pending)
            {
                _pending.Enqueue(new KeyValuePair<DateTime, Action>(DateTime.UtcNow.AddMilliseconds(LinkDelayMilliseconds), raise));
                if (_raising)
                {
                    return;
                }
                _raising = true;
            }
            ThreadPool.QueueUserWorkItem(Raise);
        }

        private void Raise(object state)
        {
            while (true)
            {
                KeyValuePair<DateTime, Action> next;
                lock (_pending)
                {
                    if (_pending.Count == 0)
                    {
                        _raising = false;
                        return;
                    }
                    next = _pending.Dequeue();
                }
                TimeSpan wait = next.Key - DateTime.UtcNow;
                if (wait > TimeSpan.Zero)
                {
                    Thread.Sleep(wait);
                }
                try
                {
                    next.Value();
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine("Event handler failed: " + e);
                }
            }
        }
    }
}
