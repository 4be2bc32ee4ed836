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
                components.Add(CreateComponentSymbol(type.Components[i]));
            }
            return components;
        }

        private static RobSymbolBase CreateComponentSymbol(ComponentDefinition component)
        {
            return new Internal.RecordComponent(component.Name, component.Url, component.Type, component.TypeUrl);
        }
    }
}
