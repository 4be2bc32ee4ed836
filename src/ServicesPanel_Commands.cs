/*
 * Defines editor commands as objects that each run one action and record its numeric return code.
 * Copy calls the program's Copy and keeps the raw code in Result. Execute reports success only
 * when that code equals RobReturnCodes.Ok.
 */
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Drawing;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    public abstract class CommandBase
    {
        public string Name;
        /// <summary>
        /// Holds the raw return code of the last Execute, so a caller can inspect why it returned
        /// false.
        /// </summary>
        public uint Result;

        public abstract bool Execute();

        public override string ToString()
        {
            return Name;
        }
    }

    #region Program Section Commands
    public class Copy : CommandBase
    {
        public Copy(RapidProgram rapidProgram)
        {
            RapidProgram = rapidProgram;
            // The name is taken from the runtime type, so Copy displays as "Copy".
            Name = GetType().Name;

        }

        public RapidProgram RapidProgram { get; private set; }

        public override bool Execute()
        {
            Result = RapidProgram.Copy();
            return Result == (uint)RobReturnCodes.Ok;
        }
    }
    #endregion
}
