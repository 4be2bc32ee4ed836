/*
 * A typed ArrayList of FormatDataSupport values, each pairing a display text with before and after
 * strings. ToString returns only the text, so a list bound for display shows just that part.
 */
using System.Collections;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    public class FormatDataSupportCollection : ArrayList
    {
        /// <summary>
        /// The getter unboxes the stored item, so it returns a copy of the struct; changing a
        /// property on that copy does not change the list until the copy is assigned back through
        /// the setter.
        /// </summary>
        public FormatDataSupport this[int index]
        {
            get
            {
                return (FormatDataSupport)base[index];
            }
            set
            {
                base[index] = value;
            }
        }
    }

    public struct FormatDataSupport
    {
        string _text;
        string _after;
        string _before;


        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }
        internal string After
        {
            get { return _after; }
            set { _after = value; }
        }
        internal string Before
        {
            get { return _before; }
            set { _before = value; }
        }

        /// <summary>
        /// Before and After start as empty strings, not null.
        /// </summary>
        public FormatDataSupport(string text)
        {
            _text = text;
            _after = string.Empty;
            _before = string.Empty;
        }

        public FormatDataSupport(string text, string before, string after)
        {
            _text = text;
            _before = before;
            _after = after;
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
