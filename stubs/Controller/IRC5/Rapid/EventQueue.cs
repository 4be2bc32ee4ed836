// Part of the stand-in for the robot controller (a device): it delivers its events as a controller does.
using System;
using System.Collections.Generic;
using System.Threading;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// Raises posted events one after another, in the order they were posted, on a pool thread,
    /// each at the soonest the given delay after the call that posted it.
    /// </summary>
    internal sealed class EventQueue
    {
        /// <summary>How long a controller's events take to come over its link.</summary>
        internal const int LinkDelayMilliseconds = 20;

        private readonly Queue<KeyValuePair<DateTime, Action>> _pending = new Queue<KeyValuePair<DateTime, Action>>();
        private readonly int _delayMilliseconds;
        private bool _raising;

        internal EventQueue(int delayMilliseconds)
        {
            _delayMilliseconds = delayMilliseconds;
        }

        internal void Post(Action raise)
        {
            lock (_pending)
            {
                _pending.Enqueue(new KeyValuePair<DateTime, Action>(DateTime.UtcNow.AddMilliseconds(_delayMilliseconds), raise));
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
