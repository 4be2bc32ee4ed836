using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using DRAVEVIO.Robotics.Paint.TPU.Controls.TpuShortcutBar;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// A pendant window. The shell runs its life cycle: TpuInitialize (once, with its configuration),
    /// then on every activation TpuActivate, TpuInitializeData on a worker thread and
    /// TpuInitializeDataFinished on the GUI thread; on deactivation (a child window opens, or the
    /// window closes) TpuDeactivate and TpuDeinitializeData. A child window's end is reported to its
    /// parent through TpuFinishedChildWindow, before the parent is activated again.
    /// </summary>
    public class TpuWindowBase : TpuGuiBase
    {
        private enum InitState
        {
            None,
            Running,
            Done
        }

        private bool m_TpuInitialized;
        private TpuShortcut m_Menu;
        private bool m_MenuLoaded;
        private TpuWindowBase m_ParentWindow;
        private bool m_Active;
        private bool m_Shown;
        private InitState m_InitState = InitState.None;
        private bool m_DeinitAfterInit;
        private int m_Generation;
        private bool m_ViewEnabled = true;
        private int m_EnableViewCalls;
        private bool m_InCanClose;
        private bool m_ShowsRestriction;
        private bool m_PopupBlocked;
        private Control m_ActiveBeforePopup;
        private readonly List<TpuAccessibilityHandler> m_AccessibilityHandlers = new List<TpuAccessibilityHandler>();

        #region Configuration

        /// <summary>Called once by the shell with the window's configuration node; false refuses the window.</summary>
        protected virtual bool TpuInitialize(ITpuApplication iTpuApplication, XmlNode xmlConfiguration)
        {
            m_iTpuApplication = iTpuApplication;
            return true;
        }

        /// <summary>Runs TpuInitialize once; later calls return the first result.</summary>
        public bool Initialize(ITpuApplication iTpuApplication, XmlNode xmlConfiguration)
        {
            if (m_TpuInitialized)
            {
                return true;
            }
            m_iTpuApplication = iTpuApplication;
            bool result = TpuInitialize(iTpuApplication, xmlConfiguration);
            m_TpuInitialized = result;
            return result;
        }

        /// <summary>True after TpuInitialize succeeded.</summary>
        public bool IsTpuInitialized
        {
            get { return m_TpuInitialized; }
        }

        #endregion

        #region Shortcut menu

        /// <summary>The root of the window's shortcut menu (items from the shell's configuration).</summary>
        public TpuShortcut Menu
        {
            get
            {
                if (m_Menu == null)
                {
                    m_Menu = new TpuShortcut(string.Empty, string.Empty);
                    m_Menu.Changed += Menu_Changed;
                }
                if (!m_MenuLoaded && App != null)
                {
                    m_MenuLoaded = true;
                    XmlNode node = App.GetMenuConfiguration(GetType().Name);
                    if (node != null)
                    {
                        m_Menu.Load(node);
                    }
                }
                return m_Menu;
            }
        }

        private void Menu_Changed(object sender, EventArgs e)
        {
            ITpuApplication app = App;
            if (app != null && m_Shown)
            {
                app.InvalidateMenu(this);
            }
        }

        /// <summary>Called when a shortcut of the menu is pressed.</summary>
        public virtual void OnTpuCommand(TpuShortcut sender)
        {
        }

        /// <summary>
        /// Presses a shortcut as the shortcut bar does: a submenu item enters its submenu (or leaves it
        /// when it is the open one), a toggle item flips Selected, then OnTpuCommand is called.
        /// Disabled or unknown items do nothing; returns whether OnTpuCommand was called.
        /// </summary>
        public bool ExecuteShortcut(TpuShortcut item)
        {
            if (item == null || !item.Enabled || !item.Visible)
            {
                return false;
            }
            TpuShortcut root = Menu;
            if (item.HasItems)
            {
                if (item.InSubMenu)
                {
                    root.ActiveMenu = item.Parent;
                }
                else
                {
                    root.ActiveMenu = item;
                }
            }
            else if (item.Toggle)
            {
                item.Selected = !item.Selected;
            }
            OnTpuCommand(item);
            return true;
        }

        /// <summary>Presses the shortcut with this ID (see ExecuteShortcut).</summary>
        public bool ExecuteShortcut(string id)
        {
            return ExecuteShortcut(Menu.GetItem(id));
        }

        #endregion

        #region Windows

        /// <summary>The window that opened this one, or null for a screen.</summary>
        public TpuWindowBase ParentWindow
        {
            get { return m_ParentWindow; }
            internal set { m_ParentWindow = value; }
        }

        /// <summary>Shows a window over this one; its end is reported through TpuFinishedChildWindow.</summary>
        public void TpuShowWindow(TpuWindowBase window)
        {
            TpuShowWindowAsInternal(window);
        }

        /// <summary>Shows a child window over this one; its end is reported through TpuFinishedChildWindow.</summary>
        public void TpuShowWindowAsInternal(TpuWindowBase window)
        {
            if (window == null)
            {
                return;
            }
            ITpuApplication app = App;
            if (app == null)
            {
                throw new InvalidOperationException("No pendant shell to show the window in.");
            }
            if (window.m_iTpuApplication == null)
            {
                window.m_iTpuApplication = app;
            }
            if (!window.m_TpuInitialized)
            {
                if (!window.Initialize(app, null))
                {
                    return;
                }
            }
            app.ShowWindow(window, this);
        }

        /// <summary>Called when a child window of this one has finished.</summary>
        protected virtual void TpuFinishedChildWindow(TpuWindowBase child)
        {
        }

        internal void RaiseFinishedChildWindow(TpuWindowBase child)
        {
            TpuFinishedChildWindow(child);
        }

        /// <summary>Asked before the window closes; false keeps it open.</summary>
        public virtual bool TpuCanCloseWindow()
        {
            return true;
        }

        /// <summary>Closes the window if TpuCanCloseWindow allows it; true when it closed.</summary>
        public bool TryClose()
        {
            if (m_InCanClose)
            {
                return false;
            }
            m_InCanClose = true;
            bool close;
            try
            {
                close = TpuCanCloseWindow();
            }
            finally
            {
                m_InCanClose = false;
            }
            if (close)
            {
                TpuFinishWindow();
            }
            return close;
        }

        /// <summary>Closes the window and returns to its parent (or the shell's menu). Any thread.</summary>
        public override void TpuFinishWindow()
        {
            App?.FinishWindow(this);
        }

        /// <summary>True while the window is shown by the shell.</summary>
        public bool IsShown
        {
            get { return m_Shown; }
            internal set { m_Shown = value; }
        }

        /// <summary>True between activation and deactivation.</summary>
        public bool IsActive
        {
            get { return m_Active; }
        }

        /// <summary>True once TpuInitializeDataFinished has run for the current activation.</summary>
        public bool IsDataInitialized
        {
            get { return m_InitState == InitState.Done && !m_DeinitAfterInit; }
        }

        /// <summary>Activates the window; startData false leaves StartInitializeData to the caller.</summary>
        internal void Activate(bool startData = true)
        {
            if (m_Active)
            {
                return;
            }
            m_Active = true;
            Logging.Log.Guard(RaiseActivate);
            ShowAccessibility();
            if (startData)
            {
                StartInitializeData();
            }
        }

        /// <summary>Starts TpuInitializeData on the job queue; TpuInitializeDataFinished follows on the GUI thread.</summary>
        internal void StartInitializeData()
        {
            if (!m_Active || m_InitState == InitState.Running)
            {
                return;
            }
            m_InitState = InitState.Running;
            m_DeinitAfterInit = false;
            int generation = ++m_Generation;
            EnqueueJob(delegate
            {
                object data = null;
                Logging.Log.Guard(() => data = TpuInitializeData());
                RunOnGui(delegate { InitializeDataDone(generation, data); });
            });
        }

        private void InitializeDataDone(int generation, object data)
        {
            if (generation != m_Generation)
            {
                return;
            }
            if (m_DeinitAfterInit || !m_Active)
            {
                m_DeinitAfterInit = false;
                m_InitState = InitState.None;
                Logging.Log.Guard(TpuDeinitializeData);
                return;
            }
            m_InitState = InitState.Done;
            try
            {
                int enableViewCalls = m_EnableViewCalls;
                TpuInitializeDataFinished(data);
                // A view disabled while the window was activated and its data read is enabled again
                // once the data is there, unless TpuInitializeDataFinished decided otherwise.
                if (!m_ViewEnabled && enableViewCalls == m_EnableViewCalls)
                {
                    EnableView(true);
                }
                if (m_Shown && ActiveControl == null)
                {
                    TpuFocusFirst();
                }
                if (m_Shown && m_Active && !m_PopupBlocked && !ContainsFocus)
                {
                    // The keys come back to a window that could not take the focus while its view
                    // was disabled (e.g. when a child window closed).
                    Focus();
                }
            }
            catch (Exception e)
            {
                Logging.Log.Exception(e);
            }
        }

        /// <summary>Deactivates the window: TpuDeactivate, then TpuDeinitializeData.</summary>
        internal void Deactivate()
        {
            if (!m_Active)
            {
                return;
            }
            m_Active = false;
            Logging.Log.Guard(RaiseDeactivate);
            if (m_InitState == InitState.Running)
            {
                // The data is still being read: deinitialize once that is done.
                m_DeinitAfterInit = true;
            }
            else if (m_InitState == InitState.Done)
            {
                m_InitState = InitState.None;
                Logging.Log.Guard(TpuDeinitializeData);
            }
        }

        /// <summary>Runs on the GUI thread through the shell (or this control).</summary>
        internal void RunOnGui(MethodInvoker action)
        {
            Control invoker = App as Control;
            if (invoker == null || !invoker.IsHandleCreated)
            {
                invoker = IsHandleCreated ? this : null;
            }
            if (invoker == null)
            {
                action();
            }
            else
            {
                invoker.BeginInvoke(action);
            }
        }

        /// <summary>Reads the window's data; runs on a worker thread. The result goes to TpuInitializeDataFinished.</summary>
        protected virtual object TpuInitializeData()
        {
            return null;
        }

        /// <summary>Called on the GUI thread with what TpuInitializeData returned.</summary>
        protected virtual void TpuInitializeDataFinished(object data)
        {
        }

        /// <summary>Releases what TpuInitializeData acquired; called on deactivation.</summary>
        protected virtual void TpuDeinitializeData()
        {
        }

        #endregion

        #region View and accessibility

        /// <summary>
        /// Enables or disables the window's view (the window and its controls take no input while
        /// disabled). A view disabled during activation is enabled again after TpuInitializeDataFinished.
        /// </summary>
        public void EnableView(bool enable)
        {
            if (InvokeRequired && IsHandleCreated)
            {
                BeginInvoke(new MethodInvoker(delegate { EnableView(enable); }));
                return;
            }
            m_EnableViewCalls++;
            m_ViewEnabled = enable;
            UpdateViewEnabled();
        }

        /// <summary>True while a popup over the window blocks it (the window is shown disabled).</summary>
        internal bool PopupBlocked
        {
            get { return m_PopupBlocked; }
            set
            {
                if (m_PopupBlocked != value)
                {
                    if (value)
                    {
                        m_ActiveBeforePopup = ActiveControl;
                    }
                    m_PopupBlocked = value;
                    UpdateViewEnabled();
                    if (!value && m_ActiveBeforePopup != null && ActiveControl != m_ActiveBeforePopup)
                    {
                        // Disabling the window may have moved the focus away.
                        TpuFocusControl(m_ActiveBeforePopup);
                    }
                    if (!value)
                    {
                        m_ActiveBeforePopup = null;
                    }
                }
            }
        }

        private void UpdateViewEnabled()
        {
            // Disabling the window itself keeps each control's own Enabled setting.
            Enabled = m_ViewEnabled && !m_PopupBlocked;
        }

        /// <summary>Adds a handler that restricts the window while the controller is in some state.</summary>
        public void AddAccessibilityHandler(TpuAccessibilityHandler handler)
        {
            if (handler == null || m_AccessibilityHandlers.Contains(handler))
            {
                return;
            }
            m_AccessibilityHandlers.Add(handler);
            handler.AccessibilityChanged += Handler_AccessibilityChanged;
            if (m_Active)
            {
                ShowAccessibility();
            }
        }

        private void Handler_AccessibilityChanged(object sender, EventArgs e)
        {
            RunOnGui(delegate { ShowAccessibility(); });
        }

        /// <summary>Shows the reason of a restriction in the message line while the window is active.</summary>
        internal void ShowAccessibility()
        {
            if (!m_Active)
            {
                return;
            }
            foreach (TpuAccessibilityHandler handler in m_AccessibilityHandlers)
            {
                if (!handler.IsAccessible)
                {
                    m_ShowsRestriction = true;
                    TpuShowMessage(handler.Reason, enumIndicatorType.Warning);
                    return;
                }
            }
            if (m_ShowsRestriction)
            {
                m_ShowsRestriction = false;
                TpuHideMessage();
            }
        }

        #endregion

        #region Keys

        /// <summary>
        /// Base key handling: Cancel leaves an open submenu, else closes the window if
        /// TpuCanCloseWindow allows it.
        /// </summary>
        protected override bool OnTpuKeyDown(TpuKeyEventArgs tpuKey)
        {
            if (tpuKey != null && tpuKey.KeyData == enumKeys.Cancel)
            {
                TpuShortcut root = Menu;
                TpuShortcut active = root.ActiveMenu;
                if (active != null && active != root)
                {
                    ExecuteShortcut(active);
                    return true;
                }
                if (m_InCanClose)
                {
                    return true;
                }
                TryClose();
                return true;
            }
            return base.OnTpuKeyDown(tpuKey);
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (TpuAccessibilityHandler handler in m_AccessibilityHandlers)
                {
                    handler.AccessibilityChanged -= Handler_AccessibilityChanged;
                    handler.Dispose();
                }
                m_AccessibilityHandlers.Clear();
            }
            base.Dispose(disposing);
        }
    }
}
