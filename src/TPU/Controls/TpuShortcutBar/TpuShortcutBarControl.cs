/*
 * Turns the open level of a shortcut menu into a row of buttons and reports which item is pressed.
 * Setting ShortcutMenu or calling Rebuild throws away the old buttons and builds new ones from
 * ActiveMenu. A submenu gets a back button first, then one button per visible item. LayoutButtons
 * shares the width among the buttons again on every resize. Button_Click reads the item from the
 * button's Tag and raises ShortcutPressed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.TpuShortcutBar
{
    /// <summary>
    /// Draws the open level of a shortcut menu as a row of buttons. In a submenu the first button
    /// shows the submenu and leaves it when pressed. Pressing a button raises ShortcutPressed.
    /// </summary>
    public class TpuShortcutBarControl : Panel
    {
        private TpuShortcut m_Menu;
        private readonly List<Button> m_Buttons = new List<Button>();

        /// <summary>Raised when a button is pressed, with its item.</summary>
        public event EventHandler<TpuShortcutBarControl, TpuShortcut> ShortcutPressed;

        public TpuShortcutBarControl()
        {
            BackColor = Color.FromArgb(224, 224, 224);
            Height = 40;
        }

        /// <summary>The menu shown (the root item of a window's menu), or null.</summary>
        public TpuShortcut ShortcutMenu
        {
            get { return m_Menu; }
            set
            {
                m_Menu = value;
                Rebuild();
            }
        }

        /// <summary>Rebuilds the buttons from the menu's open level (GUI thread).</summary>
        public void Rebuild()
        {
            SuspendLayout();
            foreach (Button button in m_Buttons)
            {
                // Each old button is unhooked, removed from Controls and disposed before the list
                // is cleared, so a stale button never stays on the panel or raises a click.
                button.Click -= Button_Click;
                Controls.Remove(button);
                button.Dispose();
            }
            m_Buttons.Clear();
            if (m_Menu != null)
            {
                TpuShortcut active = m_Menu.ActiveMenu;
                // The back button appears only when the open level is a submenu, not the root. Its
                // Tag is that submenu item, so pressing it raises ShortcutPressed with the submenu
                // itself.
                if (active != null && active != m_Menu)
                {
                    Button back = CreateButton(active, "\u00AB " + active.Text);
                    back.BackColor = Color.FromArgb(200, 208, 224);
                    m_Buttons.Add(back);
                }
                if (active != null)
                {
                    foreach (TpuShortcut item in active.Items)
                    {
                        if (item.Visible)
                        {
                            // Items with children get a trailing marker. Hidden items get no
                            // button, so button positions need not match item indexes.
                            m_Buttons.Add(CreateButton(item, item.HasItems ? item.Text + " \u00BB" : item.Text));
                        }
                    }
                }
            }
            foreach (Button button in m_Buttons)
            {
                Controls.Add(button);
            }
            LayoutButtons();
            ResumeLayout(false);
        }

        private Button CreateButton(TpuShortcut item, string text)
        {
            Button button = new ShortcutButton();
            button.Name = "shortcut_" + item.ID;
            button.Text = text;
            button.Tag = item;
            button.Enabled = item.Enabled;
            button.FlatStyle = FlatStyle.Flat;
            button.TabStop = false;
            // A selected item is drawn in its own colour. The back button's colour is overwritten
            // after creation.
            button.BackColor = item.Selected ? Color.FromArgb(160, 190, 230) : Color.FromArgb(240, 240, 240);
            button.Click += Button_Click;
            return button;
        }

        private void LayoutButtons()
        {
            int count = m_Buttons.Count;
            if (count == 0)
            {
                return;
            }
            // The last button takes the remainder. For example, a width of 250 with 3 buttons
            // gives 83 for each, and the last gets 250 - 166 = 84. Max keeps the width at least 1
            // when the panel is narrower than the count.
            int width = System.Math.Max(1, ClientSize.Width / count);
            for (int i = 0; i < count; i++)
            {
                int w = i == count - 1 ? ClientSize.Width - width * (count - 1) : width;
                m_Buttons[i].Bounds = new Rectangle(i * width, 0, w, ClientSize.Height);
            }
        }

        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);
            LayoutButtons();
        }

        private void Button_Click(object sender, EventArgs e)
        {
            Button button = sender as Button;
            if (button == null)
            {
                return;
            }
            // Tag is set to the item in CreateButton, so any other sender or a missing handler is
            // ignored.
            TpuShortcut item = button.Tag as TpuShortcut;
            EventHandler<TpuShortcutBarControl, TpuShortcut> handler = ShortcutPressed;
            if (item != null && handler != null)
            {
                handler(this, item);
            }
        }

        /// <summary>A button that a click does not focus, so pendant keys stay with the window's control.</summary>
        private sealed class ShortcutButton : Button
        {
            public ShortcutButton()
            {
                // Clearing Selectable keeps a click from taking the focus away.
                SetStyle(ControlStyles.Selectable, false);
            }
        }
    }
}
