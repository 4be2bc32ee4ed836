// Part of the stand-in for the robot controller (a device): the task's part of the RAPID definitions (pick lists, data types, routines, service routines).
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>A routine declared in one of the task's modules (PROC, FUNC or TRAP).</summary>
    internal sealed class UserRoutine
    {
        internal string Name;
        internal string Kind;
        internal string Module;
        internal string Url;
        internal List<Parameter> Parameters;
    }

    public partial class Task
    {
        #region Pick lists

        /// <summary>
        /// The pick list of that number. A number without a list gives a list with NotInUse set
        /// and no entries. "All" holds every instruction and keyword statement, "Procedures" the
        /// task's own procedures.
        /// </summary>
        public PickList GetPickList(RobPickListType type)
        {
            RapidDefinitions definitions = RapidDefinitions.Instance;
            PickListDefinition definition = null;
            foreach (PickListDefinition candidate in definitions.PickLists)
            {
                if (candidate.Type == (int)type)
                {
                    definition = candidate;
                    break;
                }
            }
            if (definition == null)
            {
                return new PickList(type, type.ToString(), true, new PickListEntry[0]);
            }

            List<PickListEntry> entries = new List<PickListEntry>();
            if (definition.Source.Equals("all", StringComparison.OrdinalIgnoreCase))
            {
                foreach (KeywordDefinition keyword in definitions.KeywordStatements)
                {
                    entries.Add(new PickListEntry(keyword.Name, keyword.Name, true));
                }
                foreach (RoutineDefinition routine in definitions.Routines)
                {
                    if (!routine.IsFunction)
                    {
                        entries.Add(new PickListEntry(routine.Name, routine.Name, false));
                    }
                }
                entries.Sort(ComparePickListEntries);
            }
            else if (definition.Source.Equals("procedures", StringComparison.OrdinalIgnoreCase))
            {
                string serviceModule = definitions.ServiceModuleName;
                foreach (UserRoutine routine in GetUserRoutines())
                {
                    if (routine.Kind == "PROC" &&
                        !routine.Module.Equals(serviceModule, StringComparison.OrdinalIgnoreCase) &&
                        !ContainsEntry(entries, routine.Name))
                    {
                        entries.Add(new PickListEntry(routine.Name, routine.Name, false));
                    }
                }
                entries.Sort(ComparePickListEntries);
            }
            else
            {
                foreach (KeyValuePair<string, string> entry in definition.Entries)
                {
                    bool keyword = definitions.GetKeywordStatement(entry.Key) != null;
                    entries.Add(new PickListEntry(entry.Key, entry.Value, keyword));
                }
            }
            return new PickList(type, definition.Name, false, entries.ToArray());
        }

        /// <summary>Every pick list number (1 to 20), those not in use included.</summary>
        public IEnumerable<PickList> PickLists
        {
            get
            {
                List<PickList> lists = new List<PickList>();
                for (int type = 1; type <= 20; type++)
                {
                    lists.Add(GetPickList((RobPickListType)type));
                }
                return lists;
            }
        }

        private static bool ContainsEntry(List<PickListEntry> entries, string name)
        {
            foreach (PickListEntry entry in entries)
            {
                if (entry.RapidName.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Alphabetical, ignoring case; names that start with a letter after the others (":=").</summary>
        private static int ComparePickListEntries(PickListEntry a, PickListEntry b)
        {
            bool aLetter = a.PickListName.Length > 0 && char.IsLetter(a.PickListName[0]);
            bool bLetter = b.PickListName.Length > 0 && char.IsLetter(b.PickListName[0]);
            if (aLetter != bLetter)
            {
                return aLetter ? 1 : -1;
            }
            return string.Compare(a.PickListName, b.PickListName, StringComparison.OrdinalIgnoreCase);
        }

        #endregion Pick lists

        #region Data types

        /// <summary>
        /// The data types known in the task (url: the task's URL, ignored otherwise): the
        /// system's (atomic, record and alias types) and the records the task's modules declare,
        /// sorted by name.
        /// </summary>
        public IEnumerable<RapidDataType> GetDataTypes(string url)
        {
            List<RapidDataType> types = new List<RapidDataType>();
            Dictionary<string, bool> seen = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            foreach (DataTypeDefinition definition in RapidDefinitions.Instance.DataTypes)
            {
                types.Add(new RapidDataType(definition.Name));
                seen[definition.Name] = true;
            }
            foreach (string record in GetUserRecordTypes())
            {
                if (!seen.ContainsKey(record))
                {
                    types.Add(new RapidDataType(record));
                    seen[record] = true;
                }
            }
            types.Sort(delegate(RapidDataType a, RapidDataType b)
            {
                return string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
            });
            return types;
        }

        /// <summary>The names of the RECORD types declared in the task's modules.</summary>
        private List<string> GetUserRecordTypes()
        {
            List<string> records = new List<string>();
            foreach (Module module in GetModules())
            {
                List<RapidToken> tokens = module.Parse.Tokens;
                for (int i = 0; i + 1 < tokens.Count; i++)
                {
                    if (tokens[i].Kind == TokenKind.Identifier && tokens[i].Is("RECORD"))
                    {
                        records.Add(tokens[i + 1].Text);
                    }
                }
            }
            return records;
        }

        /// <summary>
        /// The symbol types a search for an argument of a parameter with that access mode looks
        /// for: any data for IN, variables for VAR, persistents for PERS, both for INOUT.
        /// </summary>
        public static SymbolType GetSearchSymbolTypes(ParameterMode mode)
        {
            switch (mode)
            {
                case ParameterMode.Var:
                    return SymbolType.Variable;
                case ParameterMode.Pers:
                    return SymbolType.Persistent;
                case ParameterMode.InOut:
                    return SymbolType.Variable | SymbolType.Persistent;
                default:
                    return SymbolType.RAPID_DATA;
            }
        }

        #endregion Data types

        #region Routines and declarations (internal API for the other stand-in parts)

        /// <summary>
        /// The parameters of a routine, in declaration order (ParNum, then AltNum): a routine
        /// of the task's modules (by name or by its URL "/RAPID/task/module/name") first, else an
        /// instruction or function of the system ("MoveL" or "RAPID/MoveL"). Empty if unknown.
        /// (A symbol search that returns "in reverse order", as src expects, reverses this list.)
        /// </summary>
        internal List<Parameter> GetRoutineParameters(string routineNameOrUrl)
        {
            UserRoutine user = FindUserRoutine(routineNameOrUrl);
            if (user != null)
            {
                return new List<Parameter>(user.Parameters);
            }
            RoutineDefinition routine = RapidDefinitions.Instance.GetRoutine(routineNameOrUrl);
            if (routine != null)
            {
                return new List<Parameter>(routine.Parameters);
            }
            return new List<Parameter>();
        }

        /// <summary>True if the name is a routine of the task's modules or of the system.</summary>
        internal bool IsKnownRoutine(string routineNameOrUrl)
        {
            return FindUserRoutine(routineNameOrUrl) != null ||
                   RapidDefinitions.Instance.GetRoutine(routineNameOrUrl) != null;
        }

        /// <summary>The routine of the task's modules with that name or URL, or null.</summary>
        internal UserRoutine FindUserRoutine(string routineNameOrUrl)
        {
            if (string.IsNullOrEmpty(routineNameOrUrl))
            {
                return null;
            }
            string name = RapidDefinitions.NameFromUrl(routineNameOrUrl);
            UserRoutine found = null;
            foreach (UserRoutine routine in GetUserRoutines())
            {
                if (routine.Url.Equals(routineNameOrUrl, StringComparison.OrdinalIgnoreCase))
                {
                    return routine;
                }
                if (found == null && routine.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    found = routine;
                }
            }
            return found;
        }

        /// <summary>The routines (PROC, FUNC, TRAP) of the task's modules with their parameters.</summary>
        internal List<UserRoutine> GetUserRoutines()
        {
            List<UserRoutine> routines = new List<UserRoutine>();
            foreach (Module module in GetModules())
            {
                foreach (RapidNode node in module.Tree.Children)
                {
                    if (node.Kind != NodeKind.Routine || node.Name == null)
                    {
                        continue;
                    }
                    UserRoutine routine = new UserRoutine();
                    routine.Name = node.Name;
                    routine.Kind = node.Keyword;
                    routine.Module = module.Name;
                    routine.Url = module.Url + "/" + node.Name;
                    routine.Parameters = module.ParametersOf(node);
                    routines.Add(routine);
                }
            }
            return routines;
        }

        /// <summary>The data declarations of the task's modules (module level and routine level).</summary>
        internal List<RapidNode> GetDeclaredData()
        {
            List<RapidNode> declarations = new List<RapidNode>();
            foreach (Module module in GetModules())
            {
                foreach (RapidNode node in module.Tree.Descendants())
                {
                    if (node.Kind == NodeKind.DataDecl && node.Name != null)
                    {
                        declarations.Add(node);
                    }
                }
            }
            return declarations;
        }

        /// <summary>
        /// Every name in use in the task: the identifiers of its modules, the predefined data,
        /// the system's routines and data types and the reserved words (case-insensitive set).
        /// </summary>
        internal Dictionary<string, bool> GetUsedNames()
        {
            Dictionary<string, bool> names = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            foreach (Module module in GetModules())
            {
                names[module.Name] = true;
                foreach (RapidToken token in module.Parse.Tokens)
                {
                    if (token.Kind == TokenKind.Identifier)
                    {
                        names[token.Text] = true;
                    }
                }
            }
            RapidDefinitions definitions = RapidDefinitions.Instance;
            foreach (PredefinedDataDefinition data in definitions.PredefinedData)
            {
                names[data.Name] = true;
            }
            foreach (RoutineDefinition routine in definitions.Routines)
            {
                names[routine.Name] = true;
            }
            foreach (DataTypeDefinition type in definitions.DataTypes)
            {
                names[type.Name] = true;
            }
            foreach (string word in definitions.ReservedWords)
            {
                names[word] = true;
            }
            return names;
        }

        private List<Module> GetModules()
        {
            IList<Module> modules = ModuleList;
            return modules == null ? new List<Module>() : new List<Module>(modules);
        }

        #endregion Routines and declarations

        #region Service routines

        /// <summary>
        /// The service routines: the procedures of the controller's service module. The module
        /// (RapidDefs/SrvRoutines.sys) is loaded into the task the first time it is needed.
        /// </summary>
        public IList<ServiceRoutine> GetServiceRoutines()
        {
            string serviceModule = RapidDefinitions.Instance.ServiceModuleName;
            LoadServiceModule();
            List<ServiceRoutine> routines = new List<ServiceRoutine>();
            foreach (UserRoutine routine in GetUserRoutines())
            {
                if (routine.Kind == "PROC" && routine.Module.Equals(serviceModule, StringComparison.OrdinalIgnoreCase))
                {
                    routines.Add(new ServiceRoutine(routine.Name, routine.Module));
                }
            }
            return routines;
        }

        /// <summary>
        /// Loads the service module into the task unless a module of its name is loaded already.
        /// Returns true when the module is in the task afterwards.
        /// </summary>
        internal bool LoadServiceModule()
        {
            RapidDefinitions definitions = RapidDefinitions.Instance;
            foreach (Module module in GetModules())
            {
                if (module.Name.Equals(definitions.ServiceModuleName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            if (string.IsNullOrEmpty(definitions.ServiceModulePath) || !System.IO.File.Exists(definitions.ServiceModulePath))
            {
                return false;
            }
            return LoadModule(definitions.ServiceModulePath, LoadMode.Add) == RapidCodes.Success;
        }

        #endregion Service routines
    }
}
