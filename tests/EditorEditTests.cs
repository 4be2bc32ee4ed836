/*
 * Drives the Program Editor with simulated key presses and menu shortcuts on a Pendant. It then
 * reads the MainModule text of task T_ROB1 to check pick-list inserts, Copy, Paste and Delete. The
 * helpers share one pattern: they read the module as lines with carriage returns removed, find the
 * cursor's line through RapidProgram.SelectedLine, and move the cursor with capped loops of arrow
 * keys, so a target that is never reached fails an assertion instead of looping on. Edits are
 * awaited by comparing the module's ChangeCount before and after the key. Tests that edit at the
 * program pointer set it first with SetPP and then expect a confirmation popup.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor;
using Xunit;
using IRC5 = DRAVEVIO.Robotics.Paint.Controller.IRC5;
using R = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;

namespace PaintTpu.Tests
{
    /// <summary>Program Editor: insert from the pick list; Copy, Paste, Delete.</summary>
    public class EditorEditTests
    {
        /// <summary>
        /// Single throws unless the editor has exactly one pick-list panel among its direct child
        /// controls, so having none or two fails the test here.
        /// </summary>
        static TpuRapidPickListPanel Panel(TpuWindowBase editor)
        {
            return editor.Controls.OfType<TpuRapidPickListPanel>().Single();
        }

        static R.Module Main(Pendant p)
        {
            return p.Controller.Rapid.GetTask("T_ROB1").GetModule("MainModule");
        }

        static string[] Lines(Pendant p)
        {
            R.Module m = Main(p);
            return m.GetText(m.TextRange).Replace("\r", "").Split('\n');
        }

        /// <summary>Waits for an edit run on a pool thread: the text changed and the editor is no longer busy.</summary>
        static void UntilEdited(Pendant p, ulong changeCount)
        {
            // All three conditions must hold in the same poll: the count can change before the
            // editor settles, and idle alone can be true before the edit starts. Callers must read
            // ChangeCount before pressing the key. If they read it afterwards, a fast edit has
            // already moved the count and no change is ever seen.
            p.Until(() => Main(p).ChangeCount != changeCount && p.App.WaitForIdle() && p.App.MessageText != "Busy");
        }

        /// <summary>Moves the editor's cursor to the line that reads text (Down from the start line).</summary>
        static void GoTo(Pendant p, string text)
        {
            // Presses Down at most 30 times, so the text must lie at or below the current line. If
            // it is never reached, the Assert below fails.
            for (int i = 0; i < 30 && !Selected(p).Contains(text); i++)
            {
                p.App.PressKey(enumKeys.DownArrowKey);
            }
            Assert.Contains(text, Selected(p));
        }

        static string Selected(Pendant p)
        {
            // SelectedLine is 1-based, so one is subtracted to index the array. The cast requires
            // the active window to be the Program Editor.
            return Lines(p)[((TpuWndEditor)p.App.ActiveWindow).RapidProgram.SelectedLine - 1];
        }

        static void Press(Pendant p, params enumKeys[] keys)
        {
            foreach (enumKeys key in keys)
            {
                p.App.PressKey(key);
            }
        }

        /// <summary>Execution, PP to cursor: waits until the program pointer is on the cursor's line.</summary>
        static void SetPP(Pendant p)
        {
            p.App.PressShortcut("Execution");
            p.App.PressShortcut("SetPP");
            // The task is looked up once so the poll below reads the same pointer each time.
            R.Task task = p.Controller.Rapid.GetTask("T_ROB1");
            p.Until(() => task.ProgramPointer.Range.Start.Line > 0 && Selected(p) == Lines(p)[task.ProgramPointer.Range.Start.Line - 1]);
            // Pressing Execution again closes that menu level, so the caller is back where it was
            // before SetPP.
            p.App.PressShortcut("Execution");
        }

        /// <summary>Right to the pick list, Down to the entry, Enter; waits for the insert.</summary>
        static void Insert(Pendant p, RapidPickList list, string header, string name)
        {
            // Right cycles through list headers until the wanted one shows, at most 25 presses.
            for (int i = 0; i < 25 && list.PickListHeader != header; i++)
            {
                p.App.PressKey(enumKeys.RightArrowKey);
            }
            // Then Down moves through at most 60 entries. The Assert after both loops catches a
            // header or an entry that was never reached.
            for (int i = 0; i < 60 && list.GetSelectedPickListEntry().RapidName != name; i++)
            {
                p.App.PressKey(enumKeys.DownArrowKey);
            }
            Assert.Equal(name, list.GetSelectedPickListEntry().RapidName);
            // Read before Enter so UntilEdited can detect the change that the insert makes.
            ulong cc = Main(p).ChangeCount;
            p.App.PressKey(enumKeys.EnterKey);
            UntilEdited(p, cc);
        }

        [Fact]
        public void PickListShowsInTheEditorAndLeftRightStepThroughItsTypes()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase editor = p.Open("ProgramEditor");
                TpuRapidPickListPanel panel = Panel(editor);
                Assert.True(p.App.PressShortcut("PickList"));
                p.App.WaitForIdle();
                Assert.True(panel.Visible);
                // On screen inside the editor (not left on a hidden window).
                Rectangle shown = editor.RectangleToScreen(editor.ClientRectangle);
                // The failure message reports the panel's origin and the editor's screen area.
                Assert.True(shown.Contains(panel.PointToScreen(new Point(1, 1))), panel.PointToScreen(Point.Empty) + " in " + shown);
                Assert.Equal("All", panel.RapidPickList.PickListHeader);
                p.App.PressKey(enumKeys.RightArrowKey);
                Assert.Equal("Common", panel.RapidPickList.PickListHeader);
                p.App.PressKey(enumKeys.RightArrowKey);
                p.App.PressKey(enumKeys.LeftArrowKey);
                Assert.Equal("Common", panel.RapidPickList.PickListHeader);
                // The Common list must include MoveJ.
                Assert.Contains("MoveJ", panel.RapidPickList.GetLines());
                p.App.PressShortcut("PickList");
                p.App.WaitForIdle();
                Assert.False(panel.Visible);
            }
        }

        [Fact]
        public void PickListTypeSetByTheProgramShowsThatList()
        {
            using (Pendant p = new Pendant())
            {
                RapidPickList list = Panel(p.Open("ProgramEditor")).RapidPickList;
                // Sets the type from code instead of by keys. The header and the stored type must
                // both follow it.
                list.SetPickListType((R.RobPickListType)2);
                Assert.Equal("Prog.Flow", list.PickListHeader);
                Assert.Equal((R.RobPickListType)2, list.RobPickListType);
            }
        }

        [Fact]
        public void PickListInsertWithNothingSelectedLeavesTheEditorFree()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase editor = p.Open("ProgramEditor");
                RapidProgram rp = ((TpuWndEditor)editor).RapidProgram;
                for (int i = 0; i < 60 && rp.SelectedLine > 1; i++)
                {
                    p.App.PressKey(enumKeys.UpArrowKey);
                }
                p.App.PressKey(enumKeys.LeftArrowKey); // left of MODULE: nothing selected
                Assert.Null(rp.CurrentRobObject);
                // With no current object, Insert must return a code other than Ok. It must also
                // leave Busy false, since a stuck Busy would block later edits.
                Assert.NotEqual((uint)IRC5.RobReturnCodes.Ok, rp.Insert(Panel(editor).RapidPickList.GetSelectedPickListEntry()));
                Assert.False(rp.Busy);
            }
        }

        [Fact]
        public void PickListInsertsAfterAndBeforeOnTheirLinesOfTheSavedFileWithNewDataDeclared()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase editor = p.Open("ProgramEditor");
                RapidPickList list = Panel(editor).RapidPickList;
                Assert.Contains("sStatus := \"Painting\";", Selected(p));
                p.App.PressShortcut("PickList");
                // InsAfter puts MoveJ after the Painting line and moves the cursor onto it.
                // InsBefore then puts WaitTime before that line, giving the order Painting,
                // WaitTime, MoveJ, nCycle.
                p.App.PressShortcut("PickList.InsAfter");
                Insert(p, list, "Common", "MoveJ");
                Assert.Contains("MoveJ p10", Selected(p));
                p.App.PressShortcut("PickList.InsBefore");
                Insert(p, list, "Various", "WaitTime");

                p.App.PressShortcut("PickList");
                p.App.PressShortcut("Program");
                p.App.PressShortcut("Modules");
                p.App.WaitForIdle();
                // Save writes the file on another thread, so the test polls the file until
                // WaitTime appears.
                Assert.True(p.App.PressShortcut("Save"));
                p.Until(() => p.ProgramFile("MainModule.mod").Contains("WaitTime"));

                string[] file = p.ProgramFile("MainModule.mod").Replace("\r", "").Split('\n');
                // The saved file indents statements by eight spaces and PROC lines by four, so
                // exact strings are compared.
                int main = Array.IndexOf(file, "    PROC main()");
                Assert.Equal(new[]
                {
                    "        sStatus := \"Painting\";",
                    "        WaitTime <EXP>;",
                    "        MoveJ p10, v1000, z50, tool0;",
                    "        nCycle := nCycle + 1;",
                }, file.Skip(main + 1).Take(4));
                // The new robtarget p10 must be declared after the file's first line and before
                // PROC main, which places it at module level.
                int decl = Array.FindIndex(file, l => l.Trim().StartsWith("CONST robtarget p10:="));
                Assert.InRange(decl, 1, main - 1);
            }
        }

        [Fact]
        public void CopyThenPasteDuplicatesAnInstruction()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase editor = p.Open("ProgramEditor");
                GoTo(p, "MoveJ pHome, v1000, fine");
                p.App.PressShortcut("Edit");
                // Paste stays disabled until something is copied. Checking this first shows that
                // the Enabled change below comes from Copy.
                p.Until(() => !editor.Menu.GetItem("Edit.Paste").Enabled);
                p.App.PressShortcut("Edit.Copy");
                p.Until(() => p.App.MessageText == "Copied" && editor.Menu.GetItem("Edit.Paste").Enabled);
                Assert.True(p.App.PressShortcut("Edit.Paste"));
                p.App.WaitForIdle();
                string[] lines = Lines(p);
                int at = Array.FindIndex(lines, l => l.Contains("MoveJ pHome, v1000, fine"));
                // The copy lands directly after the original, between paintPanel and bDone :=
                // TRUE.
                Assert.Equal(lines[at], lines[at + 1]);
                Assert.Equal("        paintPanel;", lines[at - 1]);
                Assert.Equal("        bDone := TRUE;", lines[at + 2]);
            }
        }

        [Fact]
        public void PasteOntoTheProgramPointersInstructionAsksAndIsForcedOnYes()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase editor = p.Open("ProgramEditor");
                GoTo(p, "MoveJ pHome, v1000, fine");
                SetPP(p);
                // Two Up presses and three Right presses select the z50 argument of the MoveJ
                // pHome, v1000, z50 line above.
                Press(p, enumKeys.UpArrowKey, enumKeys.UpArrowKey, enumKeys.RightArrowKey, enumKeys.RightArrowKey, enumKeys.RightArrowKey);
                RapidProgram rp = ((TpuWndEditor)editor).RapidProgram;
                Assert.Equal("z50", rp.GetText(rp.CurrentRobObject.TextRange));
                p.App.PressShortcut("Edit");
                p.App.PressShortcut("Edit.Copy");
                p.Until(() => p.App.MessageText == "Copied");
                // Two Down presses return to the pointer's line, and three Right presses select
                // its fine argument. Pasting z50 there changes the instruction at the program
                // pointer.
                Press(p, enumKeys.DownArrowKey, enumKeys.DownArrowKey, enumKeys.RightArrowKey, enumKeys.RightArrowKey, enumKeys.RightArrowKey);
                Assert.Equal("fine", rp.GetText(rp.CurrentRobObject.TextRange));
                p.Until(() => editor.Menu.GetItem("Edit.Paste").Enabled);
                ulong cc = Main(p).ChangeCount;
                p.App.PressShortcut("Edit.Paste");
                p.App.WaitForIdle();
                // Yes forces the change; UntilEdited then waits for the rewrite.
                Assert.IsType<TpuPopupMessage>(p.App.ActivePopup).Press(Buttons.Yes);
                UntilEdited(p, cc);
                Assert.Null(p.App.ActivePopup);
                // Once fine is replaced by z50, both MoveJ pHome lines read the same, so the
                // formatted line appears twice.
                Assert.Equal(2, Lines(p).Count(l => l == "        MoveJ pHome, v1000, z50, tool0\\WObj:=wobj0;"));
            }
        }

        [Fact]
        public void DeleteRemovesAnInstructionAndAsksFirstAtTheProgramPointer()
        {
            using (Pendant p = new Pendant())
            {
                p.Open("ProgramEditor");
                // This line is not at the program pointer, so Delete removes it without asking and
                // the cursor moves on to paintPanel.
                GoTo(p, "MoveJ pHome, v1000, z50");
                p.App.PressShortcut("Edit");
                p.App.PressShortcut("Edit.Delete");
                p.App.WaitForIdle();
                Assert.Null(p.App.ActivePopup);
                Assert.DoesNotContain(Lines(p), l => l.Contains("MoveJ pHome, v1000, z50"));
                Assert.Contains("paintPanel;", Selected(p));

                // Closes the Edit menu before SetPP, which opens Execution itself. The Edit press
                // after SetPP reopens it.
                p.App.PressShortcut("Edit");
                SetPP(p);
                p.App.PressShortcut("Edit");
                // The first pass answers No and the line must remain. The second answers Yes and
                // waits for the edit, after which paintPanel is gone.
                for (int answer = 0; answer < 2; answer++)
                {
                    ulong cc = Main(p).ChangeCount;
                    p.App.PressShortcut("Edit.Delete");
                    p.App.WaitForIdle();
                    TpuPopupMessage ask = Assert.IsType<TpuPopupMessage>(p.App.ActivePopup);
                    Assert.Contains("program pointer", ask.Message);
                    ask.Press(answer == 0 ? Buttons.No : Buttons.Yes);
                    if (answer == 0)
                    {
                        // No changes nothing, so only idle is awaited, not ChangeCount.
                        p.App.WaitForIdle();
                        Assert.Contains(Lines(p), l => l.Trim() == "paintPanel;");
                    }
                    else
                    {
                        UntilEdited(p, cc);
                    }
                }
                Assert.DoesNotContain(Lines(p), l => l.Trim() == "paintPanel;");
            }
        }
    }
}
