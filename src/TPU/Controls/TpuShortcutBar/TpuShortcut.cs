using System;
using System.Collections.Generic;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.TpuShortcutBar
{
    /// <summary>
    /// An item of a window's shortcut menu. Items with children are submenus; the root item (empty ID)
    /// is the window's Menu and holds the active submenu. IDs are full dotted names such as "Edit.Copy".
    /// </summary>
    public class TpuShortcut
    {
        private readonly string m_ID;
        private string m_Text;
        private bool m_Enabled = true;
        private bool m_Visible = true;
        private bool m_Selected;
        private bool m_Toggle;
        private TpuShortcut m_Parent;
        private TpuShortcut m_ActiveMenu;
        private readonly List<TpuShortcut> m_Items = new List<TpuShortcut>();
        private readonly object m_Lock = new object();

        /// <summary>Raised on the root (any thread) when an item or the active submenu changes.</summary>
        public event EventHandler Changed;

        public TpuShortcut(string id, string text)
        {
            m_ID = id ?? string.Empty;
            m_Text = text ?? string.Empty;
        }

        /// <summary>The command ID passed to OnTpuCommand.</summary>
        public string ID
        {
            get { return m_ID; }
        }

        /// <summary>The button text.</summary>
        public string Text
        {
            get { return m_Text; }
            set
            {
                m_Text = value ?? string.Empty;
                Invalidate();
            }
        }

        public bool Enabled
        {
            get { return m_Enabled; }
            set { SetFlag(ref m_Enabled, value); }
        }

        public bool Visible
        {
            get { return m_Visible; }
            set { SetFlag(ref m_Visible, value); }
        }

        /// <summary>Shown as pressed (a toggle that is on, or the chosen one of a group).</summary>
        public bool Selected
        {
            get { return m_Selected; }
            set { SetFlag(ref m_Selected, value); }
        }

        /// <summary>A press flips Selected before OnTpuCommand.</summary>
        public bool Toggle
        {
            get { return m_Toggle; }
            set { m_Toggle = value; }
        }

        public TpuShortcut Parent
        {
            get { return m_Parent; }
        }

        public TpuShortcut Root
        {
            get
            {
                TpuShortcut item = this;
                while (item.m_Parent != null)
                {
                    item = item.m_Parent;
                }
                return item;
            }
        }

        /// <summary>The child items (a copy).</summary>
        public IList<TpuShortcut> Items
        {
            get
            {
                lock (Root.m_Lock)
                {
                    return m_Items.ToArray();
                }
            }
        }

        public bool HasItems
        {
            get
            {
                lock (Root.m_Lock)
                {
                    return m_Items.Count > 0;
                }
            }
        }

        /// <summary>Adds a child item.</summary>
        public TpuShortcut Add(TpuShortcut item)
        {
            if (item == null)
            {
                return null;
            }
            lock (Root.m_Lock)
            {
                item.m_Parent = this;
                m_Items.Add(item);
            }
            Invalidate();
            return item;
        }

        /// <summary>
        /// The submenu whose items the bar shows (the root when none is open). Setting it opens that
        /// submenu (null or an item without children returns to the top).
        /// </summary>
        public TpuShortcut ActiveMenu
        {
            get
            {
                TpuShortcut root = Root;
                return root.m_ActiveMenu ?? root;
            }
            set
            {
                TpuShortcut root = Root;
                TpuShortcut menu = value;
                if (menu != null && (menu.Root != root || !menu.HasItems))
                {
                    menu = null;
                }
                root.m_ActiveMenu = menu == root ? null : menu;
                root.Invalidate();
            }
        }

        /// <summary>True when this item's submenu is open (it or one of its descendants is the active menu).</summary>
        public bool InSubMenu
        {
            get
            {
                if (m_Parent == null)
                {
                    return false;
                }
                TpuShortcut active = Root.m_ActiveMenu;
                while (active != null)
                {
                    if (active == this)
                    {
                        return true;
                    }
                    active = active.m_Parent;
                }
                return false;
            }
        }

        /// <summary>The item with that ID among this item's descendants (or this item), or null.</summary>
        public TpuShortcut GetItem(string id)
        {
            if (id == null)
            {
                return null;
            }
            if (m_ID == id && m_Parent != null)
            {
                return this;
            }
            foreach (TpuShortcut item in Items)
            {
                TpuShortcut found = item.GetItem(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Closes any open submenu.</summary>
        public void Reset()
        {
            Root.m_ActiveMenu = null;
            Root.Invalidate();
        }

        private void SetFlag(ref bool flag, bool value)
        {
            if (flag != value)
            {
                flag = value;
                Invalidate();
            }
        }

        /// <summary>Asks the bar to redraw.</summary>
        public void Invalidate()
        {
            TpuShortcut root = Root;
            EventHandler handler = root.Changed;
            if (handler != null)
            {
                handler(root, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reads child items from a configuration element: each child element &lt;Shortcut ID="Edit.Copy"
        /// Text="..." Toggle="true" Selected="true" Enabled="false"/&gt;, nested for submenus.
        /// </summary>
        public void Load(XmlNode node)
        {
            if (node == null)
            {
                return;
            }
            foreach (XmlNode child in node.ChildNodes)
            {
                XmlElement element = child as XmlElement;
                if (element == null || element.Name != "Shortcut")
                {
                    continue;
                }
                TpuShortcut item = new TpuShortcut(element.GetAttribute("ID"), element.GetAttribute("Text"));
                item.m_Toggle = IsTrue(element, "Toggle");
                item.m_Selected = IsTrue(element, "Selected");
                if (element.HasAttribute("Enabled"))
                {
                    item.m_Enabled = IsTrue(element, "Enabled");
                }
                if (element.HasAttribute("Visible"))
                {
                    item.m_Visible = IsTrue(element, "Visible");
                }
                Add(item);
                item.Load(element);
            }
        }

        private static bool IsTrue(XmlElement element, string attribute)
        {
            return element.HasAttribute(attribute) && string.Equals(element.GetAttribute(attribute), "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
