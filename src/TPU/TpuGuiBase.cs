using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// Common base of pendant windows and popups: string table, resource folder, background jobs,
    /// popups, message line, focus and keys.
    /// </summary>
    public class TpuGuiBase : UserControl
    {
        /// <summary>A background job with one user argument.</summary>
        public delegate void WorkHandler(object user);

        /// <summary>A background job with two user arguments.</summary>
        public delegate void WorkHandler2(object user1, object user2);

        private static ITpuApplication s_DefaultApplication;

        /// <summary>The shell this object lives in (set by TpuInitialize or when it is shown).</summary>
        protected ITpuApplication m_iTpuApplication;

        private readonly Queue<WaitCallback> m_Jobs = new Queue<WaitCallback>();
        private bool m_JobRunning;
        private readonly object m_JobLock = new object();

        public TpuGuiBase()
        {
            BackColor = System.Drawing.Color.White;
        }

        /// <summary>The shell used by objects that were never given one (the last shell created).</summary>
        public static ITpuApplication DefaultApplication
        {
            get { return s_DefaultApplication; }
            set { s_DefaultApplication = value; }
        }

        /// <summary>The shell of this object, or the default shell.</summary>
        internal ITpuApplication App
        {
            get { return m_iTpuApplication ?? s_DefaultApplication; }
            set { m_iTpuApplication = value; }
        }

        #region Strings and resources

        /// <summary>The string table.</summary>
        public TpuResources Resources
        {
            get { return TpuResources.Default; }
        }

        /// <summary>The folder of the program's resource files, with a trailing separator.</summary>
        public string ResourceFolder
        {
            get { return TpuResources.Default.ResourceFolder; }
        }

        /// <summary>The text of a key of the string table.</summary>
        public string GetString(string key)
        {
            return TpuResources.Default.GetString(key);
        }

        /// <summary>The text of an enum value ("&lt;enum full name&gt;.&lt;member&gt;").</summary>
        public string GetString(Enum value)
        {
            return TpuResources.Default.GetString(value);
        }

        #endregion

        #region Background jobs

        /// <summary>
        /// Runs a job on a worker thread. The jobs of one window run one after another, in the order
        /// queued; an exception is logged.
        /// </summary>
        public void QueueJob(WorkHandler job, object user)
        {
            if (job == null)
            {
                return;
            }
            EnqueueJob(delegate { job(user); });
        }

        /// <summary>Runs a job with two arguments on a worker thread (see QueueJob).</summary>
        public void QueueJob2(WorkHandler2 job, object user1, object user2)
        {
            if (job == null)
            {
                return;
            }
            EnqueueJob(delegate { job(user1, user2); });
        }

        internal void EnqueueJob(WaitCallback job)
        {
            lock (m_JobLock)
            {
                m_Jobs.Enqueue(job);
                if (m_JobRunning)
                {
                    return;
                }
                m_JobRunning = true;
            }
            ThreadPool.QueueUserWorkItem(RunJobs);
        }

        /// <summary>True while a job is queued or running.</summary>
        public bool IsBusy
        {
            get
            {
                lock (m_JobLock)
                {
                    return m_JobRunning || m_Jobs.Count > 0;
                }
            }
        }

        private void RunJobs(object state)
        {
            while (true)
            {
                WaitCallback job;
                lock (m_JobLock)
                {
                    if (m_Jobs.Count == 0)
                    {
                        m_JobRunning = false;
                        return;
                    }
                    job = m_Jobs.Dequeue();
                }
                Logging.Log.Guard(() => job(null));
            }
        }

        /// <summary>Runs the action on the GUI thread: at once when already on it, otherwise through BeginInvoke.</summary>
        public void InvokeIfNeeded<T>(Action<T> action, T arg)
        {
            if (action == null)
            {
                return;
            }
            if (InvokeRequired && IsHandleCreated)
            {
                BeginInvoke(action, arg);
            }
            else
            {
                action(arg);
            }
        }

        #endregion

        #region Popups and messages

        /// <summary>Shows a popup over this window or popup; TpuPopupFinished tells when it closes.</summary>
        public void TpuShowPopup(TpuPopupBase popup)
        {
            if (popup == null)
            {
                return;
            }
            ITpuApplication app = App;
            if (app == null)
            {
                throw new InvalidOperationException("No pendant shell to show the popup in.");
            }
            popup.App = app;
            app.ShowPopup(popup, this);
        }

        /// <summary>Called when a popup shown by this object has finished.</summary>
        protected virtual void TpuPopupFinished(TpuPopupBase tpuPopup)
        {
        }

        internal void RaisePopupFinished(TpuPopupBase popup)
        {
            TpuPopupFinished(popup);
        }

        /// <summary>Shows a text in the message line.</summary>
        public void TpuShowMessage(string text)
        {
            TpuShowMessage(text, enumIndicatorType.Info);
        }

        /// <summary>Shows a text of the given kind in the message line (any thread).</summary>
        public void TpuShowMessage(string text, enumIndicatorType type)
        {
            App?.ShowMessage(text, type);
        }

        /// <summary>Shows the waiting indicator (any thread).</summary>
        public void TpuShowWaitingMessage()
        {
            TpuShowWaitingMessage(enumIndicatorText.Loading);
        }

        /// <summary>Shows the waiting indicator with a text (any thread).</summary>
        public void TpuShowWaitingMessage(enumIndicatorText text)
        {
            App?.ShowWaitingMessage(text);
        }

        /// <summary>Hides the message line and the waiting indicator (any thread).</summary>
        public void TpuHideMessage()
        {
            App?.HideMessage();
        }

        #endregion

        #region Life cycle, focus and keys

        /// <summary>Called when the window or popup becomes the active one.</summary>
        protected virtual void TpuActivate()
        {
        }

        /// <summary>Called when the window or popup stops being the active one.</summary>
        protected virtual void TpuDeactivate()
        {
        }

        internal void RaiseActivate()
        {
            TpuActivate();
        }

        internal void RaiseDeactivate()
        {
            TpuDeactivate();
        }

        /// <summary>Closes this window or popup.</summary>
        public virtual void TpuFinishWindow()
        {
        }

        /// <summary>
        /// Gives the focus to a control of this window or popup; it also becomes the ActiveControl
        /// that pendant keys go to, even while the shell is not shown.
        /// </summary>
        public void TpuFocusControl(Control control)
        {
            if (control == null || control.IsDisposed)
            {
                return;
            }
            if (control.CanFocus)
            {
                control.Focus();
            }
            if (ActiveControl != control && Contains(control))
            {
                try
                {
                    ActiveControl = control;
                }
                catch (ArgumentException)
                {
                    // Not a child that can be activated.
                }
            }
        }

        /// <summary>
        /// Gives the focus to the first control in tab order that takes pendant keys (a pendant
        /// control that can take the focus, else any control with a tab stop).
        /// </summary>
        public virtual void TpuFocusFirst()
        {
            Control first = FindFirstFocusable(this, true);
            if (first == null)
            {
                first = FindFirstFocusable(this, false);
            }
            if (first != null)
            {
                TpuFocusControl(first);
            }
        }

        private static Control FindFirstFocusable(Control parent, bool tpuOnly)
        {
            List<Control> children = new List<Control>();
            foreach (Control child in parent.Controls)
            {
                children.Add(child);
            }
            children.Sort(delegate(Control a, Control b) { return a.TabIndex.CompareTo(b.TabIndex); });
            foreach (Control child in children)
            {
                if (!child.Enabled)
                {
                    continue;
                }
                TpuControlBase tpu = child as TpuControlBase;
                if (tpu != null)
                {
                    if (tpu.TpuCanFocus)
                    {
                        return tpu;
                    }
                }
                else if (!tpuOnly && child.TabStop && !(child is Label))
                {
                    return child;
                }
                if (tpu == null && child.Controls.Count > 0)
                {
                    Control inner = FindFirstFocusable(child, tpuOnly);
                    if (inner != null)
                    {
                        return inner;
                    }
                }
            }
            return null;
        }

        /// <summary>True while the pendant key is held down.</summary>
        public bool TpuKeyPressed(enumKeys key)
        {
            ITpuApplication app = App;
            return app != null && app.TpuKeyPressed(key);
        }

        /// <summary>A pendant key went down; true when consumed.</summary>
        protected virtual bool OnTpuKeyDown(TpuKeyEventArgs tpuKey)
        {
            return false;
        }

        /// <summary>A pendant key was typed (after OnTpuKeyDown did not consume it); true when consumed.</summary>
        protected virtual bool OnTpuKeyChar(TpuKeyEventArgs tpuKey)
        {
            return false;
        }

        /// <summary>
        /// Sends a key through OnTpuKeyDown, then OnTpuKeyChar; a key neither used goes to the focused
        /// pendant control (grid, list, button...).
        /// </summary>
        internal bool DispatchKey(TpuKeyEventArgs tpuKey)
        {
            if (OnTpuKeyDown(tpuKey))
            {
                return true;
            }
            if (OnTpuKeyChar(tpuKey))
            {
                return true;
            }
            return TpuControlBase.ForwardTpuKey(this, tpuKey);
        }

        #endregion
    }
}
