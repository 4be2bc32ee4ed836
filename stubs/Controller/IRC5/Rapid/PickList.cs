// Part of the stand-in for the robot controller (a device): the program editor's instruction pick lists.
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// The pick lists, numbered 1 to 20 (the editor steps through them with Left and Right and
    /// skips those not in use). ROB_PICK_LIST_ALL, where the editor starts, holds every
    /// instruction and keyword statement.
    /// </summary>
    public enum RobPickListType
    {
        ROB_PICK_LIST_NONE = 0,
        ROB_PICK_LIST_ALL = 20
    }

    /// <summary>One pick list: its name and entries. A list not in use has no entries.</summary>
    public class PickList
    {
        internal PickList(RobPickListType type, string name, bool notInUse, PickListEntry[] instructions)
        {
            PickListType = type;
            Name = name ?? string.Empty;
            NotInUse = notInUse;
            Instructions = instructions ?? new PickListEntry[0];
        }

        /// <summary>The list's number.</summary>
        public RobPickListType PickListType { get; private set; }

        /// <summary>The list's name (shown as its header).</summary>
        public string Name { get; private set; }

        /// <summary>True if no list of this number is defined.</summary>
        public bool NotInUse { get; private set; }

        /// <summary>The entries in the order shown.</summary>
        public PickListEntry[] Instructions { get; private set; }
    }

    /// <summary>
    /// An entry of a pick list: an instruction (a procedure call, "MoveL") or a keyword
    /// statement (":=", "IF", "FOR", ...), whose template already holds its ';' where needed.
    /// </summary>
    public class PickListEntry
    {
        internal PickListEntry(string rapidName, string pickListName, bool keyword)
        {
            RapidName = rapidName ?? string.Empty;
            PickListName = string.IsNullOrEmpty(pickListName) ? RapidName : pickListName;
            Keyword = keyword;
        }

        /// <summary>The RAPID name the template is made for.</summary>
        public string RapidName { get; private set; }

        /// <summary>The text the list shows.</summary>
        public string PickListName { get; private set; }

        /// <summary>True for a keyword statement, false for an instruction.</summary>
        public bool Keyword { get; private set; }
    }
}
