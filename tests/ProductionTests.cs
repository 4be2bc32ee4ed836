/*
 * Drives the Production window and Select Task with execution keys and shortcuts, then compares
 * what the screen shows with the controller's task, pointer and motion state. Get reads named
 * fields and properties of the windows through reflection. Shown combines the task label, the
 * module of the program view and its selected line into a single string. Step presses a key and
 * waits until that string matches and every task has stopped, so each assertion sees a finished
 * step.
 */
using System;
using System.Linq;
using System.Reflection;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor;
using Xunit;

namespace PaintTpu.Tests
{
    /// <summary>Production (TpuWndExecution) and Select Task, driven as a user: keys and shortcuts.</summary>
    public class ProductionTests
    {
        static object Get(object o, string name)
        {
            Type t = o.GetType();
            // The field is looked up first, public or not. Otherwise a public property of that
            // name is read; if neither exists, GetProperty returns null and the call throws.
            FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            return f != null ? f.GetValue(o) : t.GetProperty(name).GetValue(o, null);
        }

        /// <summary>"task/module/routine" label, module shown and the highlighted (PP) line of the view.</summary>
        static string Shown(TpuWindowBase production)
        {
            // The result has the form "T_ROB1/MainModule/main MainModule:45": the task label text,
            // a space, then the view's module name and selected line.
            object view = Get(production, "_taskProgramView");
            return ((TpuLabel)Get(production, "lblTaskName")).Text + " " +
                Get(Get(view, "Module"), "Name") + ":" + Get(view, "SelectedLine");
        }

        /// <summary>Presses an execution key and waits until the screen shows the expected place and every task has stopped.</summary>
        static void Step(Pendant p, TpuWindowBase production, enumKeys key, string expected)
        {
            p.App.PressKey(key);
            // Waiting for every task, T_PLC included, to stop keeps the next key from arriving
            // while a step is still running.
            p.Until(() => Shown(production) == expected &&
                p.Controller.Rapid.Tasks.All(t => t.ExecutionState == ExecutionState.Stopped));
        }

