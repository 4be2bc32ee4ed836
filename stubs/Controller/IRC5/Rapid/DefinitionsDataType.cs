// Part of the stand-in for the robot controller (a device): a RAPID data type as Task.GetDataTypes lists it.

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>A data type known in a task, by its name.</summary>
    public class RapidDataType
    {
        internal RapidDataType(string name)
        {
            Name = name ?? string.Empty;
        }

        /// <summary>The type's name ("num", "robtarget").</summary>
        public string Name { get; private set; }
    }
}
