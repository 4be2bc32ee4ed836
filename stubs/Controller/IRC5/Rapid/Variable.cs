// Part of the stand-in for the robot controller (a device): in-memory RAPID program model for the pendant screens.
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;
using RI = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// A data object of a task (a VAR, PERS or CONST declaration of a module, or a predefined one such as
    /// tool0). Its value is read from, and written into, the declaration's text. Two variables are equal
    /// when they name the same data object (task, module, name).
    /// </summary>
    public class Variable : IComparable<Variable>, IComparable
    {
        private readonly Task _task;
        private readonly PredefinedDataDefinition _predefined;
        private readonly string _storage;
        private readonly string _routine;

        internal Variable(Task task, Module module, RapidNode decl)
        {
            _task = task;
            Name = decl.Name ?? string.Empty;
            Module = module == null ? string.Empty : module.Name;
            Type = decl.DataType;
            _storage = decl.Kind == NodeKind.RoutineParameter ? (decl.Keyword == "PERS" ? "PERS" : "VAR") : decl.Keyword;
            RapidNode p = decl.Parent;
            while (p != null && p.Kind != NodeKind.Routine)
            {
                p = p.Parent;
            }
            _routine = p == null ? null : p.Name;
        }

        internal Variable(Task task, PredefinedDataDefinition predefined)
        {
            _task = task;
            _predefined = predefined;
            Name = predefined.Name;
            Module = string.Empty;
            Type = predefined.Type;
            _storage = string.IsNullOrEmpty(predefined.Storage) ? "CONST" : predefined.Storage.ToUpperInvariant();
        }

        public string Name { get; private set; }

        /// <summary>The module's name (empty for a predefined data object).</summary>
        public string Module { get; private set; }

        /// <summary>The task's name.</summary>
        public string Task
        {
            get { return _task.Name; }
        }

        /// <summary>The data type ("tooldata").</summary>
        public string Type { get; private set; }

        /// <summary>Variable, Persistent or Constant.</summary>
        public RobSymbolType DefinitionType
        {
            get
            {
                switch (_storage)
                {
                    case "PERS":
                        return RobSymbolType.Persistent;
                    case "CONST":
                        return RobSymbolType.Constant;
                    default:
                        return RobSymbolType.Variable;
                }
            }
        }

        /// <summary>True for a constant, a predefined data object or data of a read-only module.</summary>
        public bool ReadOnly
        {
            get
            {
                if (_predefined != null || _storage == "CONST")
                {
                    return true;
                }
                Module m = _task.GetModule(Module);
                return m == null || m.IsReadOnly() || m.IsViewOnly();
            }
        }

        /// <summary>"/RAPID/T_ROB1/Module1/tool1" ("RAPID/tool0" for a predefined one).</summary>
        public string Url
        {
            get
            {
                if (_predefined != null)
                {
                    return _predefined.Url;
                }
                return _task.Url + "/" + Module + "/" + (_routine != null ? _routine + "/" : string.Empty) + Name;
            }
        }

        /// <summary>The data object as a symbol with its properties.</summary>
        public RobSymbolBase RobSymbol
        {
            get { return _task.GetSymbolPropertiesFromBase(Url); }
        }

        /// <summary>The current value text ("[[0,0,100],[1,0,0,0]]").</summary>
        public string Value
        {
            get { return ValueText; }
        }

        /// <summary>The current value text: the one a run left in a module's VAR, else read from the declaration.</summary>
        internal string ValueText
        {
            get
            {
                if (_predefined != null)
                {
                    return _predefined.Value ?? string.Empty;
                }
                string runtime = _storage == "VAR" && _routine == null ? _task.RuntimeValue(Name) : null;
                if (runtime != null)
                {
                    return runtime;
                }
                Module m;
                RapidNode decl;
                if (!Find(out m, out decl))
                {
                    return string.Empty;
                }
                return m.ValueOf(decl);
            }
        }

        /// <summary>Writes a value into the declaration.</summary>
        internal uint SetValueText(string value)
        {
            if (_predefined != null || _routine != null)
            {
                return RapidCodes.ReadOnly;
            }
            Module m = _task.GetModule(Module);
            if (m == null)
            {
                return RapidCodes.NotFound;
            }
            return m.SetDataValue(Name, value);
        }

        private bool Find(out Module module, out RapidNode decl)
        {
            module = _task.GetModule(Module);
            decl = null;
            if (module == null)
            {
                return false;
            }
            if (_routine != null)
            {
                Module m;
                return _task.FindData(Name, module, module.GetRoutineRange(_routine).Start, out m, out decl);
            }
            foreach (RapidNode c in module.Tree.Children)
            {
                if (c.Kind == NodeKind.DataDecl && IRC5.Rapid.Task.SameText(c.Name, Name))
                {
                    decl = c;
                    return true;
                }
            }
            return false;
        }

        /// <summary>Where the data object is declared (line 0 when it has no declaration).</summary>
        public SymbolDecl GetSymbolDecl()
        {
            Module m;
            RapidNode decl;
            if (_predefined == null && Find(out m, out decl))
            {
                return new SymbolDecl(decl.Range);
            }
            return new SymbolDecl(TextRange.Default);
        }

        /// <summary>The data object as a record (its components by name), or null when its type is no record.</summary>
        public static RecordVariable AsRecord(Rapid rapid, Variable variable)
        {
            if (variable == null)
            {
                return null;
            }
            DataTypeDefinition type = RapidDefinitions.Instance.ResolveDataType(variable.Type);
            if (type == null || type.Kind != DataTypeKind.Record)
            {
                return null;
            }
            return new RecordVariable(variable, new List<int>(), variable.Name, type.Name);
        }

        public int CompareTo(Variable other)
        {
            if (other == null)
            {
                return 1;
            }
            int c = string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
            if (c == 0)
            {
                c = string.Compare(Module, other.Module, StringComparison.OrdinalIgnoreCase);
            }
            return c;
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as Variable);
        }

        public override bool Equals(object obj)
        {
            Variable other = obj as Variable;
            return other != null && string.Equals(other.Task, Task, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(other.Module, Module, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(other.Name, Name, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(other._routine, _routine, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (Task + "/" + Module + "/" + Name).ToUpperInvariant().GetHashCode();
        }
    }

    /// <summary>
    /// A record data object, or one component of it (tool1.tframe.trans.x). Value reads the component's
    /// text from the data's current value; setting it writes the whole value back into the declaration.
    /// </summary>
    public class RecordVariable
    {
        private readonly Variable _variable;
        private readonly List<int> _path;

        internal RecordVariable(Variable variable, List<int> path, string name, string type)
        {
            _variable = variable;
            _path = path;
            Name = name;
            Type = type;
        }

        /// <summary>The component's (or data object's) name.</summary>
        public string Name { get; private set; }

        /// <summary>The component's data type.</summary>
        public string Type { get; private set; }

        /// <summary>The component of that name (null when the record has none).</summary>
        public RecordVariable this[string component]
        {
            get
            {
                DataTypeDefinition type = RapidDefinitions.Instance.ResolveDataType(Type);
                ComponentDefinition c = type == null ? null : type.GetComponent(component);
                if (c == null)
                {
                    return null;
                }
                List<int> path = new List<int>(_path);
                path.Add(c.Index);
                return new RecordVariable(_variable, path, c.Name, c.Type);
            }
        }

        /// <summary>The component's value text; setting it writes the data object's new value.</summary>
        public string Value
        {
            get
            {
                string whole = _variable.ValueText;
                int from;
                int length;
                if (!Locate(whole, out from, out length))
                {
                    return string.Empty;
                }
                return whole.Substring(from, length);
            }
            set
            {
                string whole = _variable.ValueText;
                int from;
                int length;
                if (!Locate(whole, out from, out length))
                {
                    throw new InvalidOperationException("The value of " + _variable.Name + " has no component " + Name + ".");
                }
                string now = whole.Substring(0, from) + (value ?? string.Empty) + whole.Substring(from + length);
                uint result = _variable.SetValueText(now);
                if (result != RapidCodes.Success)
                {
                    throw new InvalidOperationException("Writing " + _variable.Name + " failed (0x" + result.ToString("X8") + ").");
                }
            }
        }

        /// <summary>Finds the component's text in the whole value (offset and length in the value text).</summary>
        private bool Locate(string whole, out int from, out int length)
        {
            from = 0;
            length = whole == null ? 0 : whole.Length;
            if (string.IsNullOrEmpty(whole))
            {
                return _path.Count == 0;
            }
            if (_path.Count == 0)
            {
                return true;
            }
            bool complete;
            RapidNode node = RapidParser.ParseValue(whole, out complete);
            foreach (int index in _path)
            {
                if (node == null || node.Kind != NodeKind.Aggregate || index >= node.Children.Count)
                {
                    return false;
                }
                node = node.Children[index];
            }
            List<string> lines = IRC5.Rapid.Module.SplitLines(whole);
            from = OffsetOf(lines, node.Range.Start);
            int end = OffsetOf(lines, node.Range.End) + 1;
            length = end - from;
            return true;
        }

        private static int OffsetOf(List<string> lines, TextPosition pos)
        {
            // The value text uses "\r\n" between lines.
            int offset = 0;
            for (int i = 0; i < pos.Line - 1; i++)
            {
                offset += lines[i].Length + 2;
            }
            return offset + pos.Column - 1;
        }
    }
}
