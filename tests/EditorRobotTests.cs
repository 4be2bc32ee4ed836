/*
 * Exercises the Program Editor's robot commands against the controller: stepping with ModPos,
 * speed percentage, the applicator toggle, execution-mode buttons and service-routine calls. Much
 * of the controller's work finishes after the key or shortcut returns, so checks poll with Until
 * until controller state and screen agree. Answer waits for a message popup and then presses a
 * button. Step presses F5 and then waits for the program pointer to move and execution to stop.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor;
using Xunit;

namespace PaintTpu.Tests
{
    /// <summary>The program editor's robot commands: ModPos, speed, applicator, execution modes, service routines.</summary>
    public class EditorRobotTests
    {
        static void Answer(Pendant p, Buttons button)
        {
            // The popup can appear after background work, so this polls until one is shown.
            p.Until(() => p.App.ActivePopup is TpuPopupMessage);
            ((TpuPopupMessage)p.App.ActivePopup).Press(button);
            p.App.WaitForIdle();
        }

        static void Step(Pendant p, Task task)
        {
            string before = task.ProgramPointer.ToString();
            p.App.PressKey(enumKeys.F5); // the controller steps on a worker thread
            // Both conditions must hold: the pointer differs from before and the task is not
            // running, so the next Step starts from a stopped task.
            p.Until(() => task.ProgramPointer.ToString() != before && task.ExecutionState != ExecutionState.Running);
        }

        [Fact]
        public void ModPosAfterAStepWritesTheRobotPositionIntoTheRobtarget()
        {
            using (Pendant p = new Pendant())
            {
                Task task = p.Controller.Rapid.GetTask("T_ROB1");
                p.Open("ProgramEditor");
                Assert.True(p.App.PressShortcut("SetPP")); // PP to the cursor: first line of main
                p.Until(() => task.ProgramPointer.Routine == "main" && task.ProgramPointer.Range.Start.Line == 45);
                p.App.WaitForIdle();
                for (int i = 0; i < 5; i++)
                {
                    Step(p, task); // ... MoveJ pHome, paintPanel, MoveJ pStart (tGun in wobjPanel)
                }
                Assert.Equal("paintPanel", task.MotionPointer.Routine);
                Assert.True(p.App.PressShortcut("Edit"));
                Assert.True(p.App.PressShortcut("Edit.GoTo"));
                p.Until(() => p.App.ActivePopup is TpuPopupNumPad);
                ((TpuPopupNumPad)p.App.ActivePopup).TypeText("47"); // MoveJ pHome, v1000, z50, tool0\WObj:=wobj0;
                p.App.PressKey(enumKeys.EnterKey);
                Assert.True(p.App.PressShortcut("Edit"));
                p.App.WaitForIdle();
                Assert.True(p.App.PressShortcut("ModPos"));
                // Answers the question that ModPos raises with Yes.
                Answer(p, Buttons.Yes);
                p.Until(() => p.App.MessageText == "The position was modified.");
                // Cancel closes the editor, which then asks to save the changed module.
                p.App.PressKey(enumKeys.Cancel);
                Answer(p, Buttons.Yes); // save MainModule
                p.Until(() => p.App.ActiveWindow == null);
                // The saved file must hold the robot's position [1050,250,600] in pHome.
                Assert.Contains("CONST robtarget pHome := [[1050,250,600],[0,0,1,0],[0,0,0,0],", p.ProgramFile("MainModule.mod"));
            }
        }

        [Fact]
        public void EachSpeedCommandChangesThePercentInTheInfoPanel()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase editor = p.Open("ProgramEditor");
                TpuInfoPanel panel = null;
                Control viewer = null;
                foreach (Control c in editor.Controls)
                {
                    if (c is TpuInfoPanel) panel = (TpuInfoPanel)c;
                    if (c is TpuRapidProgramViewer) viewer = c;
                }
                // The shown percentage is read from the panel's private _rightText field by
                // reflection.
                FieldInfo right = typeof(TpuInfoPanel).GetField("_rightText", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.True(p.App.PressShortcut("Speed"));
                // Speed shows the info panel and pushes the program viewer below it. Waiting for
                // both ensures the panel is laid out before its text is read.
                p.Until(() => panel.Visible && viewer.Top >= panel.Bottom);
                // Each pair is a shortcut and the percentage expected after it: 25%, then 20%
                // after Decrease, 25% after Increase, and finally 100%.
                string[][] steps = { new[] { "Speed.25%", "25%" }, new[] { "Speed.Decrease", "20%" },
                                     new[] { "Speed.Increase", "25%" }, new[] { "Speed.100%", "100%" } };
                foreach (string[] step in steps)
                {
                    Assert.True(p.App.PressShortcut(step[0]));
                    p.Until(() => (string)right.GetValue(panel) == step[1]);
                }
                // The controller's own ratio must end at 100, matching the last command.
                Assert.Equal(100, p.Controller.SpeedRatio);
            }
        }

        [Fact]
        public void ApplTogglesTheApplicatorAndTheButtonFollowsIt()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase editor = p.Open("ProgramEditor");
                var applicator = p.Controller.PaintController.ActiveMechanicalUnit.ActiveApplicator;
                var button = editor.Menu.GetItem("Appl");
                Assert.True(p.App.PressShortcut("Appl"));
                // The button's Selected state must track the applicator both times.
                p.Until(() => applicator.Enabled && button.Selected);
                Assert.True(p.App.PressShortcut("Appl"));
                p.Until(() => !applicator.Enabled && !button.Selected);
                applicator.Enable(); // enabled elsewhere: EnabledChanged
                p.Until(() => button.Selected);
            }
        }

        [Fact]
        public void ModeButtonsShowTheModeSet()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase editor = p.Open("ProgramEditor");
                var rapid = p.Controller.Rapid;
                string[][] menus = {
                    new[] { "Execution.Step", "Execution.Step.In", "Execution.Step.Over", "Execution.Step.Out", "Execution.Step.Motion" },
                    new[] { "Execution.Cycle", "Execution.Cycle.Once", "Execution.Cycle.Forever" },
                    new[] { "Execution.Motion", "Execution.Motion.Motion", "Execution.Motion.NoMotion" } };
                // Each function builds the menu id of the current mode. For example, StepOut loses
                // "Step" and becomes Execution.Step.Out, while a leftover "IntoMotion" maps to
                // .Motion.
                Func<string>[] modes = {
                    () => "Execution.Step." + rapid.ExecutionMode.ToString().Replace("Step", "").Replace("IntoMotion", "Motion"),
                    () => "Execution.Cycle." + rapid.CycleMode,
                    () => "Execution.Motion." + p.Controller.Motion.GetNonMotionExecutionMode() };
                // Set elsewhere: shown when the submenu opens; each press below then changes the mode.
                rapid.ExecutionMode = ExecutionMode.StepOut;
                rapid.CycleMode = ExecutionCycle.Forever;
                p.Controller.Motion.SetNonMotionExecutionMode(RobNonMotionExecutionMode.NoMotion);
                Assert.True(p.App.PressShortcut("Execution"));
                for (int m = 0; m < menus.Length; m++)
                {
                    Assert.True(p.App.PressShortcut(menus[m][0]));
                    string[] ids = menus[m];
                    Func<string> mode = modes[m];
                    // Opening a submenu must show the mode that was set beforehand.
                    p.Until(() => editor.Menu.GetItem(mode()).Selected);
                    for (int i = 1; i < ids.Length; i++)
                    {
                        Assert.True(p.App.PressShortcut(ids[i]));
                        string id = ids[i];
                        // After each press the mode must match, and only the pressed item may be
                        // selected. ids[0] is the submenu itself and is skipped.
                        p.Until(() => mode() == id
                            && Array.TrueForAll(ids, other => other == ids[0] || editor.Menu.GetItem(other).Selected == (other == id)));
                    }
                    Assert.True(p.App.PressShortcut(menus[m][0])); // back to Execution
                }
            }
        }

        [Fact]
        public void ServRoutCallRunsTheChosenRoutineAndCancelEndsIt()
        {
            using (Pendant p = new Pendant())
            {
                TpuWindowBase editor = p.Open("ProgramEditor");
                Task task = p.Controller.Rapid.GetTask("T_ROB1");
                Assert.True(p.App.PressShortcut("ServRout"));
                Assert.True(p.App.PressShortcut("ServRout.Call"));
                p.Until(() => p.App.ActivePopup is TpuPopupSelectServiceRoutine);
                p.App.WaitForIdle();
                p.App.PressKey(enumKeys.RightArrowKey); // PurgeGun -> CleanBell
                p.App.PressKey(enumKeys.EnterKey);
                // Call is disabled while the service routine runs.
                p.Until(() => task.ProgramPointer.Routine == "CleanBell" && !editor.Menu.GetItem("ServRout.Call").Enabled);
                Step(p, task); // TPWrite
                Assert.Equal("CleanBell", task.ProgramPointer.Routine);
                Assert.True(p.App.PressShortcut("ServRout.Cancel"));
                // Cancel returns to normal execution, re-enables Call and leaves CleanBell.
                p.Until(() => task.GetExecutionType() == RobExecutionType.Normal && editor.Menu.GetItem("ServRout.Call").Enabled);
                Assert.NotEqual("CleanBell", task.ProgramPointer.Routine);
            }
        }
    }
}
