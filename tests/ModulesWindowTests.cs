/*
 * Tests the Modules window: loading, reloading, unloading, deleting and saving modules, and
 * showing system modules. OpenModules opens the editor and then its Modules window, and it resets
 * the static ShowSystemModules flag, which would otherwise carry over from one test to the next.
 * Browse walks the file browser that Load and Delete open, answering Load's program-pointer
 * question first. ChangeMainModule edits the module through the controller's API, so the module is
 * marked changed without using the editor. WriteModule puts module files into the Pendant's
 * temporary programs folder, where the browser finds them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor;
using Xunit;
using IRC5 = DRAVEVIO.Robotics.Paint.Controller.IRC5;

namespace PaintTpu.Tests
{
    /// <summary>Program Editor > Program > Modules: load, unload, delete, save, system modules.</summary>
    public class ModulesWindowTests
    {
        static string[] Names(TpuWindowBase window)
        {
            TpuGrid grid = window.Controls.OfType<TpuGrid>().Single();
            // The rows start at RowsHeader, so the header rows are not returned as names.
            return Enumerable.Range(grid.RowsHeader, grid.Items.Rows - grid.RowsHeader).Select(r => grid.Items[0, r].Text).ToArray();
        }

        /// <summary>Opens the editor and its Modules window, the list filled.</summary>
        static TpuWindowBase OpenModules(Pendant p, out TpuWndEditor editor)
        {
            // The flag is static and shared by every Modules window. It is cleared before each
            // test so that the list starts without system modules.
            TpuWndModules.ShowSystemModules = false;
            editor = (TpuWndEditor)p.Open("ProgramEditor");
            p.App.PressShortcut("Modules");
            TpuWindowBase modules = p.App.ActiveWindow;
            // The list is read asynchronously. The wait ends once at least one module is shown.
            p.Until(() => Names(modules).Length > 0);
            return modules;
        }

        /// <summary>Presses a shortcut that opens the file browser (after "PP will be lost" for Load) and chooses the file.</summary>
        static void Browse(Pendant p, string shortcut, string file)
        {
            p.App.PressShortcut(shortcut);
            p.App.WaitForIdle();
            // Only Load asks first about losing the program pointer; Delete goes straight to the
            // browser.
            if (shortcut == "Load")
            {
                TpuPopupMessage pp = Question(p);
                Assert.Contains("program pointer will be lost", pp.Message);
                pp.Press(Buttons.Yes);
                p.App.WaitForIdle();
            }
            var browser = Assert.IsType<TpuPopupBrowser>(p.App.ActivePopup);
            // The browser reads its files before the list gets items. The cursor walk starts only
            // once they are there.
            p.Until(() => browser.Controls.OfType<TpuListView>().Single().Items.Count > 0);
            TpuListView list = browser.Controls.OfType<TpuListView>().Single();
            // Each Down moves the cursor by one item, and the loop stops when the wanted file is
            // under the cursor.
            while (list.Items[list.Cursor].Text != file)
            {
                p.App.PressKey(enumKeys.DownArrowKey);
            }
            p.App.PressKey(enumKeys.EnterKey);
            p.App.WaitForIdle();
        }

        static TpuPopupMessage Question(Pendant p)
        {
            // The question can come after other work finishes, so this waits for a message popup
            // before casting.
            p.Until(() => p.App.ActivePopup is TpuPopupMessage);
            return (TpuPopupMessage)p.App.ActivePopup;
        }

        static string Text(Module module)
        {
            // The range from 1,1 to -1,-1 returns the whole module text, which the reload test
            // searches.
            return module.GetText(new TextRange(1, 1, -1, -1));
        }

        /// <summary>Changes the comment on line 2 of MainModule, as an edit in the editor would.</summary>
        static Module ChangeMainModule(Pendant p)
        {
            Module main = p.Controller.Rapid.GetTask("T_ROB1").GetModule("MainModule");
            ulong count;
            Assert.Equal((uint)IRC5.RobReturnCodes.Ok, main.Replace(new TextRange(2, 1, 2, -1), "    ! changed", RobQueryMode.Ask, out count));
            return main;
        }

        static void WriteModule(Pendant p, string file, string text)
        {
            File.WriteAllText(Path.Combine(p.Home, "programs", file), text);
        }

        [Fact]
        public void LoadShowsTheModuleAndLoadingAgainAsksAndReplaces()
        {
            using (Pendant p = new Pendant())
            {
                TpuWndEditor editor;
                TpuWindowBase modules = OpenModules(p, out editor);
                // The file is written after the window opens. The browser lists the folder when it
                // is opened.
                WriteModule(p, "Extra.mod", "MODULE Extra\r\n    VAR num nExtra := 1;\r\nENDMODULE\r\n");

                Browse(p, "Load", "Extra.mod");
                p.Until(() => Names(modules).Length == 2);
                // Extra is listed before MainModule. Up moves the cursor onto it, and Enter shows
                // it in the editor.
                Assert.Equal(new[] { "Extra", "MainModule" }, Names(modules));
                p.App.PressKey(enumKeys.UpArrowKey);
                p.App.PressKey(enumKeys.EnterKey);
                p.Until(() => p.App.ActiveWindow == editor);
                Assert.Equal("Extra", editor.RapidProgram.Module.Name);

                // The file on disk changes while Extra is still loaded. Loading it again therefore
                // asks whether to replace the existing module.
                WriteModule(p, "Extra.mod", "MODULE Extra\r\n    VAR num nExtra := 2;\r\nENDMODULE\r\n");
                p.App.PressShortcut("Modules");
                modules = p.App.ActiveWindow;
                p.Until(() => Names(modules).Length == 2);
                Browse(p, "Load", "Extra.mod");
                TpuPopupMessage question = Question(p);
                Assert.Contains("already exists", question.Message);
                question.Press(Buttons.Yes);
                Task task = p.Controller.Rapid.GetTask("T_ROB1");
                p.Until(() => Text(task.GetModule("Extra")).Contains("nExtra := 2"));
                // The count stays at two, so the reload replaced Extra rather than adding a copy.
                Assert.Equal(2, task.Modules.Count);
            }
        }

        [Fact]
        public void UnloadAsksFirstForAChangedModule()
        {
            using (Pendant p = new Pendant())
            {
                // The module is changed before the window opens, so its list entry carries the
                // asterisk from the start.
                ChangeMainModule(p);
                TpuWndEditor editor;
                TpuWindowBase modules = OpenModules(p, out editor);
                Assert.Equal(new[] { "MainModule *" }, Names(modules));

                p.App.PressShortcut("Unload");
                TpuPopupMessage question = Question(p);
                Assert.Contains("Module MainModule has changed", question.Message);
                // After Yes the task has no modules left, and the editor's program holds no
                // module.
                question.Press(Buttons.Yes);
                p.Until(() => Names(modules).Length == 0);
                Assert.Empty(p.Controller.Rapid.GetTask("T_ROB1").Modules);
                Assert.Null(editor.RapidProgram.Module);
            }
        }

        [Fact]
        public void DeleteRemovesTheChosenFile()
        {
            using (Pendant p = new Pendant())
            {
                TpuWndEditor editor;
                TpuWindowBase modules = OpenModules(p, out editor);
                WriteModule(p, "Old.mod", "MODULE Old\r\nENDMODULE\r\n");

                // Delete works on files in the programs folder. The question names the module
                // without its file extension.
                Browse(p, "Delete", "Old.mod");
                TpuPopupMessage question = Question(p);
                Assert.Equal("Delete module Old?", question.Message);
                question.Press(Buttons.Yes);
                p.Until(() => !File.Exists(Path.Combine(p.Home, "programs", "Old.mod")));
                // Old was never loaded, so the loaded-module list stays the same.
                Assert.Equal(new[] { "MainModule" }, Names(modules));
            }
        }

        [Fact]
        public void SystemModulesAreListedOnlyWithSysMods()
        {
            using (Pendant p = new Pendant())
            {
                // The SYSMODULE attribute makes SysA a system module. It is added to the task next
                // to MainModule.
                WriteModule(p, "SysA.sys", "MODULE SysA(SYSMODULE)\r\nENDMODULE\r\n");
                p.Controller.Rapid.GetTask("T_ROB1").LoadModule("%HOME%/programs/SysA.sys", LoadMode.Add);
                TpuWndEditor editor;
                TpuWindowBase modules = OpenModules(p, out editor);
                // SysA is hidden while ShowSystemModules is false.
                Assert.Equal(new[] { "MainModule" }, Names(modules));
                try
                {
                    // The shortcut turns the static flag on. The finally block turns it off again
                    // even when an assertion fails.
                    p.App.PressShortcut("SysMods");
                    p.Until(() => Names(modules).Length == 2);
                    Assert.Equal(new[] { "MainModule", "SysA" }, Names(modules));

                    // Down moves onto SysA. Unload refuses with a status message, and the task
                    // keeps both modules.
                    p.App.PressKey(enumKeys.DownArrowKey);
                    p.App.PressShortcut("Unload");
                    p.Until(() => p.App.MessageText != "");
                    Assert.Equal("A system module cannot be unloaded.", p.App.MessageText);
                    Assert.Equal(2, p.Controller.Rapid.GetTask("T_ROB1").Modules.Count);
                }
                finally
                {
                    TpuWndModules.ShowSystemModules = false;
                }
            }
        }

        [Fact]
        public void SaveWritesTheSelectedModule()
        {
            using (Pendant p = new Pendant())
            {
                ChangeMainModule(p);
                TpuWndEditor editor;
                TpuWindowBase modules = OpenModules(p, out editor);
                Assert.Equal(new[] { "MainModule *" }, Names(modules));

                p.App.PressShortcut("Save");
                // Save writes the selected module, MainModule, the only row, and the asterisk
                // disappears from its name.
                p.Until(() => Names(modules)[0] == "MainModule");
                Assert.Contains("    ! changed\r\n", p.ProgramFile("MainModule.mod"));
            }
        }
    }
}
