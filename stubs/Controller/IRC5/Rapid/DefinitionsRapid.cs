// Part of the stand-in for the robot controller (a device): the RAPID domain's part of the definitions (keywords, instruction and data types, record components).
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    public partial class Rapid
    {
        /// <summary>The reserved words of RAPID (MODULE, PROC, IF, THEN, VAR, ...).</summary>
        public IEnumerable<string> Keywords
        {
            get { return new List<string>(RapidDefinitions.Instance.ReservedWords); }
        }

        /// <summary>The system's instructions and functions: name -> category ("Motion", "IO", ..., "Function").</summary>
        public Dictionary<string, string> InstructionTypes
        {
            get
            {
                Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (RoutineDefinition routine in RapidDefinitions.Instance.Routines)
                {
                    types[routine.Name] = routine.IsFunction ? "Function" : routine.Category;
                }
                return types;
            }
        }

        /// <summary>The system's data types: name -> kind ("Atomic", "Record", "Alias").</summary>
        public Dictionary<string, string> DataTypes
        {
            get
            {
                Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (DataTypeDefinition type in RapidDefinitions.Instance.DataTypes)
                {
                    types[type.Name] = type.Kind.ToString();
                }
                return types;
            }
        }

        /// <summary>
        /// The components of a record data type given by its URL ("RAPID/robtarget") or name, or
        /// by a record component's URL ("RAPID/robtarget/trans": the components of its type), as
        /// RecordComponent symbols in REVERSE order (the last component first). Empty for an
        /// atomic or unknown type.
        /// </summary>
        public List<RobSymbolBase> GetRecordComponents(string url)
        {
            List<RobSymbolBase> components = new List<RobSymbolBase>();
            RapidDefinitions definitions = RapidDefinitions.Instance;
            DataTypeDefinition type = definitions.ResolveDataType(url);
            if (type == null)
            {
                ComponentDefinition component = definitions.GetComponent(url);
                if (component != null)
                {
                    type = definitions.ResolveDataType(component.Type);
                }
            }
            if (type == null || type.Kind != DataTypeKind.Record)
            {
                return components;
            }
            for (int i = type.Components.Count - 1; i >= 0; i--)
            {
                components.Add(DefCreateComponentSymbol(type.Components[i]));
            }
            return components;
        }

        #region Internal API for the other stand-in parts

        /// <summary>The data type of a predefined data object (v1000, z50, fine, tool0, wobj0, load0), or null.</summary>
        internal static string GetPredefinedDataType(string name)
        {
            PredefinedDataDefinition data = RapidDefinitions.Instance.GetPredefinedData(name);
            return data == null ? null : data.Type;
        }

        /// <summary>The value text of a predefined data object ("[1000,500,5000,1000]" for v1000), or null.</summary>
        internal static string GetPredefinedDataValue(string name)
        {
            PredefinedDataDefinition data = RapidDefinitions.Instance.GetPredefinedData(name);
            return data == null ? null : data.Value;
        }

        /// <summary>The names of the predefined data objects.</summary>
        internal static List<string> GetPredefinedDataNames()
        {
            List<string> names = new List<string>();
            foreach (PredefinedDataDefinition data in RapidDefinitions.Instance.PredefinedData)
            {
                names.Add(data.Name);
            }
            return names;
        }

        /// <summary>
        /// The component names of a record type in order ("pose" -> trans, rot), following
        /// aliases; empty for an atomic or unknown type.
        /// </summary>
        internal static List<string> GetRecordComponentNames(string dataType)
        {
            List<string> names = new List<string>();
            DataTypeDefinition type = RapidDefinitions.Instance.ResolveDataType(dataType);
            if (type != null)
            {
                foreach (ComponentDefinition component in type.Components)
                {
                    names.Add(component.Name);
                }
            }
            return names;
        }

        /// <summary>The data type of a record's component ("tooldata", "tframe" -> "pose"), or null.</summary>
        internal static string GetRecordComponentType(string dataType, string componentName)
        {
            DataTypeDefinition type = RapidDefinitions.Instance.ResolveDataType(dataType);
            ComponentDefinition component = type == null ? null : type.GetComponent(componentName);
            return component == null ? null : component.Type;
        }

        /// <summary>
        /// What a type's values are: "num", "bool", "string", "none" (semi-value, such as
        /// signals) for atomic types (aliases followed), "record" for records; null if unknown.
        /// </summary>
        internal static string GetValueKind(string dataType)
        {
            DataTypeDefinition type = RapidDefinitions.Instance.ResolveDataType(dataType);
            if (type == null)
            {
                return null;
            }
            return type.Kind == DataTypeKind.Record ? "record" : type.ValueKind;
        }

        /// <summary>The value a new data object of the type gets ("0", "FALSE", "[[0,0,0],[1,0,0,0]]"), "" if none.</summary>
        internal static string GetDefaultDataValue(string dataType)
        {
            return RapidDefinitions.Instance.GetDefaultValue(dataType);
        }

        /// <summary>True if the name is a data type of the system (aliases included).</summary>
        internal static bool IsSystemDataType(string name)
        {
            return RapidDefinitions.Instance.GetDataType(name) != null;
        }

        /// <summary>True if the name is an instruction (procedure) of the system.</summary>
        internal static bool IsSystemInstruction(string name)
        {
            RoutineDefinition routine = RapidDefinitions.Instance.GetRoutine(name);
            return routine != null && !routine.IsFunction;
        }

        /// <summary>True if the name is a function of the system; its return type in returnType.</summary>
        internal static bool IsSystemFunction(string name, out string returnType)
        {
            RoutineDefinition routine = RapidDefinitions.Instance.GetRoutine(name);
            returnType = routine != null && routine.IsFunction ? routine.ReturnType : null;
            return returnType != null;
        }

        private static RobSymbolBase DefCreateComponentSymbol(ComponentDefinition component)
        {
            return new Internal.RecordComponent(component.Name, component.Url, component.Type, component.TypeUrl);
        }

        #endregion Internal API
    }
}
