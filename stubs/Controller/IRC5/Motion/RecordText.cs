// Part of the stand-in for the robot controller (a device): in memory, for the pendant screens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion
{
    /// <summary>
    /// Reads the value text of a RAPID record or array, such as "[[1,2,3],[1,0,0,0]]": an item is
    /// either a List&lt;object&gt; (bracketed) or a string (a literal: number, TRUE/FALSE, "text").
    /// </summary>
    internal static class RecordText
    {
        /// <summary>Parses a value text. Throws FormatException when it is not well formed.</summary>
        public static object Parse(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            int pos = 0;
            object result = ParseItem(text, ref pos);
            SkipBlanks(text, ref pos);
            if (pos != text.Length)
            {
                throw new FormatException("Unexpected text after the value: '" + text.Substring(pos) + "'.");
            }
            return result;
        }

        private static object ParseItem(string text, ref int pos)
        {
            SkipBlanks(text, ref pos);
            if (pos >= text.Length)
            {
                throw new FormatException("Value ends too early.");
            }
            if (text[pos] == '[')
            {
                pos++;
                List<object> items = new List<object>();
                SkipBlanks(text, ref pos);
                if (pos < text.Length && text[pos] == ']')
                {
                    pos++;
                    return items;
                }
                while (true)
                {
                    items.Add(ParseItem(text, ref pos));
                    SkipBlanks(text, ref pos);
                    if (pos >= text.Length)
                    {
                        throw new FormatException("Missing ']'.");
                    }
                    if (text[pos] == ',')
                    {
                        pos++;
                        continue;
                    }
                    if (text[pos] == ']')
                    {
                        pos++;
                        return items;
                    }
                    throw new FormatException("Unexpected '" + text[pos] + "' in value.");
                }
            }
            if (text[pos] == '"')
            {
                StringBuilder sb = new StringBuilder();
                sb.Append('"');
                pos++;
                while (pos < text.Length)
                {
                    char c = text[pos++];
                    sb.Append(c);
                    if (c == '"')
                    {
                        // A doubled quote stands for one quote inside the string.
                        if (pos < text.Length && text[pos] == '"')
                        {
                            sb.Append('"');
                            pos++;
                            continue;
                        }
                        return sb.ToString();
                    }
                }
                throw new FormatException("Missing closing '\"'.");
            }
            int start = pos;
            while (pos < text.Length && text[pos] != ',' && text[pos] != ']' && text[pos] != '[')
            {
                pos++;
            }
            string atom = text.Substring(start, pos - start).Trim();
            if (atom.Length == 0)
            {
                throw new FormatException("Empty item in value.");
            }
            return atom;
        }

        private static void SkipBlanks(string text, ref int pos)
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
            {
                pos++;
            }
        }

        /// <summary>The list at that index of a record, or FormatException.</summary>
        public static List<object> List(object item, int index)
        {
            List<object> list = item as List<object>;
            if (list == null || index >= list.Count || !(list[index] is List<object>))
            {
                throw new FormatException("Component " + (index + 1) + " is not a record.");
            }
            return (List<object>)list[index];
        }

        /// <summary>The number at that index of a record, or FormatException.</summary>
        public static double Number(object item, int index)
        {
            List<object> list = item as List<object>;
            string atom = list != null && index < list.Count ? list[index] as string : null;
            double value;
            if (atom == null || !double.TryParse(atom, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new FormatException("Component " + (index + 1) + " is not a number.");
            }
            return value;
        }

        /// <summary>The bool (TRUE/FALSE) at that index of a record, or FormatException.</summary>
        public static bool Bool(object item, int index)
        {
            List<object> list = item as List<object>;
            string atom = list != null && index < list.Count ? list[index] as string : null;
            if (atom != null && atom.Equals("TRUE", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (atom != null && atom.Equals("FALSE", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            throw new FormatException("Component " + (index + 1) + " is not TRUE or FALSE.");
        }
    }
}
