// Part of the stand-in for the robot controller (a device): builds the RAPID templates and reads routine arguments for Module (see DefinitionsModule.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion;
using Transformation = DRAVEVIO.Robotics.Paint.Math.Transformation;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// The work behind Module.GetRoutineArguments, GenerateKeywordTemplate,
    /// GenerateInstructionTemplate, GetInstructionRules and GenerateDataTemplate.
    /// </summary>
    internal static class TemplateBuilder
    {
        private const string ExpressionPlaceholder = "<EXP>";
        private const string VariablePlaceholder = "<VAR>";

        #region Routine arguments

        /// <summary>
        /// The arguments of the procedure call at the position (anywhere in the call statement):
        /// first the routine's name (ParNo 0), then each argument in the order written, with the
        /// number, alternative and data type of the parameter it binds to (required arguments by
        /// position, optional ones by name). An argument that binds to no parameter gets a ParNo
        /// from 1000 on. <paramref name="first"/> is the index of the first argument returned
        /// (0: the name), <paramref name="count"/> how many (-1: all). Empty when the position is
        /// in no procedure call.
        /// </summary>
        internal static List<RoutineArgument> GetRoutineArguments(Module module, TextPosition pos, int first, int count)
        {
            List<RoutineArgument> result = new List<RoutineArgument>();
            Task task = module.Task;
            if (task == null)
            {
                return result;
            }
            // A position in the blanks before a statement on its own line belongs to it.
            string line = pos.Line >= 1 && pos.Line <= module.Lines.Count ? module.Lines[pos.Line - 1] : string.Empty;
            int indent = line.Length - line.TrimStart().Length;
            RapidNode statement = module.NodeAt(pos.Column <= indent ? new TextPosition(pos.Line, indent + 1) : pos);
            while (statement != null && !statement.IsStatement)
            {
                statement = statement.Parent;
            }
            // A late-bound call (%name% ...) names no routine.
            if (statement == null || statement.Kind != NodeKind.Instruction || statement.Name == null || module.TextOf(statement.NameRange) == "%")
            {
                return result;
            }
            result.Add(new RoutineArgument(statement.NameRange, 0, 0, string.Empty));

            List<Parameter> parameters = task.GetRoutineParameters(statement.Name);
            List<int> requiredNumbers = new List<int>();
            foreach (Parameter parameter in parameters)
            {
                if (parameter.IsRequired() && !requiredNumbers.Contains(parameter.ParNum))
                {
                    requiredNumbers.Add(parameter.ParNum);
                }
            }

            int nextRequired = 0;
            int unknown = 1000;
            foreach (RapidNode argument in statement.Children)
            {
                Parameter bound = null;
                string argumentName = argument.Kind == NodeKind.OptionalArgument ? argument.Name ?? string.Empty : null;
                if (argumentName != null)
                {
                    foreach (Parameter parameter in parameters)
                    {
                        if (!parameter.IsRequired() && parameter.Name.Equals(argumentName, StringComparison.OrdinalIgnoreCase))
                        {
                            bound = parameter;
                            break;
                        }
                    }
                }
                else if (nextRequired < requiredNumbers.Count)
                {
                    int parNum = requiredNumbers[nextRequired++];
                    foreach (Parameter parameter in parameters)
                    {
                        if (parameter.ParNum == parNum)
                        {
                            bound = parameter;
                            break;
                        }
                    }
                }
                if (bound != null)
                {
                    result.Add(new RoutineArgument(argument.Range, bound.ParNum, bound.AltNum, bound.DatType));
                }
                else
                {
                    result.Add(new RoutineArgument(argument.Range, unknown++, 1, string.Empty));
                }
            }

            if (first < 0)
            {
                first = 0;
            }
            if (first >= result.Count)
            {
                return new List<RoutineArgument>();
            }
            int available = result.Count - first;
            return result.GetRange(first, count < 0 || count > available ? available : count);
        }

        #endregion Routine arguments

        #region Templates

        /// <summary>
        /// The template of a keyword statement (":=", "IF", "FOR", "WHILE", "TEST", "RETURN",
        /// ...): its text with placeholders, the lines after the first indented like the column
        /// of <paramref name="pos"/>. The text holds its own ';' where the statement needs one.
        /// </summary>
        internal static Template GenerateKeywordTemplate(Module module, string rapidName, TextPosition pos)
        {
            KeywordDefinition keyword = RapidDefinitions.Instance.GetKeywordStatement(rapidName);
            if (keyword == null)
            {
                if (module.Task != null && module.Task.IsKnownRoutine(rapidName))
                {
                    return GenerateInstructionTemplate(module, rapidName, pos);
                }
                return new Template(rapidName);
            }
            string indent = new string(' ', System.Math.Max(0, pos.Column - 1));
            string[] lines = keyword.Template.Split('\n');
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                {
                    text.Append("\r\n");
                    text.Append(indent);
                }
                text.Append(lines[i].TrimEnd('\r'));
            }
            return new Template(FillKeywordNames(module, text.ToString(), pos));
        }

        /// <summary>
        /// A data object an assignment at the position may change: a VAR num, else any VAR, else
        /// a PERS (data of the routine first), or null.
        /// </summary>
        private static string FindAssignable(Module module, TextPosition pos)
        {
            TemplateContext context = new TemplateContext(module, pos, false);
            string best = null;
            int bestRank = int.MaxValue;
            foreach (RapidNode declaration in context.Declarations)
            {
                if (declaration.Keyword == "CONST" || !IsVisible(module, declaration, context))
                {
                    continue;
                }
                int rank = declaration.Keyword == "VAR" ? (declaration.DataType.Equals("num", StringComparison.OrdinalIgnoreCase) ? 0 : 2) : 4;
                if (declaration.Ancestor(NodeKind.Routine) == null)
                {
                    rank++;
                }
                if (rank < bestRank)
                {
                    bestRank = rank;
                    best = declaration.Name;
                }
            }
            return best;
        }

        /// <summary>The last label before the position in the routine around it, or null.</summary>
        private static string FindLabel(Module module, TextPosition pos)
        {
            RapidNode at = module.NodeAt(pos);
            RapidNode routine = at == null ? null : at.Ancestor(NodeKind.Routine);
            string label = null;
            if (routine != null)
            {
                foreach (RapidNode node in routine.Descendants())
                {
                    if (node.Kind == NodeKind.Label && node.Range.Start.Line <= pos.Line)
                    {
                        label = node.Name;
                    }
                }
            }
            return label;
        }

        /// <summary>
        /// Fills the names a keyword template asks for: {VAR} becomes a variable or persistent
        /// visible at the position (else the placeholder &lt;VAR&gt;), {LABEL} the last label before
        /// the position in its routine (else a new name), {NEWID:prefix} a name not in use in the
        /// task (the prefix itself, else prefix1, prefix2, ...).
        /// </summary>
        private static string FillKeywordNames(Module module, string text, TextPosition pos)
        {
            if (text.IndexOf('{') < 0 || module.Task == null)
            {
                return text;
            }
            Dictionary<string, bool> used = module.Task.GetUsedNames();
            StringBuilder result = new StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                int open = text.IndexOf('{', i);
                int close = open < 0 ? -1 : text.IndexOf('}', open);
                if (open < 0 || close < 0)
                {
                    result.Append(text.Substring(i));
                    break;
                }
                result.Append(text.Substring(i, open - i));
                string field = text.Substring(open + 1, close - open - 1);
                if (field.Equals("VAR", StringComparison.OrdinalIgnoreCase))
                {
                    result.Append(FindAssignable(module, pos) ?? VariablePlaceholder);
                }
                else if (field.Equals("LABEL", StringComparison.OrdinalIgnoreCase))
                {
                    string label = FindLabel(module, pos);
                    if (label == null)
                    {
                        label = used.ContainsKey("label") ? NewDataName("label", 1, used) : "label";
                        used[label] = true;
                    }
                    result.Append(label);
                }
                else if (field.StartsWith("NEWID:", StringComparison.OrdinalIgnoreCase))
                {
                    string prefix = field.Substring(6);
                    string name = used.ContainsKey(prefix) ? NewDataName(prefix, 1, used) : prefix;
                    used[name] = true;
                    result.Append(name);
                }
                else
                {
                    result.Append(text.Substring(open, close - open + 1));
                }
                i = close + 1;
            }
            return result.ToString();
        }

        /// <summary>
        /// The template of a new call of an instruction of the system or of a procedure of the
        /// task ("MoveL p10, v1000, z50, tool0"), without its ';'. Each required argument gets
        /// the parameter's default (v1000, z50, ...), the active tool and work object of the
        /// task's robot, a data object of its type, or a placeholder (&lt;EXP&gt;, &lt;VAR&gt;);
        /// a position argument (robtarget, jointtarget) gets a new data object holding the
        /// robot's current position, declared by the argument's GetDataDeclaration.
        /// </summary>
        internal static Template GenerateInstructionTemplate(Module module, string rapidName, TextPosition pos)
        {
            Task task = module.Task;
            List<InstructionTemplateArgument> arguments = new List<InstructionTemplateArgument>();
            if (task == null)
            {
                return new InstructionTemplate(rapidName, arguments);
            }
            List<Parameter> parameters = task.GetRoutineParameters(rapidName);
            TemplateContext context = new TemplateContext(module, pos, true);
            foreach (List<Parameter> group in GroupByNumber(parameters))
            {
                Parameter parameter = group[0];
                if (parameter.IsRequired())
                {
                    arguments.Add(MakeArgument(module, parameter, context));
                }
                else if (IsWobjParameter(parameter) && context.ActiveWorkObject != null &&
                         !context.ActiveWorkObject.Equals("wobj0", StringComparison.OrdinalIgnoreCase))
                {
                    // A move in another work object than wobj0 names it.
                    arguments.Add(new InstructionTemplateArgument(parameter.ParNum, parameter.AltNum, parameter.Name,
                        parameter.DatType, true, false, context.ActiveWorkObject, string.Empty, null, true));
                }
            }
            string name = rapidName;
            RoutineDefinition routine = RapidDefinitions.Instance.GetRoutine(rapidName);
            if (routine != null)
            {
                name = routine.Name;
            }
            else
            {
                UserRoutine user = task.FindUserRoutine(rapidName);
                if (user != null)
                {
                    name = user.Name;
                }
            }
            return new InstructionTemplate(name, arguments);
        }

        /// <summary>
        /// The rules of an instruction for one argument: an InstructionTemplate whose Arguments
        /// hold, for each parameter number, the value a new argument gets, with the alternative
        /// <paramref name="altNum"/> chosen for <paramref name="parNum"/> (the first alternative
        /// for the others). A switch's argument has its name; no data is declared here.
        /// <paramref name="instructionText"/> is the instruction's name (or its text).
        /// </summary>
        internal static InstructionTemplate GetInstructionRules(Module module, string instructionText, TextPosition pos, int parNum, int altNum)
        {
            string name = InstructionName(instructionText);
            List<InstructionTemplateArgument> arguments = new List<InstructionTemplateArgument>();
            Task task = module.Task;
            if (task == null)
            {
                return new InstructionTemplate(name, arguments);
            }
            TemplateContext context = new TemplateContext(module, pos, false);
            foreach (List<Parameter> group in GroupByNumber(task.GetRoutineParameters(name)))
            {
                Parameter chosen = group[0];
                if (group[0].ParNum == parNum)
                {
                    foreach (Parameter alternative in group)
                    {
                        if (alternative.AltNum == altNum)
                        {
                            chosen = alternative;
                            break;
                        }
                    }
                }
                InstructionTemplateArgument argument = MakeArgument(module, chosen, context);
                arguments.Add(new InstructionTemplateArgument(argument.ArgumentNumber, argument.AlternativeNumber,
                    argument.ArgumentName, argument.DataType, argument.Optional, argument.IsSwitch,
                    argument.ArgumentSymbolName, argument.DataValue, null, chosen.IsRequired()));
            }
            return new InstructionTemplate(name, arguments);
        }

        /// <summary>
        /// The template of a new data declaration of the type: a free name (prefix and number:
        /// reg1, p10, tool1, ...), the storage the type is usually declared with (VAR, PERS for
        /// tool, work object and load data, CONST for positions), global scope, and the type's
        /// initial value.
        /// </summary>
        internal static DataTemplate GenerateDataTemplate(Module module, string dataType, TextPosition pos)
        {
            RapidDefinitions definitions = RapidDefinitions.Instance;
            DataTypeDefinition type = definitions.GetDataType(dataType);
            string typeName = type == null ? (dataType ?? string.Empty) : type.Name;
            string prefix = type == null ? typeName : type.Prefix;
            int step = type == null ? 1 : type.NameStep;
            string storage = type == null ? "VAR" : type.Storage;
            Dictionary<string, bool> used = module.Task == null
                ? new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase)
                : module.Task.GetUsedNames();
            string name = NewDataName(prefix, step, used);
            string value = definitions.GetDefaultValue(typeName);
            if (type == null && module.Task != null)
            {
                value = string.Empty;
            }
            return new DataTemplate(typeName, name, StorageToSymbolType(storage), false, value);
        }

        #endregion Templates

        #region Template helpers

        /// <summary>What a template needs to know about where it goes.</summary>
        private sealed class TemplateContext
        {
            internal TemplateContext(Module module, TextPosition pos, bool declareNew)
            {
                Position = pos;
                DeclareNew = declareNew;
                UsedNames = module.Task.GetUsedNames();
                Declarations = module.Task.GetDeclaredData();
                MechanicalUnit unit = FindMechanicalUnit(module);
                if (unit != null)
                {
                    Unit = unit;
                    ActiveTool = unit.Tool;
                    ActiveWorkObject = unit.Workobject;
                }
            }

            internal TextPosition Position;
            internal bool DeclareNew;
            internal Dictionary<string, bool> UsedNames;
            internal List<RapidNode> Declarations;
            internal MechanicalUnit Unit;
            internal string ActiveTool;
            internal string ActiveWorkObject;
        }

        private static InstructionTemplateArgument MakeArgument(Module module, Parameter parameter, TemplateContext context)
        {
            bool optional = !parameter.IsRequired();
            if (parameter.IsSwitch())
            {
                return new InstructionTemplateArgument(parameter.ParNum, parameter.AltNum, parameter.Name, parameter.DatType,
                    optional, true, string.Empty, string.Empty, null, true);
            }

            string symbol = string.Empty;
            string value = string.Empty;
            string declaration = null;
            RapidDefinitions definitions = RapidDefinitions.Instance;

            if (parameter.DeclareNew && context.DeclareNew)
            {
                DataTypeDefinition type = definitions.GetDataType(parameter.DatType);
                string prefix = type == null ? parameter.DatType : type.Prefix;
                int step = type == null ? 1 : type.NameStep;
                symbol = NewDataName(prefix, step, context.UsedNames);
                context.UsedNames[symbol] = true;
                value = CurrentPositionValue(parameter.DatType, context) ?? definitions.GetDefaultValue(parameter.DatType);
                string storage = type == null ? "CONST" : type.Storage;
                declaration = storage + " " + parameter.DatType + " " + symbol + ":=" + value;
            }
            else if (IsToolParameter(parameter) && IsUsableData(module, context.ActiveTool, parameter, context))
            {
                symbol = context.ActiveTool;
            }
            else if (IsWobjParameter(parameter) && IsUsableData(module, context.ActiveWorkObject, parameter, context))
            {
                symbol = context.ActiveWorkObject;
            }
            else if (parameter.DefaultValue.Length > 0)
            {
                if (IsUsableData(module, parameter.DefaultValue, parameter, context))
                {
                    symbol = parameter.DefaultValue;
                }
                else
                {
                    value = parameter.DefaultValue;
                }
            }
            else if (parameter.Mode == ParameterMode.In && !IsRecordType(parameter.DatType))
            {
                // A value of an atomic type (a time, a text, a condition) is an expression to be written.
                value = ExpressionPlaceholder;
            }
            else
            {
                symbol = FindData(module, parameter, context) ?? string.Empty;
                if (symbol.Length == 0)
                {
                    value = parameter.Mode == ParameterMode.In ? ExpressionPlaceholder : VariablePlaceholder;
                }
            }
            return new InstructionTemplateArgument(parameter.ParNum, parameter.AltNum, parameter.Name, parameter.DatType,
                optional, false, symbol, value, declaration, true);
        }

        private static bool IsRecordType(string dataType)
        {
            DataTypeDefinition type = RapidDefinitions.Instance.ResolveDataType(dataType);
            return type != null && type.Kind == DataTypeKind.Record;
        }

        private static bool IsToolParameter(Parameter parameter)
        {
            return parameter.DatType.Equals("tooldata", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsWobjParameter(Parameter parameter)
        {
            return parameter.DatType.Equals("wobjdata", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True if the name is a data object of the parameter's type that the argument may use:
        /// predefined, or declared in the task (module level, not LOCAL to another module, or
        /// in the routine at the position) with a storage the parameter's mode accepts.
        /// </summary>
        private static bool IsUsableData(Module module, string name, Parameter parameter, TemplateContext context)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            foreach (RapidNode declaration in context.Declarations)
            {
                if (declaration.Name.Equals(name, StringComparison.OrdinalIgnoreCase) &&
                    IsVisible(module, declaration, context) && SameType(declaration.DataType, parameter.DatType))
                {
                    return StorageFits(declaration.Keyword, parameter.Mode);
                }
            }
            PredefinedDataDefinition data = RapidDefinitions.Instance.GetPredefinedData(name);
            return data != null && SameType(data.Type, parameter.DatType) && StorageFits(data.Storage, parameter.Mode);
        }

        /// <summary>The first data object of the parameter's type the argument may use, or null.</summary>
        private static string FindData(Module module, Parameter parameter, TemplateContext context)
        {
            // Data of the routine first, then of this module, then of the others.
            string found = null;
            int rank = int.MaxValue;
            foreach (RapidNode declaration in context.Declarations)
            {
                if (!SameType(declaration.DataType, parameter.DatType) || !IsVisible(module, declaration, context) ||
                    !StorageFits(declaration.Keyword, parameter.Mode))
                {
                    continue;
                }
                int candidateRank = declaration.Ancestor(NodeKind.Routine) != null ? 0 :
                    declaration.Ancestor(NodeKind.Module) == module.Tree ? 1 : 2;
                if (candidateRank < rank)
                {
                    rank = candidateRank;
                    found = declaration.Name;
                }
            }
            if (found != null)
            {
                return found;
            }
            foreach (PredefinedDataDefinition data in RapidDefinitions.Instance.PredefinedData)
            {
                if (SameType(data.Type, parameter.DatType) && StorageFits(data.Storage, parameter.Mode))
                {
                    return data.Name;
                }
            }
            return null;
        }

        private static bool IsVisible(Module module, RapidNode declaration, TemplateContext context)
        {
            RapidNode routine = declaration.Ancestor(NodeKind.Routine);
            if (routine != null)
            {
                RapidNode at = module.NodeAt(context.Position);
                return at != null && at.Ancestor(NodeKind.Routine) == routine;
            }
            return declaration.Ancestor(NodeKind.Module) == module.Tree || !declaration.Local;
        }

        private static bool SameType(string declared, string wanted)
        {
            if (declared.Equals(wanted, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            // An alias stands for the type it names (an errnum is a num), not the other way round.
            DataTypeDefinition declaredType = RapidDefinitions.Instance.GetDataType(declared);
            DataTypeDefinition wantedType = RapidDefinitions.Instance.ResolveDataType(wanted);
            return declaredType != null && wantedType != null && declaredType.Kind == DataTypeKind.Alias &&
                   RapidDefinitions.Instance.ResolveDataType(declared) == wantedType &&
                   wantedType.Name.Equals(wanted, StringComparison.OrdinalIgnoreCase);
        }

        private static bool StorageFits(string storage, ParameterMode mode)
        {
            string upper = (storage ?? string.Empty).ToUpperInvariant();
            switch (mode)
            {
                case ParameterMode.Var:
                    return upper == "VAR";
                case ParameterMode.Pers:
                    return upper == "PERS";
                case ParameterMode.InOut:
                case ParameterMode.Ref:
                    return upper == "VAR" || upper == "PERS";
                default:
                    return true;
            }
        }

        /// <summary>The first free name prefix + n (n = step, 2 step, ...), ignoring case.</summary>
        private static string NewDataName(string prefix, int step, Dictionary<string, bool> used)
        {
            if (string.IsNullOrEmpty(prefix))
            {
                prefix = "data";
            }
            if (step < 1)
            {
                step = 1;
            }
            for (int n = step; ; n += step)
            {
                string candidate = prefix + n.ToString(CultureInfo.InvariantCulture);
                if (!used.ContainsKey(candidate))
                {
                    return candidate;
                }
            }
        }

        private static SymbolType StorageToSymbolType(string storage)
        {
            switch ((storage ?? string.Empty).ToUpperInvariant())
            {
                case "CONST":
                    return SymbolType.Constant;
                case "PERS":
                    return SymbolType.Persistent;
                default:
                    return SymbolType.Variable;
            }
        }

        private static string InstructionName(string instructionText)
        {
            string text = (instructionText ?? string.Empty).Trim();
            int end = 0;
            while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'))
            {
                end++;
            }
            return end > 0 ? text.Substring(0, end) : text;
        }

        private static List<List<Parameter>> GroupByNumber(List<Parameter> parameters)
        {
            List<List<Parameter>> groups = new List<List<Parameter>>();
            List<Parameter> sorted = new List<Parameter>(parameters);
            sorted.Sort();
            foreach (Parameter parameter in sorted)
            {
                if (groups.Count == 0 || groups[groups.Count - 1][0].ParNum != parameter.ParNum)
                {
                    groups.Add(new List<Parameter>());
                }
                groups[groups.Count - 1].Add(parameter);
            }
            return groups;
        }

        #endregion Template helpers

        #region Current position

        /// <summary>The mechanical unit moved by this module's task, or null.</summary>
        internal static MechanicalUnit FindMechanicalUnit(Module module)
        {
            try
            {
                Task task = module.Task;
                if (task == null || task.Rapid == null || task.Rapid.Controller == null || task.Rapid.Controller.Motion == null)
                {
                    return null;
                }
                foreach (MechanicalUnit unit in task.Rapid.Controller.Motion.MechanicalUnits)
                {
                    if (unit != null && string.Equals(unit.Task, task.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        return unit;
                    }
                }
            }
            catch (Exception)
            {
                // No motion system: the template gets the type's initial value instead.
            }
            return null;
        }

        /// <summary>
        /// The robot's current position as the value of a new data object of the type: a
        /// robtarget of the active tool's TCP in the active work object; null for other types or
        /// when the task moves no robot.
        /// </summary>
        private static string CurrentPositionValue(string dataType, TemplateContext context)
        {
            if (context.Unit == null || !dataType.Equals("robtarget", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            try
            {
                Transformation pose = context.Unit.GetPosition(CoordinateSystem.WorkObject, context.ActiveWorkObject, context.ActiveTool);
                if (pose == null)
                {
                    return null;
                }
                StringBuilder value = new StringBuilder("[[");
                value.Append(Number(pose.Translation.X, 2)).Append(',');
                value.Append(Number(pose.Translation.Y, 2)).Append(',');
                value.Append(Number(pose.Translation.Z, 2)).Append("],[");
                value.Append(Number(pose.Rotation.Q1, 6)).Append(',');
                value.Append(Number(pose.Rotation.Q2, 6)).Append(',');
                value.Append(Number(pose.Rotation.Q3, 6)).Append(',');
                value.Append(Number(pose.Rotation.Q4, 6)).Append("],");
                value.Append(RapidDefinitions.Instance.GetDefaultValue("confdata")).Append(',');
                value.Append(RapidDefinitions.Instance.GetDefaultValue("extjoint")).Append(']');
                return value.ToString();
            }
            catch (Exception)
            {
                // A tool or work object that cannot be read: the type's initial value is used.
                return null;
            }
        }

        private static string Number(double value, int decimals)
        {
            double rounded = System.Math.Round(value, decimals);
            if (rounded == 0)
            {
                rounded = 0;
            }
            return rounded.ToString("0.##########", CultureInfo.InvariantCulture);
        }

        #endregion Current position
    }
}
