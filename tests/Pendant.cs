using System;
using System.IO;
using System.Threading;
using DRAVEVIO.Robotics.Paint.TPU;
using Xunit;
using IRC5 = DRAVEVIO.Robotics.Paint.Controller.IRC5;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PaintTpu.Tests
{
    /// <summary>
    /// The program as Program.Main joins it: the controller stand-in on a fresh copy of its HOME
    /// folder and the shell on its own configuration.
    /// </summary>
    public sealed class Pendant : IDisposable
    {
        public readonly string Home;
        public readonly IRC5.Controller Controller;
        public readonly TpuApplication App;

        public Pendant()
        {
            string folder = TpuApplication.ProgramFolder;
            Home = Path.Combine(Path.GetTempPath(), "pendant-" + Guid.NewGuid().ToString("N"));
            CopyFolder(Path.Combine(folder, "HOME"), Home);
            Controller = new IRC5.Controller(Home);
            App = new TpuApplication(Controller, Path.Combine(folder, "TpuApplication.xml"));
            App.Show();
            App.WaitForIdle();
        }

        /// <summary>Opens a main-menu screen and waits until its data is read.</summary>
        public TpuWindowBase Open(string screen)
        {
            TpuWindowBase window = App.OpenScreen(screen);
            App.WaitForIdle();
            return window;
        }

        /// <summary>
        /// Lets the GUI and the controller work until the condition holds (15 s at most), then lets
        /// the controller's events, which come a little after its calls, arrive.
        /// </summary>
        public void Until(Func<bool> condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(15);
            while (!condition() && DateTime.UtcNow < end)
            {
                App.WaitForIdle(50);
            }
            Assert.True(condition());
            Thread.Sleep(100);
            App.WaitForIdle();
        }

        /// <summary>The text of a module file in HOME/programs.</summary>
        public string ProgramFile(string name)
        {
            return File.ReadAllText(Path.Combine(Home, "programs", name));
        }

        static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string dir in Directory.GetDirectories(from))
            {
                CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }

        public void Dispose()
        {
            App.CloseAllWindows();
            App.Dispose();
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }
}
