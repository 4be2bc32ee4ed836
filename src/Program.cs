using System;
using System.IO;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>Starts the pendant: the controller stand-in on the HOME folder beside the program, then the shell.</summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string folder = TpuApplication.ProgramFolder;
            global::DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller controller =
                new global::DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller(Path.Combine(folder, "HOME"));

            string config = Path.Combine(folder, "TpuApplication.xml");
            using (TpuApplication application = new TpuApplication(controller, config))
            {
                // A screen name on the command line opens that screen at once.
                if (args != null && args.Length > 0)
                {
                    application.OpenScreen(args[0]);
                }
                Application.Run(application);
            }
        }
    }
}
