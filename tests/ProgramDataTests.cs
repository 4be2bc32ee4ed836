/*
 * Drives the Program Data screen of a Pendant through its key, shortcut and popup calls, and
 * checks both the grid rows it shows and the RAPID text of MainModule in task T_ROB1. Each test
 * builds its own Pendant in a using block, opens the screen with Open, may pick a data type
 * through the DataTypes.Used popup, moves the grid cursor with Edit and types values into a pad
 * with Pad. The helpers that press a key or shortcut wait for the application to go idle before
 * returning, so the next assertion reads the screen after the press was handled. Rows reads the
 * grid as "name value module" strings, which most assertions compare.
 */
using System;
using System.Linq;
using System.Threading;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor;
using Xunit;
using R = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;

namespace PaintTpu.Tests
{
    /// <summary>Program Data: list data of a type, edit a value, declare, delete and save, with keys and shortcuts.</summary>
    public class ProgramDataTests
    {
        /// <summary>
        /// Polls done up to 500 times with an idle wait and a 10 ms sleep between polls, so it
        /// gives up after about five seconds plus idle time; it never fails by itself, leaving the
        /// caller's next assertion to report a timeout. The last WaitForIdle runs even when done
        /// was true at once.
        /// </summary>
        static void Until(Pendant p, Func<bool> done)
        {
            for (int i = 0; i < 500 && !done(); i++)
            {
                p.App.WaitForIdle();
                Thread.Sleep(10);
            }
            p.App.WaitForIdle();
        }

        /// <summary>
        /// Each press is followed by an idle wait, so every press sees the screen the previous one
        /// left; a times of zero or less presses nothing.
        /// </summary>
        static void Key(Pendant p, enumKeys key, int times = 1)
        {
            for (int i = 0; i < times; i++)
            {
                p.App.PressKey(key);
                p.App.WaitForIdle();
            }
        }

        static void Shortcut(Pendant p, string id)
        {
            // The id doubles as the assertion message, so a shortcut the active screen does not
            // offer fails with its own name.
            Assert.True(p.App.PressShortcut(id), id);
            p.App.WaitForIdle();
        }

        /// <summary>The rows as "name value module".</summary>
        static string[] Rows(TpuWindowBase browser)
        {
            // Single throws unless the browser holds exactly one grid.
            TpuGrid grid = browser.Controls.OfType<TpuGrid>().Single();
            // Rows before RowsHeader are header rows and are skipped; columns 0, 1 and 2 are
            // joined with single spaces. With RowsHeader 1 and Items.Rows 3, rows 1 and 2 give two
            // strings.
            return Enumerable.Range(grid.RowsHeader, grid.Items.Rows - grid.RowsHeader)
                .Select(r => grid.Items[0, r].Text + " " + grid.Items[1, r].Text + " " + grid.Items[2, r].Text).ToArray();
        }

        static TpuWindowBase Open(Pendant p, string dataType)
        {
            TpuWindowBase browser = p.Open("ProgramData");
            // With null the screen keeps the type it opens with, which ListsTheToolDataOfTheSample
            // shows to be tooldata.
            if (dataType != null)
            {
                Choose(p, dataType);
            }
            return browser;
        }

        static void Choose(Pendant p, string dataType)
        {
            Shortcut(p, "DataTypes.Used");
            // The type is matched by ordinal, case-sensitive text in the popup's only list view;
            // Enter then confirms it for the browser.
            p.App.ActivePopup.Controls.OfType<TpuListView>().Single().Select(dataType, StringComparison.Ordinal);
            Key(p, enumKeys.EnterKey);
        }

