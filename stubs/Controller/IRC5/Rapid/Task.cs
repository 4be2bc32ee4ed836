// Part of the stand-in for the robot controller (a device): in-memory RAPID program model for the pendant screens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;
using RI = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// A RAPID task: its modules (loaded from a folder under HOME), the data and routines they
    /// declare, syntax check and link.
    /// </summary>
    public partial class Task
    {
        private readonly List<Module> _modules = new List<Module>();
        private readonly string _folder;

        internal Task(Rapid rapid, string name, string folder)
        {
            Rapid = rapid;
            Name = name;
            _folder = folder;
        }

        /// <summary>The RAPID domain of the task.</summary>
        public Rapid Rapid { get; private set; }

        /// <summary>The task's name ("T_ROB1").</summary>
        public string Name { get; private set; }

        /// <summary>The task's URL ("/RAPID/T_ROB1").</summary>
        public string Url
        {
            get { return "/RAPID/" + Name; }
        }

        /// <summary>The controller's file system.</summary>
        public FileSystem FileSystem
        {
            get { return Rapid.Controller.FileSystem; }
        }

        /// <summary>Raised when a module is loaded, created, renamed or deleted.</summary>
        public event Handler<Task> Changed;

        /// <summary>The loaded modules (a copy of the list).</summary>
        public IList<Module> Modules
        {
            get { return ModuleList; }
        }

        /// <summary>The loaded modules (a copy of the list, safe to enumerate).</summary>
        internal IList<Module> ModuleList
        {
            get
            {
                lock (_modules)
                {
                    return new List<Module>(_modules);
                }
            }
        }

        internal void RaiseChanged()
        {
            Handler<Task> handler = Changed;
            if (handler != null)
            {
                handler(this);
            }
        }

        #region modules

        /// <summary>Loads every *.mod (and *.sys) file of the task's folder.</summary>
        internal void LoadModulesFromFolder()
        {
            if (string.IsNullOrEmpty(_folder) || !Directory.Exists(_folder))
            {
                return;
            }
            List<string> files = new List<string>(Directory.GetFiles(_folder, "*.mod"));
            files.AddRange(Directory.GetFiles(_folder, "*.sys"));
            files.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (string file in files)
            {
                LoadModuleFile(file, LoadMode.Add, false);
            }
        }

        /// <summary>The module of that name (case-insensitive), or null.</summary>
        public Module GetModule(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            foreach (Module m in ModuleList)
            {
                if (string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return m;
                }
            }
            return null;
        }

        /// <summary>The names of the loaded modules.</summary>
        public IEnumerable<string> GetModuleNames()
        {
            List<string> names = new List<string>();
            foreach (Module m in ModuleList)
            {
                names.Add(m.Name);
            }
            return names;
        }

        /// <summary>The first module that may be written (not read-only, not view-only, not a system module), or null.</summary>
        public Module GetFirstWritableModule()
        {
            foreach (Module m in ModuleList)
            {
                if (!m.IsReadOnly() && !m.IsViewOnly() && (m.Type & ModuleType.System) == 0)
                {
                    return m;
                }
            }
            foreach (Module m in ModuleList)
            {
                if (!m.IsReadOnly() && !m.IsViewOnly())
                {
                    return m;
                }
            }
            return null;
        }

        /// <summary>
        /// Loads a module file ("%HOME%/programs/M1.mod" or a local path). Add refuses a module name that
        /// is already loaded; Replace unloads that module first.
        /// </summary>
        public uint LoadModule(string path, LoadMode mode)
        {
            if (string.IsNullOrEmpty(path))
            {
                return RapidCodes.MissingArgument;
            }
            string local = Rapid.Controller.TranslatePath(path);
            if (!File.Exists(local))
            {
                return RapidCodes.FileError;
            }
            return LoadModuleFile(local, mode, true);
        }

        private uint LoadModuleFile(string file, LoadMode mode, bool raise)
        {
            string text;
            try
            {
                text = File.ReadAllText(file);
            }
            catch (IOException)
            {
                return RapidCodes.FileError;
            }
            catch (UnauthorizedAccessException)
            {
                return RapidCodes.FileError;
            }
            Module module = new Module(this, text, file);
            if (string.IsNullOrEmpty(module.Name))
            {
                module.SetName(Path.GetFileNameWithoutExtension(file));
            }
            lock (_modules)
            {
                Module old = null;
                foreach (Module m in _modules)
                {
                    if (string.Equals(m.Name, module.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        old = m;
                    }
                }
                if (old != null)
                {
                    if (mode != LoadMode.Replace)
                    {
                        return RapidCodes.AmbiguousModule;
                    }
                    _modules.Remove(old);
                }
                _modules.Add(module);
            }
            if (raise)
            {
                RaiseChanged();
            }
            return RapidCodes.Success;
        }

        /// <summary>
        /// Creates a new module from a template text (%MODULE% = name, %ATTRIBUTES% = the attribute
        /// list, e.g. "(SYSMODULE)"); without a template an empty module. Its file is the task's folder + name.mod.
        /// </summary>
        public uint CreateModule(string name, string template, ModuleAttributes attributes)
        {
            if (string.IsNullOrEmpty(name) || !Regex.IsMatch(name, "^[A-Za-z][A-Za-z0-9_]*$"))
            {
                return RapidCodes.InvalidValue;
            }
            if (GetModule(name) != null)
            {
                return RapidCodes.NameExists;
            }
            List<string> attrs = new List<string>();
            if ((attributes & ModuleAttributes.SysModule) != 0)
            {
                attrs.Add("SYSMODULE");
            }
            if ((attributes & ModuleAttributes.NoView) != 0)
            {
                attrs.Add("NOVIEW");
            }
            if ((attributes & ModuleAttributes.NoStepIn) != 0)
            {
                attrs.Add("NOSTEPIN");
            }
            if ((attributes & ModuleAttributes.ViewOnly) != 0)
            {
                attrs.Add("VIEWONLY");
            }
            if ((attributes & ModuleAttributes.ReadOnly) != 0)
            {
                attrs.Add("READONLY");
            }
            string attributeText = attrs.Count == 0 ? string.Empty : "(" + string.Join(",", attrs.ToArray()) + ")";
            string text;
            if (string.IsNullOrEmpty(template))
            {
                text = "MODULE " + name + attributeText + "\r\nENDMODULE";
            }
            else
            {
                text = template.Replace("%MODULE%", name).Replace("%ATTRIBUTES%", attributeText);
                text = text.Replace("\r\n", "\n").Replace("\n", "\r\n");
                text = Regex.Replace(text, "MODULE " + Regex.Escape(name) + " +\\(", "MODULE " + name + "(");
                text = Regex.Replace(text, "(MODULE " + Regex.Escape(name) + ") +(\r\n)", "$1$2");
            }
            string folder = string.IsNullOrEmpty(_folder) ? Rapid.Controller.HomeFolder : _folder;
            string ext = (attributes & ModuleAttributes.SysModule) != 0 ? ".sys" : ".mod";
            Module module = new Module(this, text, Path.Combine(folder, name + ext));
            if (!string.Equals(module.Name, name, StringComparison.OrdinalIgnoreCase))
            {
                return RapidCodes.SyntaxError;
            }
            module.MarkChanged();
            lock (_modules)
            {
                _modules.Add(module);
            }
            RaiseChanged();
            return RapidCodes.Success;
        }

        /// <summary>Unloads the module from the task (its file stays).</summary>
        public uint DeleteModule(string name)
        {
            Module module = GetModule(name);
            if (module == null)
            {
                return RapidCodes.NotFound;
            }
            lock (_modules)
            {
                _modules.Remove(module);
            }
            RaiseChanged();
            return RapidCodes.Success;
        }

        /// <summary>The name of the module's file ("MainModule.mod"), or an empty string; Module.GetFullPath gives its folder.</summary>
        public string GetModuleFileName(string moduleName)
        {
            Module module = GetModule(moduleName);
            return module == null || string.IsNullOrEmpty(module.FilePath) ? string.Empty : Path.GetFileName(module.FilePath);
        }

        #endregion

        #region syntax check and link

        /// <summary>The syntax errors of all modules, in module order.</summary>
        public IList<SyntaxError> CheckSyntax()
        {
            List<SyntaxError> errors = new List<SyntaxError>();
            foreach (Module m in ModuleList)
            {
                errors.AddRange(m.CheckSyntax());
            }
            errors.AddRange(CheckDuplicates());
            return errors;
        }

        /// <summary>Global names declared twice in the task.</summary>
        private List<SyntaxError> CheckDuplicates()
        {
            List<SyntaxError> errors = new List<SyntaxError>();
            Dictionary<string, Module> seen = new Dictionary<string, Module>(StringComparer.OrdinalIgnoreCase);
            foreach (Module m in ModuleList)
            {
                RapidNode root = m.Tree;
                foreach (RapidNode n in root.Children)
                {
                    if ((n.Kind != NodeKind.DataDecl && n.Kind != NodeKind.Routine) || n.Name == null || n.Local)
                    {
                        continue;
                    }
                    Module other;
                    if (seen.TryGetValue(n.Name, out other))
                    {
                        errors.Add(new SyntaxError(m.Name, n.NameRange.Start, "Name " + n.Name + " ambiguous (also declared in " + other.Name + ")"));
                    }
                    else
                    {
                        seen[n.Name] = m;
                    }
                }
            }
            return errors;
        }

        /// <summary>Links the program: success when it has no syntax errors and at most one main routine.</summary>
        public uint Link()
        {
            if (CheckSyntax().Count > 0)
            {
                return RapidCodes.SyntaxError;
            }
            return RapidCodes.Success;
        }

        #endregion

        #region data and symbols

        /// <summary>The declaration of a data object (or a routine parameter/local) visible from the position, or null.</summary>
        internal bool FindData(string name, Module atModule, TextPosition at, out Module module, out RapidNode decl)
        {
            module = null;
            decl = null;
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            if (atModule != null)
            {
                RapidNode root = atModule.Tree;
                if (!at.IsEmpty)
                {
                    foreach (RapidNode r in root.Children)
                    {
                        if (r.Kind == NodeKind.Routine && r.Range.Contains(at))
                        {
                            foreach (RapidNode c in r.Descendants())
                            {
                                if ((c.Kind == NodeKind.DataDecl || c.Kind == NodeKind.RoutineParameter) && SameText(c.Name, name))
                                {
                                    module = atModule;
                                    decl = c;
                                    return true;
                                }
                            }
                        }
                    }
                }
                foreach (RapidNode c in root.Children)
                {
                    if (c.Kind == NodeKind.DataDecl && SameText(c.Name, name))
                    {
                        module = atModule;
                        decl = c;
                        return true;
                    }
                }
            }
            foreach (Module m in ModuleList)
            {
                if (m == atModule)
                {
                    continue;
                }
                foreach (RapidNode c in m.Tree.Children)
                {
                    if (c.Kind == NodeKind.DataDecl && SameText(c.Name, name) && (atModule == null || !c.Local))
                    {
                        module = m;
                        decl = c;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>The declaration of a routine visible from that module, or null.</summary>
        internal bool FindRoutine(string name, Module atModule, out Module module, out RapidNode routine)
        {
            module = null;
            routine = null;
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            List<Module> modules = new List<Module>(ModuleList);
            if (atModule != null)
            {
                modules.Remove(atModule);
                modules.Insert(0, atModule);
            }
            foreach (Module m in modules)
            {
                foreach (RapidNode c in m.Tree.Children)
                {
                    if (c.Kind == NodeKind.Routine && SameText(c.Name, name) && (!c.Local || m == atModule || atModule == null))
                    {
                        module = m;
                        routine = c;
                        return true;
                    }
                }
            }
            return false;
        }

        internal static bool SameText(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The value text of a declared data object (e.g. "[[0,0,100],[1,0,0,0]]" or "5"), or of a predefined one
        /// (tool0, wobj0, v1000...), or null. The name may carry a module ("Module1/tool1").
        /// </summary>
        internal string GetDataValue(string dataName)
        {
            if (string.IsNullOrEmpty(dataName))
            {
                return null;
            }
            Variable v = GetVariable(dataName);
            if (v != null)
            {
                return v.ValueText;
            }
            return null;
        }

        /// <summary>The data object of that name (a name, "module/name" or a URL), or null.</summary>
        public Variable GetVariable(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (name.IndexOf('/') >= 0)
            {
                Task task;
                string module;
                string symbol;
                if (Rapid.SplitUrl(name, out task, out module, out symbol) && task == this && symbol != null)
                {
                    return GetVariable(module, symbol);
                }
                string[] parts = name.Split('/');
                if (parts.Length == 2 && GetModule(parts[0]) != null)
                {
                    return GetVariable(parts[0], parts[1]);
                }
                return GetVariable(null, parts[parts.Length - 1]);
            }
            return GetVariable(null, name);
        }

        /// <summary>The data object declared in that module (or anywhere when module is null), or a predefined one, or null.</summary>
        internal Variable GetVariable(string moduleName, string name)
        {
            Module module;
            RapidNode decl;
            Module at = moduleName == null ? null : GetModule(moduleName);
            if (at != null)
            {
                foreach (RapidNode c in at.Tree.Children)
                {
                    if (c.Kind == NodeKind.DataDecl && SameText(c.Name, name))
                    {
                        return new Variable(this, at, c);
                    }
                }
                return null;
            }
            if (FindData(name, null, TextPosition.Empty, out module, out decl))
            {
                return new Variable(this, module, decl);
            }
            PredefinedDataDefinition predefined = RapidDefinitions.Instance.GetPredefinedData(name);
            if (predefined != null)
            {
                return new Variable(this, predefined);
            }
            return null;
        }

        /// <summary>
        /// The data objects of the task (module data, not routine locals) of that data type; an empty
        /// type gives all. Sorted by name.
        /// </summary>
        public List<Variable> GetVariables(string dataType)
        {
            List<Variable> list = new List<Variable>();
            foreach (Module m in ModuleList)
            {
                foreach (RapidNode c in m.Tree.Children)
                {
                    if (c.Kind == NodeKind.DataDecl && c.Name != null &&
                        (string.IsNullOrEmpty(dataType) || SameType(c.DataType, dataType)))
                    {
                        list.Add(new Variable(this, m, c));
                    }
                }
            }
            list.Sort();
            return list;
        }

        /// <summary>True when the two type names (or URLs) name the same data type.</summary>
        internal static bool SameType(string a, string b)
        {
            a = RapidDefinitions.NameFromUrl(a);
            b = RapidDefinitions.NameFromUrl(b);
            return SameText(a, b);
        }

        /// <summary>The data of that type and storage visible in the whole task.</summary>
        public List<Symbol> GetSymbols(string datType, SymbolType types)
        {
            return GetSymbols(datType, types, null, TextPosition.Empty, RobSymbolSearchMethod.ExactMatch, true);
        }

        /// <summary>
        /// The data of that type (name or URL; empty = any) and storage kinds visible from the position of the
        /// module (routine locals and parameters, the module's data, other modules' global data; with
        /// includeSystem also the predefined data). Sorted by name.
        /// </summary>
        public List<Symbol> GetSymbols(string dataTypeUrl, SymbolType types, string moduleUrl, TextPosition pos, RobSymbolSearchMethod method, bool includeSystem)
        {
            string type = RapidDefinitions.NameFromUrl(dataTypeUrl);
            Module at = null;
            if (!string.IsNullOrEmpty(moduleUrl))
            {
                at = GetModule(RapidDefinitions.NameFromUrl(moduleUrl));
            }
            List<Symbol> list = new List<Symbol>();
            Dictionary<string, bool> names = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            List<KeyValuePair<Module, RapidNode>> candidates = new List<KeyValuePair<Module, RapidNode>>();
            if (at != null && !pos.IsEmpty)
            {
                foreach (RapidNode r in at.Tree.Children)
                {
                    if (r.Kind == NodeKind.Routine && r.Range.Contains(pos))
                    {
                        foreach (RapidNode c in r.Descendants())
                        {
                            if (c.Kind == NodeKind.DataDecl || c.Kind == NodeKind.RoutineParameter)
                            {
                                candidates.Add(new KeyValuePair<Module, RapidNode>(at, c));
                            }
                        }
                    }
                }
            }
            List<Module> modules = new List<Module>(ModuleList);
            if (at != null)
            {
                modules.Remove(at);
                modules.Insert(0, at);
            }
            foreach (Module m in modules)
            {
                foreach (RapidNode c in m.Tree.Children)
                {
                    if (c.Kind == NodeKind.DataDecl && (at == null || m == at || !c.Local))
                    {
                        candidates.Add(new KeyValuePair<Module, RapidNode>(m, c));
                    }
                }
            }
            foreach (KeyValuePair<Module, RapidNode> pair in candidates)
            {
                RapidNode c = pair.Value;
                if (c.Name == null || names.ContainsKey(c.Name))
                {
                    continue;
                }
                SymbolType kind = StorageOf(c);
                if ((kind & types) == 0)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(type) && !SameText(c.DataType, type))
                {
                    continue;
                }
                names[c.Name] = true;
                list.Add(new Symbol(c.Name, kind, pair.Key.Url + "/" + c.Name, pair.Key.Name));
            }
            if (includeSystem)
            {
                foreach (PredefinedDataDefinition p in RapidDefinitions.Instance.PredefinedData)
                {
                    if (names.ContainsKey(p.Name))
                    {
                        continue;
                    }
                    SymbolType kind = StorageOf(p.Storage);
                    if ((kind & types) == 0 || (!string.IsNullOrEmpty(type) && !SameText(p.Type, type)))
                    {
                        continue;
                    }
                    names[p.Name] = true;
                    list.Add(new Symbol(p.Name, kind, p.Url, null));
                }
            }
            list.Sort();
            return list;
        }

        internal static SymbolType StorageOf(RapidNode decl)
        {
            if (decl.Kind == NodeKind.RoutineParameter)
            {
                return decl.Keyword == "PERS" ? SymbolType.Persistent : SymbolType.Variable;
            }
            return StorageOf(decl.Keyword);
        }

        internal static SymbolType StorageOf(string storage)
        {
            switch ((storage ?? string.Empty).ToUpperInvariant())
            {
                case "PERS":
                    return SymbolType.Persistent;
                case "CONST":
                    return SymbolType.Constant;
                default:
                    return SymbolType.Variable;
            }
        }

        /// <summary>The symbol at a URL (same as GetSymbolPropertiesFromBase); a module URL gives an Internal.Module.</summary>
        public RobSymbolBase GetRobSymbol(string url)
        {
            return GetSymbolPropertiesFromBase(url);
        }

        /// <summary>
        /// The symbol and its properties at a URL: "/RAPID/T_ROB1" (task), "/RAPID/T_ROB1/Module1" (module),
        /// "/RAPID/T_ROB1/Module1/name" (data or routine), "RAPID/type" (data type), "RAPID/type/component",
        /// "RAPID/MoveL" (instruction or function), "RAPID/tool0" (predefined data). Null when there is none.
        /// </summary>
        public RobSymbolBase GetSymbolPropertiesFromBase(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            List<string> parts = new List<string>(url.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            if (parts.Count > 0 && SameText(parts[0], "RAPID"))
            {
                parts.RemoveAt(0);
            }
            if (parts.Count == 0)
            {
                return null;
            }
            Task task = Rapid.GetTask(parts[0]);
            if (task != null)
            {
                parts.RemoveAt(0);
                if (parts.Count == 0)
                {
                    return new RobSymbolBase(RobSymbolType.Task, task.Name, task.Url, null, task.Name);
                }
                Module module = task.GetModule(parts[0]);
                if (module == null)
                {
                    return task.SymbolOfName(parts[0], null);
                }
                if (parts.Count == 1)
                {
                    return module.RobSymbol;
                }
                if (parts.Count == 2)
                {
                    return task.SymbolOfName(parts[1], module);
                }
                // routine/parameter or routine/local data
                Module m;
                RapidNode routine;
                if (task.FindRoutine(parts[1], module, out m, out routine))
                {
                    foreach (RapidNode c in routine.Descendants())
                    {
                        if ((c.Kind == NodeKind.DataDecl || c.Kind == NodeKind.RoutineParameter) && SameText(c.Name, parts[2]))
                        {
                            return m.SymbolOf(c, routine);
                        }
                    }
                }
                return null;
            }
            return SystemSymbol(parts);
        }

        /// <summary>The symbol of a data or routine name declared in the module (or anywhere in the task).</summary>
        internal RobSymbolBase SymbolOfName(string name, Module module)
        {
            Module m;
            RapidNode node;
            if (module != null)
            {
                foreach (RapidNode c in module.Tree.Children)
                {
                    if ((c.Kind == NodeKind.DataDecl || c.Kind == NodeKind.Routine) && SameText(c.Name, name))
                    {
                        return module.SymbolOf(c, null);
                    }
                }
                return null;
            }
            if (FindData(name, null, TextPosition.Empty, out m, out node) || FindRoutine(name, null, out m, out node))
            {
                return m.SymbolOf(node, null);
            }
            return SystemSymbol(new List<string> { name });
        }

        /// <summary>A symbol of the system: data type, record component, instruction/function, predefined data.</summary>
        internal static RobSymbolBase SystemSymbol(List<string> parts)
        {
            RapidDefinitions defs = RapidDefinitions.Instance;
            if (parts.Count == 1)
            {
                DataTypeDefinition type = defs.GetDataType(parts[0]);
                if (type != null)
                {
                    return TypeSymbol(type);
                }
                RoutineDefinition routine = defs.GetRoutine(parts[0]);
                if (routine != null)
                {
                    Routine r = new Routine(routine.IsFunction ? RobSymbolType.FUNCTION : RobSymbolType.PROCEDURE,
                        routine.Name, RapidDefinitions.UrlRoot + "/" + routine.Name, null, null);
                    if (routine.IsFunction)
                    {
                        r.SetProperty("DatTyp", routine.ReturnType);
                        r.SetProperty("TypUrl", RapidDefinitions.UrlRoot + "/" + routine.ReturnType);
                    }
                    return r;
                }
                PredefinedDataDefinition data = defs.GetPredefinedData(parts[0]);
                if (data != null)
                {
                    RobSymbolBase s;
                    switch ((data.Storage ?? string.Empty).ToUpperInvariant())
                    {
                        case "PERS":
                            s = new Persistent(data.Name, data.Url, null, null) { ReadOnly = 1 };
                            break;
                        case "VAR":
                            s = new RI.Variable(data.Name, data.Url, null, null) { ReadOnly = 1 };
                            break;
                        default:
                            s = new Constant(data.Name, data.Url, null, null);
                            break;
                    }
                    s.SetProperty("DatTyp", data.Type);
                    s.SetProperty("TypUrl", RapidDefinitions.UrlRoot + "/" + data.Type);
                    s.SetProperty("Storage", data.Storage);
                    s.SetProperty("Value", data.Value);
                    return s;
                }
                return null;
            }
            if (parts.Count == 2)
            {
                DataTypeDefinition type = defs.ResolveDataType(parts[0]);
                ComponentDefinition component = type == null ? null : type.GetComponent(parts[1]);
                if (component != null)
                {
                    return new RecordComponent(component.Name, component.Url, component.Type, component.TypeUrl);
                }
            }
            return null;
        }

        /// <summary>The symbol of a data type: Record for records, Atomic otherwise (aliases followed).</summary>
        internal static RobSymbolBase TypeSymbol(DataTypeDefinition type)
        {
            DataTypeDefinition resolved = RapidDefinitions.Instance.ResolveDataType(type.Name) ?? type;
            if (resolved.Kind == DataTypeKind.Record)
            {
                return new Record(resolved.Name, resolved.Url);
            }
            RobSymbolValueType valueType;
            switch ((resolved.ValueKind ?? string.Empty).ToLowerInvariant())
            {
                case "num":
                    valueType = RobSymbolValueType.Num;
                    break;
                case "bool":
                    valueType = RobSymbolValueType.Bool;
                    break;
                case "string":
                    valueType = RobSymbolValueType.String;
                    break;
                default:
                    valueType = RobSymbolValueType.System;
                    break;
            }
            return new Atomic(resolved.Name, resolved.Url, valueType);
        }

        /// <summary>
        /// The symbols (program data, routines, data types) whose name matches the regular expression (whole
        /// name, case-insensitive), under the URL ("RAPID" = everything, a task, module URL...).
        /// </summary>
        public List<RobSymbolBase> GetRobSymbolsFromRegExp(string url, string pattern)
        {
            List<RobSymbolBase> list = new List<RobSymbolBase>();
            Regex regex;
            try
            {
                regex = new Regex("^(?:" + (pattern ?? string.Empty) + ")$", RegexOptions.IgnoreCase);
            }
            catch (ArgumentException)
            {
                return list;
            }
            string scope = (url ?? string.Empty).Trim('/');
            bool all = scope.Length == 0 || SameText(scope, "RAPID");
            foreach (Module m in ModuleList)
            {
                if (!all && !(m.Url.Trim('/').StartsWith(scope, StringComparison.OrdinalIgnoreCase) || Url.Trim('/').StartsWith(scope, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                foreach (RapidNode c in m.Tree.Children)
                {
                    if ((c.Kind == NodeKind.DataDecl || c.Kind == NodeKind.Routine) && c.Name != null && regex.IsMatch(c.Name))
                    {
                        list.Add(m.SymbolOf(c, null));
                    }
                }
            }
            if (all)
            {
                foreach (DataTypeDefinition type in RapidDefinitions.Instance.DataTypes)
                {
                    if (regex.IsMatch(type.Name))
                    {
                        list.Add(TypeSymbol(type));
                    }
                }
            }
            list.Sort();
            return list;
        }

        /// <summary>The data type of a data object, parameter or FUNC visible from that module (or anywhere), or "&lt;NONE&gt;".</summary>
        internal string DataTypeOf(string name, Module at, TextPosition pos)
        {
            Module m;
            RapidNode decl;
            if (FindData(name, at, pos, out m, out decl))
            {
                return decl.DataType;
            }
            PredefinedDataDefinition p = RapidDefinitions.Instance.GetPredefinedData(name);
            if (p != null)
            {
                return p.Type;
            }
            return "<NONE>";
        }

        #endregion
    }
}
