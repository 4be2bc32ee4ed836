/*
 * Runs a fixed 640x480 pendant shell that hosts windows and popups as two stacks in one content
 * panel: the last entry of each list is the active one and is the only one that gets keys. The
 * constructor makes this shell the default for all windows, loads the XML configuration (an empty
 * root when the file is missing), registers its objects with the DataManager, builds the chrome
 * and main menu buttons and creates the handle. Public calls that return a value marshal with a
 * blocking Invoke, while show, finish and message calls are posted with BeginInvoke and return at
 * once. Keys go from ProcessCmdKey through TpuKeyDown to the top popup or window, then execution
 * keys go to the controller on the thread pool. Every change to either stack is followed by
 * UpdateChrome, which refreshes the title, Close button, shortcut bar and popup blocking.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DRAVEVIO.Robotics.Paint.TPU.Controls.TpuShortcutBar;
using IRC5 = global::DRAVEVIO.Robotics.Paint.Controller.IRC5;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// The pendant shell: a 640x480 form that reads its configuration XML, shows a main menu of the
    /// configured screens, hosts the open window (full size, children over their parent), its popups,
    /// the message line and the shortcut bar, maps the keyboard to pendant keys and sends the
    /// program-execution keys to the controller.
    /// </summary>
    /// <remarks>
    /// Configuration:
    /// <code>
    /// &lt;TpuApplication&gt;
    ///   &lt;Screens&gt;&lt;Screen Name="ProgramEditor" Class="...TpuWndEditor" Text="Program Editor"/&gt;...&lt;/Screens&gt;
    ///   &lt;Objects&gt;&lt;Object Name="TpuWndDefineTool" Class="...TpuWndDefineTool"/&gt;...&lt;/Objects&gt;
    ///   &lt;Menus&gt;&lt;Menu Window="TpuWndEditor"&gt;&lt;Shortcut ID="Edit"&gt;&lt;Shortcut ID="Edit.Copy"/&gt;...
    /// </code>
    /// A test creates the shell with <c>new TpuApplication(controller, configPath)</c> (no
    /// Application.Run needed), opens a screen with <c>OpenScreen(name)</c>, waits for its data with
    /// <c>WaitForIdle()</c> and reads <c>ActiveWindow</c> / <c>ActivePopup</c>.
    /// </remarks>
    public class TpuApplication : Form, ITpuApplication
    {
        /// <summary>
        /// The newest shell constructed; ActiveChildScreen reads it, and Dispose clears it only
        /// while it still points to that shell.
        /// </summary>
        private static TpuApplication s_Current;

        /// <summary>
        /// May be null; SendToController then returns false for every key, so execution keys are
        /// left to the windows and the main menu.
        /// </summary>
        private readonly IRC5.Controller m_Controller;
        private readonly XmlDocument m_Configuration = new XmlDocument();
        private readonly DataManager m_DataManager;
        /// <summary>
        /// Stack of shown windows: index 0 is the screen opened from the main menu, children are
        /// pushed above their parent, and the last entry is ActiveWindow.
        /// </summary>
        private readonly List<TpuWindowBase> m_Windows = new List<TpuWindowBase>();
        /// <summary>
        /// Stack of shown popups; the last entry is ActivePopup. While any entry exists,
        /// UpdatePopupBlocking blocks all windows and the shortcut bar.
        /// </summary>
        private readonly List<TpuPopupBase> m_Popups = new List<TpuPopupBase>();
        /// <summary>
        /// Windows created by OpenScreen. Only these are disposed by RemoveWindow; other windows
        /// stay alive and can be shown again.
        /// </summary>
        private readonly HashSet<TpuWindowBase> m_Screens = new HashSet<TpuWindowBase>();
        /// <summary>
        /// Windows whose layout was already scaled. Entries are only ever added, so a window shown
        /// a second time is not scaled again.
        /// </summary>
        private readonly HashSet<TpuWindowBase> m_Scaled = new HashSet<TpuWindowBase>();
        /// <summary>
        /// Keys set as held through SetKeyPressed. m_KeyLock guards them, so they can be set and
        /// read from different threads.
        /// </summary>
        private readonly HashSet<enumKeys> m_PressedKeys = new HashSet<enumKeys>();
        private readonly object m_KeyLock = new object();

        private readonly Panel m_TitleBar;
        private readonly Label m_Title;
        private readonly Button m_CloseButton;
        private readonly Panel m_Content;
        private readonly Panel m_MainMenu;
        /// <summary>
        /// The button of the screen opened last. It stays null until OpenScreen finds a button
        /// named after the screen.
        /// </summary>
        private Control m_MainMenuFocus;
        private readonly Label m_MessageLine;
        private readonly TpuShortcutBarControl m_ShortcutBar;

        /// <summary>
        /// Copy of the message line text, readable through MessageText without touching the label.
        /// </summary>
        private string m_MessageText = string.Empty;

        /// <summary>The shell on the controller, with the given configuration file.</summary>
        public TpuApplication(IRC5.Controller controller, string configPath)
        {
            m_Controller = controller;
            // Set before any window is created, because each TpuWindowBaseRobot copies
            // DefaultController in its constructor; a window built earlier falls back to the
            // default only while its own controller is null.
            TpuWindowBaseRobot.DefaultController = controller;
            TpuGuiBase.DefaultApplication = this;
            s_Current = this;
            // Created after the statics are set and before RegisterObjects, which feeds it the
            // configuration's Object entries.
            m_DataManager = new DataManager(this);

            // With no resolver, external DTDs and entities referenced by the configuration file
            // are not fetched.
            m_Configuration.XmlResolver = null;
            // With a null path or a missing file the root stays empty, so every XPath selection
            // below finds nothing: no screens, objects or menus. A file that exists but is not
            // valid XML throws from Load.
            if (configPath != null && File.Exists(configPath))
            {
                m_Configuration.Load(configPath);
            }
            else
            {
                m_Configuration.LoadXml("<TpuApplication/>");
            }
            RegisterObjects();

            SuspendLayout();
            Text = GetString("Application.Title");
            // 640x480 minus the title bar (26), message line (22) and shortcut bar (40) leaves 392
            // pixels of height for windows and popups.
            ClientSize = new Size(640, 480);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            KeyPreview = true;
            BackColor = Color.White;

            m_Content = new Panel();
            m_Content.Name = "content";
            m_Content.Dock = DockStyle.Fill;
            m_Content.BackColor = Color.White;

            m_TitleBar = new Panel();
            m_TitleBar.Name = "titleBar";
            m_TitleBar.Dock = DockStyle.Top;
            m_TitleBar.Height = 26;
            m_TitleBar.BackColor = Color.FromArgb(40, 70, 120);

            m_Title = new Label();
            m_Title.Name = "lblTitle";
            m_Title.Dock = DockStyle.Fill;
            m_Title.ForeColor = Color.White;
            m_Title.TextAlign = ContentAlignment.MiddleLeft;
            m_Title.Font = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold);

            m_CloseButton = new Button();
            m_CloseButton.Name = "btnClose";
            m_CloseButton.Dock = DockStyle.Right;
            m_CloseButton.Width = 80;
            m_CloseButton.Text = GetString("Close");
            m_CloseButton.FlatStyle = FlatStyle.Flat;
            m_CloseButton.ForeColor = Color.White;
            m_CloseButton.TabStop = false;
            m_CloseButton.Click += delegate { CloseActiveWindow(); };

            // Later-added controls dock first, so the Close button takes the right edge and the
            // label fills what remains.
            m_TitleBar.Controls.Add(m_Title);
            m_TitleBar.Controls.Add(m_CloseButton);

            m_MessageLine = new Label();
            m_MessageLine.Name = "lblMessage";
            m_MessageLine.Dock = DockStyle.Bottom;
            m_MessageLine.Height = 22;
            m_MessageLine.TextAlign = ContentAlignment.MiddleLeft;
            m_MessageLine.BackColor = Color.FromArgb(245, 245, 245);

            m_ShortcutBar = new TpuShortcutBarControl();
            m_ShortcutBar.Name = "shortcutBar";
            m_ShortcutBar.Dock = DockStyle.Bottom;
            m_ShortcutBar.Height = 40;
            m_ShortcutBar.ShortcutPressed += ShortcutBar_ShortcutPressed;

            m_MainMenu = new Panel();
            m_MainMenu.Name = "mainMenu";
            m_MainMenu.Dock = DockStyle.Fill;
            // The buttons are built once, from the configuration loaded above.
            BuildMainMenu();
            m_Content.Controls.Add(m_MainMenu);

            // The content panel is added first so it docks last and fills the space left by the
            // others. The shortcut bar, added after the message line, docks first and sits at the
            // very bottom, with the message line just above it.
            Controls.Add(m_Content);
            Controls.Add(m_TitleBar);
            Controls.Add(m_MessageLine);
            Controls.Add(m_ShortcutBar);
            ResumeLayout(false);

            // The handle exists from the start, so that windows can marshal to the GUI thread even
            // when the form is never shown (tests).
            CreateHandle();
            // With no window shown, this shows the main menu, its title and no Close button.
            UpdateChrome();
        }

        #region Properties

        /// <summary>The folder of the program.</summary>
        public static string ProgramFolder
        {
            get { return Path.GetDirectoryName(typeof(TpuApplication).Assembly.Location); }
        }

        /// <summary>The window on top in the current shell (a screen or a child window), or null.</summary>
        public static TpuWindowBase ActiveChildScreen
        {
            get
            {
                // Null before any shell exists and after the current one is disposed.
                TpuApplication app = s_Current;
                return app == null ? null : app.ActiveWindow;
            }
        }

        public DataManager DataManager
        {
            get { return m_DataManager; }
        }

        /// <summary>The window on top, or null while the main menu is shown.</summary>
        public TpuWindowBase ActiveWindow
        {
            get { return m_Windows.Count == 0 ? null : m_Windows[m_Windows.Count - 1]; }
        }

        /// <summary>The popup on top, or null.</summary>
        public TpuPopupBase ActivePopup
        {
            get { return m_Popups.Count == 0 ? null : m_Popups[m_Popups.Count - 1]; }
        }

        /// <summary>The text of the message line.</summary>
        public string MessageText
        {
            get { return m_MessageText; }
        }

        #endregion

        #region Configuration and screens

        private string GetString(string key)
        {
            return TpuResources.Default.GetString(key);
        }

        private void RegisterObjects()
        {
            foreach (XmlNode node in m_Configuration.SelectNodes("/TpuApplication/Objects/Object"))
            {
                XmlElement element = node as XmlElement;
                if (element != null && element.HasAttribute("Name"))
                {
                    // Class falls back to Name when the element has no Class attribute; elements
                    // without a Name are skipped.
                    string className = element.HasAttribute("Class") ? element.GetAttribute("Class") : element.GetAttribute("Name");
                    m_DataManager.Register(element.GetAttribute("Name"), className, element);
                }
            }
        }

        /// <summary>
        /// Queries the XML again on each access; the list order is document order, which is also
        /// the menu order.
        /// </summary>
        private IList<XmlElement> ScreenElements
        {
            get
            {
                List<XmlElement> screens = new List<XmlElement>();
                foreach (XmlNode node in m_Configuration.SelectNodes("/TpuApplication/Screens/Screen"))
                {
                    XmlElement element = node as XmlElement;
                    if (element != null)
                    {
                        screens.Add(element);
                    }
                }
                return screens;
            }
        }

        /// <summary>The names of the configured screens, in menu order.</summary>
        public IList<string> ScreenNames
        {
            get
            {
                List<string> names = new List<string>();
                foreach (XmlElement element in ScreenElements)
                {
                    names.Add(element.GetAttribute("Name"));
                }
                return names;
            }
        }

        /// <summary>The configuration element of a screen, by its Name, its Text or its class (full or simple) name.</summary>
        public XmlElement GetScreenConfiguration(string name)
        {
            // The first Screen in document order whose Name, Text, full class or simple class
            // matches wins. Name and Text compare case-insensitively, class names
            // case-sensitively.
            foreach (XmlElement element in ScreenElements)
            {
                string className = element.GetAttribute("Class");
                // "A.B.TpuWndEditor" gives "TpuWndEditor"; with no dot, LastIndexOf returns -1, so
                // the whole name is kept.
                string simpleName = className.Substring(className.LastIndexOf('.') + 1);
                if (string.Equals(element.GetAttribute("Name"), name, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(element.GetAttribute("Text"), name, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(className, name, StringComparison.Ordinal) ||
                    string.Equals(simpleName, name, StringComparison.Ordinal))
                {
                    return element;
                }
            }
            return null;
        }

        /// <summary>
        /// The first Menu whose Window attribute equals the name exactly is returned; null when
        /// none does.
        /// </summary>
        public XmlNode GetMenuConfiguration(string windowClassName)
        {
            foreach (XmlNode node in m_Configuration.SelectNodes("/TpuApplication/Menus/Menu"))
            {
                XmlElement element = node as XmlElement;
                if (element != null && element.GetAttribute("Window") == windowClassName)
                {
                    return element;
                }
            }
            return null;
        }

        private void BuildMainMenu()
        {
            m_MainMenu.Controls.Clear();
            // Buttons are 40 high and placed every 50 pixels from y=20, so the third button starts
            // at 120.
            int y = 20;
            foreach (XmlElement element in ScreenElements)
            {
                // Declared inside the loop, so each click handler captures its own screen name.
                string name = element.GetAttribute("Name");
                Button button = new Button();
                button.Name = "screen_" + name;
                button.Text = element.HasAttribute("Text") ? element.GetAttribute("Text") : name;
                button.Location = new Point(20, y);
                button.Size = new Size(260, 40);
                button.Click += delegate { OpenScreen(name); };
                m_MainMenu.Controls.Add(button);
                y += 50;
            }
        }

        /// <summary>
        /// Creates a configured screen by its class name, initialises it with its configuration node
        /// (TpuInitialize) and shows it full size; any open screen is closed first. Returns the window,
        /// or null when the name is unknown or TpuInitialize refused. Its data is read on a worker
        /// thread: WaitForIdle() waits for it.
        /// </summary>
        public TpuWindowBase OpenScreen(string name)
        {
            if (InvokeRequired)
            {
                // Invoke blocks the worker until the GUI thread has opened the screen, then
                // returns the window.
                return (TpuWindowBase)Invoke(new Func<string, TpuWindowBase>(OpenScreen), name);
            }
            XmlElement element = GetScreenConfiguration(name);
            if (element == null)
            {
                return null;
            }
            // The type must derive from TpuWindowBase; otherwise an error goes to the message line
            // and the main menu stays.
            Type type = DataManager.FindType(element.GetAttribute("Class"));
            if (type == null || !typeof(TpuWindowBase).IsAssignableFrom(type))
            {
                ShowMessage(string.Format(GetString("ScreenNotFound"), element.GetAttribute("Class")), enumIndicatorType.Error);
                return null;
            }
            // Closes the current screen before the new one is created, so a refused initialisation
            // leaves the main menu showing.
            CloseAllWindows();
            // The indexer looks up the button key; it finds the button only when name is the
            // screen's Name, otherwise the field becomes null.
            m_MainMenuFocus = m_MainMenu.Controls["screen_" + name];
            // Needs a public parameterless constructor; Activator throws without one.
            TpuWindowBase window = (TpuWindowBase)Activator.CreateInstance(type);
            if (!window.Initialize(this, element))
            {
                // A refused screen is never shown or recorded, so it is disposed here.
                window.Dispose();
                return null;
            }
            if (string.IsNullOrEmpty(window.Text))
            {
                window.Text = element.HasAttribute("Text") ? element.GetAttribute("Text") : name;
            }
            // Recording the screen makes RemoveWindow dispose it when it closes.
            m_Screens.Add(window);
            // No parent: the screen goes to the bottom of the now empty stack.
            ShowWindow(window, null);
            return window;
        }

        /// <summary>Closes every window and popup without asking, and shows the main menu.</summary>
        public void CloseAllWindows()
        {
            // Popups go first, then windows from the top down. report is false, so no
            // PopupFinished or child-finished callbacks run and no window is reactivated.
            while (m_Popups.Count > 0)
            {
                RemovePopup(m_Popups[m_Popups.Count - 1], false);
            }
            while (m_Windows.Count > 0)
            {
                RemoveWindow(m_Windows[m_Windows.Count - 1], false);
            }
            UpdateChrome();
        }

        /// <summary>Asks the top popup or window to close (Close button); true when it closed.</summary>
        public bool CloseActiveWindow()
        {
            // Invoke returns the result to a worker thread after the GUI thread has handled it.
            if (InvokeRequired)
            {
                return (bool)Invoke(new Func<bool>(CloseActiveWindow));
            }
            // A popup is closed by sending it Cancel. It counts as closed when it is no longer
            // shown after the key.
            if (m_Popups.Count > 0)
            {
                TpuPopupBase popup = ActivePopup;
                popup.DispatchKey(new TpuKeyEventArgs(enumKeys.Cancel));
                return !popup.IsShown;
            }
            TpuWindowBase window = ActiveWindow;
            if (window == null)
            {
                return false;
            }
            // The window decides; TryClose can refuse, for example to ask first.
            return window.TryClose();
        }

        #endregion

        #region Windows

        /// <summary>
        /// Called off the GUI thread, it is posted and returns before the window is shown.
        /// </summary>
        public void ShowWindow(TpuWindowBase window, TpuWindowBase parent)
        {
            if (window == null)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(delegate { ShowWindow(window, parent); }));
                return;
            }
            // A window already on the stack is not moved or shown twice.
            if (window.IsShown)
            {
                return;
            }
            // A parent that is not shown is dropped. On close the window then takes the no-parent
            // path in RemoveWindow.
            if (parent != null && !parent.IsShown)
            {
                parent = null;
            }
            window.App = this;
            window.ParentWindow = parent;
            // A window shown without OpenScreen is initialised with no configuration node; the
            // result is not checked.
            if (!window.IsTpuInitialized)
            {
                window.Initialize(this, null);
            }
            // The window below is deactivated and hidden but stays on the stack, so it can come
            // back when this one closes.
            TpuWindowBase below = ActiveWindow;
            if (below != null)
            {
                below.Deactivate();
                below.Visible = false;
            }
            m_MainMenu.Visible = false;
            if (m_Scaled.Add(window))
            {
                // Windows are laid out for half the pendant's screen: their layout is scaled up once
                // to fill the content area (the form less its title, message line and shortcut bar).
                int height = ClientSize.Height - m_TitleBar.Height - m_MessageLine.Height - m_ShortcutBar.Height;
                // Example: a window designed at 320x196 gets factors 640/320 = 2 and 392/196 = 2
                // and fills the content area.
                window.Scale(new SizeF((float)ClientSize.Width / window.Width, (float)height / window.Height));
            }
            window.Dock = DockStyle.Fill;
            window.Visible = true;
            m_Content.Controls.Add(window);
            // Brings the new window in front of the hidden windows and the main menu in the same
            // panel.
            window.BringToFront();
            // Reading Handle creates the window's native handle now if it does not exist yet,
            // before the window is marked shown.
            IntPtr handle = window.Handle;
            // The window is marked shown and pushed before UpdateChrome, so the title and shortcut
            // bar take the new top window.
            window.IsShown = true;
            m_Windows.Add(window);
            UpdateChrome();
            window.Activate();
            // Activate may open a popup or another window; focus is set only when this window is
            // still on top with no popup over it.
            if (ActiveWindow == window && m_Popups.Count == 0)
            {
                window.Focus();
                if (window.ActiveControl == null)
                {
                    window.TpuFocusFirst();
                }
            }
        }

        public void FinishWindow(TpuWindowBase window)
        {
            if (window == null)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(delegate { FinishWindow(window); }));
                return;
            }
            // Finishing a window that is not shown, or finishing it twice, returns here.
            if (!window.IsShown)
            {
                return;
            }
            RemoveWindow(window, true);
            UpdateChrome();
        }

        /// <summary>Removes a window (and whatever is shown above it); tells and reactivates the parent when report is true.</summary>
        private void RemoveWindow(TpuWindowBase window, bool report)
        {
            // A window not on the stack is ignored.
            int index = m_Windows.IndexOf(window);
            if (index < 0)
            {
                return;
            }
            // Popups of this window or of windows above it go first, then the windows above it.
            for (int i = m_Popups.Count - 1; i >= 0; i--)
            {
                TpuWindowBase owner = OwnerWindow(m_Popups[i]);
                if (owner == null || m_Windows.IndexOf(owner) >= index)
                {
                    RemovePopup(m_Popups[i], false);
                }
            }
            // Windows above are removed without reporting; each nested call clears its own popups
            // first.
            while (m_Windows.Count - 1 > index)
            {
                RemoveWindow(m_Windows[m_Windows.Count - 1], false);
            }

            window.Deactivate();
            m_Windows.Remove(window);
            // Marked not shown before it leaves the panel, so later calls for this window return
            // early.
            window.IsShown = false;
            m_Content.Controls.Remove(window);

            // Read before a possible Dispose below.
            TpuWindowBase parent = window.ParentWindow;
            if (m_Screens.Remove(window))
            {
                window.Dispose();
            }
            // Without report nothing is reactivated; CloseAllWindows and the nested removals above
            // rely on this.
            if (!report)
            {
                return;
            }
            // The parent is brought back only when it is the new top window.
            if (parent != null && parent.IsShown && ActiveWindow == parent)
            {
                parent.Visible = true;
                parent.BringToFront();
                UpdateChrome();
                // Activated first, then told about the child, then its data is read again, unless
                // it opened another window or finished meanwhile.
                parent.Activate(false);
                // A failing handler is logged so the stacks and chrome stay consistent.
                try
                {
                    parent.RaiseFinishedChildWindow(window);
                }
                catch (Exception e)
                {
                    Logging.Log.Exception(e);
                }
                // Rechecked because the handler may have opened a window or popup, or finished the
                // parent.
                if (parent.IsShown && ActiveWindow == parent && parent.IsActive)
                {
                    // The parent reads its data again after the child has finished.
                    parent.StartInitializeData();
                    if (m_Popups.Count == 0)
                    {
                        parent.Focus();
                    }
                }
            }
            else if (ActiveWindow != null && !ActiveWindow.IsActive)
            {
                TpuWindowBase top = ActiveWindow;
                top.Visible = true;
                top.BringToFront();
                top.Activate();
            }
        }

        /// <summary>
        /// Follows the Owner chain through nested popups to the window at its end; null when the
        /// chain ends at anything else.
        /// </summary>
        private static TpuWindowBase OwnerWindow(TpuPopupBase popup)
        {
            TpuGuiBase owner = popup.Owner;
            while (owner is TpuPopupBase)
            {
                owner = ((TpuPopupBase)owner).Owner;
            }
            return owner as TpuWindowBase;
        }

        #endregion

        #region Popups

        public void ShowPopup(TpuPopupBase popup, TpuGuiBase owner)
        {
            if (popup == null)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(delegate { ShowPopup(popup, owner); }));
                return;
            }
            // A popup that is already shown is not shown twice.
            if (popup.IsShown)
            {
                return;
            }
            popup.App = this;
            popup.Owner = owner;
            // Not docked, so the popup keeps its own size and is placed by CenterPopup.
            popup.Dock = DockStyle.None;
            popup.Visible = true;
            m_Content.Controls.Add(popup);
            CenterPopup(popup);
            popup.BringToFront();
            // Creates the popup's native handle now if needed, before it is marked shown.
            IntPtr handle = popup.Handle;
            popup.IsShown = true;
            m_Popups.Add(popup);
            // UpdateChrome blocks the windows and the shortcut bar while this popup is open.
            UpdateChrome();
            try
            {
                // A failing activation is logged, so the popup stays shown and registered.
                popup.RaiseActivate();
            }
            catch (Exception e)
            {
                Logging.Log.Exception(e);
            }
            // The activation may already have stacked another popup; only the top one takes focus.
            if (ActivePopup == popup)
            {
                popup.Focus();
                if (popup.ActiveControl == null)
                {
                    popup.TpuFocusFirst();
                }
            }
        }

        private void CenterPopup(TpuPopupBase popup)
        {
            Size area = m_Content.ClientSize;
            // Max(0, …) pins a popup larger than the area to the top left. Example: a 300x200
            // popup in a 640x392 area goes to (170, 96).
            int x = System.Math.Max(0, (area.Width - popup.Width) / 2);
            int y = System.Math.Max(0, (area.Height - popup.Height) / 2);
            popup.Location = new Point(x, y);
        }

        public void FinishPopup(TpuPopupBase popup)
        {
            if (popup == null)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(delegate { FinishPopup(popup); }));
                return;
            }
            // A second finish of the same popup returns here.
            if (!popup.IsShown)
            {
                return;
            }
            RemovePopup(popup, true);
            UpdateChrome();
        }

        /// <summary>
        /// report is true only when called from FinishPopup; closing a window removes its popups
        /// silently.
        /// </summary>
        private void RemovePopup(TpuPopupBase popup, bool report)
        {
            // A popup that is not in the list ends here.
            if (!m_Popups.Remove(popup))
            {
                return;
            }
            try
            {
                popup.RaiseDeactivate();
            }
            catch (Exception e)
            {
                Logging.Log.Exception(e);
            }
            popup.IsShown = false;
            m_Content.Controls.Remove(popup);
            // The next popup comes to the front, ahead of the windows and the main menu.
            if (m_Popups.Count > 0)
            {
                ActivePopup.BringToFront();
            }
            // Blocking lifts once the last popup is gone.
            UpdatePopupBlocking();
            // The owner is told after the popup has left the stack, so the owner can show another
            // popup from its handler.
            if (report && popup.Owner != null)
            {
                try
                {
                    popup.Owner.RaisePopupFinished(popup);
                }
                catch (Exception e)
                {
                    Logging.Log.Exception(e);
                }
            }
            // The handler may have changed the stacks, so focus goes to whatever is on top now.
            if (m_Popups.Count > 0)
            {
                ActivePopup.Focus();
            }
            else if (ActiveWindow != null)
            {
                ActiveWindow.Focus();
            }
        }

        #endregion

        #region Messages

        public void ShowMessage(string text, enumIndicatorType type)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(delegate { ShowMessage(text, type); }));
                return;
            }
            // null is shown as an empty line.
            m_MessageText = text ?? string.Empty;
            m_MessageLine.Text = m_MessageText;
            switch (type)
            {
                case enumIndicatorType.Error:
                    m_MessageLine.ForeColor = Color.Red;
                    break;
                case enumIndicatorType.Warning:
                    m_MessageLine.ForeColor = Color.DarkOrange;
                    break;
                case enumIndicatorType.OK:
                    m_MessageLine.ForeColor = Color.DarkGreen;
                    break;
                default:
                    m_MessageLine.ForeColor = Color.Black;
                    break;
            }
            // Resets the wait cursor that ShowWaitingMessage sets.
            Cursor = Cursors.Default;
        }

        public void ShowWaitingMessage(enumIndicatorText text)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(delegate { ShowWaitingMessage(text); }));
                return;
            }
            // The text comes from the resource key "Indicator." plus the enum member name.
            m_MessageText = GetString("Indicator." + text.ToString());
            m_MessageLine.Text = m_MessageText;
            m_MessageLine.ForeColor = Color.Navy;
            Cursor = Cursors.WaitCursor;
        }

        public void HideMessage()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(HideMessage));
                return;
            }
            m_MessageText = string.Empty;
            m_MessageLine.Text = string.Empty;
            // Ends any wait cursor as well.
            Cursor = Cursors.Default;
        }

        #endregion

        #region Shortcut bar and title

        public void InvalidateMenu(TpuWindowBase window)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(delegate { InvalidateMenu(window); }));
                return;
            }
            // Only the top window's menu is rebuilt now; other windows get theirs through
            // UpdateChrome when they come back on top.
            if (window == ActiveWindow)
            {
                m_ShortcutBar.Rebuild();
            }
        }

        private void UpdateChrome()
        {
            TpuWindowBase window = ActiveWindow;
            if (window == null)
            {
                // The message line belongs to the windows: the main menu starts without one.
                HideMessage();
                m_MainMenu.Visible = true;
                m_MainMenu.BringToFront();
                // The focus goes back to the screen's button, or no key would reach the main menu.
                if (m_MainMenuFocus != null)
                {
                    m_MainMenuFocus.Focus();
                }
                m_Title.Text = GetString("MainMenu");
                m_CloseButton.Visible = false;
                m_ShortcutBar.ShortcutMenu = null;
            }
            else
            {
                TpuWindowBase screen = m_Windows[0];
                // Example: screen "Program Editor" with child "Define Tool" gives "Program Editor
                // - Define Tool"; a child with empty Text shows only the screen's title.
                m_Title.Text = screen == window || string.IsNullOrEmpty(window.Text) ? screen.Text : screen.Text + " - " + window.Text;
                m_CloseButton.Visible = true;
                // A different menu is swapped in; the same menu is rebuilt so changes made to it
                // appear.
                if (m_ShortcutBar.ShortcutMenu != window.Menu)
                {
                    m_ShortcutBar.ShortcutMenu = window.Menu;
                }
                else
                {
                    m_ShortcutBar.Rebuild();
                }
            }
            UpdatePopupBlocking();
        }

        /// <summary>While a popup is open, the windows below it and the shortcut bar take no input.</summary>
        private void UpdatePopupBlocking()
        {
            m_ShortcutBar.Enabled = m_Popups.Count == 0;
            foreach (TpuWindowBase shown in m_Windows)
            {
                // Every shown window is blocked, hidden ones included.
                shown.PopupBlocked = m_Popups.Count > 0;
            }
        }

        private void ShortcutBar_ShortcutPressed(TpuShortcutBarControl sender, TpuShortcut item)
        {
            TpuWindowBase window = ActiveWindow;
            // Presses are ignored while a popup is open; a failing shortcut is logged.
            if (window != null && m_Popups.Count == 0)
            {
                try
                {
                    window.ExecuteShortcut(item);
                }
                catch (Exception e)
                {
                    Logging.Log.Exception(e);
                }
            }
        }

        /// <summary>Presses a shortcut of the top window by ID, as the shortcut bar does; false when it is missing, disabled or a popup is open.</summary>
        public bool PressShortcut(string id)
        {
            if (InvokeRequired)
            {
                return (bool)Invoke(new Func<string, bool>(PressShortcut), id);
            }
            TpuWindowBase window = ActiveWindow;
            if (window == null || m_Popups.Count > 0)
            {
                return false;
            }
            // The window's ExecuteShortcut reports whether the shortcut ran.
            return window.ExecuteShortcut(id);
        }

        #endregion

        #region Keys

        /// <summary>
        /// Sends a pendant key: to the top popup, else to the top window (OnTpuKeyDown, then
        /// OnTpuKeyChar). Play, Stop, F5 and F6 then reach the controller (Start, Stop, StepForward,
        /// StepBackward), unless a popup was open or the window answered the key with a popup or a
        /// window of its own.
        /// </summary>
        public bool TpuKeyDown(TpuKeyEventArgs tpuKey)
        {
            if (tpuKey == null)
            {
                return false;
            }
            if (InvokeRequired)
            {
                return (bool)Invoke(new Func<TpuKeyEventArgs, bool>(TpuKeyDown), tpuKey);
            }
            bool handled = false;
            // Taken before dispatch: a key that opens the first popup still counts as reaching the
            // window.
            bool popupOpen = m_Popups.Count > 0;
            if (popupOpen)
            {
                // Keys that reach a popup never go to the controller.
                handled = ActivePopup.DispatchKey(tpuKey);
            }
            else
            {
                TpuWindowBase window = ActiveWindow;
                if (window != null)
                {
                    handled = window.DispatchKey(tpuKey);
                    // The window answered when it opened a popup or another window. Otherwise the
                    // execution key also goes to the controller, even if the window already
                    // handled it.
                    bool answered = m_Popups.Count > 0 || ActiveWindow != window;
                    if (!answered && SendToController(tpuKey.KeyData))
                    {
                        handled = true;
                    }
                }
                else
                {
                    // With only the main menu shown, the controller gets the key first; arrows and
                    // Enter then move through and press the screen buttons.
                    handled = SendToController(tpuKey.KeyData) || MainMenuKey(tpuKey.KeyData);
                }
            }
            tpuKey.Handled = handled;
            return handled;
        }

        private bool MainMenuKey(enumKeys key)
        {
            if (key == enumKeys.UpArrowKey || key == enumKeys.DownArrowKey)
            {
                // When the focus is outside the menu, the search starts from null and selects the
                // first or last button; it wraps at both ends.
                m_MainMenu.SelectNextControl(m_MainMenu.ContainsFocus ? ActiveControl : null, key == enumKeys.DownArrowKey, true, true, true);
                return true;
            }
            if (key == enumKeys.EnterKey)
            {
                Button button = ActiveControl as Button;
                // Enter presses only a focused button that belongs to the main menu.
                if (button != null && button.Parent == m_MainMenu)
                {
                    button.PerformClick();
                    return true;
                }
            }
            return false;
        }

        /// <summary>Starts the controller's action for an execution key on a worker thread; false for other keys.</summary>
        private bool SendToController(enumKeys key)
        {
            if (m_Controller == null)
            {
                return false;
            }
            WaitCallback action;
            switch (key)
            {
                case enumKeys.Play:
                    action = delegate { m_Controller.Rapid.Start(); };
                    break;
                case enumKeys.Stop:
                    action = delegate { m_Controller.Rapid.Stop(); };
                    break;
                case enumKeys.F5:
                    action = delegate { m_Controller.Rapid.StepForward(); };
                    break;
                case enumKeys.F6:
                    action = delegate { m_Controller.Rapid.StepBackward(); };
                    break;
                default:
                    return false;
            }
            // The call runs on the thread pool, so the GUI thread does not wait. The return value
            // only means the key was mapped; failures are logged.
            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                try
                {
                    action(state);
                }
                catch (Exception e)
                {
                    Logging.Log.Exception(e);
                }
            });
            return true;
        }

        /// <summary>Presses and releases a pendant key (as the keyboard does).</summary>
        public bool PressKey(enumKeys key)
        {
            return TpuKeyDown(new TpuKeyEventArgs(key));
        }

        /// <summary>Holds a key down (Shift) or releases it, for TpuKeyPressed.</summary>
        public void SetKeyPressed(enumKeys key, bool pressed)
        {
            // Held keys stay set until released with pressed false; adding an existing key again
            // changes nothing.
            lock (m_KeyLock)
            {
                if (pressed)
                {
                    m_PressedKeys.Add(key);
                }
                else
                {
                    m_PressedKeys.Remove(key);
                }
            }
        }

        public bool TpuKeyPressed(enumKeys key)
        {
            lock (m_KeyLock)
            {
                if (m_PressedKeys.Contains(key))
                {
                    return true;
                }
            }
            // Shift keys that were not set explicitly fall back to the live keyboard modifier
            // state.
            if (key == enumKeys.LShiftKey || key == enumKeys.RShiftKey)
            {
                return (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
            }
            return false;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Runs before the focused control sees the key. Shift is left out because OnKeyDown
            // and OnKeyUp track it.
            enumKeys key = TpuKeyEventArgs.FromKeys(keyData);
            if (key != enumKeys.None && key != enumKeys.LShiftKey && key != enumKeys.RShiftKey)
            {
                if (TpuKeyDown(new TpuKeyEventArgs(key)))
                {
                    return true;
                }
                // Arrows and Enter stay with the pendant even when nobody used them.
                if (ActiveWindow != null || m_Popups.Count > 0)
                {
                    // Returning true keeps the key from the focused control.
                    return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // KeyPreview makes the form see key events before its controls, so Shift is tracked
            // whichever control has focus.
            enumKeys key = TpuKeyEventArgs.FromKeys(e.KeyCode);
            if (key == enumKeys.LShiftKey || key == enumKeys.RShiftKey)
            {
                SetKeyPressed(key, true);
            }
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            enumKeys key = TpuKeyEventArgs.FromKeys(e.KeyCode);
            if (key == enumKeys.LShiftKey || key == enumKeys.RShiftKey)
            {
                SetKeyPressed(key, false);
            }
            base.OnKeyUp(e);
        }

        #endregion

        #region Waiting (tests)

        /// <summary>
        /// Processes GUI messages until the open windows and popups have no job queued or running and
        /// the top window's data is initialised; false on timeout.
        /// </summary>
        public bool WaitForIdle(int timeoutMilliseconds)
        {
            // The deadline uses UTC, so a clock shift to or from daylight time does not stretch or
            // cut the wait.
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            int quietRounds = 0;
            while (DateTime.UtcNow < end)
            {
                // Runs queued GUI work, including BeginInvoke calls posted by worker jobs.
                System.Windows.Forms.Application.DoEvents();
                bool busy = false;
                // Iterates over a copy, so the stacks may change while they are being checked.
                foreach (TpuWindowBase window in m_Windows.ToArray())
                {
                    // Windows below the top are inactive, so only the active window must have its
                    // data read.
                    if (window.IsBusy || (window.IsActive && !window.IsDataInitialized))
                    {
                        busy = true;
                    }
                }
                foreach (TpuPopupBase popup in m_Popups.ToArray())
                {
                    if (popup.IsBusy)
                    {
                        busy = true;
                    }
                }
                // A few quiet rounds let BeginInvoke'd work posted by the jobs run as well.
                quietRounds = busy ? 0 : quietRounds + 1;
                // With 10 ms sleeps, three checks in a row with nothing busy are needed, about 20
                // ms or more after the last busy one.
                if (quietRounds >= 3)
                {
                    return true;
                }
                Thread.Sleep(10);
            }
            return false;
        }

        /// <summary>WaitForIdle with 10 seconds.</summary>
        public bool WaitForIdle()
        {
            return WaitForIdle(10000);
        }

        #endregion

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // A cancelled close leaves everything open; otherwise windows close without being
            // asked.
            if (!e.Cancel)
            {
                CloseAllWindows();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Statics are cleared only while they point to this shell, so disposing an older shell
            // leaves a newer one in place; the robot windows' default controller is kept.
            if (disposing && s_Current == this)
            {
                s_Current = null;
                if (TpuGuiBase.DefaultApplication == this)
                {
                    TpuGuiBase.DefaultApplication = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
