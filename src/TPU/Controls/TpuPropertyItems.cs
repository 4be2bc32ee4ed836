using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>An entry of a TpuPropertyGrid: a named value that may have child entries.</summary>
    public interface ITpuPropertyItem
    {
        string Name { get; }

        /// <summary>The data type name (e.g. "num", "pos"); may be null.</summary>
        string Type { get; }

        object Value { get; }

        bool ReadOnly { get; }

        /// <summary>True when the children are shown.</summary>
        bool Expanded { get; set; }

        TpuPropertyItemCollection Children { get; }

        /// <summary>The text shown in the value column.</summary>
        string DisplayValue { get; }
    }

    /// <summary>An ordered list of property items (the grid's roots, or an item's children).</summary>
    public class TpuPropertyItemCollection : TpuItemList<ITpuPropertyItem>
    {
        internal TpuPropertyItemCollection(TpuPropertyValueItem ownerItem, TpuPropertyGrid ownerGrid)
            : base(ownerGrid == null ? (Action)null : ownerGrid.ItemsChanged, ownerItem == null ? (Action<ITpuPropertyItem>)null : ownerItem.ChildAdded)
        {
        }
    }

    /// <summary>
    /// A property item holding a RAPID value text. A record is an item whose children hold its
    /// components: its value is built from the children as "[c1,c2,...]", and setting a record's
    /// value hands the parts on to the children. A child added with the very same value text as
    /// its parent (a component that holds a record of its type) stands for the parent's value and
    /// is not shown as a level of its own.
    /// </summary>
    public class TpuPropertyValueItem : ITpuPropertyItem
    {
        private readonly string _name;
        private readonly string _type;
        private readonly TpuPropertyItemCollection _children;
        private string _value;
        private bool _readOnly;
        private bool _expanded;
        private object _tag;
        private TpuPropertyValueItem _valueChild;

        public TpuPropertyValueItem(string name, object value, string type)
        {
            _name = name ?? string.Empty;
            _type = type;
            _value = ToValueText(value);
            _children = new TpuPropertyItemCollection(this, null);
        }

        public string Name
        {
            get { return _name; }
        }

        public string Type
        {
            get { return _type; }
        }

        /// <summary>
        /// The value text (always a string). For a record it is built from the components;
        /// setting it hands the parts on to the components.
        /// </summary>
        public object Value
        {
            get { return GetValue(this); }
            set
            {
                string text = ToValueText(value);
                _value = text;
                Distribute(text);
            }
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; }
        }

        public bool Expanded
        {
            get { return _expanded; }
            set { _expanded = value; }
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public TpuPropertyItemCollection Children
        {
            get { return _children; }
        }

        public string DisplayValue
        {
            get { return GetValue(this); }
        }

        /// <summary>The child that stands for this item's value (see the class summary), or null.</summary>
        internal TpuPropertyValueItem ValueChild
        {
            get { return _valueChild; }
        }

        /// <summary>The RAPID value text of item, built from its children when it has any.</summary>
        public string GetValue(ITpuPropertyItem item)
        {
            TpuPropertyValueItem valueItem = item as TpuPropertyValueItem;
            if (valueItem == null)
            {
                return item == null || item.Value == null ? string.Empty : item.Value.ToString();
            }
            return valueItem.BuildValue();
        }

        private string BuildValue()
        {
            if (_valueChild != null)
            {
                return _valueChild.BuildValue();
            }
            if (_children.Count == 0)
            {
                return _value;
            }
            return "[" + string.Join(",", _children.Select(GetValue)) + "]";
        }

        internal void ChildAdded(ITpuPropertyItem child)
        {
            TpuPropertyValueItem valueChild = child as TpuPropertyValueItem;
            if (_children.Count == 1 && valueChild != null && string.Equals(valueChild._value, _value, StringComparison.Ordinal)
                && _value.StartsWith("[", StringComparison.Ordinal))
            {
                _valueChild = valueChild;
            }
            else
            {
                _valueChild = null;
            }
        }

        private void Distribute(string text)
        {
            if (_valueChild != null)
            {
                _valueChild.Value = text;
                return;
            }
            int count = _children.Count;
            if (count == 0)
            {
                return;
            }
            List<string> parts = SplitRecord(text);
            if (parts == null || parts.Count != count)
            {
                return;
            }
            for (int i = 0; i < count; i++)
            {
                TpuPropertyValueItem child = _children[i] as TpuPropertyValueItem;
                if (child != null)
                {
                    child.Value = parts[i];
                }
            }
        }

        /// <summary>Splits "[a,[b,c],"x,y"]" into its top-level parts; null when text is no record.</summary>
        internal static List<string> SplitRecord(string text)
        {
            if (text == null)
            {
                return null;
            }
            text = text.Trim();
            if (text.Length < 2 || text[0] != '[' || text[text.Length - 1] != ']')
            {
                return null;
            }
            List<string> parts = new List<string>();
            int depth = 0;
            bool inString = false;
            int start = 1;
            for (int i = 1; i < text.Length - 1; i++)
            {
                char c = text[i];
                if (inString)
                {
                    if (c == '"')
                    {
                        inString = false;
                    }
                    continue;
                }
                switch (c)
                {
                    case '"':
                        inString = true;
                        break;
                    case '[':
                        depth++;
                        break;
                    case ']':
                        depth--;
                        break;
                    case ',':
                        if (depth == 0)
                        {
                            parts.Add(text.Substring(start, i - start).Trim());
                            start = i + 1;
                        }
                        break;
                }
            }
            parts.Add(text.Substring(start, text.Length - 1 - start).Trim());
            return parts;
        }

        private static string ToValueText(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            string s = value as string;
            if (s != null)
            {
                return s;
            }
            if (value is bool)
            {
                return ((bool)value) ? "TRUE" : "FALSE";
            }
            if (value is double)
            {
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }
            if (value is float)
            {
                return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            }
            IFormattable f = value as IFormattable;
            if (f != null)
            {
                return f.ToString(null, CultureInfo.InvariantCulture);
            }
            return value.ToString();
        }    }
}
