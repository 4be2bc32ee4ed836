/*
 * Builds a message popup from one flag set that mixes the buttons to show with the kind of
 * message. The constructor picks the heading text and colour from the kind, creates one button per
 * offered flag in a fixed order, and lines the buttons up from the bottom-right corner, again on
 * each resize. Clicks, Enter and calls from code go through Press, which records the button in
 * Result, sets the matching DialogResult and closes the popup. The Cancel key presses Cancel or No
 * when offered and otherwise falls back to the base Cancel handling, while the arrow keys cycle
 * the focus through the buttons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// A message popup with a text, an icon (Question, Information, Warning, Error) and buttons
    /// (OK, Yes, No, Cancel, Help). The pressed button is in Result; Tag identifies the request.
    /// </summary>
    public class TpuPopupMessage : TpuPopupBase
    {
        /// <summary>
        /// Buttons are created and placed in this order, so Yes is always left of No, OK, Cancel
        /// and Help, whatever order the flags were combined in.
        /// </summary>
        private static readonly Buttons[] s_ButtonOrder = { Buttons.Yes, Buttons.No, Buttons.OK, Buttons.Cancel, Buttons.Help };

        private readonly string m_Text;
        private readonly Buttons m_Buttons;
        private readonly Buttons m_DefaultButton;
        private Buttons m_Result = Buttons.None;
        private readonly Label m_Icon;
        private readonly Label m_Message;
        private readonly List<Button> m_ButtonControls = new List<Button>();

        public TpuPopupMessage(string message, Buttons buttons)
            : this(message, buttons, Buttons.None, null)
        {
        }

        public TpuPopupMessage(string message, Buttons buttons, Buttons defaultButton)
            : this(message, buttons, defaultButton, null)
        {
        }

        public TpuPopupMessage(string message, Buttons buttons, Buttons defaultButton, object tag)
        {
            m_Text = message ?? string.Empty;
            m_Buttons = buttons;
            // With no button flag set, for example only Warning, OK is added so the popup can
            // still be answered.
            if ((m_Buttons & (Buttons.OK | Buttons.Yes | Buttons.No | Buttons.Cancel | Buttons.Help)) == Buttons.None)
            {
                m_Buttons |= Buttons.OK;
            }
            // Kind flags are masked off, so a default of Warning | OK keeps only OK; a default the
            // popup does not offer matches no button, and TpuActivate then focuses the first one.
            m_DefaultButton = defaultButton & (Buttons.OK | Buttons.Yes | Buttons.No | Buttons.Cancel | Buttons.Help);
            Tag = tag;
            Name = "TpuPopupMessage";

            SuspendLayout();
            Size = new Size(300, 150);
            BackColor = Color.WhiteSmoke;

            m_Icon = new Label();
            m_Icon.Name = "lblIcon";
            m_Icon.Location = new Point(8, 8);
            m_Icon.Size = new Size(284, 18);
            m_Icon.Font = new Font(FontFamily.GenericSansSerif, 9f, FontStyle.Bold);
            // Error wins over Warning and Warning over Question; with none of them the heading is
            // Information. The heading is a text taken from resources by kind.
            string kind = (m_Buttons & Buttons.Error) == Buttons.Error ? "Error"
                : (m_Buttons & Buttons.Warning) == Buttons.Warning ? "Warning"
                : (m_Buttons & Buttons.Question) == Buttons.Question ? "Question" : "Information";
            m_Icon.Text = TpuResources.Default.GetString("Message." + kind);
            // Question and Information share the navy colour.
            m_Icon.ForeColor = kind == "Error" ? Color.Red : kind == "Warning" ? Color.DarkOrange : Color.Navy;
            Controls.Add(m_Icon);

            m_Message = new Label();
            m_Message.Name = "lblMessage";
            m_Message.Location = new Point(8, 30);
            m_Message.Size = new Size(284, 76);
            m_Message.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            m_Message.Text = m_Text;
            Controls.Add(m_Message);

            foreach (Buttons b in s_ButtonOrder)
            {
                if ((m_Buttons & b) == b)
                {
                    Button button = new Button();
                    // Name, resource key and Tag come from the flag name, so Buttons.Yes gives
                    // "btnYes" and "Button.Yes"; the Tag lets the click and key handlers recover
                    // the flag.
                    button.Name = "btn" + b.ToString();
                    button.Text = TpuResources.Default.GetString("Button." + b.ToString());
                    button.Tag = b;
                    button.Size = new Size(64, 28);
                    button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                    button.Click += Button_Click;
                    m_ButtonControls.Add(button);
                    Controls.Add(button);
                }
            }
            LayoutButtons();
            ResumeLayout(false);
        }

        private void LayoutButtons()
        {
            // Places buttons from the right edge: with Yes and No on a 300 by 150 popup, No goes
            // to x 228 and Yes to 158, both at y 150 - 28 - 8 = 114.
            int x = Width - 8;
            for (int i = m_ButtonControls.Count - 1; i >= 0; i--)
            {
                Button button = m_ButtonControls[i];
                x -= button.Width;
                button.Location = new Point(x, Height - button.Height - 8);
                x -= 6;
            }
        }

        /// <summary>The message text.</summary>
        public string Message
        {
            get { return m_Text; }
        }

        /// <summary>The button pressed (None until one is pressed; Cancel when cancelled by key).</summary>
        public Buttons Result
        {
            get { return m_Result; }
        }

        /// <summary>Presses a button as the operator would; ignored when the popup does not offer it.</summary>
        public void Press(Buttons button)
        {
            // Every bit of button must be offered; Help passes this check but matches none of the
            // four cases, so it sets Result and leaves DialogResult unchanged.
            if ((m_Buttons & button) != button)
            {
                return;
            }
            m_Result = button;
            switch (button)
            {
                case Buttons.OK:
                    DialogResult = DialogResult.OK;
                    break;
                case Buttons.Yes:
                    DialogResult = DialogResult.Yes;
                    break;
                case Buttons.No:
                    DialogResult = DialogResult.No;
                    break;
                case Buttons.Cancel:
                    DialogResult = DialogResult.Cancel;
                    break;
            }
            // Closes through TpuFinishPopup rather than Finish, so the Finished flag of the base
            // is not touched.
            TpuFinishPopup();
        }

        private void Button_Click(object sender, EventArgs e)
        {
            Button button = sender as Button;
            if (button != null && button.Tag is Buttons)
            {
                Press((Buttons)button.Tag);
            }
        }

        protected override void TpuActivate()
        {
            base.TpuActivate();
            Button focus = null;
            foreach (Button button in m_ButtonControls)
            {
                // m_DefaultButton holds only button bits and each button carries one flag, so at
                // most one button matches; with None, none matches.
                if ((Buttons)button.Tag == m_DefaultButton)
                {
                    focus = button;
                }
            }
            if (focus == null && m_ButtonControls.Count > 0)
            {
                focus = m_ButtonControls[0];
            }
            if (focus != null)
            {
                TpuFocusControl(focus);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (m_ButtonControls != null)
            {
                LayoutButtons();
            }
        }

        /// <summary>Enter presses the focused (or default) button; Cancel presses Cancel, else No, else closes.</summary>
        protected override bool OnTpuKeyDown(TpuKeyEventArgs tpuKey)
        {
            if (tpuKey == null)
            {
                return false;
            }
            if (tpuKey.KeyData == enumKeys.EnterKey)
            {
                // A focused button takes precedence over the default one.
                foreach (Button button in m_ButtonControls)
                {
                    if (button.Focused)
                    {
                        Press((Buttons)button.Tag);
                        return true;
                    }
                }
                // Press ignores a default the popup does not offer, yet Enter is still reported as
                // handled.
                if (m_DefaultButton != Buttons.None)
                {
                    Press(m_DefaultButton);
                }
                else if (m_ButtonControls.Count > 0)
                {
                    Press((Buttons)m_ButtonControls[0].Tag);
                }
                return true;
            }
            if (tpuKey.KeyData == enumKeys.Cancel)
            {
                if ((m_Buttons & Buttons.Cancel) == Buttons.Cancel)
                {
                    Press(Buttons.Cancel);
                    return true;
                }
                if ((m_Buttons & Buttons.No) == Buttons.No)
                {
                    Press(Buttons.No);
                    return true;
                }
                // Neither Cancel nor No is offered: Result becomes Cancel, and the key skips the
                // arrow branch and reaches the base handler, which sets DialogResult to Cancel if
                // it is still None and closes the popup.
                m_Result = Buttons.Cancel;
            }
            if (tpuKey.KeyData == enumKeys.LeftArrowKey || tpuKey.KeyData == enumKeys.RightArrowKey)
            {
                int index = -1;
                for (int i = 0; i < m_ButtonControls.Count; i++)
                {
                    if (m_ButtonControls[i].Focused)
                    {
                        index = i;
                    }
                }
                if (m_ButtonControls.Count > 0)
                {
                    // Adding Count keeps the index non-negative, so Left from the first of three
                    // buttons gives (-1 + 3) % 3 = 2, the last. With none focused, index starts at
                    // -1: Right gives 0, the first button, and Left gives (-2 + 3) % 3 = 1, the
                    // second.
                    index += tpuKey.KeyData == enumKeys.LeftArrowKey ? -1 : 1;
                    index = (index + m_ButtonControls.Count) % m_ButtonControls.Count;
                    TpuFocusControl(m_ButtonControls[index]);
                }
                return true;
            }
            // Other keys go to the base, whose Cancel handling closes the popup.
            return base.OnTpuKeyDown(tpuKey);
        }
    }
}
