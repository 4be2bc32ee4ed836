// Part of the stand-in for the robot controller (a device): in-memory RAPID program model for the pendant screens.
using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// A range of a module's text. Start and End are both inclusive (End is the last character),
    /// 1-based. A negative End.Line means "to the end of the module", a negative End.Column "to the
    /// end of the line". The default value (all zero) is the "no range" value.
    /// </summary>
    public struct TextRange : IEquatable<TextRange>
    {
        public TextPosition Start;
        public TextPosition End;

        /// <summary>The "no range" value.</summary>
        public static readonly TextRange Default = new TextRange();

        public TextRange(int startLine, int startColumn, int endLine, int endColumn)
        {
            Start = new TextPosition(startLine, startColumn);
            End = new TextPosition(endLine, endColumn);
        }

        public TextRange(TextPosition start, TextPosition end)
        {
            Start = start;
            End = end;
        }

        /// <summary>True when the range spans more than one line.</summary>
        public bool IsMultiLine()
        {
            return End.Line < 0 || End.Line > Start.Line;
        }

        /// <summary>True when pos lies inside this range (both ends inclusive).</summary>
        public bool Contains(TextPosition pos)
        {
            if (pos.Line < Start.Line || (pos.Line == Start.Line && pos.Column < Start.Column))
            {
                return false;
            }
            if (End.Line < 0)
            {
                return true;
            }
            if (pos.Line > End.Line)
            {
                return false;
            }
            if (pos.Line == End.Line && End.Column >= 0 && pos.Column > End.Column)
            {
                return false;
            }
            return true;
        }

        /// <summary>True when other lies completely inside this range.</summary>
        public bool Contains(TextRange other)
        {
            if (!Contains(other.Start))
            {
                return false;
            }
            if (other.End.Line < 0)
            {
                return End.Line < 0;
            }
            if (other.End.Column < 0)
            {
                return End.Line < 0 || other.End.Line < End.Line || (other.End.Line == End.Line && End.Column < 0);
            }
            return Contains(other.End);
        }

        /// <summary>Widens this range so that it also covers other.</summary>
        public void Union(TextRange other)
        {
            if (other.Start.CompareTo(Start) < 0)
            {
                Start = other.Start;
            }
            if (End.Line < 0 || other.End.Line < 0)
            {
                End.Line = -1;
                End.Column = -1;
            }
            else if (other.End.CompareTo(End) > 0)
            {
                End = other.End;
            }
        }

        public bool Equals(TextRange other)
        {
            return Start.Equals(other.Start) && End.Equals(other.End);
        }

        public override bool Equals(object obj)
        {
            return obj is TextRange && Equals((TextRange)obj);
        }

        public override int GetHashCode()
        {
            return (Start.GetHashCode() * 397) ^ End.GetHashCode();
        }

        public static bool operator ==(TextRange a, TextRange b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(TextRange a, TextRange b)
        {
            return !a.Equals(b);
        }
    }
}
