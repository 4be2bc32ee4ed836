/*
 * Wraps pasting into a RAPID program as a command whose Execute records the controller return code
 * in Result and reports success only for RobReturnCodes.Ok.
 */
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    public class Paste : CommandBase
    {
        public Paste(RapidProgram rapidProgram)
        {
            RapidProgram = rapidProgram;
            Name = GetType().ToString();
        }

        public RapidProgram RapidProgram { get; private set; }

        public override bool Execute()
        {
            Result = RapidProgram.Paste();
            return ( Result == (uint)RobReturnCodes.Ok );
        }

        /// <summary>
        /// Same as Execute, but passes the given query mode to the paste call.
        /// </summary>
        public bool Execute( RobQueryMode robQueryMode )
        {
            Result = RapidProgram.Paste( robQueryMode );
            return ( Result == (uint)RobReturnCodes.Ok );
        }
    }
}
