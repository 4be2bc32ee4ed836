// Part of the stand-in for the robot controller (a device): in-memory RAPID program model for the pendant screens.
using System;
using System.Collections.Generic;
using System.Globalization;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;
using DRAVEVIO.Robotics.Paint.Math;
using RI = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>The program objects of a module: navigation, symbols, declarations, values.</summary>
    public partial class Module
    {
        #region objects

        /// <summary>
        /// The innermost parse node holding the position (of nodes with the same range, the outermost);
        /// the module node for a position outside any object, null outside the module.
        /// </summary>
        internal RapidNode NodeAt(TextPosition pos)
        {
            RapidNode node = Tree;
            if (pos.Line < 1 || pos.Line > System.Math.Max(1, Lines.Count))
            {
                return null;
            }
            while (true)
            {
                RapidNode next = null;
                foreach (RapidNode c in node.Children)
                {
                    if (c.Range.Contains(pos))
                    {
                        next = c;
                        break;
                    }
                }
                if (next == null)
                {
                    break;
                }
                node = next;
            }
            while (node.Parent != null && node.Parent.Range.Equals(node.Range))
            {
                node = node.Parent;
            }
            if (IsOptionalLiteral(node))
            {
                node = node.Parent;
            }
            return node;
        }

        /// <summary>A number or bool given with := (\V:=100, \On:=TRUE) is part of its optional argument's object.</summary>
        private static bool IsOptionalLiteral(RapidNode node)
        {
            return node != null && node.Kind == NodeKind.Literal && node.DataType != "string" && node.Parent != null && node.Parent.Kind == NodeKind.OptionalArgument;
        }

        /// <summary>The object at the position, or one related to it (see Destination); null if there is none.</summary>
        public RobObject GetObject(TextPosition pos, Destination destination)
        {
            RapidNode node = NodeAt(pos);
            if (node == null)
            {
                return null;
            }
            RapidNode result = null;
            switch (destination)
            {
                case Destination.Current:
                    result = node;
                    break;
                case Destination.Statement:
                    result = node;
                    while (result != null && !result.IsStatement)
                    {
                        result = result.Parent;
                    }
                    break;
                case Destination.Parent:
                    result = node.Parent;
                    break;
                case Destination.GrandParent:
                    result = node.Parent == null ? null : node.Parent.Parent;
                    break;
                case Destination.NextSibling:
                {
                    // On the head of an object with parts (an instruction's name, a call's name) the next
                    // object is its first part; otherwise the next object of its list.
                    foreach (RapidNode c in node.Children)
                    {
                        if (c.Range.Start.CompareTo(pos) > 0 && c.ListId == node.Children[0].ListId && !IsOptionalLiteral(c))
                        {
                            result = c;
                            break;
                        }
                    }
                    if (result == null && node.Children.Count > 0 && node.Children[0].Range.Start.CompareTo(pos) > 0 && !IsOptionalLiteral(node.Children[0]))
                    {
                        result = node.Children[0];
                    }
                    if (result == null)
                    {
                        List<RapidNode> list = node.ListMembers();
                        int i = list.IndexOf(node);
                        result = i >= 0 && i + 1 < list.Count ? list[i + 1] : null;
                    }
                    break;
                }
                case Destination.PreviousSibling:
                {
                    List<RapidNode> list = node.ListMembers();
                    int i = list.IndexOf(node);
                    result = i > 0 ? list[i - 1] : null;
                    break;
                }
                case Destination.Front:
                {
                    List<RapidNode> list = node.ListMembers();
                    result = list.Count > 0 ? list[0] : null;
                    break;
                }
                case Destination.Back:
                {
                    List<RapidNode> list = node.ListMembers();
                    result = list.Count > 0 ? list[list.Count - 1] : null;
                    break;
                }
                case Destination.Instruction:
                    result = node;
                    while (result != null && result.Kind != NodeKind.Instruction)
                    {
                        result = result.Parent;
                    }
                    break;
                case Destination.Hidden:
                    result = node;
                    while (result != null && result.Kind != NodeKind.DataDecl)
                    {
                        result = result.Parent;
                    }
                    if (result == null)
                    {
                        result = node;
                        while (result != null && !result.IsStatement)
                        {
                            result = result.Parent;
                        }
                    }
                    break;
                case Destination.Reference:
                    result = node;
                    if (node.Kind == NodeKind.OptionalArgument && node.Children.Count > 0)
                    {
                        result = node.Children[0];
                    }
                    break;
            }
            return result == null ? null : ObjectOf(result);
        }

        /// <summary>The public view of a parse node.</summary>
        internal RobObject ObjectOf(RapidNode node)
        {
            RobObjectType type = node.Type;
            string dataType = node.DataType;
            RobExpType expType = node.ExpType;
            switch (node.Kind)
            {
                case NodeKind.Instruction:
                {
                    Module m;
                    RapidNode routine;
                    if (RapidDefinitions.Instance.GetRoutine(node.Name) == null && Task.FindRoutine(node.Name, this, out m, out routine))
                    {
                        type = RobObjectType.ProcedureCall;
                    }
                    break;
                }
                case NodeKind.Reference:
                {
                    dataType = ReferenceType(node);
                    // A plain reference to a declared CONST is a reference to a constant.
                    Module m;
                    RapidNode decl;
                    if (string.IsNullOrEmpty(node.Keyword) && node.Children.Count == 0 &&
                        Task.FindData(node.Name, this, node.Range.Start, out m, out decl) && decl.Keyword == "CONST")
                    {
                        expType = RobExpType.Constant;
                    }
                    break;
                }
                case NodeKind.Call:
                {
                    RoutineDefinition def = RapidDefinitions.Instance.GetRoutine(node.Name);
                    Module m;
                    RapidNode routine;
                    if (def != null && def.IsFunction)
                    {
                        dataType = def.ReturnType;
                    }
                    else if (Task.FindRoutine(node.Name, this, out m, out routine))
                    {
                        dataType = routine.DataType;
                    }
                    break;
                }
                case NodeKind.Placeholder:
                {
                    Parameter p = ParameterFor(node);
                    if (p != null)
                    {
                        dataType = p.DatType;
                        // A placeholder of a num stands for a number still to be typed.
                        if (Task.SameText(dataType, "num"))
                        {
                            expType = RobExpType.String;
                        }
                    }
                    break;
                }
                case NodeKind.OptionalArgument:
                {
                    Parameter p = ParameterFor(node);
                    if (p != null)
                    {
                        dataType = p.DatType;
                    }
                    break;
                }
                case NodeKind.Aggregate:
                    dataType = ValueType(node);
                    break;
                case NodeKind.Binary:
                case NodeKind.Parenthesis:
                case NodeKind.Unary:
                    if (node.Type != RobObjectType.Operator && dataType == "<NONE>" && node.Children.Count > 0)
                    {
                        RapidNode first = node.Children[0].Type == RobObjectType.Operator && node.Children.Count > 1 ? node.Children[1] : node.Children[0];
                        dataType = first.Kind == NodeKind.Reference ? ReferenceType(first) : first.DataType;
                    }
                    break;
            }
            return new RobObject(Name, type, node.Range, dataType, expType, node.ListNumber, node.ListLength);
        }

        /// <summary>The data type a value must have where it stands: the declared type, the record component's or the parameter's.</summary>
        private string ValueType(RapidNode node)
        {
            RapidNode parent = node.Parent;
            if (parent != null && parent.Kind == NodeKind.DataDecl)
            {
                return parent.DataType;
            }
            if (parent != null && parent.Kind == NodeKind.Aggregate)
            {
                DataTypeDefinition def = RapidDefinitions.Instance.ResolveDataType(ValueType(parent));
                int i = parent.Children.IndexOf(node);
                return def != null && def.Kind == DataTypeKind.Record && i < def.Components.Count ? def.Components[i].Type : "<NONE>";
            }
            Parameter p = ParameterFor(node);
            return p != null ? p.DatType : "<NONE>";
        }

        /// <summary>The data type of a data reference (its record component's type when it names one).</summary>
        private string ReferenceType(RapidNode node)
        {
            string type = Task.DataTypeOf(node.Name, this, node.Range.Start);
            if (!string.IsNullOrEmpty(node.Keyword) && type != "<NONE>")
            {
                foreach (string component in node.Keyword.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    DataTypeDefinition def = RapidDefinitions.Instance.ResolveDataType(type);
                    ComponentDefinition c = def == null ? null : def.GetComponent(component);
                    if (c == null)
                    {
                        return "<NONE>";
                    }
                    type = c.Type;
                }
            }
            return type;
        }

        /// <summary>
        /// The parameter of the instruction or call that an argument node stands for (by name for an optional
        /// argument, else the n-th required parameter), or null.
        /// </summary>
        internal Parameter ParameterFor(RapidNode argument)
        {
            RapidNode owner = argument.Parent;
            if (owner == null || (owner.Kind != NodeKind.Instruction && owner.Kind != NodeKind.Call) || !argument.IsArgument)
            {
                return null;
            }
            List<Parameter> parameters = RoutineParameters(owner.Name);
            if (parameters == null)
            {
                return null;
            }
            if (argument.Kind == NodeKind.OptionalArgument)
            {
                foreach (Parameter p in parameters)
                {
                    if (Task.SameText(p.Name, argument.Name))
                    {
                        return p;
                    }
                }
                return null;
            }
            int index = 0;
            foreach (RapidNode c in owner.Children)
            {
                if (c == argument)
                {
                    break;
                }
                if (c.Kind != NodeKind.OptionalArgument)
                {
                    index++;
                }
            }
            int n = 0;
            foreach (Parameter p in parameters)
            {
                if (p.Required != 0 && p.AltNum <= 1)
                {
                    if (n == index)
                    {
                        return p;
                    }
                    n++;
                }
            }
            return null;
        }

        /// <summary>The parameters (in ParNum order) of an instruction, function or a routine of the task, or null.</summary>
        internal List<Parameter> RoutineParameters(string routineName)
        {
            RoutineDefinition def = RapidDefinitions.Instance.GetRoutine(routineName);
            if (def != null)
            {
                return new List<Parameter>(def.Parameters);
            }
            Module m;
            RapidNode routine;
            if (Task.FindRoutine(routineName, this, out m, out routine))
            {
                return m.ParametersOf(routine);
            }
            return null;
        }

        /// <summary>The parameters of a routine of this module, built from its declaration.</summary>
        internal List<Parameter> ParametersOf(RapidNode routine)
        {
            List<Parameter> list = new List<Parameter>();
            int parNum = 0;
            foreach (RapidNode c in routine.Children)
            {
                if (c.Kind != NodeKind.RoutineParameter)
                {
                    continue;
                }
                parNum++;
                string text = TextOf(c.Range);
                bool optional = text.TrimStart().StartsWith("\\", StringComparison.Ordinal);
                string[] alternatives = text.Split('|');
                int alt = 0;
                foreach (string a in alternatives)
                {
                    alt++;
                    string[] words = a.Replace("\\", " ").Replace("{", " {").Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    List<string> parts = new List<string>();
                    foreach (string word in words)
                    {
                        if (!word.StartsWith("{", StringComparison.Ordinal))
                        {
                            parts.Add(word);
                        }
                    }
                    if (parts.Count == 0)
                    {
                        continue;
                    }
                    string name = parts[parts.Count - 1];
                    string type = parts.Count >= 2 ? parts[parts.Count - 2] : "switch";
                    string access = parts.Count >= 3 ? parts[0] : null;
                    list.Add(new Parameter(name, type, parNum, alt, !optional,
                        Parameter.ParseMode(access), text.Contains("{"), null, false));
                }
            }
            return list;
        }

        /// <summary>The parts of an optional argument at the range (else null).</summary>
        public object GetObjectChildren(TextRange range)
        {
            RapidNode node = NodeAt(range.Start);
            while (node != null && node.Kind != NodeKind.OptionalArgument)
            {
                node = node.Parent;
            }
            if (node == null)
            {
                return null;
            }
            TextRange value = node.Children.Count > 0 ? node.Children[0].Range : new TextRange(TextPosition.Empty, TextPosition.Empty);
            return new RobObjectChildren.OptionalArgument(node.NameRange, value);
        }

        #endregion

        #region routines

        private RapidNode RoutineNode(string name)
        {
            foreach (RapidNode c in Tree.Children)
            {
                if (c.Kind == NodeKind.Routine && Task.SameText(c.Name, name))
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>The routine holding the position, or null.</summary>
        public Procedure GetRoutine(TextPosition pos)
        {
            foreach (RapidNode c in Tree.Children)
            {
                if (c.Kind == NodeKind.Routine && c.Range.Contains(pos))
                {
                    return new Procedure(c.Name, Url + "/" + c.Name);
                }
            }
            return null;
        }

        /// <summary>The name of the module's main routine ("main" if it has one, else the first PROC without parameters), or "".</summary>
        public string GetMainProcName()
        {
            RapidNode first = null;
            foreach (RapidNode c in Tree.Children)
            {
                if (c.Kind == NodeKind.Routine && c.Keyword == "PROC")
                {
                    if (Task.SameText(c.Name, "main"))
                    {
                        return c.Name;
                    }
                    if (first == null)
                    {
                        bool hasParameters = false;
                        foreach (RapidNode p in c.Children)
                        {
                            hasParameters |= p.Kind == NodeKind.RoutineParameter;
                        }
                        if (!hasParameters)
                        {
                            first = c;
                        }
                    }
                }
            }
            return first == null ? string.Empty : first.Name;
        }

        /// <summary>The routines of the module of those kinds (Procedure, Function, Trap).</summary>
        public List<RobSymbolBase> GetRoutines(SymbolType type)
        {
            List<RobSymbolBase> list = new List<RobSymbolBase>();
            foreach (RapidNode c in Tree.Children)
            {
                if (c.Kind != NodeKind.Routine)
                {
                    continue;
                }
                SymbolType kind = c.Keyword == "FUNC" ? SymbolType.Function : c.Keyword == "TRAP" ? SymbolType.Trap : SymbolType.Procedure;
                if ((kind & type) != 0)
                {
                    list.Add(SymbolOf(c, null));
                }
            }
            return list;
        }

        /// <summary>The range of a routine (PROC ... ENDPROC) of the module, or TextRange.Default.</summary>
        internal TextRange GetRoutineRange(string routineName)
        {
            RapidNode r = RoutineNode(routineName);
            return r == null ? TextRange.Default : r.Range;
        }

        /// <summary>The top-level statements of the routine's body in order, without comments (the program pointer never stops at one); null without such routine.</summary>
        internal TextRange[] GetStatementRanges(string routineName)
        {
            RapidNode r = RoutineNode(routineName);
            if (r == null)
            {
                return null;
            }
            List<TextRange> list = new List<TextRange>();
            foreach (RapidNode c in r.Children)
            {
                if (c.ListId == 1 && c.IsStatement && c.Kind != NodeKind.Comment && c.Kind != NodeKind.DataDecl)
                {
                    list.Add(c.Range);
                }
            }
            return list.ToArray();
        }

        /// <summary>A free name for a new routine ("Routine1", ...) or module ("Module1", ...) or data ("data1").</summary>
        public string GetDefaultName(SymbolType type)
        {
            string prefix = (type & SymbolType.ALL_ROUTINES) != 0 ? "Routine" : (type & SymbolType.Module) != 0 ? "Module" : "data";
            for (int i = 1; ; i++)
            {
                string name = prefix + i.ToString(CultureInfo.InvariantCulture);
                Module m;
                RapidNode n;
                if ((type & SymbolType.Module) != 0 ? Task.GetModule(name) == null :
                    !Task.FindRoutine(name, this, out m, out n) && !Task.FindData(name, this, TextPosition.Empty, out m, out n))
                {
                    return name;
                }
            }
        }

        #endregion

        #region declarations and symbols

        /// <summary>The parse node of the symbol at a URL in this module (module, routine, data, routine/data), or null.</summary>
        private RapidNode NodeOfUrl(string url, out RapidNode routine)
        {
            routine = null;
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            string rest = url.Trim('/');
            string mine = Url.Trim('/');
            if (string.Equals(rest, mine, StringComparison.OrdinalIgnoreCase))
            {
                return Tree;
            }
            if (!rest.StartsWith(mine + "/", StringComparison.OrdinalIgnoreCase))
            {
                // a bare name
                if (rest.IndexOf('/') >= 0)
                {
                    return null;
                }
                rest = mine + "/" + rest;
            }
            string[] parts = rest.Substring(mine.Length + 1).Split('/');
            foreach (RapidNode c in Tree.Children)
            {
                if ((c.Kind == NodeKind.DataDecl || c.Kind == NodeKind.Routine) && Task.SameText(c.Name, parts[0]))
                {
                    if (parts.Length == 1)
                    {
                        return c;
                    }
                    if (c.Kind == NodeKind.Routine)
                    {
                        foreach (RapidNode d in c.Descendants())
                        {
                            if ((d.Kind == NodeKind.DataDecl || d.Kind == NodeKind.RoutineParameter) && Task.SameText(d.Name, parts[1]))
                            {
                                routine = c;
                                return d;
                            }
                        }
                    }
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// The ranges of a declaration: [0] the whole declaration, [1] the value of a data object (its
        /// name when it has none) or the name of a routine or module. Null when the URL is not declared here.
        /// </summary>
        public TextRange[] GetSymbolDecl(string url)
        {
            RapidNode routine;
            RapidNode node = NodeOfUrl(url, out routine);
            if (node == null)
            {
                return null;
            }
            if (node.Kind == NodeKind.Module)
            {
                return new TextRange[] { TextRange, node.NameRange };
            }
            TextRange second = node.Kind == NodeKind.DataDecl && node.ValueRange.Start.Line > 0 ? node.ValueRange : node.NameRange;
            return new TextRange[] { node.Range, second };
        }

        /// <summary>
        /// Ranges of a symbol's parts: SymbolDecl as GetSymbolDecl; DataDecl: [0] the place for a new data
        /// declaration (after the MODULE line, or after the routine's header), then each data declaration;
        /// Instructions: the statements of a routine.
        /// </summary>
        public TextRange[] GetRapidObjectListExt(string url, ObjectListType type)
        {
            RapidNode routine;
            RapidNode node = NodeOfUrl(url, out routine);
            if (node == null)
            {
                return null;
            }
            switch (type)
            {
                case ObjectListType.SymbolDecl:
                    return GetSymbolDecl(url);
                case ObjectListType.DataDecl:
                {
                    List<TextRange> list = new List<TextRange>();
                    TextPosition after;
                    if (node.Kind == NodeKind.Module)
                    {
                        after = node.ValueRange.End.Line > 0 ? node.ValueRange.End : new TextPosition(1, Lines.Count > 0 ? Lines[0].Length : 0);
                    }
                    else if (node.Kind == NodeKind.Routine)
                    {
                        after = node.NameRange.End;
                        foreach (RapidNode c in node.Children)
                        {
                            if (c.Kind == NodeKind.RoutineParameter)
                            {
                                after = c.Range.End;
                            }
                        }
                        List<string> lines = Lines;
                        after = new TextPosition(after.Line, lines[after.Line - 1].Length);
                    }
                    else
                    {
                        return null;
                    }
                    list.Add(new TextRange(after.Line, after.Column + 1, after.Line, after.Column));
                    foreach (RapidNode c in node.Children)
                    {
                        if (c.Kind == NodeKind.DataDecl)
                        {
                            list.Add(c.Range);
                        }
                    }
                    return list.ToArray();
                }
                case ObjectListType.Instructions:
                    return node.Kind == NodeKind.Routine ? GetStatementRanges(node.Name) : null;
            }
            return null;
        }

        /// <summary>The symbol of a declaration node of this module (routine for routine-local data).</summary>
        internal RobSymbolBase SymbolOf(RapidNode node, RapidNode routine)
        {
            if (routine == null && node.Kind != NodeKind.Routine)
            {
                RapidNode p = node.Parent;
                while (p != null && p.Kind != NodeKind.Routine)
                {
                    p = p.Parent;
                }
                routine = p;
            }
            string url = Url + "/" + (routine != null && routine != node ? routine.Name + "/" : string.Empty) + node.Name;
            RobSymbolBase symbol;
            bool readOnly = IsReadOnly() || IsViewOnly();
            switch (node.Kind)
            {
                case NodeKind.Routine:
                    symbol = new Routine(node.Keyword == "FUNC" ? RobSymbolType.FUNCTION : node.Keyword == "TRAP" ? RobSymbolType.TRAP : RobSymbolType.PROCEDURE,
                        node.Name, Url + "/" + node.Name, Name, Task.Name);
                    if (node.Keyword == "FUNC")
                    {
                        symbol.SetProperty("DatTyp", node.DataType);
                        symbol.SetProperty("TypUrl", RapidDefinitions.UrlRoot + "/" + node.DataType);
                    }
                    symbol.SetProperty("Local", node.Local ? "TRUE" : "FALSE");
                    return symbol;
                case NodeKind.RoutineParameter:
                    symbol = new RobSymbolBase(RobSymbolType.Parameter, node.Name, url, Name, Task.Name);
                    break;
                case NodeKind.DataDecl:
                    switch (node.Keyword)
                    {
                        case "PERS":
                            symbol = new Persistent(node.Name, url, Name, Task.Name) { ReadOnly = readOnly ? 1 : 0 };
                            break;
                        case "CONST":
                            symbol = new Constant(node.Name, url, Name, Task.Name);
                            break;
                        default:
                            symbol = new RI.Variable(node.Name, url, Name, Task.Name) { ReadOnly = readOnly ? 1 : 0 };
                            break;
                    }
                    symbol.SetProperty("Storage", node.Keyword);
                    symbol.SetProperty("Local", node.Local ? "TRUE" : "FALSE");
                    symbol.SetProperty("Value", node.ValueRange.Start.Line > 0 ? TextOf(node.ValueRange) : string.Empty);
                    break;
                default:
                    return null;
            }
            symbol.SetProperty("DatTyp", node.DataType);
            symbol.SetProperty("TypUrl", RapidDefinitions.UrlRoot + "/" + node.DataType);
            return symbol;
        }

        /// <summary>The token (identifier or placeholder) at the position, or null.</summary>
        private RapidToken TokenAt(TextPosition pos)
        {
            foreach (RapidToken t in Parse.Tokens)
            {
                if (t.Kind != TokenKind.Comment && t.Range.Contains(pos))
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// The symbol at the position: the declared data/routine/module on its name, the routine called by an
        /// instruction or function, the referenced data; for a literal or placeholder argument the data type
        /// its parameter expects. Null when there is none.
        /// </summary>
        public RobSymbolBase GetSymbol(TextPosition pos)
        {
            RapidNode node = NodeAt(pos);
            if (node == null)
            {
                return null;
            }
            RapidToken token = TokenAt(pos);
            if (node.Kind == NodeKind.Module)
            {
                return node.NameRange.Contains(pos) ? RobSymbol : null;
            }
            if ((node.Kind == NodeKind.Routine || node.Kind == NodeKind.DataDecl || node.Kind == NodeKind.RoutineParameter) &&
                node.NameRange.Contains(pos))
            {
                return SymbolOf(node, null);
            }
            if (node.Kind == NodeKind.Routine && token != null && (token.Is("PROC") || token.Is("FUNC") || token.Is("TRAP") || token.Is("LOCAL")))
            {
                return SymbolOf(node, null);
            }
            if (node.Kind == NodeKind.Instruction || node.Kind == NodeKind.Call)
            {
                if (node.NameRange.Contains(pos) || node.Kind == NodeKind.Instruction)
                {
                    return RoutineSymbol(node.Name);
                }
            }
            if (node.Kind == NodeKind.Reference)
            {
                return DataSymbol(node.Name, node.Range.Start);
            }
            if (node.Kind == NodeKind.Literal || node.Kind == NodeKind.Placeholder || node.Kind == NodeKind.Aggregate ||
                node.Kind == NodeKind.OptionalArgument || node.Kind == NodeKind.Binary || node.Kind == NodeKind.Unary)
            {
                RapidNode argument = node;
                while (argument != null && !argument.IsArgument)
                {
                    argument = argument.Parent;
                }
                Parameter p = argument == null ? null : ParameterFor(argument);
                string type = p != null ? p.DatType : node.Kind == NodeKind.Literal ? node.DataType : null;
                if (!string.IsNullOrEmpty(type))
                {
                    DataTypeDefinition def = RapidDefinitions.Instance.GetDataType(type);
                    if (def != null)
                    {
                        return Task.TypeSymbol(def);
                    }
                }
            }
            return null;
        }

        private RobSymbolBase RoutineSymbol(string name)
        {
            Module m;
            RapidNode routine;
            if (RapidDefinitions.Instance.GetRoutine(name) == null && Task.FindRoutine(name, this, out m, out routine))
            {
                return m.SymbolOf(routine, null);
            }
            return Task.SystemSymbol(new List<string> { name });
        }

        private RobSymbolBase DataSymbol(string name, TextPosition at)
        {
            Module m;
            RapidNode decl;
            if (Task.FindData(name, this, at, out m, out decl))
            {
                return m.SymbolOf(decl, null);
            }
            return Task.SystemSymbol(new List<string> { name });
        }

        /// <summary>A data object declared in this module (or visible from it), or null.</summary>
        public Variable GetVariable(string name)
        {
            foreach (RapidNode c in Tree.Children)
            {
                if (c.Kind == NodeKind.DataDecl && Task.SameText(c.Name, name))
                {
                    return new Variable(Task, this, c);
                }
            }
            return Task.GetVariable(name);
        }

        /// <summary>
        /// The data objects visible at the position with the data type of the symbol (its "DatTyp") and one of
        /// the storage kinds, the predefined ones among them as every task knows them (the flag does not leave
        /// them out). Sorted by name.
        /// </summary>
        public List<Variable> GetVariables(RobSymbolBase symbol, TextPosition pos, SymbolType types, bool flag)
        {
            List<Variable> list = new List<Variable>();
            if (symbol == null)
            {
                return list;
            }
            string type = symbol.GetValue("DatTyp") ?? symbol.Name;
            foreach (Symbol s in Task.GetSymbols(type, types, Url, pos, RobSymbolSearchMethod.AtPosition, true))
            {
                Variable v = null;
                if (!string.IsNullOrEmpty(s.ModuleName))
                {
                    Module m = Task.GetModule(s.ModuleName);
                    RapidNode routine;
                    RapidNode decl = m == null ? null : m.NodeOfUrl(s.Url, out routine);
                    if (decl == null && m != null)
                    {
                        // routine-local data or parameter
                        Module dm;
                        if (Task.FindData(s.Name, this, pos, out dm, out decl))
                        {
                            m = dm;
                        }
                    }
                    if (decl != null)
                    {
                        v = new Variable(Task, m, decl);
                    }
                }
                else
                {
                    PredefinedDataDefinition p = RapidDefinitions.Instance.GetPredefinedData(s.Name);
                    if (p != null)
                    {
                        v = new Variable(Task, p);
                    }
                }
                if (v != null)
                {
                    list.Add(v);
                }
            }
            return list;
        }

        /// <summary>The current value text of a declaration node (its initial value), or "".</summary>
        internal string ValueOf(RapidNode decl)
        {
            return decl.ValueRange.Start.Line > 0 ? TextOf(decl.ValueRange) : string.Empty;
        }

        /// <summary>Writes a new value into the declaration of the data object of that name.</summary>
        internal uint SetDataValue(string dataName, string value)
        {
            RapidNode decl = null;
            foreach (RapidNode c in Tree.Children)
            {
                if (c.Kind == NodeKind.DataDecl && Task.SameText(c.Name, dataName))
                {
                    decl = c;
                }
            }
            if (decl == null)
            {
                return RapidCodes.NotFound;
            }
            string dummy;
            if (ValidateData(Url, decl.DataType, value, out dummy) != RapidCodes.Success)
            {
                return RapidCodes.InvalidValue;
            }
            ulong cc;
            if (decl.ValueRange.Start.Line > 0)
            {
                return Replace(decl.ValueRange, value, RobQueryMode.Forced, out cc);
            }
            // No value yet: "VAR num x;" becomes "VAR num x := value;"
            TextPosition semicolon = decl.Range.End;
            return Replace(new TextRange(semicolon, new TextPosition(semicolon.Line, semicolon.Column - 1)), " := " + value, RobQueryMode.Forced, out cc);
        }

        #endregion

        #region values

        /// <summary>
        /// Checks a value text for a data type: a single expression whose literals match the type (numbers for
        /// num, TRUE/FALSE for bool, a string literal for string, an aggregate with one value per record
        /// component for records). result: the value as checked, or the reason it was refused.
        /// </summary>
        public uint ValidateData(string url, string dataType, string value, out string result)
        {
            result = value ?? string.Empty;
            bool complete;
            RapidNode node = RapidParser.ParseValue(value ?? string.Empty, out complete);
            if (node == null || !complete)
            {
                result = "Syntax error in value";
                return RapidCodes.InvalidValue;
            }
            string reason = CheckValue(node, RapidDefinitions.NameFromUrl(dataType), 0);
            if (reason != null)
            {
                result = reason;
                return RapidCodes.InvalidValue;
            }
            return RapidCodes.Success;
        }

        private string CheckValue(RapidNode node, string type, int depth)
        {
            if (depth > 20 || string.IsNullOrEmpty(type) || type == "<NONE>")
            {
                return null;
            }
            DataTypeDefinition def = RapidDefinitions.Instance.ResolveDataType(type);
            if (def == null)
            {
                return null;
            }
            if (node.Kind != NodeKind.Literal && node.Kind != NodeKind.Aggregate)
            {
                // References and expressions are checked when the program runs.
                return null;
            }
            if (def.Kind == DataTypeKind.Record)
            {
                if (node.Kind != NodeKind.Aggregate)
                {
                    return "A value of type " + def.Name + " must be an aggregate [...]";
                }
                if (node.Children.Count != def.Components.Count)
                {
                    return def.Name + " has " + def.Components.Count + " components, the value has " + node.Children.Count;
                }
                for (int i = 0; i < node.Children.Count; i++)
                {
                    string reason = CheckValue(node.Children[i], def.Components[i].Type, depth + 1);
                    if (reason != null)
                    {
                        return reason;
                    }
                }
                return null;
            }
            string kind = (def.ValueKind ?? string.Empty).ToLowerInvariant();
            if (node.Kind == NodeKind.Aggregate)
            {
                return "A value of type " + def.Name + " cannot be an aggregate";
            }
            if ((kind == "num" || kind == "bool" || kind == "string") && node.DataType != kind)
            {
                return "A value of type " + def.Name + " must be a " + kind;
            }
            return null;
        }

        /// <summary>The ranges of the robtarget data that ModifyPosition would change at the range, or null.</summary>
        public TextRange[] GetModifyPositionRanges(TextRange range)
        {
            List<RapidNode> targets;
            string tool;
            string wobj;
            FindModifyTargets(range, out targets, out tool, out wobj);
            if (targets.Count == 0)
            {
                return null;
            }
            List<TextRange> list = new List<TextRange>();
            foreach (RapidNode t in targets)
            {
                list.Add(t.Range);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Writes the robot's current position (TCP of the instruction's tool in its work object, from the
        /// mechanical unit of the task) into the robtarget data named at the range (an instruction's robtarget
        /// arguments, or one robtarget reference).
        /// </summary>
        public uint ModifyPosition(TextRange range)
        {
            List<RapidNode> targets;
            string tool;
            string wobj;
            FindModifyTargets(range, out targets, out tool, out wobj);
            if (targets.Count == 0)
            {
                return RapidCodes.NotFound;
            }
            MechanicalUnit unit = null;
            foreach (MechanicalUnit u in Task.Rapid.Controller.Motion.MechanicalUnits)
            {
                if (string.Equals(u.Task, Task.Name, StringComparison.OrdinalIgnoreCase))
                {
                    unit = u;
                    break;
                }
            }
            if (unit == null)
            {
                return RapidCodes.Failure;
            }
            Transformation pose;
            try
            {
                pose = unit.GetPosition(CoordinateSystem.WorkObject, wobj, tool);
            }
            catch (ArgumentException)
            {
                return RapidCodes.Failure;
            }
            catch (FormatException)
            {
                return RapidCodes.Failure;
            }
            foreach (RapidNode target in targets)
            {
                Module m;
                RapidNode decl;
                if (!Task.FindData(target.Name, this, target.Range.Start, out m, out decl))
                {
                    return RapidCodes.NotFound;
                }
                string old = m.ValueOf(decl);
                string value = RobTargetValue(pose, old);
                uint result = m.SetDataValue(decl.Name, value);
                if (result != RapidCodes.Success)
                {
                    return result;
                }
            }
            return RapidCodes.Success;
        }

        private void FindModifyTargets(TextRange range, out List<RapidNode> targets, out string tool, out string wobj)
        {
            targets = new List<RapidNode>();
            tool = null;
            wobj = "wobj0";
            RapidNode node = NodeAt(range.Start);
            if (node == null)
            {
                return;
            }
            RapidNode instruction = node;
            while (instruction != null && instruction.Kind != NodeKind.Instruction)
            {
                instruction = instruction.Parent;
            }
            bool single = node.Kind == NodeKind.Reference && string.IsNullOrEmpty(node.Keyword) && ReferenceType(node) == "robtarget";
            if (single)
            {
                targets.Add(node);
            }
            if (instruction == null)
            {
                return;
            }
            foreach (RapidNode arg in instruction.Children)
            {
                RapidNode value = arg.Kind == NodeKind.OptionalArgument ? (arg.Children.Count > 0 ? arg.Children[0] : null) : arg;
                if (value == null || value.Kind != NodeKind.Reference || !string.IsNullOrEmpty(value.Keyword))
                {
                    continue;
                }
                string type = ReferenceType(value);
                if (type == "tooldata")
                {
                    tool = value.Name;
                }
                else if (type == "wobjdata")
                {
                    wobj = value.Name;
                }
                else if (type == "robtarget" && !single)
                {
                    targets.Add(value);
                }
            }
        }

        /// <summary>A robtarget value with the pose, keeping the configuration and external axes of the old value.</summary>
        private static string RobTargetValue(Transformation pose, string old)
        {
            string conf = "[0,0,0,0]";
            string extax = "[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]";
            bool complete;
            RapidNode node = string.IsNullOrEmpty(old) ? null : RapidParser.ParseValue(old, out complete);
            if (node != null && node.Kind == NodeKind.Aggregate && node.Children.Count == 4)
            {
                List<string> lines = SplitLines(old);
                conf = TextOfLines(lines, node.Children[2].Range);
                extax = TextOfLines(lines, node.Children[3].Range);
            }
            Rotation q = pose.Rotation.Normalized();
            return "[[" + Num(pose.Translation.X) + "," + Num(pose.Translation.Y) + "," + Num(pose.Translation.Z) + "],[" +
                Num(q.Q1) + "," + Num(q.Q2) + "," + Num(q.Q3) + "," + Num(q.Q4) + "]," + conf + "," + extax + "]";
        }

        internal static string TextOfLines(List<string> lines, TextRange range)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int l = range.Start.Line; l <= range.End.Line && l <= lines.Count; l++)
            {
                string s = lines[l - 1];
                int from = l == range.Start.Line ? range.Start.Column - 1 : 0;
                int to = l == range.End.Line ? range.End.Column : s.Length;
                from = System.Math.Max(0, System.Math.Min(from, s.Length));
                to = System.Math.Max(from, System.Math.Min(to, s.Length));
                sb.Append(s, from, to - from);
                if (l < range.End.Line)
                {
                    sb.Append("\r\n");
                }
            }
            return sb.ToString();
        }

        internal static string Num(double value)
        {
            double rounded = System.Math.Round(value, 6);
            if (rounded == 0)
            {
                rounded = 0;
            }
            return rounded.ToString("0.######", CultureInfo.InvariantCulture);
        }

        /// <summary>Persistents of the module are always in step with the task's (one copy per task).</summary>
        public uint SynchronizePersistent()
        {
            return RapidCodes.Success;
        }

        /// <summary>True: the module's persistents are synchronized.</summary>
        public bool GetSyncPersStatus()
        {
            return true;
        }

        #endregion
    }
}
