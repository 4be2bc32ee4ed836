using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace DRAVEVIO.Robotics.Paint.Threading
{
    /// <summary>
    /// An event that is signalled per value (for instance a module's change count): Set(value)
    /// signals that value, and WaitOne(timeout, value) waits until that value has been signalled.
    /// A Set that comes before the wait is remembered, so the wait then returns at once; the wait
    /// consumes (resets) the signal. Signalled values nobody waits for are forgotten after the
    /// retention time given to the constructor.
    /// </summary>
    public class ChangeCountResetEvent<T>
    {
        private readonly object m_Lock = new object();
        private readonly Dictionary<T, long> m_Signalled = new Dictionary<T, long>();
        private readonly Stopwatch m_Clock = Stopwatch.StartNew();
        private readonly int m_RetentionMilliseconds;

        /// <summary>
        /// retentionMilliseconds: how long a signalled value is kept for a later WaitOne
        /// (Timeout.Infinite or a negative value keeps it until it is waited for).
        /// </summary>
        public ChangeCountResetEvent(int retentionMilliseconds)
        {
            m_RetentionMilliseconds = retentionMilliseconds;
        }

        /// <summary>Signals value and wakes the threads waiting for it.</summary>
        public void Set(T value)
        {
            lock (m_Lock)
            {
                Purge();
                m_Signalled[value] = m_Clock.ElapsedMilliseconds;
                Monitor.PulseAll(m_Lock);
            }
        }

        /// <summary>
        /// Waits until value is signalled, at most millisecondsTimeout (Timeout.Infinite waits
        /// without limit). Returns true, and resets the signal, when value was signalled; false on
        /// timeout.
        /// </summary>
        public bool WaitOne(int millisecondsTimeout, T value)
        {
            long start = m_Clock.ElapsedMilliseconds;
            lock (m_Lock)
            {
                while (true)
                {
                    Purge();
                    if (m_Signalled.Remove(value))
                    {
                        return true;
                    }
                    int wait = Timeout.Infinite;
                    if (millisecondsTimeout >= 0)
                    {
                        long remaining = millisecondsTimeout - (m_Clock.ElapsedMilliseconds - start);
                        if (remaining <= 0)
                        {
                            return false;
                        }
                        wait = (int)remaining;
                    }
                    Monitor.Wait(m_Lock, wait);
                }
            }
        }

        private void Purge()
        {
            if (m_RetentionMilliseconds < 0 || m_Signalled.Count == 0)
            {
                return;
            }
            long now = m_Clock.ElapsedMilliseconds;
            List<T> old = null;
            foreach (KeyValuePair<T, long> entry in m_Signalled)
            {
                if (now - entry.Value > m_RetentionMilliseconds)
                {
                    if (old == null)
                    {
                        old = new List<T>();
                    }
                    old.Add(entry.Key);
                }
            }
            if (old != null)
            {
                foreach (T key in old)
                {
                    m_Signalled.Remove(key);
                }
            }
        }
    }
}
