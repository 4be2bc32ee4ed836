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
        ROB_PICK_LIST_COMMON = 1,
        ROB_PICK_LIST_PROG_FLOW = 2,
        ROB_PICK_LIST_VARIOUS = 3,
        ROB_PICK_LIST_MOTION_SETTINGS = 4,
        ROB_PICK_LIST_MOTION = 5,
        ROB_PICK_LIST_IO = 6,
        ROB_PICK_LIST_COMMUNICATE = 7,
        ROB_PICK_LIST_MATH = 8,
        ROB_PICK_LIST_PROCEDURES = 9,
        ROB_PICK_LIST_USER_1 = 10,
        ROB_PICK_LIST_USER_2 = 11,
        ROB_PICK_LIST_USER_3 = 12,
        ROB_PICK_LIST_USER_4 = 13,
        ROB_PICK_LIST_USER_5 = 14,
        ROB_PICK_LIST_USER_6 = 15,
        ROB_PICK_LIST_USER_7 = 16,
        ROB_PICK_LIST_USER_8 = 17,
        ROB_PICK_LIST_USER_9 = 18,
        ROB_PICK_LIST_USER_10 = 19,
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

        public override string ToString()
        {
            return Name;
        }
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

        public override string ToString()
        {
            return PickListName;
        }
    }
}
