// Part of the stand-in for the robot controller (a device): a parameter of a RAPID routine (instruction, function or the user's own).
using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    /// <summary>
    /// How a routine uses the argument of a parameter: IN (a value, any expression), VAR (a
    /// variable), PERS (a persistent), INOUT (a variable or a persistent) or REF (a reference,
    /// as the system's own instructions take some arguments).
    /// </summary>
    public enum ParameterMode
    {
        In = 0,
        Var = 1,
        Pers = 2,
        InOut = 3,
        Ref = 4
    }

    /// <summary>
    /// One parameter of a routine. Parameters are numbered in order (ParNum 1, 2, ...);
    /// alternatives (\V | \T) share a ParNum and differ in AltNum (1, 2, ...). A parameter
    /// without alternatives has AltNum 1. Sorting orders by ParNum, then AltNum.
    /// </summary>
    public class Parameter : IComparable<Parameter>
    {
        internal Parameter(string name, string datType, int parNum, int altNum,
            bool required, ParameterMode mode, bool isArray, string defaultValue, bool declareNew)
        {
            Name = name ?? string.Empty;
            DatType = datType ?? string.Empty;
            ParNum = parNum;
            AltNum = altNum;
            Required = required ? 1 : 0;
            Mode = mode;
            IsArray = isArray;
            DefaultValue = defaultValue ?? string.Empty;
            DeclareNew = declareNew;
        }

        /// <summary>The parameter's name (ToPoint, Speed, V, Conc, ...).</summary>
        public string Name { get; private set; }

        /// <summary>The data type ("robtarget", "num", ...; "switch" for a switch).</summary>
        public string DatType { get; private set; }

        /// <summary>The parameter's number, 1-based; alternatives share it.</summary>
        public int ParNum { get; private set; }

        /// <summary>The number of the alternative within its ParNum, 1-based.</summary>
        public int AltNum { get; private set; }

        /// <summary>1 for a required parameter, 0 for an optional one (\Name).</summary>
        public int Required { get; private set; }

        /// <summary>What the argument must be (IN, VAR, PERS, INOUT, REF).</summary>
        public ParameterMode Mode { get; private set; }

        /// <summary>True for an array parameter ({*}).</summary>
        public bool IsArray { get; private set; }

        /// <summary>What a new instruction gets for this argument (a data name or a literal), or empty.</summary>
        internal string DefaultValue { get; private set; }

        /// <summary>True if a new instruction declares a new data object for this argument.</summary>
        internal bool DeclareNew { get; private set; }

        public bool IsRequired()
        {
            return Required != 0;
        }

        public bool IsSwitch()
        {
            return DatType.Equals("switch", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>True for numeric data types (num, dnum and their aliases except identno).</summary>
        public bool IsNumeric()
        {
            if (IsIdentno())
            {
                return false;
            }
            return ValueKind() == "num";
        }

        public bool IsIdentno()
        {
            return DatType.Equals("identno", StringComparison.OrdinalIgnoreCase);
        }

        public bool IsBoolean()
        {
            return ValueKind() == "bool";
        }

        public bool IsString()
        {
            return ValueKind() == "string";
        }

        /// <summary>The URL of the parameter's data type ("RAPID/robtarget").</summary>
        public string GetDataTypeUrl()
        {
            return RapidDefinitions.UrlRoot + "/" + DatType;
        }

        private string ValueKind()
        {
            DataTypeDefinition type = RapidDefinitions.Instance.ResolveDataType(DatType);
            if (type == null || type.Kind != DataTypeKind.Atomic)
            {
                return string.Empty;
            }
            return type.ValueKind ?? string.Empty;
        }

        /// <summary>Orders by ParNum, then AltNum, then name.</summary>
        public int CompareTo(Parameter other)
        {
            if (ReferenceEquals(other, null))
            {
                return 1;
            }
            int result = ParNum.CompareTo(other.ParNum);
            if (result == 0)
            {
                result = AltNum.CompareTo(other.AltNum);
            }
            if (result == 0)
            {
                result = string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
            }
            return result;
        }

        /// <summary>Reads an access mode word (IN, VAR, PERS, INOUT, REF); null or unknown gives In.</summary>
        internal static ParameterMode ParseMode(string access)
        {
            if (string.IsNullOrEmpty(access))
            {
                return ParameterMode.In;
            }
            switch (access.Trim().ToUpperInvariant())
            {
                case "VAR":
                    return ParameterMode.Var;
                case "PERS":
                    return ParameterMode.Pers;
                case "INOUT":
                    return ParameterMode.InOut;
                case "REF":
                    return ParameterMode.Ref;
                default:
                    return ParameterMode.In;
            }
        }
    }
}
