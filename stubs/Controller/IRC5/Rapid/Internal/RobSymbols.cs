// Part of the stand-in for the robot controller (a device): in-memory RAPID program model for the pendant screens.
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    /// <summary>Kind of a RAPID symbol.</summary>
    public enum RobSymbolType
    {
        Undefined = 0,
        /// <summary>A program symbol of another kind (e.g. a routine parameter).</summary>
        Program,
        Variable,
        Persistent,
        Constant,
        Record,
        RecordComponent,
        Atomic,
        Module,
        Task,
        PROCEDURE,
        FUNCTION,
        TRAP,
        Parameter,
    }

    /// <summary>Kind of the value of an atomic data type.</summary>
    public enum RobSymbolValueType
    {
        Undefined = 0,
        Num,
        Bool,
        String,
        /// <summary>A value only the system sets (semi-value types such as signals).</summary>
        System,
    }

    /// <summary>How RobSymbolHelper.SearchSymbolsByRegularExpression returns its results.</summary>
    public enum RobSymbolSearchOutput
    {
        RobSymbols = 0,
        EntireSymbolDeclaration = 1,
    }

    /// <summary>Where a symbol search looks.</summary>
    public enum RobSymbolSearchMethod
    {
        /// <summary>Symbols whose name matches exactly (or, for parameters, of the routine at the URL).</summary>
        ExactMatch = 0,
        /// <summary>Symbols of the routine (method) at the URL.</summary>
        MethodUrl = 1,
        /// <summary>Symbols visible at a position in a module.</summary>
        AtPosition = 2,
    }

    /// <summary>
    /// A RAPID symbol and its properties, found by URL: "/RAPID/T_ROB1/Module1/tool1" for program
    /// symbols, "RAPID/tooldata" and "RAPID/tooldata/tframe" for data types and record components,
    /// "RAPID/MoveL" for instructions and functions. Properties: "DatTyp" (data type name),
    /// "TypUrl" (data type URL), "Storage" (VAR/PERS/CONST), "Local" ("TRUE"/"FALSE"), "Value".
    /// </summary>
    public class RobSymbolBase : IComparable<RobSymbolBase>
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal RobSymbolBase(RobSymbolType type, string name, string url, string moduleName, string taskName)
        {
            Type = type;
            Name = name ?? string.Empty;
            Url = url ?? string.Empty;
            ModuleName = moduleName ?? string.Empty;
            TaskName = taskName ?? string.Empty;
        }

        public string Name { get; private set; }
        public string Url { get; private set; }
        public string ModuleName { get; private set; }
        public string TaskName { get; private set; }
        public RobSymbolType Type { get; private set; }

        /// <summary>A property of the symbol ("DatTyp", "TypUrl", ...), or null when it has none.</summary>
        public string GetValue(string key)
        {
            string value;
            if (key != null && _properties.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }

        internal void SetProperty(string key, string value)
        {
            _properties[key] = value;
        }

        public int CompareTo(RobSymbolBase other)
        {
            if (other == null)
            {
                return 1;
            }
            int c = string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
            return c != 0 ? c : string.Compare(Url, other.Url, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>A module as a symbol, with its attributes.</summary>
    public class Module : RobSymbolBase
    {
        internal Module(string name, string url, string taskName)
            : base(RobSymbolType.Module, name, url, name, taskName)
        {
        }

        public bool ViewOnly { get; internal set; }
        public bool ReadOnly { get; internal set; }
        public bool NoView { get; internal set; }
        public bool NoStepIn { get; internal set; }
        public bool SysModule { get; internal set; }
        /// <summary>True when the module is stored encoded (never in the stand-in).</summary>
        public bool Encode { get; internal set; }
        /// <summary>When set, the pendant does not ask to save the module's changes.</summary>
        public bool IgnoreChanges { get; set; }
    }

    /// <summary>A VAR data object.</summary>
    public class Variable : RobSymbolBase
    {
        internal Variable(string name, string url, string moduleName, string taskName)
            : base(RobSymbolType.Variable, name, url, moduleName, taskName)
        {
        }

        /// <summary>Greater than 0 when the value may not be changed.</summary>
        public int ReadOnly { get; internal set; }
    }

    /// <summary>A PERS data object.</summary>
    public class Persistent : RobSymbolBase
    {
        internal Persistent(string name, string url, string moduleName, string taskName)
            : base(RobSymbolType.Persistent, name, url, moduleName, taskName)
        {
        }

        /// <summary>Greater than 0 when the value may not be changed.</summary>
        public int ReadOnly { get; internal set; }
    }

    /// <summary>A CONST data object.</summary>
    public class Constant : RobSymbolBase
    {
        internal Constant(string name, string url, string moduleName, string taskName)
            : base(RobSymbolType.Constant, name, url, moduleName, taskName)
        {
        }
    }

    /// <summary>A record data type ("RAPID/tooldata").</summary>
    public class Record : RobSymbolBase
    {
        internal Record(string name, string url)
            : base(RobSymbolType.Record, name, url, null, null)
        {
            SetProperty("DatTyp", name);
            SetProperty("TypUrl", url);
        }
    }

    /// <summary>A component of a record data type ("RAPID/tooldata/tframe").</summary>
    public class RecordComponent : RobSymbolBase
    {
        internal RecordComponent(string name, string url, string dataType, string typeUrl)
            : base(RobSymbolType.RecordComponent, name, url, null, null)
        {
            SetProperty("DatTyp", dataType);
            SetProperty("TypUrl", typeUrl);
        }
    }

    /// <summary>An atomic data type ("RAPID/num").</summary>
    public class Atomic : RobSymbolBase
    {
        internal Atomic(string name, string url, RobSymbolValueType valueType)
            : base(RobSymbolType.Atomic, name, url, null, null)
        {
            ValueType = valueType;
            SetProperty("DatTyp", name);
            SetProperty("TypUrl", url);
        }

        public RobSymbolValueType ValueType { get; private set; }
    }

    /// <summary>A routine (PROC, FUNC, TRAP; also the system's instructions and functions).</summary>
    public class Routine : RobSymbolBase
    {
        internal Routine(RobSymbolType type, string name, string url, string moduleName, string taskName)
            : base(type, name, url, moduleName, taskName)
        {
        }
    }

    /// <summary>The result of a symbol search.</summary>
    public class RobSymbolCollection
    {
        private readonly List<object> _items = new List<object>();

        internal RobSymbolCollection()
        {
        }

        internal void Add(object item)
        {
            if (item != null)
            {
                _items.Add(item);
            }
        }

        /// <summary>The results of type T, as a new list.</summary>
        public List<T> ToTypedList<T>()
        {
            List<T> list = new List<T>();
            foreach (object o in _items)
            {
                if (o is T)
                {
                    list.Add((T)o);
                }
            }
            return list;
        }
    }
}
