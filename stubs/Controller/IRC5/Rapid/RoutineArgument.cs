// Part of the stand-in for the robot controller (a device): one argument of a routine call in the program text.
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// An argument of a procedure call as written in the program. The first argument of a call
    /// is the routine's name itself (ParNo 0). The others carry the number of the parameter they
    /// bind to (ParNo, AltNo as in the routine's Parameter list) and its data type. The text range
    /// of an optional argument covers "\Name:=value" (or "\Name" for a switch), that of a
    /// required one its expression.
    /// </summary>
    public class RoutineArgument
    {
        internal RoutineArgument(TextRange textRange, int parNo, int altNo, string dataType)
        {
            TextRange = textRange;
            ParNo = parNo;
            AltNo = altNo;
            DataType = dataType ?? string.Empty;
        }

        /// <summary>Where the argument is in the module text.</summary>
        public TextRange TextRange { get; private set; }

        /// <summary>The parameter number the argument binds to (0 for the routine name).</summary>
        public int ParNo { get; private set; }

        /// <summary>The alternative of that parameter (1-based; 0 for the routine name).</summary>
        public int AltNo { get; private set; }

        /// <summary>The data type of the parameter ("" if unknown).</summary>
        public string DataType { get; private set; }
    }
}
