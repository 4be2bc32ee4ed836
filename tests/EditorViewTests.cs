/*
 * Drives the Program Editor as a user would, with shortcuts, keys and Edit-menu pads, and then
 * checks the editor's RapidProgram selection, the T_ROB1 program pointer and the saved module
 * file. Each test builds its own Pendant, so every edit, reload or save lands in a fresh temporary
 * copy of HOME. LoadEditedMain rewrites MainModule.mod on disk and replaces the loaded module
 * before the editor opens. Waits go through Pendant.Until, which fails the test if the condition
 * has not held within 15 seconds.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor;
using Xunit;
using IRC5 = DRAVEVIO.Robotics.Paint.Controller.IRC5;
using R = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;

namespace PaintTpu.Tests
{
    /// <summary>Program Editor: open, show and move through a module; Find, GoTo, Set PP, syntax check, save.</summary>
    public class EditorViewTests
    {
        /// <summary>
        /// The screen is opened on every call. The cast throws if the returned window is not a
        /// TpuWndEditor.
        /// </summary>
        static RapidProgram Editor(Pendant p)
        {
            return ((TpuWndEditor)p.Open("ProgramEditor")).RapidProgram;
        }

        static R.Task Task(Pendant p)
        {
            // The T_ROB1 task is looked up again on each call. It owns the MainModule that these
            // tests edit and step through.
            return p.Controller.Rapid.GetTask("T_ROB1");
        }

        static string Selected(RapidProgram rp)
        {
            // Trim removes the indentation, so assertions compare only the statement text.
            return rp.GetLine(rp.SelectedLine).Trim();
        }

        /// <summary>Opens a pad of the Edit menu, types the text and presses OK.</summary>
        static void EditPad(Pendant p, string id, string text)
        {
            p.App.PressShortcut("Edit");
            p.App.PressShortcut(id);
            // The pad opened by the shortcut is read back as the active popup. Typing and Enter
            // then act on it.
            TpuPopupPadBase pad = (TpuPopupPadBase)p.App.ActivePopup;
            pad.PadCommand("DEL");
            pad.TypeText(text);
            p.App.PressKey(enumKeys.EnterKey);
            p.App.PressShortcut("Edit");
        }

        /// <summary>The module file edited (as typed into it) and loaded again in place of MainModule.</summary>
        static void LoadEditedMain(Pendant p, string oldText, string newText)
        {
            // The path points into the Pendant's temporary HOME, so the sample module that ships
            // with the program is never rewritten.
            string file = Path.Combine(p.Home, "programs", "MainModule.mod");
            // Replace changes every occurrence of oldText. ProgramFile reads the file as it is
            // now, so two calls chain: the second edit starts from the file the first one wrote.
            File.WriteAllText(file, p.ProgramFile("MainModule.mod").Replace(oldText, newText));
            // Replace mode swaps the loaded MainModule for the edited file. The controller's
            // return code is compared as a uint with Ok.
            Assert.Equal((uint)IRC5.RobReturnCodes.Ok, Task(p).LoadModule(file, R.LoadMode.Replace));
        }

        [Fact]
        public void OpeningShowsTheSampleModuleAtMainWithLineNumbers()
        {
            using (Pendant p = new Pendant())
            {
                RapidProgram rp = Editor(p);
                // The editor reads its lines asynchronously, and GetLines can be null at first.
                // The wait lasts until the text of main has arrived.
                p.Until(() => rp.GetLines() != null && rp.GetLines().Any(l => l != null && l.Contains("PROC main()")));
                Assert.Equal("MainModule", rp.Module.Name);
                // The selection opens on the first statement inside main, not on the PROC header.
                Assert.Equal("sStatus := \"Painting\";", Selected(rp));
                // The side panel is shown by default; the line-numbers test turns it off.
                Assert.True(p.App.ActiveWindow.Controls.OfType<TpuRapidProgramSidePanel>().Single().Visible);
            }
        }

        [Fact]
        public void ArrowsMoveTheSelectionThroughStatementsAndArguments()
        {
            using (Pendant p = new Pendant())
            {
                RapidProgram rp = Editor(p);
                // Down moves a whole statement at a time. After a second Down, Right narrows the
                // selection to that statement's first argument, pHome.
                p.App.PressKey(enumKeys.DownArrowKey);
                Assert.Equal("nCycle := nCycle + 1;", rp.GetSelectedText());
                p.App.PressKey(enumKeys.DownArrowKey);
                p.App.PressKey(enumKeys.RightArrowKey);
                Assert.Equal("pHome", rp.GetSelectedText());
                p.App.PressKey(enumKeys.UpArrowKey);
                Assert.Equal(46, rp.SelectedLine);
            }
        }

        [Fact]
        public void UpAndLeftOnTheFirstLineStayThere()
        {
            using (Pendant p = new Pendant())
            {
                RapidProgram rp = Editor(p);
                // GoTo 1 first puts the selection on the module's first line. Up and Left there
                // must leave it unchanged.
                EditPad(p, "Edit.GoTo", "1");
                p.Until(() => rp.SelectedLine == 1);
                p.App.PressKey(enumKeys.UpArrowKey);
                p.App.PressKey(enumKeys.LeftArrowKey);
                Assert.Equal(1, rp.SelectedLine);
            }
        }

        [Fact]
        public void FindJumpsToTheTextOrSaysItIsNotThere()
        {
            using (Pendant p = new Pendant())
            {
                RapidProgram rp = Editor(p);
                // A hit moves the selection to the line that holds the text.
                EditPad(p, "Edit.Find", "pStroke3");
                p.Until(() => rp.SelectedLine == 59);
                Assert.StartsWith("MoveL pStroke3,", Selected(rp));
                // A miss shows a status message and leaves the selection where the earlier hit put
                // it.
                EditPad(p, "Edit.Find", "pStroke9");
                p.Until(() => p.App.MessageText == "The text \"pStroke9\" was not found.");
                Assert.Equal(59, rp.SelectedLine);
            }
        }

        [Fact]
        public void GoToMovesTheSelectionToTheLine()
        {
            using (Pendant p = new Pendant())
            {
                RapidProgram rp = Editor(p);
                EditPad(p, "Edit.GoTo", "20");
                p.Until(() => rp.SelectedLine == 20);
                Assert.StartsWith("PERS wobjdata wobjPanel", Selected(rp));
            }
        }

        [Fact]
        public void LineNumbersHideTheSidePanelAndTheTextTakesItsPlace()
        {
            using (Pendant p = new Pendant())
            {
                Editor(p);
                // The Editor result is discarded. The window itself is taken from ActiveWindow so
                // that its controls can be inspected.
                TpuWindowBase editor = p.App.ActiveWindow;
                p.App.PressShortcut("View");
                // The LineNumbers item acts as a toggle and starts checked. Pressing it unchecks
                // it, hides the side panel and moves the text viewer to the left edge.
                p.App.PressShortcut("View.LineNumbers");
                p.App.WaitForIdle();
                Assert.False(editor.Controls.OfType<TpuRapidProgramSidePanel>().Single().Visible);
                Assert.Equal(0, editor.Controls.OfType<TpuRapidProgramViewer>().Single().Left);
                Assert.False(editor.Menu.GetItem("View.LineNumbers").Selected);
            }
        }

        [Fact]
        public void SetPPPutsTheProgramPointerOnTheSelectedLine()
        {
            using (Pendant p = new Pendant())
            {
                RapidProgram rp = Editor(p);
                // GoTo 58 places the cursor inside paintPanel. SetPP therefore moves the pointer
                // out of main and into that routine, while the selection stays put.
                EditPad(p, "Edit.GoTo", "58");
                p.App.PressShortcut("Execution");
                p.App.PressShortcut("SetPP");
                p.Until(() => Task(p).ProgramPointer.Range.Start.Line == 58);
                Assert.Equal("paintPanel", Task(p).ProgramPointer.Routine);
                Assert.Equal(58, rp.SelectedLine);
            }
        }

        [Fact]
        public void StepWithoutProgramPointerAsksToSetItToTheCursor()
        {
            using (Pendant p = new Pendant())
            {
                // main renamed in the file: the loaded program has no program pointer
                LoadEditedMain(p, "PROC main()", "PROC paint()");
                // The editor is opened after the reload, so it shows the module without main.
                RapidProgram rp = Editor(p);
                // The wait needs both an empty pointer module and a selection before GoTo is used,
                // which shows that the editor has read the reloaded module.
                p.Until(() => string.IsNullOrEmpty(Task(p).ProgramPointer.Module) && rp.SelectedLine > 0);
                EditPad(p, "Edit.GoTo", "47");
                // F5 steps. With no program pointer it asks a question instead of running
                // anything.
                p.App.PressKey(enumKeys.F5);
                TpuPopupMessage ask = (TpuPopupMessage)p.App.ActivePopup;
                Assert.Equal("There is no program pointer. Set it to the cursor?", ask.Message);
                // Yes puts the pointer on the cursor line, 47, which GoTo chose.
                ask.Press(Buttons.Yes);
                p.Until(() => Task(p).ProgramPointer.Range.Start.Line == 47);
            }
        }

        [Fact]
        public void StepsMoveTheSelectionWithTheProgramPointerWhileFollowPPIsOn()
        {
            using (Pendant p = new Pendant())
            {
                RapidProgram rp = Editor(p);
                // The pointer starts on main's first statement, the same line the editor selects
                // on opening.
                Assert.Equal(45, Task(p).ProgramPointer.Range.Start.Line);
                p.App.PressKey(enumKeys.F5);
                // With Follow PP on, which is its initial state, one step carries the selection
                // along with the pointer.
                p.Until(() => rp.SelectedLine == 46);
                p.App.PressShortcut("View");
                // The wait on the menu check mark confirms that Follow PP is now off before the
                // next step.
                p.App.PressShortcut("View.FollowPP");
                p.Until(() => !p.App.ActiveWindow.Menu.GetItem("View.FollowPP").Selected);
                p.App.PressKey(enumKeys.F5);
                p.Until(() => Task(p).ProgramPointer.Range.Start.Line == 47);
                // After the pointer reaches 47, WaitForIdle lets the editor handle that change
                // before the test checks that the selection stayed on 46.
                p.App.WaitForIdle();
                Assert.Equal(46, rp.SelectedLine);
                // Follow PP is shared by every editor: it is turned on again.
                p.App.PressShortcut("View");
                p.App.PressShortcut("View.FollowPP");
            }
        }

        [Fact]
        public void SyntaxCheckListsTheErrorsAndOkMovesToTheFirst()
        {
            using (Pendant p = new Pendant())
            {
                // Two reloads in a row. The second reads the file the first wrote, so the module
                // ends up with both faults: an assignment with no value and a MoveL whose argument
                // list is cut short.
                LoadEditedMain(p, "bDone := TRUE;", "bDone := ;");
                LoadEditedMain(p, "MoveL pUserY1, v100, fine,", "MoveL pUserY1, v100, fine");
                RapidProgram rp = Editor(p);
                p.App.PressShortcut("Execution");
                p.App.PressShortcut("Execution.SyntaxChk");
                // The error list arrives as a message popup once the check has finished.
                p.Until(() => p.App.ActivePopup is TpuPopupMessage);
                TpuPopupMessage list = (TpuPopupMessage)p.App.ActivePopup;
                // Both CRLF and LF separators are accepted, and empty entries are dropped, so a
                // trailing newline is not counted as an error.
                string[] errors = list.Message.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(2, errors.Length);
                // Each entry starts with the module name and the error's line, and entries come in
                // line order: 50 before 73.
                Assert.StartsWith("MainModule (50,", errors[0]);
                Assert.StartsWith("MainModule (73,", errors[1]);
                // OK on the list moves the selection to the first error.
                list.Press(Buttons.OK);
                p.Until(() => rp.SelectedLine == 50);
                Assert.Equal("bDone := ;", Selected(rp));
            }
        }

        [Fact]
        public void ClosingWithAChangedModuleAsksAndYesSavesTheFile()
        {
            using (Pendant p = new Pendant())
            {
                RapidProgram rp = Editor(p);
                // Down selects the nCycle statement, which Replace then overwrites.
                p.App.PressKey(enumKeys.DownArrowKey);
                rp.Replace("nCycle := nCycle + 2;");
                p.Until(() => rp.Module.IsChanged);
                // CloseActiveWindow returns false while the save question is pending, and the
                // editor stays open.
                Assert.False(p.App.CloseActiveWindow());
                TpuPopupMessage ask = (TpuPopupMessage)p.App.ActivePopup;
                Assert.Equal("Module MainModule has changed. Save it?", ask.Message);
                ask.Press(Buttons.Yes);
                // Yes saves the module and closes the editor. No window is left open afterwards.
                p.Until(() => p.App.ActiveWindow == null);
                Assert.Contains("nCycle := nCycle + 2;", p.ProgramFile("MainModule.mod"));
                // The file must hold the new statement and no longer the old one, so the statement
                // was replaced rather than added.
                Assert.DoesNotContain("nCycle := nCycle + 1;", p.ProgramFile("MainModule.mod"));
            }
        }
    }
}
