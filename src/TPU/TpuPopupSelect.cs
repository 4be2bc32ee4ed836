using System.Collections;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Paint.TPU.Controls;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    /// <summary>
    /// Chooses one entry of a list. Selection, set before showing, marks the entry that
    /// Equals it; after OK it is the chosen entry itself. Enter or OK chooses, Cancel leaves.
    /// </summary>
    public class TpuPopupSelect : TpuPopupListBase
    {
        private readonly List<object> _entries = new List<object>();
        private object _selection;

        public TpuPopupSelect(string title, IEnumerable items)
            : base("TpuPopupSelect", 280, title, "listEntries", false)
        {
            if (items != null)
            {
                foreach (object item in items)
                {
                    if (item != null)
                    {
                        _entries.Add(item);
                        List.Items.Add(new TpuListViewItem(item.ToString(), -1, item));
                    }
                }
            }
        }

        /// <summary>The entry to mark when shown; after OK the chosen entry.</summary>
        public object Selection
        {
            get { return _selection; }
            set { _selection = value; }
        }

        protected override void TpuActivate()
        {
            base.TpuActivate();
            int index = _entries.IndexOf(_selection);
            List.Cursor = index >= 0 ? index : 0;
            TpuFocusControl(List);
        }

        protected override void Choose()
        {
            if (_entries.Count == 0)
            {
                return;
            }
            int index = System.Math.Max(0, System.Math.Min(_entries.Count - 1, List.Cursor));
            _selection = _entries[index];
            Finish(DialogResult.OK);
        }
    }
}
