/*
 * Models one RAPID instruction for editing: its name, the parameters it can take, the ones in use
 * and their values. The constructor reads the instruction's arguments from the program, records
 * each argument's source text by parameter number, and marks as used every available parameter
 * whose number and alternative match an argument. AddRemoveParameter toggles parameters in
 * ParametersUsed and Values, and GetValue resolves a value from an edited entry, the original
 * source text or the controller's instruction template, in that order. ToString rebuilds the
 * instruction line from the used parameters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    /// <summary>
    /// Keeps ParametersUsed and Values in step: each parameter added to or removed from one is
    /// added to or removed from the other.
    /// </summary>
    public class Instruction
    {
        RobObject _robObject;
        RapidProgram _rapidProgram;
        /// <summary>
        /// Source text of each original argument, keyed by parameter number; GetValue reads it
        /// before asking the program again.
        /// </summary>
        Dictionary<int, string> _initialValues = new Dictionary<int, string>();
        /// <summary>
        /// Arguments read from the program at construction; element 0 is taken as the instruction
        /// itself.
        /// </summary>
        List<RoutineArgument> _initialRoutineArguments;

        public IList<Parameter> ParametersAvailable { get; private set; }
        public List<Parameter> ParametersUsed { get; set; }
        /// <summary>
        /// Sorted by Parameter's default ordering; an empty string means no value has been set, so
        /// GetValue falls back to the source or template.
        /// </summary>
        public SortedList<Parameter, string> Values { get; set; }

        public string Text { get; internal set; }

        public RoutineArgument RoutineArgument { get; internal set; }

        public Instruction(RapidProgram rapidProgram, RobObject robObject)
        {
            _robObject = robObject;
            _rapidProgram = rapidProgram;
            Initialize();
        }

        ~Instruction()
        {
            _robObject = null;
            _rapidProgram = null;
        }

        /// <summary>
        /// Any exception here is logged and leaves the instruction only partly set up.
        /// </summary>
        void Initialize()
        {
            try
            {
                _initialRoutineArguments = _rapidProgram.Module.GetRoutineArguments( _robObject.TextRange.Start , 0 , -1 );
                foreach( RoutineArgument instructionArgument in _initialRoutineArguments )
                {
                    _initialValues.Add( instructionArgument.ParNo , _rapidProgram.GetText( instructionArgument.TextRange ) );
                }

                if( _initialRoutineArguments != null && _initialRoutineArguments.Count > 0 )
                {
                    // The first argument supplies the instruction name in Text and the position
                    // where its parameter list is looked up.
                    RoutineArgument = _initialRoutineArguments[ 0 ];
                    Text = _rapidProgram.GetText( RoutineArgument.TextRange );

                    ParametersAvailable =
                        GetInstructionParameters( RoutineArgument.TextRange.Start ).AsReadOnly();
                }

                ParametersUsed = new List<Parameter>();
                // Values start empty so GetValue returns the original source text until SetValue
                // stores an edit.
                Values = new SortedList<Parameter , string>();

                // Only parameters present in the source line, with the same parameter number and
                // alternative, start as used.
                foreach( Parameter parameter in ParametersAvailable )
                {
                    if( InitialParameterInUse( parameter.ParNum , parameter.AltNum ) )
                    {
                        ParametersUsed.Add( parameter );
                        Values.Add( parameter , string.Empty );
                    }
                }

                ParametersUsed.Sort();
            }
            catch( Exception ex )
            {
                Log.Exception( ex );
            }
        }

        /// <summary>
        /// Finds the routine symbol at the given position and searches the controller for all its
        /// parameter declarations; the order the search returns is reversed before use.
        /// </summary>
        internal List<Parameter> GetInstructionParameters( TextPosition textPosition )
        {
            RobSymbolBase symbolBase = _rapidProgram.Module.GetSymbol( textPosition );

            List<Parameter> parameters = RobSymbolHelper.SearchSymbolsByRegularExpression(
                              _rapidProgram.Module.RCP
                            , _rapidProgram.Module.Url
                            , true
                            , RobSymbolSearchOutput.EntireSymbolDeclaration
                            , string.Empty
                            , RobSymbolSearchMethod.MethodUrl
                            , symbolBase.Url
                            , SymbolType.Param ).ToTypedList<Parameter>();

            parameters.Reverse();


            return parameters;
        }

        /// <summary>
        /// Only the first argument with a matching parameter number decides: if its alternative
        /// differs, the result is false without checking later arguments.
        /// </summary>
        bool InitialParameterInUse( int parNum , int altNum )
        {
            foreach( RoutineArgument instructionArgument in _initialRoutineArguments )
            {
                if( instructionArgument.ParNo.Equals( parNum ) )
                {
                    if( instructionArgument.AltNo.Equals( altNum ) )
                    {
                        return true;
                    }
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches on parameter number and data type; returns null when the parameter was not in
        /// the original line.
        /// </summary>
        public RoutineArgument GetInitialRoutineArgument( Parameter parameter )
        {
            foreach( RoutineArgument instructionArgument in _initialRoutineArguments )
            {
                if( instructionArgument.ParNo.Equals( parameter.ParNum ) &&
                    instructionArgument.DataType.Equals( parameter.DatType ) )
                {
                    return instructionArgument;
                }
            }

            return null;
        }

        public List<RoutineArgument> InitialRoutineArguments
        {
            get
            {
                return _initialRoutineArguments;
            }
        }

        /// <summary>
        /// A parameter whose name is already in use is removed; otherwise it is added.
        /// </summary>
        public void AddRemoveParameter( Parameter parameter )
        {
            if( parameter == null )
            {
                return;
            }
            if( !RemoveParameter( parameter ) )
            {
                AddParameter( parameter );
            }
        }

        /// <summary>
        /// Works over a copy because RemoveParameter changes ParametersUsed while the loop runs;
        /// the nested locks on the same object are allowed because C# locks are re-entrant on one
        /// thread.
        /// </summary>
        void AddParameter( Parameter parameter )
        {
            List<Parameter> parameters = new List<Parameter>( ParametersUsed );
            lock( ParametersUsed )
            {
                // A used parameter with the same parameter number, such as another alternative, is
                // dropped before the new one is added.
                foreach( Parameter currentParameter in parameters )
                {
                    if( currentParameter.ParNum.Equals( parameter.ParNum ) )
                    {
                        RemoveParameter( currentParameter );
                    }
                }

                ParametersUsed.Add( parameter );
                lock( Values )
                {
                    // The parameter is not in Values yet, so GetValue takes its text from the
                    // original argument or the template.
                    Values.Add( parameter , GetValue( parameter ) );
                }
                // ToString relies on this order when it places separators.
                ParametersUsed.Sort();
            }
        }

        /// <summary>
        /// Matches by name, not by reference, and stops after the first match.
        /// </summary>
        bool RemoveParameter( Parameter parameter )
        {
            List<Parameter> parameters = new List<Parameter>( ParametersUsed );

            lock( ParametersUsed )
            {
                foreach( Parameter currentParameter in parameters )
                {
                    if( currentParameter.Name.Equals( parameter.Name ) )
                    {
                        ParametersUsed.Remove( currentParameter );
                        lock( Values )
                        {
                            Values.Remove( currentParameter );
                        }
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Example: an original argument "\V:=v1000" gives "v1000" because only the text after the
        /// last ":=" is kept.
        /// </summary>
        public string GetValue( Parameter parameter )
        {
            try
            {
                int index = Values.IndexOfKey( parameter );


                if( index > -1 )
                {
                    // A stored empty string counts as no value and falls through to the source
                    // lookup.
                    if( Values[ parameter ].Length > 0 )
                    {
                        return Values[ parameter ];
                    }
                }


                string text = string.Empty;
                RoutineArgument argument = GetInitialRoutineArgument( parameter ); ;
                if( argument != null )
                {
                    if( _initialValues.ContainsKey( argument.ParNo ) )
                    {
                        text = _initialValues[ argument.ParNo ];
                    }
                    else
                    {
                        text = _rapidProgram.GetText( argument.TextRange );
                    }
                    if( text.IndexOf( ":=" ) != -1 )
                    {
                        text = text.Substring( text.LastIndexOf( ":=" ) + 2 );
                    }
                }
                else
                {
                    // With no original argument, the controller's instruction rules for this
                    // parameter number and alternative supply a default.
                    InstructionTemplate instructionTemplate = _rapidProgram.Module.GetInstructionRules( Text ,
                                    RoutineArgument.TextRange.Start ,
                                    parameter.ParNum ,
                                    parameter.AltNum );

                    InstructionTemplateArgument instructionArgument = null;
                    foreach( InstructionTemplateArgument templateArgument in
                                                instructionTemplate.Arguments )
                    {
                        if( templateArgument.ArgumentNumber.Equals( parameter.ParNum ) )
                        {
                            instructionArgument = templateArgument;
                            break;
                        }
                    }
                    if( instructionArgument != null )
                    {
                        // A switch has no value, so its argument name is returned; otherwise a
                        // symbol name is preferred over the raw data value.
                        if( parameter.IsSwitch() )
                        {
                            text = instructionArgument.ArgumentName;
                        }
                        else if( instructionArgument.ArgumentSymbolName.Length > 0 )
                        {
                            text = instructionArgument.ArgumentSymbolName;
                        }
                        else
                        {
                            text = instructionArgument.DataValue;
                        }
                    }
                }

                return text;
            }
            catch( Exception ex )
            {
                Log.Exception( ex );
            }
            // Reached after a logged exception; callers get an empty value.
            return string.Empty;
        }

        /// <summary>
        /// Ignored for parameters that are not in use, because only existing keys are updated.
        /// </summary>
        public void SetValue( Parameter parameter , string value )
        {
            lock( Values )
            {
                int index = Values.IndexOfKey( parameter );
                if( index > -1 )
                {
                    Values[ parameter ] = value;
                }
            }
        }

        public TextRange TextRange
        {
            get
            {
                return _robObject.TextRange;
            }
        }

        /// <summary>
        /// Example: Text "X", a required parameter with value "a" and then an optional parameter V
        /// with value "5" give "X a\V:=5;".
        /// </summary>
        public override string ToString()
        {
            StringBuilder commandString = new StringBuilder();

            commandString.Append( Text );
            for( int i = 0; i < ParametersUsed.Count; i++ )
            {
                if( i == 0 )
                {
                    commandString.Append( " " );
                }

                // Optional parameters are written as "\Name:=value", or just "\Name" for a switch,
                // with no comma before them.
                if( !ParametersUsed[ i ].IsRequired() )
                {
                    commandString.Append( "\\" );
                    commandString.Append( ParametersUsed[ i ].Name );

                    if( ParametersUsed[ i ].IsSwitch() )
                    {
                        continue;
                    }

                    commandString.Append( ":=" );
                }
                else if( i != 0 )
                {
                    commandString.Append( "," );
                }

                commandString.Append( GetValue( ParametersUsed[ i ] ) );
            }

            commandString.Append( ";" );

            return commandString.ToString();
        }
    }
}
