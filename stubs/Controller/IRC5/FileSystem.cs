// Part of the stand-in for the robot controller (a device): in memory, for the pendant screens.
using DRAVEVIO.Robotics.Paint.IO.FileServices;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{
    /// <summary>The controller's file system, reached through its file services.</summary>
    public class FileSystem
    {
        internal FileSystem(FileServices fileServices)
        {
            FileServices = fileServices;
        }

        /// <summary>File services on the controller's HOME folder.</summary>
        public FileServices FileServices { get; private set; }
    }
}