        /// <summary>Moves the cursor to the row of the data and opens it with Enter.</summary>
        static TpuWndEditValue Edit(Pendant p, TpuWindowBase browser, string name)
        {
            TpuGrid grid = browser.Controls.OfType<TpuGrid>().Single();
            // The search only moves down from wherever the cursor is, so the named row must be at
            // or below the current row.
            while (grid.Items[0, grid.Row].Text != name)
            {
                Key(p, enumKeys.DownArrowKey);
            }
            Key(p, enumKeys.EnterKey);
            // Enter on a data row must open the value editor; IsType hands it back typed so
            // callers can read its strings.
            return Assert.IsType<TpuWndEditValue>(p.App.ActiveWindow);
        }

        static void Pad(Pendant p, string text)
        {
            // Any pad type is accepted, numeric or alpha; Enter after typing submits the text to
            // the field that opened the pad.
            TpuPopupPadBase pad = Assert.IsAssignableFrom<TpuPopupPadBase>(p.App.ActivePopup);
            pad.TypeText(text);
            Key(p, enumKeys.EnterKey);
        }

        static string ModuleText(Pendant p)
        {
            // Reads the controller's copy of the module, so it shows edits the controller has
            // taken even before Save writes the file.
            R.Module m = p.Controller.Rapid.GetTask("T_ROB1").GetModule("MainModule");
            return m.GetText(m.TextRange);
        }

        [Fact]
        public void ListsTheToolDataOfTheSample()
        {
            using (Pendant p = new Pendant())
            {
                Assert.Equal(new[]
                {
                    "tGun [TRUE,[[0,0,100],[1,0,0,0]],[2.5,[0,0,60],[1,0,0,0],0,0,0]] MainModule",
                    "tPen [TRUE,[[10,0,120],[1,0,0,0]],[0.5,[0,0,50],[1,0,0,0],0,0,0]] MainModule",
                }, Rows(Open(p, null)));
            }
        }

        [Fact]
        public void ChoosingNumListsTheNumData()
        {
            using (Pendant p = new Pendant())
            {
                Assert.Equal(new[] { "nCycle 0 MainModule", "nStrokes 3 MainModule" }, Rows(Open(p, "num")));
            }
        }

        [Fact]
        public void ANumAndAToolComponentAreChangedAndSaved()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase browser = Open(p, "num");
                Edit(p, browser, "nCycle");
                // Enter on the editor's current row opens the pad; Ok afterwards applies the value
                // and returns to the browser.
                Key(p, enumKeys.EnterKey);
                Pad(p, "7");
                Shortcut(p, "Ok");
                // The asterisk after the module name marks MainModule as changed since it was last
                // saved.
                Assert.Equal("nCycle 7 MainModule*", Rows(browser)[0]);

                Choose(p, "tooldata");
                Edit(p, browser, "tPen");
                Key(p, enumKeys.DownArrowKey, 5); // robhold, tframe, trans, x, y
                Key(p, enumKeys.EnterKey);
                Pad(p, "25");
                Shortcut(p, "Ok");
                // Only the y of tframe's trans moved, from 0 to 25; the rest of the row is left as
                // it was.
                Assert.StartsWith("tPen [TRUE,[[10,25,120]", Rows(browser)[1]);

