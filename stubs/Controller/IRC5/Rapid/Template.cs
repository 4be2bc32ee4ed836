// Part of the stand-in for the robot controller (a device): templates of new RAPID instructions, statements and data declarations.
using System;
using System.Collections.Generic;
using System.Text;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// The RAPID text of a new statement, made from the definitions (ToString gives the text to
    /// insert). A keyword statement's template holds its own ';' where one is needed.
    /// </summary>
    public class Template
    {
        private readonly string _text;

        internal Template(string text)
        {
            _text = text ?? string.Empty;
        }

        public override string ToString()
        {
            return _text;
        }
    }

    /// <summary>
    /// The template of a new instruction (a procedure call): its arguments, and ToString the
    /// call without its ';' ("MoveL p10, v1000, z50, tool0").
    /// </summary>
    public class InstructionTemplate : Template
    {
        private readonly List<InstructionTemplateArgument> _arguments;

        internal InstructionTemplate(string name, List<InstructionTemplateArgument> arguments)
            : base(BuildText(name, arguments))
        {
            _arguments = arguments ?? new List<InstructionTemplateArgument>();
        }

        /// <summary>The arguments in order; those with DeclarationData need a new data declaration first.</summary>
        public List<InstructionTemplateArgument> Arguments
        {
            get { return _arguments; }
        }

        private static string BuildText(string name, List<InstructionTemplateArgument> arguments)
        {
            StringBuilder text = new StringBuilder(name ?? string.Empty);
            bool first = true;
            if (arguments != null)
            {
                foreach (InstructionTemplateArgument argument in arguments)
                {
                    if (!argument.InText)
                    {
                        continue;
                    }
                    if (first)
                    {
                        text.Append(' ');
                    }
                    else if (argument.Optional)
                    {
                        // RAPID writes an optional argument right after the previous one: "tool0\WObj:=wobj1".
                    }
                    else
                    {
                        text.Append(", ");
                    }
                    text.Append(argument.ToString());
                    first = false;
                }
            }
            return text.ToString();
        }
    }

    /// <summary>
    /// One argument of an instruction template: the parameter it is for, its symbol (a data
    /// name) or its literal value, and, for an argument that gets a new data object, the
    /// declaration to insert first.
    /// </summary>
    public class InstructionTemplateArgument
    {
        private readonly string _declaration;

        internal InstructionTemplateArgument(int argumentNumber, int alternativeNumber, string argumentName, string dataType,
            bool optional, bool isSwitch, string argumentSymbolName, string dataValue, string declaration, bool inText)
        {
            ArgumentNumber = argumentNumber;
            AlternativeNumber = alternativeNumber;
            ArgumentName = argumentName ?? string.Empty;
            DataType = dataType ?? string.Empty;
            Optional = optional;
            IsSwitch = isSwitch;
            ArgumentSymbolName = argumentSymbolName ?? string.Empty;
            DataValue = dataValue ?? string.Empty;
            _declaration = declaration ?? string.Empty;
            InText = inText;
        }

        /// <summary>The parameter number (ParNum) the argument is for.</summary>
        public int ArgumentNumber { get; private set; }

        /// <summary>The alternative (AltNum) the argument is for.</summary>
        public int AlternativeNumber { get; private set; }

        /// <summary>The parameter's name.</summary>
        public string ArgumentName { get; private set; }

        /// <summary>The parameter's data type.</summary>
        public string DataType { get; private set; }

        /// <summary>True for an optional argument (written \Name:=value or \Name).</summary>
        public bool Optional { get; private set; }

        /// <summary>True for a switch.</summary>
        public bool IsSwitch { get; private set; }

        /// <summary>The data name the argument uses, or "" when it is a literal or a placeholder.</summary>
        public string ArgumentSymbolName { get; private set; }

        /// <summary>
        /// The value: the new data object's value when DeclarationData, else the literal or the
        /// placeholder (&lt;EXP&gt;, &lt;VAR&gt;) the argument is written with when it has no symbol.
        /// </summary>
        public string DataValue { get; private set; }

        /// <summary>True if the argument names a new data object, to be declared before the instruction.</summary>
        public bool DeclarationData
        {
            get { return _declaration.Length > 0; }
        }

        /// <summary>True if the argument is written in the template's text.</summary>
        internal bool InText { get; private set; }

        /// <summary>The declaration of the new data object without its ';' ("CONST robtarget p10:=[...]"), or "".</summary>
        public string GetDataDeclaration()
        {
            return _declaration;
        }

        /// <summary>The argument as written in the call ("p10", "\V:=1000", "\Conc").</summary>
        public override string ToString()
        {
            string value = ArgumentSymbolName.Length > 0 ? ArgumentSymbolName : DataValue;
            if (!Optional)
            {
                return value;
            }
            if (IsSwitch)
            {
                return "\\" + ArgumentName;
            }
            return "\\" + ArgumentName + ":=" + value;
        }
    }

    /// <summary>
    /// The template of a new data declaration. Name, scope (Local), storage (SymbolType) and
    /// value can be changed before it is inserted; ToString gives the declaration without its
    /// ';' ("VAR num reg1:=0", "LOCAL PERS tooldata tool1:=[...]").
    /// </summary>
    public class DataTemplate
    {
        internal DataTemplate(string dataType, string name, SymbolType symbolType, bool local, string value)
        {
            DataType = dataType ?? string.Empty;
            Name = name ?? string.Empty;
            SymbolType = symbolType;
            Local = local;
            Value = value ?? string.Empty;
        }

        /// <summary>The data type.</summary>
        public string DataType { get; private set; }

        /// <summary>The data name.</summary>
        public string Name { get; set; }

        /// <summary>True for a declaration local to its module (LOCAL).</summary>
        public bool Local { get; set; }

        /// <summary>The storage: SymbolType.Variable (VAR), Persistent (PERS) or Constant (CONST).</summary>
        public SymbolType SymbolType { get; set; }

        /// <summary>The initial value ("" declares without one).</summary>
        public string Value { get; set; }

        /// <summary>The storage keyword of SymbolType: VAR, PERS or CONST.</summary>
        public string StorageKeyword
        {
            get
            {
                if (SymbolType == SymbolType.Constant)
                {
                    return "CONST";
                }
                if (SymbolType == SymbolType.Persistent)
                {
                    return "PERS";
                }
                return "VAR";
            }
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            if (Local)
            {
                text.Append("LOCAL ");
            }
            text.Append(StorageKeyword);
            text.Append(' ');
            text.Append(DataType);
            text.Append(' ');
            text.Append(Name);
            string value = Value == null ? string.Empty : Value.Trim();
            // A constant always needs a value; the others may be declared without one.
            if (value.Length > 0)
            {
                text.Append(":=");
                text.Append(value);
            }
            return text.ToString();
        }
    }
}
