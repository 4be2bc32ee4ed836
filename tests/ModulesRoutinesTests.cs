/*
 * Drives the Program Editor's Routines and Modules windows, which open over the editor and list
 * the module's routines or the task's modules in a grid. GridColumn0 reads the first column of
 * that grid below its header rows, and PressButton presses a popup button by its control name. The
 * tests choose routines with arrows and Enter, then check the editor's selection. They also create
 * modules and routines through their popups and check the list, and for a routine the saved file
 * as well.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor;
using Xunit;

namespace PaintTpu.Tests
{
    public class ModulesRoutinesTests
    {
        static string[] GridColumn0(Control window)
        {
            // Single throws if the window holds no grid or more than one.
            TpuGrid grid = window.Controls.OfType<TpuGrid>().Single();
            // Rows before RowsHeader are headers and are skipped, so index 0 of the result is the
            // first data row.
            return Enumerable.Range(grid.RowsHeader, grid.Items.Rows - grid.RowsHeader).Select(r => grid.Items[0, r].Text).ToArray();
        }

        static void PressButton(TpuPopupBase popup, string name)
        {
            ((TpuButton)popup.Controls[name]).PerformPress();
        }

        [Fact]
        public void EnterOnRoutineSelectsItsFirstStatementInTheEditor()
        {
            using (Pendant p = new Pendant())
            {
                TpuWndEditor editor = (TpuWndEditor)p.Open("ProgramEditor");
                p.App.PressShortcut("Routines");
                p.App.WaitForIdle();
                // Routines are listed in the order they appear in the module.
                Assert.Equal(new[] { "main", "paintPanel", "calib" }, GridColumn0(p.App.ActiveWindow));
                // calib lies below the selection; then paintPanel and main lie above it.
                foreach (int[] keyAndLine in new[] { new[] { 2, 66 }, new[] { -1, 56 }, new[] { -1, 45 } })
                {
                    for (int i = 0; i < Math.Abs(keyAndLine[0]); i++)
                    {
                        p.App.PressKey(keyAndLine[0] > 0 ? enumKeys.DownArrowKey : enumKeys.UpArrowKey);
                    }
                    // Enter moves the editor's selection while the Routines window stays active,
                    // so the next arrows still act on the list.
                    p.App.PressKey(enumKeys.EnterKey);
                    p.Until(() => editor.RapidProgram.SelectedLine == keyAndLine[1]);
                }
                p.App.CloseActiveWindow();
                p.App.WaitForIdle();
                // Closing the Routines window returns to the same editor instance.
                Assert.Same(editor, p.App.ActiveWindow);
                Assert.Equal("sStatus := \"Painting\";", editor.RapidProgram.GetSelectedText());
            }
        }

        [Fact]
        public void NewModulePopupButtonsCancelAndCreate()
        {
            using (Pendant p = new Pendant())
            {
                p.Open("ProgramEditor");
                p.App.PressShortcut("Modules");
                p.App.WaitForIdle();
                TpuWindowBase modules = p.App.ActiveWindow;

                p.App.PressShortcut("New");
                p.App.WaitForIdle();
                // Cancel closes the New popup without adding a module.
                PressButton(p.App.ActivePopup, "btnCancel");
                p.App.WaitForIdle();
                Assert.Null(p.App.ActivePopup);

                p.App.PressShortcut("New");
                p.App.WaitForIdle();
                PressButton(p.App.ActivePopup, "btnOK");
                // OK with the default name creates M1. The asterisk marks a module that has not
                // been saved.
                p.Until(() => GridColumn0(modules).Length == 2);
                Assert.Null(p.App.ActivePopup);
                Assert.Equal(new[] { "M1 *", "MainModule" }, GridColumn0(modules));
            }
        }

        [Fact]
        public void NewRoutineIsDeclaredInTheModule()
        {
            using (Pendant p = new Pendant())
            {
                TpuWndEditor editor = (TpuWndEditor)p.Open("ProgramEditor");
                p.App.PressShortcut("Routines");
                p.App.WaitForIdle();
                TpuWindowBase routines = p.App.ActiveWindow;

                p.App.PressShortcut("New");
                var popup = (TpuPopupNewRoutineDeclaration)p.App.ActivePopup;
                // The popup fills in its proposed name asynchronously, and OK is pressed only
                // after it has appeared.
                p.Until(() => popup.NewName == "Routine1");
                PressButton(popup, "btnOK");
                p.App.WaitForIdle();

                Assert.Null(p.App.ActivePopup);
                Assert.Equal(new[] { "main", "paintPanel", "calib", "Routine1" }, GridColumn0(routines));
                // The module is saved so that the file can be checked. The new routine is declared
                // LOCAL after the last ENDPROC, with a <SMT> placeholder as its body.
                editor.RapidProgram.Module.Save();
                Assert.Matches(@"ENDPROC\s+LOCAL PROC Routine1\(\)\s+<SMT>\s+ENDPROC\s+ENDMODULE", p.ProgramFile("MainModule.mod"));
            }
        }
    }
}
