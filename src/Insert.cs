/*
 * Wraps inserting a pick-list entry into a RAPID program as a command whose Execute records the
 * controller return code in Result and reports success only for RobReturnCodes.Ok.
 */
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    public class Insert : CommandBase
    {
        public Insert(RapidProgram rapidProgram, PickListEntry pickListEntry)
        {
            RapidProgram = rapidProgram;
            PickListEntry = pickListEntry;
            // Name is the full type name of the command.
            Name = GetType().ToString();
        }

        public RapidProgram RapidProgram { get; private set; }
        public PickListEntry PickListEntry { get; private set; }

        public override bool Execute()
        {
            Result = RapidProgram.Insert(PickListEntry);

            return (Result == (uint)RobReturnCodes.Ok);
        }
    }
}
