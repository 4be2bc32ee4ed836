// Part of the stand-in for the robot controller (a device): a RAPID data type as Task.GetDataTypes lists it.
using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>A data type known in a task: its name, URL and kind (Atomic, Record or Alias).</summary>
    public class RapidDataType : IComparable<RapidDataType>
    {
        internal RapidDataType(string name, string url, string kind, string aliasOf)
        {
            Name = name ?? string.Empty;
            Url = url ?? string.Empty;
            Kind = kind ?? string.Empty;
            AliasOf = aliasOf ?? string.Empty;
        }

        /// <summary>The type's name ("num", "robtarget").</summary>
        public string Name { get; private set; }

        /// <summary>The type's URL ("RAPID/robtarget").</summary>
        public string Url { get; private set; }

        /// <summary>"Atomic", "Record" or "Alias".</summary>
        public string Kind { get; private set; }

        /// <summary>For an alias: the type it names; else "".</summary>
        public string AliasOf { get; private set; }

        public int CompareTo(RapidDataType other)
        {
            return other == null ? 1 : string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
