/*
 * Checks the pendant shell: each configured screen opens, has its data initialised and closes on
 * Cancel, and after Escape closes a screen the main menu takes keyboard keys again. KeyboardKey
 * delivers keys as Windows Forms key-down messages to whichever control FocusedControl finds with
 * the focus, rather than through the App.PressKey used by the other tests.
 */
using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU;
using Xunit;

namespace PaintTpu.Tests
{
    public class ShellTests
    {
        [Fact]
        public void EachConfiguredScreenIsCreatedInitialisedAndClosed()
        {
            using (Pendant p = new Pendant())
            {
                // Names come in configured order; each screen must become the active window and
                // leave none active after Cancel.
                Assert.Equal(new[] { "ProgramEditor", "ProgramData", "Production" }, p.App.ScreenNames);
                foreach (string name in p.App.ScreenNames)
                {
                    TpuWindowBase window = p.Open(name);
                    Assert.NotNull(window);
                    Assert.Same(window, p.App.ActiveWindow);
                    Assert.True(window.IsDataInitialized, name);
                    p.App.PressKey(enumKeys.Cancel);
                    p.App.WaitForIdle();
                    Assert.Null(p.App.ActiveWindow);
                }
            }
        }

        /// <summary>
        /// Depth-first search that checks a control before its children and returns the first
        /// focused one, or null when no control has the focus.
        /// </summary>
        static Control FocusedControl(Control control)
        {
            if (control.Focused)
            {
                return control;
            }
            foreach (Control child in control.Controls)
            {
                Control focused = FocusedControl(child);
                if (focused != null)
                {
                    return focused;
                }
            }
            return null;
        }

        /// <summary>A key as the keyboard sends it: to the control with the focus, if there is one.</summary>
        static void KeyboardKey(Pendant p, Keys key)
        {
            Control focused = FocusedControl(p.App);
            Assert.NotNull(focused);
            // WM_KEYDOWN carries the virtual key code in wParam; PreProcessMessage lets the
            // control's key handling see it as if typed.
            Message message = Message.Create(focused.Handle, 0x100 /* WM_KEYDOWN */, (IntPtr)key, IntPtr.Zero);
            focused.PreProcessMessage(ref message);
            p.App.WaitForIdle();
        }

        [Fact]
        public void AfterEscapeTheMainMenuTakesKeysAgain()
        {
            using (Pendant p = new Pendant())
            {
                // Enter opens the first menu entry, Program Editor; after Escape, Down then Enter
                // only reaches Program Data if the menu has the focus again.
                KeyboardKey(p, Keys.Enter);
                Assert.Equal("Program Editor", p.App.ActiveWindow.Text);
                KeyboardKey(p, Keys.Escape);
                Assert.Null(p.App.ActiveWindow);
                KeyboardKey(p, Keys.Down);
                KeyboardKey(p, Keys.Enter);
                Assert.Equal("Program Data", p.App.ActiveWindow.Text);
            }
        }
    }
}