        [Fact]
        public void ProductionOpensOnMainWithTheProgramPointerMarked()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase production = p.Open("Production");
                p.Until(() => ((TpuLabel)Get(production, "lblTaskName")).Text != "");
                // Production opens on main's first statement, which is the line where the program
                // pointer sits.
                Assert.Equal("T_ROB1/MainModule/main MainModule:45", Shown(production));
                Assert.Equal(45, p.Controller.Rapid.GetTask("T_ROB1").ProgramPointer.Range.Start.Line);
            }
        }

        [Fact]
        public void F5StepsIntoTheCalledProcAndBackAndF6StepsBack()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase production = p.Open("Production");
                // main 45..48, the call paintPanel at 48 enters paintPanel (56..61), then back to main after the call
                foreach (string place in "main:46 main:47 main:48 paintPanel:56 paintPanel:57".Split(' '))
                {
                    // The replacement turns a place such as "main:46" into "main MainModule:46",
                    // which completes the expected string.
                    Step(p, production, enumKeys.F5, "T_ROB1/MainModule/" + place.Replace(":", " MainModule:"));
                }
                // the MoveJ pStart moved the robot: tGun's TCP is at pStart in wobjPanel
                var tcp = p.Controller.Motion.GetMechanicalUnit("ROB_1").GetPosition(CoordinateSystem.WorkObject, "wobjPanel", "tGun").Translation;
                // Rounding to three decimals absorbs floating-point error in the position computed
                // from the mechanical unit.
                Assert.Equal(new[] { 0.0, 0.0, 100.0 }, new[] { Math.Round(tcp.X, 3), Math.Round(tcp.Y, 3), Math.Round(tcp.Z, 3) });
                for (int line = 58; line <= 61; line++)
                {
                    Step(p, production, enumKeys.F5, "T_ROB1/MainModule/paintPanel MainModule:" + line);
                }
                Step(p, production, enumKeys.F5, "T_ROB1/MainModule/main MainModule:49");
                Step(p, production, enumKeys.F6, "T_ROB1/MainModule/main MainModule:48");
            }
        }

        [Fact]
        public void CancelPutsTheProgramPointerBackOnMainsFirstLine()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase production = p.Open("Production");
                foreach (string place in "main:46 main:47 main:48 paintPanel:56".Split(' '))
                {
                    Step(p, production, enumKeys.F5, "T_ROB1/MainModule/" + place.Replace(":", " MainModule:"));
                }
                // Cancel is pressed with the pointer inside paintPanel.
                p.App.PressShortcut("Cancel");
                // The pointer returns to main's first statement, and Production stays the active
                // window.
                p.Until(() => Shown(production) == "T_ROB1/MainModule/main MainModule:45");
                Assert.Same(production, p.App.ActiveWindow);
            }
        }

        [Fact]
        public void PlayRunsTheProgramToItsEnd()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase production = p.Open("Production");
                Task task = p.Controller.Rapid.GetTask("T_ROB1");
                p.App.PressKey(enumKeys.Play);
                // Running is awaited first, so the stopped state before Play does not end the
                // second wait early.
                p.Until(() => task.ExecutionState == ExecutionState.Running);
                p.Until(() => task.ExecutionState == ExecutionState.Stopped);
                // the last move executed is main's final MoveJ; the PP is back on main for the next cycle
                Assert.Equal("MainModule/main 49", task.MotionPointer.Module + "/" + task.MotionPointer.Routine + " " + task.MotionPointer.Range.Start.Line);
                // After the run the screen shows the pointer back on main's first statement.
                p.Until(() => Shown(production) == "T_ROB1/MainModule/main MainModule:45");
            }
        }

        [Fact]
        public void SelectTaskListsBothTasksWithTheirStateAndShowsTheChosenOne()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase production = p.Open("Production");
                p.App.PressShortcut("Task");
                p.App.WaitForIdle();
                TpuWndSelectTask select = Assert.IsType<TpuWndSelectTask>(p.App.ActiveWindow);
                TpuGrid grid = (TpuGrid)Get(select, "gridTasks");
                // Three rows means the header row plus both tasks.
                p.Until(() => grid.Items.Rows == 3);
                string rows = "";
                for (int r = 0; r < 3; r++)
                {
                    // Column 0 holds the task name and column 1 its state. Each row adds
                    // "name=state;", header row included.
                    rows += grid.Items[0, r].Text + "=" + grid.Items[1, r].Text + ";";
                }
                Assert.Equal("Name=State;T_ROB1=Stopped;T_PLC=Stopped;", rows);
                // both columns fit on the screen
                Assert.True(grid.Items.GetColumnInfo(0).Width + grid.Items.GetColumnInfo(1).Width <= grid.ClientSize.Width);
                // Down moves the cursor to T_PLC, and Enter chooses it and returns to Production.
                p.App.PressKey(enumKeys.DownArrowKey);
                p.App.PressKey(enumKeys.EnterKey);
                p.App.WaitForIdle();
                Assert.Same(production, p.App.ActiveWindow);
                // The view now shows T_PLC's own module and its pointer line.
                p.Until(() => Shown(production) == "T_PLC/PlcModule/main PlcModule:10");
            }
        }

        [Fact]
        public void SpeedIsShownWhenActivatedAndEnterBeforeTheTaskListChoosesNothing()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase production = p.Open("Production");
                TpuLabel speed = (TpuLabel)Get(production, "lblSpeedValue");
                // The speed label shows the controller's ratio as a percentage, 100% at start.
                Assert.Equal("100%", speed.Text);
                p.App.PressShortcut("Task");
                p.App.PressKey(enumKeys.EnterKey); // the list is not read yet
                p.App.WaitForIdle();
                // The Enter was ignored, so Select Task stays open until it is closed.
                Assert.IsType<TpuWndSelectTask>(p.App.ActiveWindow);
                p.App.CloseActiveWindow();
                p.App.WaitForIdle();
                Assert.Same(production, p.App.ActiveWindow);
                // The speed label is unchanged after returning to Production.
                Assert.Equal("100%", speed.Text);
            }
        }

        [Fact]
        public void SpeedStepAndCycleShortcutsSetTheController()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase production = p.Open("Production");
                Rapid rapid = p.Controller.Rapid;
                // The three shortcuts set the controller's speed ratio, its execution mode and its
                // cycle mode.
                p.App.PressShortcut("Speed.25%");
                p.App.PressShortcut("Step.Over");
                p.App.PressShortcut("Cycle.Forever");
                p.Until(() => p.Controller.SpeedRatio == 25 && rapid.ExecutionMode == ExecutionMode.StepOver && rapid.CycleMode == ExecutionCycle.Forever);
                // A second wait checks that the screen followed the controller: the label shows
                // 25% and both menu items are checked.
                p.Until(() => ((TpuLabel)Get(production, "lblSpeedValue")).Text == "25%" && production.Menu.GetItem("Step.Over").Selected && production.Menu.GetItem("Cycle.Forever").Selected);
                // Choosing Step.Motion changes the execution mode and unchecks Step.Over, so only
                // one step mode is checked at a time.
                p.App.PressShortcut("Step.Motion");
                p.Until(() => rapid.ExecutionMode == ExecutionMode.StepIntoMotion && !production.Menu.GetItem("Step.Over").Selected);
            }
        }
    }
}
