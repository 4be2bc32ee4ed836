using System;
using System.IO;
using System.Threading;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor;
using Xunit;
using Xunit.Abstractions;

namespace PaintTpu.Tests
{
    public class EditorViewTests
    {
        readonly ITestOutputHelper _out;
        public EditorViewTests(ITestOutputHelper o) { _out = o; }

        static void GoTo(Pendant p, int line)
        {
            p.App.PressShortcut("Edit");
            p.App.PressShortcut("Edit.GoTo");
            p.App.WaitForIdle();
            ((TpuPopupNumPad)p.App.ActivePopup).TypeText(line.ToString());
            p.App.PressKey(enumKeys.EnterKey);
            p.App.PressShortcut("Edit");
            Thread.Sleep(200);
            p.App.WaitForIdle();
        }

        [Fact]
        public void Explore()
        {
            using (Pendant p = new Pendant())
            {
                TpuWndEditor ed = (TpuWndEditor)p.Open("ProgramEditor");
                RapidProgram rp = ed.RapidProgram;
                p.App.WaitForIdle();
                _out.WriteLine("module " + rp.Module.Name + " sel " + rp.SelectedLine + " top " + rp.TopLine + " text " + rp.GetSelectedText());
                _out.WriteLine("state " + p.Controller.State + " pp " + rp.Task.ProgramPointer.Module + " " + rp.Task.ProgramPointer.Range.Start.Line);
                GoTo(p, 47);
                p.App.PressShortcut("Execution");
                p.App.PressShortcut("SetPP");
                Thread.Sleep(500); p.App.WaitForIdle();
                _out.WriteLine("pp " + rp.Task.ProgramPointer.Module + " " + rp.Task.ProgramPointer.Range.Start.Line + " sel " + rp.SelectedLine);
                p.App.PressKey(enumKeys.F5);
                Thread.Sleep(1500); p.App.WaitForIdle();
                _out.WriteLine("after F5 pp " + rp.Task.ProgramPointer.Range.Start.Line + " sel " + rp.SelectedLine + " state " + p.Controller.State + " msg " + p.App.MessageText);
                p.App.PressKey(enumKeys.F5);
                Thread.Sleep(1500); p.App.WaitForIdle();
                _out.WriteLine("after F5 pp " + rp.Task.ProgramPointer.Range.Start.Line + " sel " + rp.SelectedLine + " state " + p.Controller.State + " msg " + p.App.MessageText);
            }
        }
    }
}