                // Save asks for confirmation; after Yes the file on disk holds both edits and
                // keeps tGun as it was.
                Shortcut(p, "Save");
                Assert.IsType<TpuPopupMessage>(p.App.ActivePopup).Press(Buttons.Yes);
                p.App.WaitForIdle();
                string file = p.ProgramFile("MainModule.mod");
                Assert.Contains("VAR num nCycle := 7;", file);
                Assert.Contains("PERS tooldata tPen := [TRUE,[[10,25,120],[1,0,0,0]],[0.5,[0,0,50],[1,0,0,0],0,0,0]];", file);
                Assert.Contains("PERS tooldata tGun := [TRUE,[[0,0,100],", file);
            }
        }

        [Fact]
        public void AfterARunTheDataShowTheValuesItLeft()
        {
            using (Pendant p = new Pendant())
            {
                R.Task task = p.Controller.Rapid.GetTask("T_ROB1");
                p.Open("Production");
                Shortcut(p, "Cycle.Once");
                Key(p, enumKeys.Play);
                Until(p, () => task.MotionPointer.Range.Start.Line == 49 && task.ExecutionState == R.ExecutionState.Stopped);
                // Cancel closes Production so Program Data opens as the active screen.
                Key(p, enumKeys.Cancel);
                TpuWindowBase browser = Open(p, "num");
                string rows = Rows(browser)[0];
                // Each Choose switches the same browser to another type, so the row index picks
                // the row of interest: sStatus is the second string row.
                Choose(p, "bool");
                rows += ";" + Rows(browser)[0];
                Choose(p, "string");
                rows += ";" + Rows(browser)[1];
                Assert.Equal("nCycle 1 MainModule;bDone TRUE MainModule;sStatus \"Done\" MainModule", rows);
                // The browser shows the values the run left, while the module text keeps the
                // declared initial value 0.
                Assert.Contains("VAR num nCycle := 0;", ModuleText(p));
            }
        }

        [Fact]
        public void AConstantRecordOpensAsATree()
        {
            using (Pendant p = new Pendant())
            {
                Edit(p, Open(p, "robtarget"), "pHome");
                // The editor's property grid has the record itself as its first item, with its
                // components as children in declaration order.
                ITpuPropertyItem root = p.App.ActiveWindow.Controls.OfType<TpuPropertyGrid>().Single().Items[0];
                Assert.Equal("pHome", root.Name);
                Assert.Equal(new[] { "trans", "rot", "robconf", "extax" }, root.Children.Select(c => c.Name));
            }
        }

        [Fact]
        public void ANumOfAReadOnlyModuleCannotBeEdited()
        {
            using (Pendant p = new Pendant())
            {
                // Writes a module declared READONLY into the Pendant's programs folder and loads
                // it next to MainModule with LoadMode.Add.
                System.IO.File.WriteAllText(System.IO.Path.Combine(p.Home, "programs", "Locked.mod"),
                    "MODULE Locked(READONLY)\n    VAR num nLocked := 5;\nENDMODULE\n");
                p.Controller.Rapid.GetTask("T_ROB1").LoadModule("%HOME%/programs/Locked.mod", R.LoadMode.Add);
                Edit(p, Open(p, "num"), "nLocked");
                Assert.True(p.App.ActiveWindow.Controls.OfType<TpuPropertyGrid>().Single().Items[0].ReadOnly);
                // On a read-only item Enter opens no pad.
                Key(p, enumKeys.EnterKey);
                Assert.Null(p.App.ActivePopup);
            }
        }

        [Fact]
        public void ARefusedValueShowsInvalidDataAndNothingChanges()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase browser = Open(p, "string");
                TpuWndEditValue editor = Edit(p, browser, "sStatus");
                Key(p, enumKeys.EnterKey);
                // The text holds an unbalanced quote, which the editor refuses on Ok.
                Pad(p, "say \"hi");
                Shortcut(p, "Ok");
                TpuPopupMessage message = Assert.IsType<TpuPopupMessage>(p.App.ActivePopup);
                // InvalidData is filled with the data name and an empty second argument, and only
                // that prefix is compared, so any text after it in the message is ignored.
                Assert.StartsWith(string.Format(editor.GetString("InvalidData"), "sStatus", ""), message.Message);
                message.Press(Buttons.OK);
                p.App.WaitForIdle();
                // Cancel discards the edit, so both the module text and the grid still hold
                // "Idle".
                Shortcut(p, "Cancel");
                Assert.Same(browser, p.App.ActiveWindow);
                Assert.Contains("VAR string sStatus := \"Idle\";", ModuleText(p));
                Assert.Equal("sStatus \"Idle\" MainModule", Rows(browser)[1]);
            }
        }

        [Fact]
        public void ANewNumIsDeclared()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase browser = Open(p, "num");
                Shortcut(p, "New");
                // The declaration popup's OK stays disabled until its data has loaded, so the test
                // waits for it before typing a name.
                TpuPopupBase popup = Assert.IsType<TpuPopupNewDataDeclaration>(p.App.ActivePopup);
                TpuButton ok = popup.Controls.OfType<TpuButton>().Single(b => b.Text == "OK");
                Until(p, () => ok.Enabled);
                popup.Controls.OfType<TpuPadEdit>().Single().PerformEnter(); // tap on the name
                // Names the new data; the pad's Enter returns to the popup.
                Pad(p, "nCount");
                // Enter moves the focus to OK, then presses it.
                for (int i = 0; i < 2 && p.App.ActivePopup == popup; i++)
                {
                    Key(p, enumKeys.EnterKey);
                }
                // Waits for a third num row: the two sample rows plus the new one.
                Until(p, () => Rows(browser).Length == 3);
                Assert.Contains("nCount 0 MainModule*", Rows(browser));
                // The inserted declaration has no spaces around :=, unlike the sample
                // declarations.
                Assert.Contains("VAR num nCount:=0;", ModuleText(p));
            }
        }

        [Fact]
        public void ScopeAndStorageTappedBeforeTheTemplateArrives()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase browser = Open(p, "num");
                // PressShortcut is called directly, without an idle wait, so the popup is still
                // loading when the list boxes are set.
                Assert.True(p.App.PressShortcut("New"));
                TpuPopupBase popup = Assert.IsType<TpuPopupNewDataDeclaration>(p.App.ActivePopup);
                // Taps on the arrows while the modules, and so the template, are still loading.
                popup.Controls.OfType<TpuListBox>().Single(l => l.Name == "lbScope").SelectedIndex = 1;
                popup.Controls.OfType<TpuListBox>().Single(l => l.Name == "lbStorageType").SelectedIndex = 2;
                TpuButton ok = popup.Controls.OfType<TpuButton>().Single(b => b.Text == "OK");
                Until(p, () => ok.Enabled);
                // OK is pressed on the button itself once it is enabled.
                ok.PerformPress();
                Until(p, () => Rows(browser).Length == 3);
                // The scope and storage set before loading finished still give a third num row.
                Assert.Equal(3, Rows(browser).Length);
            }
        }

        [Fact]
        public void ANumIsDeletedAfterThePPWarning()
        {
            using (Pendant p = new Pendant())
            {
                // The reset gives the task a program pointer, which deleting data then warns will
                // be lost.
                p.Controller.Rapid.GetTask("T_ROB1").ResetProgramPointer();
                TpuWindowBase browser = Open(p, "num");
                // Delete acts on the cursor row, nCycle; the first Yes confirms the delete, the
                // second answers the program-pointer warning.
                Shortcut(p, "Edit.Delete");
                Assert.IsType<TpuPopupMessage>(p.App.ActivePopup).Press(Buttons.Yes);
                p.App.WaitForIdle();
                TpuPopupMessage warning = Assert.IsType<TpuPopupMessage>(p.App.ActivePopup);
                Assert.Equal(browser.GetString("PPWillBeLost"), warning.Message);
                warning.Press(Buttons.Yes);
                Until(p, () => Rows(browser).Length == 1);
                Assert.Equal(new[] { "nStrokes 3 MainModule*" }, Rows(browser));
                // Only nStrokes is left, and the module is marked changed.
                Assert.DoesNotContain("VAR num nCycle", ModuleText(p));
            }
        }

        [Fact]
        public void ACancelledTextPadChangesNothing()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase browser = Open(p, "string");
                Edit(p, browser, "sStatus");
                Key(p, enumKeys.EnterKey);
                // A string opens the alpha pad; the text is typed but not submitted.
                Assert.IsType<TpuPopupAlphaPad>(p.App.ActivePopup).TypeText("Wet");
                // The first Cancel closes the pad, the second closes the editor and returns to the
                // browser.
                Key(p, enumKeys.Cancel, 2);
                Assert.Same(browser, p.App.ActiveWindow);
                Assert.Null(p.App.ActivePopup);
            }
        }
    }
}
