// Part of the stand-in for the robot controller (a device): in-memory program execution for the pendant screens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;
using DRAVEVIO.Robotics.Paint.Math;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// What a statement does when it is executed.
    /// </summary>
    internal enum ExecutionStatementKind
    {
        /// <summary>Nothing the stand-in executes (label, unknown instruction, ...).</summary>
        None,
        /// <summary>IF, WHILE, FOR, TEST: executed as one statement without effect.</summary>
        Compound,
        /// <summary>`name;` or `name arg, ...;`: a procedure call when the task has such a PROC.</summary>
        Call,
        Move,
        Assign,
        WaitTime,
        Return,
        Exit,
        ExitCycle,
        Stop
    }

    /// <summary>
    /// One required argument of an instruction with the optional arguments written after it.
    /// </summary>
    internal sealed class ExecutionArgument
    {
        internal string Value = string.Empty;
        internal readonly Dictionary<string, string> Optional = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );
    }

    /// <summary>
    /// A RAPID statement, parsed far enough to execute it.
    /// </summary>
    internal sealed class ExecutionStatement
    {
        /// <summary>Move instructions: index of the target and of the tool among the required arguments (-1: the last one).</summary>
        private static readonly Dictionary<string, int[]> s_moves = new Dictionary<string, int[]>( StringComparer.OrdinalIgnoreCase )
        {
            { "MoveL", new[] { 0, 3 } },
            { "MoveJ", new[] { 0, 3 } },
            { "MoveAbsJ", new[] { 0, 3 } },
            { "MoveLDO", new[] { 0, 3 } },
            { "MoveJDO", new[] { 0, 3 } },
            { "MoveLSync", new[] { 0, 3 } },
            { "MoveJSync", new[] { 0, 3 } },
            { "PaintL", new[] { 0, 3 } },
            { "MoveC", new[] { 1, 4 } },
            { "MoveCDO", new[] { 1, 4 } },
            { "MoveCSync", new[] { 1, 4 } },
            { "PaintC", new[] { 1, 4 } },
            { "TriggL", new[] { 0, -1 } },
            { "TriggJ", new[] { 0, -1 } },
            { "TriggC", new[] { 1, -1 } },
        };

        internal ExecutionStatementKind Kind;
        /// <summary>Instruction or routine name, or the assigned data.</summary>
        internal string Name = string.Empty;
        /// <summary>The assigned expression.</summary>
        internal string Value = string.Empty;
        internal List<ExecutionArgument> Arguments = new List<ExecutionArgument>();

        /// <summary>The statement of the module at the range, read from its parse node.</summary>
        internal static ExecutionStatement Of( Module module, TextRange range )
        {
            ExecutionStatement statement = new ExecutionStatement();
            RapidNode node = module.NodeAt( range.Start );
            while ( node != null && !node.IsStatement ) node = node.Parent;
            switch ( node == null ? NodeKind.Error : node.Kind )
            {
                case NodeKind.Assignment:
                    statement.Kind = ExecutionStatementKind.Assign;
                    statement.Name = Regex.Replace( module.TextOf( node.Children[ 0 ].Range ), @"\s+", "" );
                    statement.Value = node.Children.Count > 1 ? module.TextOf( node.Children[ 1 ].Range ).Trim() : string.Empty;
                    break;
                case NodeKind.If:
                case NodeKind.While:
                case NodeKind.For:
                case NodeKind.Test:
                    statement.Kind = ExecutionStatementKind.Compound;
                    break;
                case NodeKind.Return:
                    statement.Kind = ExecutionStatementKind.Return;
                    break;
                case NodeKind.Keyword:
                    statement.Kind = node.Keyword == "EXIT" ? ExecutionStatementKind.Exit : ExecutionStatementKind.None;
                    break;
                case NodeKind.Instruction:
                    // A late-bound call (%name% ...) is not executed.
                    if ( node.Name == null || module.TextOf( node.NameRange ) == "%" ) break;
                    statement.Name = node.Name;
                    statement.Kind = InstructionKind( node.Name );
                    ExecutionArgument argument = null;
                    foreach ( RapidNode c in node.Children )
                    {
                        // Optional arguments belong to the required argument before them.
                        bool optional = c.Kind == NodeKind.OptionalArgument;
                        if ( !optional || argument == null )
                        {
                            argument = new ExecutionArgument();
                            statement.Arguments.Add( argument );
                        }
                        if ( optional )
                        {
                            argument.Optional[ c.Name ?? string.Empty ] = c.Children.Count > 0 ? module.TextOf( c.Children[ 0 ].Range ).Trim() : string.Empty;
                        }
                        else
                        {
                            argument.Value = module.TextOf( c.Range ).Trim();
                        }
                    }
                    break;
            }
            return statement;
        }

        private static ExecutionStatementKind InstructionKind( string name )
        {
            switch ( name.ToUpperInvariant() )
            {
                case "EXITCYCLE":
                    return ExecutionStatementKind.ExitCycle;
                case "STOP":
                case "BREAK":
                    return ExecutionStatementKind.Stop;
                case "WAITTIME":
                    return ExecutionStatementKind.WaitTime;
            }
            return s_moves.ContainsKey( name ) ? ExecutionStatementKind.Move : ExecutionStatementKind.Call;
        }

        /// <summary>The required arguments, without the empty ones that only carry switches.</summary>
        internal List<ExecutionArgument> RequiredArguments
        {
            get
            {
                List<ExecutionArgument> required = new List<ExecutionArgument>();
                foreach ( ExecutionArgument argument in Arguments )
                {
                    if ( argument.Value.Length > 0 ) required.Add( argument );
                }
                return required;
            }
        }

        /// <summary>The value of an optional argument (`\Name:=value`), or null.</summary>
        internal string GetOptional( string optionalName )
        {
            foreach ( ExecutionArgument argument in Arguments )
            {
                string value;
                if ( argument.Optional.TryGetValue( optionalName, out value ) ) return value;
            }
            return null;
        }

        /// <summary>The move target expression of a move instruction, or null.</summary>
        internal string MoveTarget
        {
            get
            {
                int[] indexes;
                if ( !s_moves.TryGetValue( Name, out indexes ) ) return null;
                List<ExecutionArgument> required = RequiredArguments;
                return indexes[ 0 ] < required.Count ? required[ indexes[ 0 ] ].Value : null;
            }
        }

        /// <summary>The tool of a move instruction (the argument after the zone), or "tool0".</summary>
        internal string MoveTool
        {
            get
            {
                int[] indexes;
                if ( !s_moves.TryGetValue( Name, out indexes ) ) return "tool0";
                List<ExecutionArgument> required = RequiredArguments;
                int index = indexes[ 1 ] < 0 || indexes[ 1 ] >= required.Count ? required.Count - 1 : indexes[ 1 ];
                if ( index <= indexes[ 0 ] ) return "tool0";
                return required[ index ].Value;
            }
        }

        /// <summary>The work object of a move instruction (\WObj), or "wobj0".</summary>
        internal string MoveWorkObject
        {
            get
            {
                string wobj = GetOptional( "WObj" );
                return string.IsNullOrEmpty( wobj ) ? "wobj0" : wobj;
            }
        }

        /// <summary>Splits at a separator that is outside brackets, parentheses, braces and strings.</summary>
        internal static List<string> SplitTopLevel( string text, char separator )
        {
            List<string> parts = new List<string>();
            int depth = 0;
            bool inString = false;
            StringBuilder current = new StringBuilder();
            foreach ( char c in text )
            {
                if ( c == '"' ) inString = !inString;
                if ( !inString )
                {
                    if ( c == '(' || c == '[' || c == '{' ) depth++;
                    else if ( c == ')' || c == ']' || c == '}' ) depth--;
                    else if ( c == separator && depth == 0 )
                    {
                        parts.Add( current.ToString() );
                        current.Length = 0;
                        continue;
                    }
                }
                current.Append( c );
            }
            parts.Add( current.ToString() );
            return parts;
        }
    }

    /// <summary>
    /// Evaluates the simple expressions that the stand-in executes: num expressions, bool and string
    /// values (a literal or a data name) and robtarget expressions (a literal, a data name, Offs, RelTool).
    /// </summary>
    internal sealed class ExecutionEvaluator
    {
        private readonly Func<string, string> _valueData;
        private readonly Func<string, Transformation> _poseData;

        /// <param name="valueData">The value text of a data, or null.</param>
        /// <param name="poseData">The pose of a robtarget data, or null.</param>
        internal ExecutionEvaluator( Func<string, string> valueData, Func<string, Transformation> poseData )
        {
            _valueData = valueData;
            _poseData = poseData;
        }

        /// <summary>The pose of a robtarget value text "[[x,y,z],[q1,q2,q3,q4],...]", or null.</summary>
        internal static Transformation ParsePose( string valueText )
        {
            try
            {
                return MechanicalUnit.ToPose( RecordText.Parse( valueText ) as List<object> );
            }
            catch ( Exception )
            {
                return null;
            }
        }

        /// <summary>A num literal as RAPID writes it.</summary>
        internal static bool TryParseNumber( string text, out double value )
        {
            return double.TryParse( text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value );
        }

        /// <summary>The pose of a robtarget expression, or null when it can't be evaluated.</summary>
        internal Transformation EvaluatePose( string expression )
        {
            string text = ( expression ?? string.Empty ).Trim();
            if ( text.Length == 0 ) return null;
            if ( text[ 0 ] == '[' ) return ParsePose( text );
            int open = text.IndexOf( '(' );
            if ( open > 0 && text.EndsWith( ")" ) )
            {
                string function = text.Substring( 0, open ).Trim();
                List<string> arguments = ExecutionStatement.SplitTopLevel( text.Substring( open + 1, text.Length - open - 2 ), ',' );
                bool offs = string.Equals( function, "Offs", StringComparison.OrdinalIgnoreCase );
                bool relTool = string.Equals( function, "RelTool", StringComparison.OrdinalIgnoreCase );
                if ( ( offs || relTool ) && arguments.Count >= 4 )
                {
                    Transformation pose = EvaluatePose( arguments[ 0 ] );
                    double? dx = EvaluateNumber( arguments[ 1 ] );
                    double? dy = EvaluateNumber( arguments[ 2 ] );
                    // RelTool's last argument may carry \Rx:= ... \Rz:=, which are not applied.
                    double? dz = EvaluateNumber( ExecutionStatement.SplitTopLevel( arguments[ 3 ], '\\' )[ 0 ] );
                    if ( pose == null || dx == null || dy == null || dz == null ) return null;
                    Vector delta = new Vector( dx.Value, dy.Value, dz.Value );
                    if ( relTool )
                    {
                        delta = pose.Rotation.Rotate( delta );
                    }
                    return new Transformation( pose.Translation + delta, pose.Rotation );
                }
                return null;
            }
            return _poseData( text );
        }

        /// <summary>The value of a num expression (+ - * / DIV MOD, parentheses, num data), or null.</summary>
        internal double? EvaluateNumber( string expression )
        {
            bool complete;
            RapidNode node = RapidParser.ParseValue( expression ?? string.Empty, out complete );
            return complete ? Number( node ) : null;
        }

        /// <summary>
        /// The value text of a num, bool or string expression (a num as EvaluateNumber computes it,
        /// TRUE or FALSE, a string literal, or the value of a bool or string data), or null.
        /// </summary>
        internal string EvaluateValue( string expression )
        {
            double? number = EvaluateNumber( expression );
            if ( number != null ) return number.Value.ToString( "R", CultureInfo.InvariantCulture );
            bool complete;
            RapidNode node = RapidParser.ParseValue( expression ?? string.Empty, out complete );
            if ( !complete ) return null;
            string text = null;
            if ( node.Kind == NodeKind.Literal )
            {
                text = node.Name;
            }
            else if ( node.Kind == NodeKind.Reference && node.Children.Count == 0 && node.Keyword == null )
            {
                text = _valueData( node.Name );
            }
            if ( text == null ) return null;
            if ( text.StartsWith( "\"" ) ) return text;
            string upper = text.ToUpperInvariant();
            return upper == "TRUE" || upper == "FALSE" ? upper : null;
        }

        private double? Number( RapidNode node )
        {
            double number;
            switch ( node.Kind )
            {
                case NodeKind.Literal:
                    return node.DataType == "num" && TryParseNumber( node.Name, out number ) ? number : (double?)null;
                case NodeKind.Reference:
                    // An array element or a record component is not a num data.
                {
                    string text = node.Children.Count == 0 && node.Keyword == null ? _valueData( node.Name ) : null;
                    return text != null && TryParseNumber( text, out number ) ? number : (double?)null;
                }
                case NodeKind.Parenthesis:
                    return node.Children.Count == 1 ? Number( node.Children[ 0 ] ) : null;
                case NodeKind.Unary:
                {
                    double? operand = node.Children.Count == 2 ? Number( node.Children[ 1 ] ) : null;
                    return node.Name == "-" ? -operand : node.Name == "+" ? operand : null;
                }
                case NodeKind.Binary:
                {
                    double? left = node.Children.Count == 3 ? Number( node.Children[ 0 ] ) : null;
                    double? right = left == null ? null : Number( node.Children[ 2 ] );
                    if ( right == null ) return null;
                    switch ( node.Name.ToUpperInvariant() )
                    {
                        case "+": return left + right;
                        case "-": return left - right;
                        case "*": return left * right;
                        case "/": return right == 0 ? null : left / right;
                        case "DIV": return right == 0 ? null : (double?)System.Math.Truncate( left.Value / right.Value );
                        case "MOD": return right == 0 ? null : (double?)( left.Value % right.Value );
                    }
                    return null;
                }
            }
            return null;
        }
    }
}
