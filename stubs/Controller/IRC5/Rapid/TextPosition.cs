// Part of the stand-in for the robot controller (a device): in-memory RAPID program model for the pendant screens.
using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// A place in a module's text: 1-based line and 1-based column. Public mutable fields, as callers
    /// change them on copies (pos.Column += 1).
    /// </summary>
    public struct TextPosition : IComparable<TextPosition>, IEquatable<TextPosition>
    {
        public int Line;
        public int Column;

        /// <summary>"Not found" value (line 0, column 0).</summary>
        public static readonly TextPosition Empty = new TextPosition(0, 0);

        public TextPosition(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public bool IsEmpty
        {
            get { return Line == 0 && Column == 0; }
        }

        public int CompareTo(TextPosition other)
        {
            if (Line != other.Line)
            {
                return Line.CompareTo(other.Line);
            }
            return Column.CompareTo(other.Column);
        }

        public bool Equals(TextPosition other)
        {
            return Line == other.Line && Column == other.Column;
        }

        public override bool Equals(object obj)
        {
            return obj is TextPosition && Equals((TextPosition)obj);
        }

        public override int GetHashCode()
        {
            return (Line * 397) ^ Column;
        }
    }
}
