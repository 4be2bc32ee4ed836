/*
 * Pairs a routine argument with a parameter so both can be passed around as a single value.
 */
using System.ComponentModel;

using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;

using IRapid = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    public class ArgumentParameter 
    {
        public IRapid.Parameter Parameter { get; internal set; }
        public RoutineArgument Argument { get; internal set; }
        /// <summary>
        /// Both values are stored as given; nothing here checks them for null.
        /// </summary>
        public ArgumentParameter(RoutineArgument routineArgument, IRapid.Parameter parameter)
        {
            Argument = routineArgument;
            Parameter = parameter;
        }
    }
}
