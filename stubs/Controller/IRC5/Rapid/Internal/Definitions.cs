// Part of the stand-in for the robot controller (a device): the RAPID definitions it knows, read from RapidDefs/*.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    /// <summary>
    /// The RAPID definitions of the controller: instructions and functions with their parameters,
    /// keyword statements with their templates, data types with their record components, the
    /// predefined data, the pick lists and the service routines. Read once from the folder
    /// RapidDefs beside the controller's assembly (plain XML files).
    /// </summary>
    internal sealed class RapidDefinitions
    {
        private static readonly object _lock = new object();
        private static RapidDefinitions _instance;

        private readonly Dictionary<string, RoutineDefinition> _routines =
            new Dictionary<string, RoutineDefinition>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, KeywordDefinition> _keywordStatements =
            new Dictionary<string, KeywordDefinition>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, DataTypeDefinition> _dataTypes =
            new Dictionary<string, DataTypeDefinition>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, PredefinedDataDefinition> _predefinedData =
            new Dictionary<string, PredefinedDataDefinition>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _reservedWords = new List<string>();
        private readonly List<PickListDefinition> _pickLists = new List<PickListDefinition>();

        /// <summary>URL prefix of every definition ("RAPID/MoveL", "RAPID/robtarget/trans").</summary>
        internal const string UrlRoot = "RAPID";

        private RapidDefinitions(string folder)
        {
            LoadDataTypes(Path.Combine(folder, "DataTypes.xml"));
            LoadInstructions(Path.Combine(folder, "Instructions.xml"));
            LoadPredefinedData(Path.Combine(folder, "PredefinedData.xml"));
            LoadKeywords(Path.Combine(folder, "Keywords.xml"));
            LoadPickLists(Path.Combine(folder, "PickLists.xml"));
            ServiceModuleName = "SrvRoutines";
            ServiceModulePath = Path.Combine(folder, "SrvRoutines.sys");
        }

        /// <summary>The definitions, read at the first use.</summary>
        internal static RapidDefinitions Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new RapidDefinitions(FindFolder());
                    }
                    return _instance;
                }
            }
        }

        /// <summary>The name of the system module that holds the service routines.</summary>
        internal string ServiceModuleName { get; private set; }

        /// <summary>The file of that system module (RapidDefs/SrvRoutines.sys).</summary>
        internal string ServiceModulePath { get; private set; }

        internal IEnumerable<RoutineDefinition> Routines
        {
            get { return _routines.Values; }
        }

        internal IEnumerable<KeywordDefinition> KeywordStatements
        {
            get { return _keywordStatements.Values; }
        }

        internal IEnumerable<DataTypeDefinition> DataTypes
        {
            get { return _dataTypes.Values; }
        }

        internal IEnumerable<PredefinedDataDefinition> PredefinedData
        {
            get { return _predefinedData.Values; }
        }

        internal IList<string> ReservedWords
        {
            get { return _reservedWords; }
        }

        internal IList<PickListDefinition> PickLists
        {
            get { return _pickLists; }
        }

        #region Look-ups

        /// <summary>The name part of a definition URL ("RAPID/MoveL" -> "MoveL"); a plain name is returned as is.</summary>
        internal static string NameFromUrl(string urlOrName)
        {
            if (string.IsNullOrEmpty(urlOrName))
            {
                return string.Empty;
            }
            int slash = urlOrName.LastIndexOf('/');
            return slash >= 0 ? urlOrName.Substring(slash + 1) : urlOrName;
        }

        /// <summary>The instruction or function of that name or URL, or null.</summary>
        internal RoutineDefinition GetRoutine(string nameOrUrl)
        {
            return Find(_routines, NameFromUrl(nameOrUrl));
        }

        /// <summary>The keyword statement of that name (":=", "IF", "FOR", ...), or null.</summary>
        internal KeywordDefinition GetKeywordStatement(string name)
        {
            return Find(_keywordStatements, name);
        }

        /// <summary>The data type of that name or URL ("num", "RAPID/robtarget"), or null.</summary>
        internal DataTypeDefinition GetDataType(string nameOrUrl)
        {
            return Find(_dataTypes, NameFromUrl(nameOrUrl));
        }

        /// <summary>
        /// The data type after following aliases ("identno" -> "num"), or null.
        /// </summary>
        internal DataTypeDefinition ResolveDataType(string nameOrUrl)
        {
            DataTypeDefinition type = GetDataType(nameOrUrl);
            int guard = 0;
            while (type != null && type.Kind == DataTypeKind.Alias && guard++ < 10)
            {
                type = GetDataType(type.AliasOf);
            }
            return type;
        }

        /// <summary>A predefined data object (v1000, z50, fine, tool0, wobj0, load0, ...), or null.</summary>
        internal PredefinedDataDefinition GetPredefinedData(string name)
        {
            return Find(_predefinedData, name);
        }

        private static T Find<T>(Dictionary<string, T> map, string key) where T : class
        {
            T value;
            map.TryGetValue(key ?? string.Empty, out value);
            return value;
        }

        /// <summary>
        /// The record component addressed by a URL "RAPID/type/component" (for example
        /// "RAPID/robtarget/trans"), or null.
        /// </summary>
        internal ComponentDefinition GetComponent(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            string[] parts = url.Split('/');
            if (parts.Length < 2)
            {
                return null;
            }
            DataTypeDefinition type = ResolveDataType(parts[parts.Length - 2]);
            if (type == null)
            {
                return null;
            }
            return type.GetComponent(parts[parts.Length - 1]);
        }

        /// <summary>
        /// The value a new data object of the type gets: the type's own default, else built from
        /// its components ("[[0,0,0],[1,0,0,0],...]"). Empty for a type whose objects get no
        /// initial value (signals, clock) or an unknown type.
        /// </summary>
        internal string GetDefaultValue(string typeName)
        {
            return GetDefaultValue(GetDataType(typeName), 0);
        }

        private string GetDefaultValue(DataTypeDefinition type, int depth)
        {
            if (type == null || depth > 20)
            {
                return string.Empty;
            }
            if (!string.IsNullOrEmpty(type.Default))
            {
                return type.Default;
            }
            switch (type.Kind)
            {
                case DataTypeKind.Alias:
                    return GetDefaultValue(GetDataType(type.AliasOf), depth + 1);
                case DataTypeKind.Record:
                    StringBuilder sb = new StringBuilder("[");
                    for (int i = 0; i < type.Components.Count; i++)
                    {
                        if (i > 0)
                        {
                            sb.Append(',');
                        }
                        sb.Append(GetDefaultValue(GetDataType(type.Components[i].Type), depth + 1));
                    }
                    sb.Append(']');
                    return sb.ToString();
                default:
                    return string.Empty;
            }
        }

        #endregion Look-ups

        #region Loading

        private static string FindFolder()
        {
            List<string> candidates = new List<string>();
            try
            {
                string location = typeof(RapidDefinitions).Assembly.Location;
                if (!string.IsNullOrEmpty(location))
                {
                    candidates.Add(Path.Combine(Path.GetDirectoryName(location), "RapidDefs"));
                }
            }
            catch (Exception)
            {
                // An assembly loaded from bytes has no location: the base directory is tried next.
            }
            candidates.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RapidDefs"));
            foreach (string candidate in candidates)
            {
                if (Directory.Exists(candidate))
                {
                    return candidate;
                }
            }
            return candidates[0];
        }

        private static XmlElement LoadXml(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            XmlDocument document = new XmlDocument();
            document.Load(path);
            return document.DocumentElement;
        }

        /// <summary>The elements below the file's root element; none when the file is missing.</summary>
        private static IEnumerable<XmlNode> Elements(string path)
        {
            XmlElement root = LoadXml(path);
            if (root == null)
            {
                yield break;
            }
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    yield return node;
                }
            }
        }

        private static string Attribute(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes == null ? null : node.Attributes[name];
            return attribute == null ? null : attribute.Value;
        }

        private static bool BoolAttribute(XmlNode node, string name)
        {
            string value = Attribute(node, name);
            return value != null && value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        private void LoadDataTypes(string path)
        {
            foreach (XmlNode node in Elements(path))
            {
                DataTypeDefinition type = new DataTypeDefinition();
                type.Name = Attribute(node, "name");
                if (string.IsNullOrEmpty(type.Name))
                {
                    continue;
                }
                switch (node.Name)
                {
                    case "Record":
                        type.Kind = DataTypeKind.Record;
                        break;
                    case "Alias":
                        type.Kind = DataTypeKind.Alias;
                        type.AliasOf = Attribute(node, "of");
                        break;
                    default:
                        type.Kind = DataTypeKind.Atomic;
                        break;
                }
                type.ValueKind = Attribute(node, "value") ?? string.Empty;
                type.Default = Attribute(node, "default");
                type.Prefix = Attribute(node, "prefix") ?? type.Name;
                type.Storage = Attribute(node, "storage") ?? "VAR";
                int step;
                type.NameStep = int.TryParse(Attribute(node, "step"), out step) && step > 0 ? step : 1;
                foreach (XmlNode componentNode in node.ChildNodes)
                {
                    if (componentNode.NodeType == XmlNodeType.Element && componentNode.Name == "Component")
                    {
                        ComponentDefinition component = new ComponentDefinition();
                        component.Name = Attribute(componentNode, "name");
                        component.Type = Attribute(componentNode, "type");
                        component.Record = type.Name;
                        component.Index = type.Components.Count;
                        type.Components.Add(component);
                    }
                }
                _dataTypes[type.Name] = type;
            }
            // Aliases take the storage of the type they name unless they have their own.
            foreach (DataTypeDefinition type in _dataTypes.Values)
            {
                if (type.Kind == DataTypeKind.Alias && string.IsNullOrEmpty(type.ValueKind))
                {
                    DataTypeDefinition resolved = ResolveDataType(type.Name);
                    if (resolved != null)
                    {
                        type.ValueKind = resolved.ValueKind;
                    }
                }
            }
        }

        private void LoadInstructions(string path)
        {
            foreach (XmlNode node in Elements(path))
            {
                string name = Attribute(node, "name");
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                if (node.Name == "Keyword")
                {
                    KeywordDefinition keyword = new KeywordDefinition();
                    keyword.Name = name;
                    keyword.Template = node.InnerText.Replace("\r\n", "\n").Trim('\n');
                    _keywordStatements[name] = keyword;
                    continue;
                }
                RoutineDefinition routine = new RoutineDefinition();
                routine.Name = name;
                routine.IsFunction = node.Name == "Function";
                routine.ReturnType = Attribute(node, "type") ?? string.Empty;
                routine.Category = Attribute(node, "category") ?? string.Empty;
                routine.Url = UrlRoot + "/" + name;
                int parNum = 0;
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    if (child.Name == "Param")
                    {
                        parNum++;
                        routine.Parameters.Add(ReadParameter(child, parNum, 1));
                    }
                    else if (child.Name == "Alt")
                    {
                        parNum++;
                        int altNum = 0;
                        foreach (XmlNode alternative in child.ChildNodes)
                        {
                            if (alternative.NodeType == XmlNodeType.Element && alternative.Name == "Param")
                            {
                                altNum++;
                                routine.Parameters.Add(ReadParameter(alternative, parNum, altNum));
                            }
                        }
                    }
                }
                _routines[name] = routine;
            }
        }

        private static Parameter ReadParameter(XmlNode node, int parNum, int altNum)
        {
            string access = Attribute(node, "access");
            return new Parameter(
                Attribute(node, "name") ?? string.Empty,
                Attribute(node, "type") ?? string.Empty,
                parNum,
                altNum,
                !BoolAttribute(node, "optional"),
                Parameter.ParseMode(access),
                false,
                Attribute(node, "default"),
                BoolAttribute(node, "new"));
        }

        private void LoadPredefinedData(string path)
        {
            foreach (XmlNode node in Elements(path))
            {
                if (node.Name != "Data")
                {
                    continue;
                }
                PredefinedDataDefinition data = new PredefinedDataDefinition();
                data.Name = Attribute(node, "name");
                data.Type = Attribute(node, "type");
                data.Storage = Attribute(node, "storage") ?? "CONST";
                data.Value = Attribute(node, "value") ?? string.Empty;
                if (!string.IsNullOrEmpty(data.Name))
                {
                    _predefinedData[data.Name] = data;
                }
            }
        }

        private void LoadKeywords(string path)
        {
            XmlElement root = LoadXml(path);
            if (root == null)
            {
                return;
            }
            foreach (string word in root.InnerText.Split(
                new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!_reservedWords.Contains(word))
                {
                    _reservedWords.Add(word);
                }
            }
        }

        private void LoadPickLists(string path)
        {
            foreach (XmlNode node in Elements(path))
            {
                if (node.Name != "PickList")
                {
                    continue;
                }
                int type;
                if (!int.TryParse(Attribute(node, "type"), out type))
                {
                    continue;
                }
                PickListDefinition pickList = new PickListDefinition();
                pickList.Type = type;
                pickList.Name = Attribute(node, "name") ?? type.ToString();
                pickList.Source = Attribute(node, "source") ?? string.Empty;
                foreach (XmlNode entryNode in node.ChildNodes)
                {
                    if (entryNode.NodeType == XmlNodeType.Element && entryNode.Name == "Entry")
                    {
                        string entryName = Attribute(entryNode, "name");
                        if (!string.IsNullOrEmpty(entryName))
                        {
                            pickList.Entries.Add(new KeyValuePair<string, string>(
                                entryName, Attribute(entryNode, "text") ?? entryName));
                        }
                    }
                }
                _pickLists.Add(pickList);
            }
        }

        #endregion Loading
    }

    /// <summary>How a data type is made.</summary>
    internal enum DataTypeKind
    {
        Atomic,
        Record,
        Alias
    }

    /// <summary>A RAPID data type.</summary>
    internal sealed class DataTypeDefinition
    {
        private readonly List<ComponentDefinition> _components = new List<ComponentDefinition>();

        internal string Name { get; set; }
        internal DataTypeKind Kind { get; set; }
        /// <summary>For an alias: the type it names.</summary>
        internal string AliasOf { get; set; }
        /// <summary>For an atomic type: "num", "bool", "string" or "none" (semi-value objects such as signals).</summary>
        internal string ValueKind { get; set; }
        /// <summary>The initial value of a new data object, or null to build it from the components.</summary>
        internal string Default { get; set; }
        /// <summary>The start of generated data names (reg, p, tool, ...).</summary>
        internal string Prefix { get; set; }
        /// <summary>The step between generated numbers (10 gives p10, p20, ...).</summary>
        internal int NameStep { get; set; }
        /// <summary>VAR, PERS or CONST: the storage of a new declaration.</summary>
        internal string Storage { get; set; }

        internal string Url
        {
            get { return RapidDefinitions.UrlRoot + "/" + Name; }
        }

        /// <summary>The record components in declaration order (empty unless a record).</summary>
        internal IList<ComponentDefinition> Components
        {
            get { return _components; }
        }

        internal ComponentDefinition GetComponent(string name)
        {
            foreach (ComponentDefinition component in _components)
            {
                if (component.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return component;
                }
            }
            return null;
        }
    }

    /// <summary>A component of a record data type.</summary>
    internal sealed class ComponentDefinition
    {
        internal string Name { get; set; }
        /// <summary>The component's data type.</summary>
        internal string Type { get; set; }
        /// <summary>The record type the component belongs to.</summary>
        internal string Record { get; set; }
        /// <summary>The 0-based position in the record.</summary>
        internal int Index { get; set; }

        internal string Url
        {
            get { return RapidDefinitions.UrlRoot + "/" + Record + "/" + Name; }
        }

        internal string TypeUrl
        {
            get { return RapidDefinitions.UrlRoot + "/" + Type; }
        }
    }

    /// <summary>A predefined data object.</summary>
    internal sealed class PredefinedDataDefinition
    {
        internal string Name { get; set; }
        internal string Type { get; set; }
        internal string Storage { get; set; }
        internal string Value { get; set; }

        internal string Url
        {
            get { return RapidDefinitions.UrlRoot + "/" + Name; }
        }
    }

    /// <summary>An instruction (procedure) or function of the system.</summary>
    internal sealed class RoutineDefinition
    {
        private readonly List<Parameter> _parameters = new List<Parameter>();

        internal string Name { get; set; }
        internal string Url { get; set; }
        internal bool IsFunction { get; set; }
        /// <summary>For a function: the data type it returns.</summary>
        internal string ReturnType { get; set; }
        internal string Category { get; set; }

        /// <summary>The parameters in order (ParNum, then AltNum).</summary>
        internal List<Parameter> Parameters
        {
            get { return _parameters; }
        }
    }

    /// <summary>A statement made of RAPID keywords, with its template text ("\n" between lines).</summary>
    internal sealed class KeywordDefinition
    {
        internal string Name { get; set; }
        internal string Template { get; set; }
    }

    /// <summary>A pick list as defined: its number, name and entries, or the source it is built from.</summary>
    internal sealed class PickListDefinition
    {
        private readonly List<KeyValuePair<string, string>> _entries = new List<KeyValuePair<string, string>>();

        internal int Type { get; set; }
        internal string Name { get; set; }
        /// <summary>"all", "procedures" or empty (the entries).</summary>
        internal string Source { get; set; }

        /// <summary>RAPID name and shown text of each entry.</summary>
        internal IList<KeyValuePair<string, string>> Entries
        {
            get { return _entries; }
        }
    }
}
