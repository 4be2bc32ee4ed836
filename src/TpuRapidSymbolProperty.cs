using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    /// <summary>
    /// User control for editing RAPID symbols and assgining program parameters
    /// It is an enhancement of TPU Property Grid
    /// </summary>
    public class TpuRapidSymbolProperty : TpuPropertyGrid
    {
        RobSymbolBase _robSymbolBase = null;            // Keeps properties of selected symbol
        EditValueController _controller = null;         // Talks to DLLs
        private bool _readOnly = false;

        private AutoResetEvent _dataUpdated = new AutoResetEvent(false);
        private ITpuPropertyItem _tpuPropertyItem;

        /// <summary>
        /// Constructor
        /// </summary>
        public TpuRapidSymbolProperty()
            : base()
        {
        }

        /// <summary>
        /// Add symbol to the tree structure
        /// </summary>
        /// <param name="controller">Communication with RAPID</param>
        /// <param name="symbolUrl">Symbol URL in RAPID</param>
        /// <param name="value">Symbol value as a string</param>
        public void Add(EditValueController controller, string symbolUrl, string value)
        {
            // Reset before each load so a read-only result or the item of an earlier symbol does
            // not carry over.
            _readOnly = false;
            _tpuPropertyItem = null;
            ThreadPool.QueueUserWorkItem(delegate(object e)
            {
                try
                {
                    System.Diagnostics.Debug.Assert(e == null);

                    _controller = controller;
                    _robSymbolBase = _controller.GetSymbolPropertiesFromBase(symbolUrl);

                    // would be strange to fail..
                    if (_robSymbolBase == null)
                    {
                        // Caught and logged below, so the grid stays empty.
                        throw new Exception("Failed to get symbol from base using followinf url: " + symbolUrl);
                    }
                    // The module URL is the symbol URL cut at its last slash, so a symbol URL without
                    // any slash makes Substring throw here (caught below).
                    Module rapidModule = RobSymbolHelper.GetSymbolProperties(_controller.RCP,
                                                                             _controller.Module.Task.Rapid.Url,
                                                                             _robSymbolBase.Url.Substring(0, _robSymbolBase.Url.LastIndexOf("/"))) as Module;
                    // Technically these are different things but if any of this is set we make module readonly
                    // since we have agreed to receive values to modify so these checks are just for safety.
                    if (rapidModule != null)
                    {
                        // Any one of the three module flags makes every item read-only, whatever the
                        // symbol's own flags say.
                        if (rapidModule.ViewOnly || rapidModule.ReadOnly || rapidModule.NoView)
                        {
                            _readOnly = true;
                        }
                    }
                
                    // a ProgramRef from a different module than the one we are editing is shown read-only
                    if (_robSymbolBase != null
                         && _robSymbolBase.ModuleName != _controller.Module.Name
                         && (_robSymbolBase.Type == RobSymbolType.Program))
                    {
                        _readOnly = true;
                    }

                    _tpuPropertyItem = AddSymbol(null, _robSymbolBase, value);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                finally
                {
                    _dataUpdated.Set();
                }
            });
            // The symbol is loaded on a pool thread and this waits until it has finished, so no
            // later worker shares the fields; a failed load adds no item.
            _dataUpdated.WaitOne();
            if (_tpuPropertyItem != null)
                this.Items.Add(_tpuPropertyItem);
            this.SelectRoot();
            this.Invalidate();
        }
        /// <summary>
        /// Collapse all items (optimized for speed)
        /// </summary>
        public void CollapseAll()
        {
            foreach (ITpuPropertyItem item in this.Items)
            {
                // Only top-level items are collapsed; child items keep their expanded state.
                item.Expanded = false;
            }
        }

        #region Private methods

        #region Tree Manipulation

        /// <summary>
        /// Create new item for the tree
        /// </summary>
        /// <param name="rsb">Robot symbol as TPU property grid item</param>
        /// <param name="value">Value of the symbol</param>
        /// <returns>New tree item</returns>
        private TpuPropertyValueItem CreateNewPropertyItem(RobSymbolBase rsb, object value)
        {
            TpuPropertyValueItem item = null;

            // The DatTyp value of the symbol is used as the type shown for the item.
            item = new TpuPropertyValueItem(rsb.Name, value, rsb.GetValue("DatTyp"));
            item.Tag = rsb;
            item.Expanded = true;
            return item;
        }
        /// <summary>
        /// Add symbol to the tree view
        /// </summary>
        /// <param name="parent">Parent</param>
        /// <param name="rsb">Robot symbol</param>
        /// <param name="value">Symbol value as string</param>
        /// <returns>Tree view item top</returns>
        private ITpuPropertyItem AddSymbol(TpuPropertyValueItem parent, RobSymbolBase rsb, string value)
        {
            TpuPropertyValueItem item = null;

            switch (rsb.Type)
            {
                case RobSymbolType.Record:
                case RobSymbolType.RecordComponent:
                case RobSymbolType.Program:
                case RobSymbolType.Variable:
                case RobSymbolType.Persistent:
                case RobSymbolType.Constant:
                    item = CreateNewPropertyItem(rsb, value);
                    item.ReadOnly = _readOnly;
                    // Symbol flags are consulted only when the module allows editing; they can
                    // tighten but never loosen the module rule.
                    if (!_readOnly)
                    {
                        if (rsb.Type == RobSymbolType.Variable)
                            item.ReadOnly = (((Variable)(rsb)).ReadOnly > 0);
                        if (rsb.Type == RobSymbolType.Persistent)
                            item.ReadOnly = (((Persistent)(rsb)).ReadOnly > 0);
                    }
                    break;
                case RobSymbolType.Atomic:
                    // These are counted in record component
                    parent.ReadOnly = _readOnly;
                    if (!_readOnly)
                    {
                            // System value types stay read-only even when the module is editable.
                            parent.ReadOnly = ((Atomic)(rsb)).ValueType == RobSymbolValueType.System || _readOnly;
                    }
                    break;
                default:
                    Log.Msg(Log.Severity.Error, this.GetType().ToString() + "Unhandled RobSymbolType = " + rsb.Type.ToString());
                    break;
            }
            if ((rsb is Persistent) ||
                (rsb is Constant) ||
                (rsb is Variable) ||
                (rsb is Record))
            {
                // The first symbol visited becomes the root, and the root is what this method
                // returns to Add.
                if (parent == null)
                    parent = item;
                else
                    parent.Children.Add(item);

                List<RobSymbolBase> complList = null;
                // For persistents there seem to be no subnodes but only
                // TYpUrl so we need to fetch children here.
                complList = _controller.Module.Task.Rapid.GetRecordComponents(
                   (rsb) is Record ? rsb.Url : rsb.GetValue("TypUrl"));

                // No children -> leave here
                if (complList.Count == 0)
                    return parent;

                // Components come in reverse order
                complList.Reverse();
                // The i-th component is paired with the i-th sub value of the string, so the
                // reversed list must match the order of the value text; fewer sub values than
                // components makes the index fail.
                FormatDataSupportCollection subs = RapidValue.GetSubValues(value, true);
                for (int i = 0; i < complList.Count; i++)
                {
                    AddSymbol(item, _controller.GetSymbolPropertiesFromBase(complList[i].Url), subs[i].Text);
                }
            }
            // handle arrays with a parent that is a Variable/Pers/Const
            else if (rsb is RecordComponent)
            {
                // A component adds its own item, then recurses into its type with the whole value
                // so its atomic type or nested record fills in beneath it.
                parent.Children.Add(item);
                parent = item;
                AddSymbol(parent, _controller.GetSymbolPropertiesFromBase(rsb.GetValue("TypUrl")), value);
            }
            else if (!(rsb is Atomic) && (parent != null))
            {
                parent.Children.Add(item);
            }
            return parent;
        }
        #endregion

        public string GetValue(ITpuPropertyItem iTpuPropertyItem)
        {
            return ((TpuPropertyValueItem)iTpuPropertyItem).GetValue(iTpuPropertyItem);
        }
        #endregion
    }
}
