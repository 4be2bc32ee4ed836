// Part of the stand-in for the robot controller (a device): in-memory program execution for the pendant screens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// What a statement does when it is executed.
    /// </summary>
    internal enum ExecutionStatementKind
    {
        /// <summary>Nothing the stand-in executes (label, unknown instruction, ...).</summary>
        None,
        Comment,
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
        private static readonly Regex s_assignment = new Regex(
            @"^(?<target>[A-Za-z_][A-Za-z0-9_]*(\s*\{[^}]*\})?(\s*\.\s*[A-Za-z_][A-Za-z0-9_]*)*)\s*:=\s*(?<value>.*)$",
            RegexOptions.Singleline );
        private static readonly Regex s_name = new Regex( @"^(?<name>[A-Za-z_][A-Za-z0-9_]*)(?<rest>.*)$", RegexOptions.Singleline );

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

        internal static ExecutionStatement Parse( string text )
        {
            ExecutionStatement statement = new ExecutionStatement();
            string body = CutAtSemicolon( text ?? string.Empty ).Trim();
            if ( body.Length == 0 )
            {
                statement.Kind = ExecutionStatementKind.None;
                return statement;
            }
            if ( body[ 0 ] == '!' )
            {
                statement.Kind = ExecutionStatementKind.Comment;
                return statement;
            }
            Match assignment = s_assignment.Match( body );
            if ( assignment.Success )
            {
                statement.Kind = ExecutionStatementKind.Assign;
                statement.Name = Regex.Replace( assignment.Groups[ "target" ].Value, @"\s+", "" );
                statement.Value = assignment.Groups[ "value" ].Value.Trim();
                return statement;
            }
            Match name = s_name.Match( body );
            if ( !name.Success )
            {
                statement.Kind = ExecutionStatementKind.None;
                return statement;
            }
            statement.Name = name.Groups[ "name" ].Value;
            string rest = name.Groups[ "rest" ].Value;
            switch ( statement.Name.ToUpperInvariant() )
            {
                case "IF":
                case "WHILE":
                case "FOR":
                case "TEST":
                    statement.Kind = ExecutionStatementKind.Compound;
                    return statement;
                case "RETURN":
                    statement.Kind = ExecutionStatementKind.Return;
                    return statement;
                case "EXIT":
                    statement.Kind = ExecutionStatementKind.Exit;
                    return statement;
                case "EXITCYCLE":
                    statement.Kind = ExecutionStatementKind.ExitCycle;
                    return statement;
                case "STOP":
                case "BREAK":
                    statement.Kind = ExecutionStatementKind.Stop;
                    return statement;
            }
            if ( rest.TrimStart().StartsWith( ":" ) )
            {
                // a jump label
                statement.Kind = ExecutionStatementKind.None;
                return statement;
            }
            statement.Arguments = ParseArguments( rest );
            if ( s_moves.ContainsKey( statement.Name ) )
            {
                statement.Kind = ExecutionStatementKind.Move;
            }
            else if ( string.Equals( statement.Name, "WaitTime", StringComparison.OrdinalIgnoreCase ) )
            {
                statement.Kind = ExecutionStatementKind.WaitTime;
            }
            else
            {
                statement.Kind = ExecutionStatementKind.Call;
            }
            return statement;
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

        /// <summary>The text up to the first semicolon outside strings (the statement without a trailing comment).</summary>
        internal static string CutAtSemicolon( string text )
        {
            bool inString = false;
            for ( int i = 0; i < text.Length; i++ )
            {
                char c = text[ i ];
                if ( c == '"' ) inString = !inString;
                else if ( !inString && c == ';' ) return text.Substring( 0, i );
                else if ( !inString && c == '!' && i > 0 ) return text.Substring( 0, i );
            }
            return text;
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

        private static List<ExecutionArgument> ParseArguments( string text )
        {
            List<ExecutionArgument> arguments = new List<ExecutionArgument>();
            if ( text.Trim().Length == 0 ) return arguments;
            foreach ( string piece in SplitTopLevel( text, ',' ) )
            {
                ExecutionArgument argument = new ExecutionArgument();
                List<string> parts = SplitTopLevel( piece, '\\' );
                argument.Value = parts[ 0 ].Trim();
                for ( int i = 1; i < parts.Count; i++ )
                {
                    string optional = parts[ i ].Trim();
                    int assign = optional.IndexOf( ":=", StringComparison.Ordinal );
                    if ( assign < 0 )
                    {
                        argument.Optional[ optional ] = string.Empty;
                    }
                    else
                    {
                        argument.Optional[ optional.Substring( 0, assign ).Trim() ] = optional.Substring( assign + 2 ).Trim();
                    }
                }
                arguments.Add( argument );
            }
            return arguments;
        }
    }

    /// <summary>
    /// Evaluates the simple expressions that the stand-in executes: num expressions and robtarget
    /// expressions (a literal, a data name, Offs, RelTool).
    /// </summary>
    internal sealed class ExecutionEvaluator
    {
        private static readonly Regex s_pose = new Regex(
            @"^\s*\[\s*\[(?<pos>[^\[\]]*)\]\s*,\s*\[(?<rot>[^\[\]]*)\]", RegexOptions.Singleline );

        private readonly Func<string, double?> _numData;
        private readonly Func<string, double[]> _poseData;

        /// <param name="numData">The value of a num data, or null.</param>
        /// <param name="poseData">The pose {x,y,z,q1,q2,q3,q4} of a robtarget data, or null.</param>
        internal ExecutionEvaluator( Func<string, double?> numData, Func<string, double[]> poseData )
        {
            _numData = numData;
            _poseData = poseData;
        }

        /// <summary>The pose {x,y,z,q1,q2,q3,q4} of a robtarget value text "[[x,y,z],[q1,q2,q3,q4],...]", or null.</summary>
        internal static double[] ParsePose( string valueText )
        {
            if ( string.IsNullOrEmpty( valueText ) ) return null;
            Match match = s_pose.Match( valueText );
            if ( !match.Success ) return null;
            double[] pos = ParseNumbers( match.Groups[ "pos" ].Value );
            double[] rot = ParseNumbers( match.Groups[ "rot" ].Value );
            if ( pos == null || rot == null || pos.Length != 3 || rot.Length != 4 ) return null;
            return new[] { pos[ 0 ], pos[ 1 ], pos[ 2 ], rot[ 0 ], rot[ 1 ], rot[ 2 ], rot[ 3 ] };
        }

        /// <summary>The value text of a pose as a robtarget literal.</summary>
        internal static string FormatPose( double[] pose )
        {
            return string.Format( CultureInfo.InvariantCulture,
                "[[{0},{1},{2}],[{3},{4},{5},{6}],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]]",
                pose[ 0 ], pose[ 1 ], pose[ 2 ], pose[ 3 ], pose[ 4 ], pose[ 5 ], pose[ 6 ] );
        }

        /// <summary>A num literal as RAPID writes it.</summary>
        internal static bool TryParseNumber( string text, out double value )
        {
            return double.TryParse( text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value );
        }

        private static double[] ParseNumbers( string text )
        {
            string[] parts = text.Split( ',' );
            double[] values = new double[ parts.Length ];
            for ( int i = 0; i < parts.Length; i++ )
            {
                if ( !TryParseNumber( parts[ i ], out values[ i ] ) ) return null;
            }
            return values;
        }

        /// <summary>The pose of a robtarget expression, or null when it can't be evaluated.</summary>
        internal double[] EvaluatePose( string expression )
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
                    double[] pose = EvaluatePose( arguments[ 0 ] );
                    double? dx = EvaluateNumber( arguments[ 1 ] );
                    double? dy = EvaluateNumber( arguments[ 2 ] );
                    // RelTool's last argument may carry \Rx:= ... \Rz:=, which are not applied.
                    double? dz = EvaluateNumber( ExecutionStatement.SplitTopLevel( arguments[ 3 ], '\\' )[ 0 ] );
                    if ( pose == null || dx == null || dy == null || dz == null ) return null;
                    double[] delta = { dx.Value, dy.Value, dz.Value };
                    if ( relTool )
                    {
                        delta = Rotate( pose[ 3 ], pose[ 4 ], pose[ 5 ], pose[ 6 ], delta );
                    }
                    double[] result = (double[])pose.Clone();
                    result[ 0 ] += delta[ 0 ];
                    result[ 1 ] += delta[ 1 ];
                    result[ 2 ] += delta[ 2 ];
                    return result;
                }
                return null;
            }
            return _poseData( text );
        }

        /// <summary>Rotates a vector by the unit quaternion (q1 = w).</summary>
        private static double[] Rotate( double w, double x, double y, double z, double[] v )
        {
            double norm = System.Math.Sqrt( w * w + x * x + y * y + z * z );
            if ( norm < 1e-12 ) return v;
            w /= norm; x /= norm; y /= norm; z /= norm;
            // t = 2 * (u x v); v' = v + w * t + u x t
            double tx = 2 * ( y * v[ 2 ] - z * v[ 1 ] );
            double ty = 2 * ( z * v[ 0 ] - x * v[ 2 ] );
            double tz = 2 * ( x * v[ 1 ] - y * v[ 0 ] );
            return new[]
            {
                v[ 0 ] + w * tx + ( y * tz - z * ty ),
                v[ 1 ] + w * ty + ( z * tx - x * tz ),
                v[ 2 ] + w * tz + ( x * ty - y * tx )
            };
        }

        /// <summary>The value of a num expression (+ - * / DIV MOD, parentheses, num data), or null.</summary>
        internal double? EvaluateNumber( string expression )
        {
            List<string> tokens = Tokenize( expression ?? string.Empty );
            if ( tokens == null || tokens.Count == 0 ) return null;
            int index = 0;
            double? value = ParseSum( tokens, ref index );
            return index == tokens.Count ? value : null;
        }

        private static List<string> Tokenize( string text )
        {
            List<string> tokens = new List<string>();
            int i = 0;
            while ( i < text.Length )
            {
                char c = text[ i ];
                if ( char.IsWhiteSpace( c ) )
                {
                    i++;
                }
                else if ( char.IsDigit( c ) || c == '.' )
                {
                    int start = i;
                    while ( i < text.Length && ( char.IsDigit( text[ i ] ) || text[ i ] == '.' ) ) i++;
                    if ( i < text.Length && ( text[ i ] == 'e' || text[ i ] == 'E' ) )
                    {
                        i++;
                        if ( i < text.Length && ( text[ i ] == '+' || text[ i ] == '-' ) ) i++;
                        while ( i < text.Length && char.IsDigit( text[ i ] ) ) i++;
                    }
                    tokens.Add( text.Substring( start, i - start ) );
                }
                else if ( char.IsLetter( c ) || c == '_' )
                {
                    int start = i;
                    while ( i < text.Length && ( char.IsLetterOrDigit( text[ i ] ) || text[ i ] == '_' ) ) i++;
                    tokens.Add( text.Substring( start, i - start ) );
                }
                else if ( "+-*/()".IndexOf( c ) >= 0 )
                {
                    tokens.Add( c.ToString() );
                    i++;
                }
                else
                {
                    return null;
                }
            }
            return tokens;
        }

        private double? ParseSum( List<string> tokens, ref int index )
        {
            double? value = ParseProduct( tokens, ref index );
            while ( value != null && index < tokens.Count && ( tokens[ index ] == "+" || tokens[ index ] == "-" ) )
            {
                string op = tokens[ index++ ];
                double? right = ParseProduct( tokens, ref index );
                if ( right == null ) return null;
                value = op == "+" ? value + right : value - right;
            }
            return value;
        }

        private double? ParseProduct( List<string> tokens, ref int index )
        {
            double? value = ParseFactor( tokens, ref index );
            while ( value != null && index < tokens.Count )
            {
                string op = tokens[ index ].ToUpperInvariant();
                if ( op != "*" && op != "/" && op != "DIV" && op != "MOD" ) break;
                index++;
                double? right = ParseFactor( tokens, ref index );
                if ( right == null ) return null;
                switch ( op )
                {
                    case "*": value = value * right; break;
                    case "/": if ( right == 0 ) return null; value = value / right; break;
                    case "DIV": if ( right == 0 ) return null; value = System.Math.Truncate( value.Value / right.Value ); break;
                    default: if ( right == 0 ) return null; value = value.Value % right.Value; break;
                }
            }
            return value;
        }

        private double? ParseFactor( List<string> tokens, ref int index )
        {
            if ( index >= tokens.Count ) return null;
            string token = tokens[ index++ ];
            if ( token == "-" )
            {
                double? operand = ParseFactor( tokens, ref index );
                return operand == null ? null : -operand;
            }
            if ( token == "+" ) return ParseFactor( tokens, ref index );
            if ( token == "(" )
            {
                double? inner = ParseSum( tokens, ref index );
                if ( index >= tokens.Count || tokens[ index ] != ")" ) return null;
                index++;
                return inner;
            }
            double number;
            if ( TryParseNumber( token, out number ) ) return number;
            if ( char.IsLetter( token[ 0 ] ) || token[ 0 ] == '_' ) return _numData( token );
            return null;
        }
    }
}
