using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Math;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using Xunit;
using Xunit.Abstractions;
using IRC5 = DRAVEVIO.Robotics.Paint.Controller.IRC5;

namespace PaintTpu.Tests
{
    /// <summary>Define tool and measure work object from Program Data, robot moved by PROC calib.</summary>
    public class ToolWobjTests
    {
        readonly ITestOutputHelper o;
        public ToolWobjTests(ITestOutputHelper o) { this.o = o; }

        /// <summary>Puts the program pointer on the first statement of calib.</summary>
        static void PointerToCalib(Pendant p)
        {
            IRC5.Rapid.Task task = p.Controller.Rapid.GetTask("T_ROB1");
            Assert.Equal(0x48000u, task.ProgramPointer.SetUrl("/RAPID/T_ROB1/MainModule/calib"));
        }

        /// <summary>F5 as the user presses it; waits until the step has moved the program pointer.</summary>
        static void Step(Pendant p)
        {
            IRC5.Rapid.Task task = p.Controller.Rapid.GetTask("T_ROB1");
            string before = task.ProgramPointer.ToString();
            p.App.PressKey(enumKeys.F5);
            for (int i = 0; i < 100 && task.ProgramPointer.ToString() == before; i++) Thread.Sleep(50);
            for (int i = 0; i < 100 && task.ExecutionState == IRC5.Rapid.ExecutionState.Running; i++) Thread.Sleep(50);
            p.App.WaitForIdle();
        }

        static string ModuleText(Pendant p)
        {
            IRC5.Rapid.Module module = p.Controller.Rapid.GetTask("T_ROB1").GetModule("MainModule");
            return module.GetText(module.TextRange);
        }

        static T Find<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                T found = c as T ?? Find<T>(c);
                if (found != null) return found;
            }
            return null;
        }

        static string[] Column(TpuGrid grid, int column)
        {
            return Enumerable.Range(0, grid.Items.Rows).Select(r => grid.Items[column, r].Text).ToArray();
        }

        [Fact]
        public void DefineToolTeachesTcpOfTGunFromCalibPoses()
        {
            using (Pendant p = new Pendant())
            {
                PointerToCalib(p);
                p.Open("ProgramData");
                Assert.True(p.App.PressShortcut("Edit.Define"));
                p.App.WaitForIdle();
                for (int i = 0; i < 4; i++)
                {
                    Step(p);
                    Assert.True(p.App.PressShortcut("ModPos"));
                    p.App.WaitForIdle();
                }
                o.WriteLine(string.Join("|", Column(Find<TpuGrid>(p.App.ActiveWindow), 1)));
                Assert.True(p.App.PressShortcut("OK"));
                p.App.WaitForIdle();
                o.WriteLine("popup " + p.App.ActivePopup + " msg " + p.App.MessageText);
                TpuPopupMessage msg = p.App.ActivePopup as TpuPopupMessage;
                if (msg != null) o.WriteLine(msg.Message);
                TpuGrid result = Find<TpuGrid>(p.App.ActivePopup);
                o.WriteLine(string.Join("|", Column(result, 1)));
                p.App.PressKey(enumKeys.EnterKey);
                p.App.WaitForIdle();
                o.WriteLine("active " + p.App.ActiveWindow + " popup " + p.App.ActivePopup);
                o.WriteLine(ModuleText(p).Split('\n').First(l => l.Contains("tooldata tGun")));
                o.WriteLine(string.Join("|", Column(Find<TpuGrid>(p.App.ActiveWindow), 1)));
            }
        }

        [Fact]
        public void MeasureWorkObjectStoresUserFrameOfWobjTable()
        {
            using (Pendant p = new Pendant())
            {
                PointerToCalib(p);
                for (int i = 0; i < 4; i++) Step(p);
                p.Open("ProgramData");
                Assert.True(p.App.PressShortcut("DataTypes.Used"));
                p.App.WaitForIdle();
                o.WriteLine("types popup " + p.App.ActivePopup);
                var lv = Find<TpuListView>(p.App.ActivePopup);
                o.WriteLine("cursor " + lv.Cursor + " focused " + lv.TpuFocused);
                p.App.PressKey(enumKeys.DownArrowKey);
                p.App.WaitForIdle();
                o.WriteLine("cursor " + lv.Cursor);
                p.App.PressKey(enumKeys.EnterKey);
                p.App.WaitForIdle();
                o.WriteLine("popup " + p.App.ActivePopup + " " + string.Join("|", Column(Find<TpuGrid>(p.App.ActiveWindow), 0)));
                Thread.Sleep(1000); p.App.WaitForIdle();
                o.WriteLine("popup " + p.App.ActivePopup + " " + string.Join("|", Column(Find<TpuGrid>(p.App.ActiveWindow), 0)));
                p.App.WaitForIdle();
                p.App.PressKey(enumKeys.DownArrowKey);
                p.App.WaitForIdle();
                o.WriteLine(string.Join("|", Column(Find<TpuGrid>(p.App.ActiveWindow), 0)));
                Assert.True(p.App.PressShortcut("Edit.Define"));
                p.App.WaitForIdle();
                for (int i = 0; i < 3; i++)
                {
                    Step(p);
                    Assert.True(p.App.PressShortcut("ModPos"));
                    p.App.WaitForIdle();
                }
                o.WriteLine(string.Join("|", Column(Find<TpuGrid>(p.App.ActiveWindow), 1)));
                Assert.True(p.App.PressShortcut("OK"));
                for (int i = 0; i < 100 && p.App.ActivePopup == null; i++) { Thread.Sleep(50); p.App.WaitForIdle(); }
                o.WriteLine("popup " + p.App.ActivePopup + " msg " + p.App.MessageText);
                TpuGrid result = Find<TpuGrid>(p.App.ActivePopup);
                o.WriteLine(string.Join("|", Column(result, 1)));
                p.App.PressKey(enumKeys.EnterKey);
                p.App.WaitForIdle();
                o.WriteLine("active " + p.App.ActiveWindow + " popup " + p.App.ActivePopup);
                o.WriteLine(ModuleText(p).Split('\n').First(l => l.Contains("wobjdata wobjTable")));
            }
        }
    }
}
