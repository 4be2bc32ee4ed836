/*
 * Shows one RAPID value in a property grid on the teach pendant and lets the user edit it and
 * write it back. One constructor takes a program and an object reference, whose symbol is looked
 * up by data type. The other takes a module and an already known symbol. TpuInitializeData reads
 * either the object's source text or the symbol's live value, and TpuInitializeDataFinished fills
 * the grid and hooks the Enter and selection handlers. Edits come from popups, an in-place bool
 * toggle and the Copy, Paste and Zero commands; each one sets Changed when it alters the text. Ok,
 * closing and ApplyChanges validate the text through the controller before the window finishes or
 * the value is written back.
 */
using System;
using System.Windows.Forms;
using System.Text;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Convert;
using DRAVEVIO.Robotics.Paint.Drawing;
using DRAVEVIO.Robotics.Paint.IO.FileServices;

using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using System.Threading;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;
using Module = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
	public class TpuWndEditValue : TpuWindowBaseRobot
	{
		/// <summary>
		/// Success code that every controller return value in this window is compared against.
		/// </summary>
		private const uint ROB_E_NO_ERRORS = (uint)RobReturnCodes.Ok;

	    private string _rapidValue = string.Empty;
        /// <summary>
        /// Symbol being edited; on the program constructor path it stays null until
        /// TpuInitializeData finds exactly one match, and later methods dereference it directly.
        /// </summary>
        private RobSymbolBase _robSymbolBase;

        private EditValueController _controller;
		private RobObject _robObject;
        /// <summary>
        /// Static, so an item copied in one edit window can be pasted into another; it holds the
        /// item itself, and Paste reads its Value at paste time.
        /// </summary>
        private static TpuPropertyValueItem _copiedItem;
		private bool _readOnly;

		private System.ComponentModel.IContainer components;
		private TpuRapidSymbolProperty tpuRapidSymbolProperty;

	    /// <summary>
	    /// Stays None until Ok, Cancel or an answer to the close prompt sets it; TpuCanCloseWindow
	    /// uses None to decide whether to ask about unsaved changes.
	    /// </summary>
	    public DialogResult DialogResult { get; private set; }

        /// <summary>
        /// Set only by edits that alter an item's text; when false, ValidateData skips the
        /// controller check.
        /// </summary>
        public bool Changed { get; private set; }

		/// <summary>
		/// Expression path: the controller covers the whole program, and the symbol is resolved
		/// later from the object's data type.
		/// </summary>
		public TpuWndEditValue(RapidProgram rapidProgram, RobObject robObject) : this(robObject)
		{
			_controller = new EditValueController(rapidProgram);
		}

        /// <summary>
        /// Shared setup for both public constructors, which create the controller after this runs.
        /// </summary>
        private TpuWndEditValue(RobObject robObject)
		{
			InitializeComponent();

            _robObject = robObject;
            DialogResult = DialogResult.None;
            Changed = false;
		}

		/// <summary>
		/// Symbol path: the symbol is known up front, so TpuInitializeData reads its current value
		/// by Url.
		/// </summary>
		public TpuWndEditValue(Module module, RobObject robObject, RobSymbolBase robSymbolBase)
            : this(robObject)
		{
			_controller = new EditValueController(module);
			_robSymbolBase = robSymbolBase;
		}

        protected override void TpuActivate()
        {
            base.TpuActivate();

            // Empties the grid so that each activation rebuilds it from fresh data in
            // TpuInitializeDataFinished.
            tpuRapidSymbolProperty.Items.Clear();
        }

		protected override object TpuInitializeData()
		{
			base.TpuInitializeData();

            // Expression (or data value) path: the symbol is resolved only when the search returns
            // exactly one match, otherwise _robSymbolBase stays null and the grid stays empty.
            if(_robSymbolBase == null && _robObject != null && (_robObject.ExpType == RobExpType.Expression || _robObject.ExpType == RobExpType.Data))
            {
                // Searches the RAPID scope for symbols matching the object's data type name.
                List<RobSymbolBase> list = _controller.GetRobSymbolsFromRegExp("RAPID", _robObject.DataType);
                
                list.Sort();

                if (list != null && list.Count == 1)
                    _robSymbolBase = list[0];

                // Returns the source text covered by the object's range rather than a live
                // controller value.
                return _controller.GetText(_robObject.TextRange);
            }
            else
            {
                object value = null;

                try
                {
                    // A read failure is logged and null is returned, which
                    // TpuInitializeDataFinished treats as no data.
                    value = _controller.Module.Task.Rapid.GetValue(_robSymbolBase.Url);
                }
                catch (Exception exception)
                {
                    Log.Exception(exception);
                }

                return value;
            }
		}

		protected override void TpuInitializeDataFinished(object data)
		{
			base.TpuInitializeDataFinished(data);

			// A value that is not a string becomes null here, so nothing is added to the grid.
			string data_value = data as string;

			// Handlers are attached only when there is data and a symbol, so an empty or failed read
			// gives a grid with no items; ApplyChanges then does nothing and ValidateData returns false.
			if (!string.IsNullOrEmpty(data_value) && _robSymbolBase != null)
			{
				tpuRapidSymbolProperty.Add(_controller, _robSymbolBase.Url, data_value);
                tpuRapidSymbolProperty.SelectionChanged += new Handler<TpuPropertyGrid, ITpuPropertyItem>(tpuRapidSymbolProperty_SelectionChanged);
				tpuRapidSymbolProperty.OnEnter += new Handler<TpuPropertyGrid, ITpuPropertyItem>(tpuRapidSymbolProperty_OnEnter);

                // Runs the selection handler once so that the Zero and Paste menu states match the
                // initial selection.
                tpuRapidSymbolProperty_SelectionChanged(tpuRapidSymbolProperty, tpuRapidSymbolProperty.Selection);
			}
		}

        private void tpuRapidSymbolProperty_OnEnter(TpuPropertyGrid sender, ITpuPropertyItem tpuPropertyItem)
        {
            // Read-only items and items without a type ignore Enter; only num, dnum, bool and
            // string react.
            if (tpuPropertyItem.ReadOnly)
                return;

            if (tpuPropertyItem.Type == null)
                return;

            if (tpuPropertyItem.Type.ToLower().Equals("num", StringComparison.OrdinalIgnoreCase) || tpuPropertyItem.Type.ToLower().Equals("dnum", StringComparison.OrdinalIgnoreCase))
            {
                // The pad is a shared instance; Tag carries the item so that TpuPopupFinished
                // knows which entry to update.
                TpuPopupNumPad popup = TpuPopupNumPad.Instance;
                popup.Tag = tpuPropertyItem;
                popup.Label = tpuPropertyItem.Name;
                popup.Min = int.MinValue;
                popup.Max = int.MaxValue;
                // The "<exp>" placeholder cannot be parsed as a number, so the pad starts at 0.
                if (tpuPropertyItem.Value.ToString().ToLower().Equals("<exp>", StringComparison.OrdinalIgnoreCase))
                    popup.Value = 0.0;
                else
                    popup.Value = Convert.Convert.ToDouble(tpuPropertyItem.Value as string);
                base.TpuShowPopup(popup);
            }
            else if (tpuPropertyItem.Type.ToLower().Equals("bool", StringComparison.OrdinalIgnoreCase))
            {
                // Bools toggle in place without a popup; for example "TRUE" parses to true and is
                // stored as "FALSE", and a "<exp>" or "<arg>" placeholder becomes "FALSE".
                bool value;
                if (tpuPropertyItem.Value.ToString().ToLower().Equals("<exp>", StringComparison.OrdinalIgnoreCase) || tpuPropertyItem.Value.ToString().ToLower().Equals("<arg>", StringComparison.OrdinalIgnoreCase))
                    value = false;
                else
                    value = !bool.Parse(tpuPropertyItem.Value as string);

                TpuPropertyValueItem item = tpuRapidSymbolProperty.Selection as TpuPropertyValueItem;
                if (!item.Value.Equals(value))
                    Changed = true;
                item.Value = value.ToString().ToUpper();
                tpuRapidSymbolProperty.Invalidate();
            }
            else if (tpuPropertyItem.Type.ToLower().Equals("string", StringComparison.OrdinalIgnoreCase))
            {
                string value = tpuPropertyItem.Value as string;
                // Placeholders are replaced by an empty RAPID string literal, two quote
                // characters, before the alpha pad opens.
                if (value.Equals("<exp>", StringComparison.OrdinalIgnoreCase) || value.Equals("<arg>", StringComparison.OrdinalIgnoreCase))
                    value = "\"\"";

                TpuPopupAlphaPad popup = TpuPopupAlphaPad.Instance;
                popup.Tag = tpuPropertyItem;
                popup.Text = tpuPropertyItem.Name;
                popup.Value = value;
                base.TpuShowPopup(popup);
            }
        }

		protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
		{
			base.TpuPopupFinished(tpuPopup);

			if (tpuPopup is TpuPopupNumPad)
			{
				TpuPopupNumPad popup_numpad = tpuPopup as TpuPopupNumPad;
				if (popup_numpad.DialogResult == DialogResult.OK)
				{
				    // The numeric pad's double is turned back into text, because grid items hold
				    // their values as strings.
				    string value = Convert.Convert.ToString(popup_numpad.Value);

                    TpuPropertyValueItem item = popup_numpad.Tag as TpuPropertyValueItem;
                    if (!item.Value.Equals(value))
                        Changed = true;
					item.Value	= value;
				}
			}
			else if (tpuPopup is TpuPopupAlphaPad)
			{
				TpuPopupAlphaPad popup_alphapad = tpuPopup as TpuPopupAlphaPad;
				if (popup_alphapad.DialogResult != DialogResult.OK)
					return;

				TpuPropertyValueItem item = popup_alphapad.Tag as TpuPropertyValueItem;
				
				StringBuilder sb = new StringBuilder(popup_alphapad.Value);

				// Makes string values quoted literals; for example abc becomes "abc", and a lone
				// quote starts with a quote but has length 1, so a second quote is appended.
				if (item.Type.Equals("string", StringComparison.OrdinalIgnoreCase))
				{
					if (!sb.ToString().StartsWith("\""))
						sb.Insert(0, "\"");
					if (sb.Length < 2 || !sb.ToString().EndsWith("\""))
						sb.Append("\"");
				}
				
				if (!item.Value.Equals(sb.ToString()))
					Changed = true;
				item.Value = sb.ToString();
			}
            else if (tpuPopup is TpuPopupMessage)
			{
                TpuPopupMessage popup_message = tpuPopup as TpuPopupMessage;
                // Answer to the close prompt from TpuCanCloseWindow: Yes finishes with OK, No
                // finishes with Cancel, and Cancel leaves the window open.
                switch (popup_message.Result)
                {
                    case Buttons.Yes:
                        DialogResult = DialogResult.OK;
                        base.TpuFinishWindow();
                        break;
                    case Buttons.No:
                        DialogResult = DialogResult.Cancel;
                        base.TpuFinishWindow();
                        break;
                }
			}
		}
		
		/// <summary>
		/// Writes the first grid item back to the controller by one of two routes. Expression or
		/// data objects, and symbols declared in the edited module, get their source text replaced.
		/// Any other symbol has its value set on the controller and its module's persistents
		/// synchronized. Errors are shown later through BeginInvoke.
		/// </summary>
		internal void ApplyChanges()
		{
			if (_readOnly)
				return;

			if (tpuRapidSymbolProperty.Items.Count == 0)
				return;

			uint hr = ROB_E_NO_ERRORS;

            // Verify that it is the correct reference that is to be changed
			if ((_robObject != null && (_robObject.ExpType == RobExpType.Expression || _robObject.ExpType == RobExpType.Data)) || (_robObject != null && _robSymbolBase.ModuleName.Equals(_controller.Module.Name, StringComparison.OrdinalIgnoreCase)))
			{
                string stringValue = tpuRapidSymbolProperty.GetValue(tpuRapidSymbolProperty.Items[0]);

                string rvValue = string.Empty;
                hr = _controller.ValidateData(_controller.Module.Url, _robObject.DataType, stringValue, out rvValue);

                // Only index 1 is used as the replacement range; the expression path fills that
                // slot alone, and the declaration path takes the array returned by GetSymbolDecl.
                TextRange[] ranges = new TextRange[2];
                // If the reference is in an expression
                if (_robObject != null && (_robObject.ExpType == RobExpType.Expression || _robObject.ExpType == RobExpType.Data))
                {
                    ranges[1] = _robObject.TextRange;
                }
                else
                {
                    ranges = _controller.Module.GetSymbolDecl(_robSymbolBase.Url);
                }

				// Validate if the user input data is correct
				if (hr == ROB_E_NO_ERRORS)
				{
					// The text is replaced before ApplyChanges returns, so the caller's reload
					// shows it; failures are sent back through BeginInvoke.
					new WaitCallback(delegate(object e)
					{
						hr = _controller.ReplaceTextInRange(ranges[1], stringValue);

						if (hr != ROB_E_NO_ERRORS)
							BeginInvoke(new Handler<uint>(TpuShowRobReturnCode), new object[] { hr });
					}).Invoke(null);
				}
				else
				{
					BeginInvoke(new Handler<uint>(TpuShowRobReturnCode), new object[] { hr });
				}
			}
			else
			{
				// Runs on the thread pool, so ApplyChanges returns before the value is written,
				// and errors are sent back to the UI thread.
				ThreadPool.QueueUserWorkItem(delegate(object e)
				{
					string rvValue = tpuRapidSymbolProperty.GetValue(tpuRapidSymbolProperty.Items[0]);
                    string value = string.Empty;

					// The data type comes from the symbol's "DatTyp" property, or, as in
					// ValidateData(), from the last Url segment when that property is missing.
					hr = _controller.ValidateData(_controller.Module.Url, _robSymbolBase.GetValue("DatTyp") ?? _robSymbolBase.Url.Substring(_robSymbolBase.Url.LastIndexOf('/') + 1), rvValue, out value);

					if (hr == ROB_E_NO_ERRORS)
					{
						// Writes the raw grid text, not the validated output from ValidateData.
						hr = Controller.Rapid.SetValue(_robSymbolBase.Url, rvValue);

						if (hr != ROB_E_NO_ERRORS)
							BeginInvoke(new Handler<uint>(TpuShowRobReturnCode), new object[] { hr });
						else
						{
							Task task = Controller.Rapid.GetTask(_robSymbolBase.TaskName);
							
							if (task != null)
							{
								Module module = task.GetModule(_robSymbolBase.ModuleName);
								if (module != null)
								{
                                    if (!module.GetSyncPersStatus())
                                    {
                                        module.SynchronizePersistent();
                                    }
								}
							}

							// Save the current value to the module
							if (_robSymbolBase.TaskName != null && _robSymbolBase.ModuleName != null)
                                Controller.Rapid.GetTask(_robSymbolBase.TaskName).GetModule(_robSymbolBase.ModuleName).SynchronizePersistent();
						}
					}
				});
			}
		}

		/// <summary>
		/// Returns true when nothing changed, false when the grid is empty or the controller
		/// rejects the text. On rejection it also queues an invalid data popup showing the item
		/// name and the controller's result text.
		/// </summary>
		internal bool ValidateData()
		{
			if (!Changed)
				return true;

			if (_readOnly)
				return true;

			if (tpuRapidSymbolProperty.Items.Count == 0)
				return false;

			uint hr = ROB_E_NO_ERRORS;
			
			string rvValue = string.Empty;
			string value = tpuRapidSymbolProperty.GetValue(tpuRapidSymbolProperty.Items[0]);

			// A data type symbol (expression path) has no task or module: the edited module is used.
			Task task = Controller.Rapid.GetTask(_robSymbolBase.TaskName) ?? _controller.Module.Task;
			if (task == null)
				return false;

			Module module = task.GetModule(_robSymbolBase.ModuleName) ?? _controller.Module;
			if (module == null)
				return false;

			string datTyp = _robSymbolBase.GetValue("DatTyp");

            if(datTyp == null)
            {
                // Takes the text after the last '/', so a Url ending in "/num" gives "num"; a Url
                // without '/' gives the whole Url, because LastIndexOf returns -1.
                datTyp = _robSymbolBase.Url.Substring(_robSymbolBase.Url.LastIndexOf('/') +1);
            }

			hr = _controller.ValidateData(module.Url, datTyp, value, out rvValue);
			if (hr != ROB_E_NO_ERRORS)
			{
				// Deferred with BeginInvoke so that the popup opens after the caller has handled
				// the false result.
				BeginInvoke(new Handler<string, string>(TpuShowPopupInvalidData), new object[] { tpuRapidSymbolProperty.Items[0].Name, rvValue });
				return false;
			}

			return true;
		}

		private void TpuShowPopupInvalidData(string name, string result)
		{
			// The localized "InvalidData" format receives the item name and the controller's
			// result text, in that order.
			base.TpuShowPopup(new TpuPopupMessage(string.Format(GetString("InvalidData"), name, result), Buttons.Ok | Buttons.Error, Buttons.Ok, result));
		}

        public override void OnTpuCommand(TpuShortcutBar.TpuShortcut sender)
        {
            base.OnTpuCommand(sender);
			switch (sender.ID)
			{
				case "Copy":
                {
					// Paste is enabled at once regardless of type; the next selection change
					// narrows it to items of the same type.
					_copiedItem = tpuRapidSymbolProperty.Selection as TpuPropertyValueItem;

                    Menu.GetItem("Paste").Enabled = true;

					base.BeginInvoke(new Handler<string, enumIndicatorType>(base.TpuShowMessage), new object[] { GetString("Copied"), enumIndicatorType.Info });
                }
			    break;

				case "Paste":
                {
					TpuPropertyValueItem item = tpuRapidSymbolProperty.Selection as TpuPropertyValueItem;
					if (item == null)
						break;

                    // Copies only the text value, so the target keeps its own name and type.
                    if (!item.Value.Equals(_copiedItem.Value))
                        Changed = true;
					item.Value = _copiedItem.Value;
					tpuRapidSymbolProperty.Invalidate();
                }
				break;

				case "Zero":
                {
					TpuPropertyValueItem item = tpuRapidSymbolProperty.Selection as TpuPropertyValueItem;
                    // Zero writes the text "0"; the selection handler enables this command only
                    // for writable num or dnum items.
                    if (!item.Value.Equals("0"))
                        Changed = true;
					item.Value = "0";
					tpuRapidSymbolProperty.Invalidate();
                }
				break;

                case "Ok":
                {
                    // Invalid input keeps the window open, and ValidateData has already queued the
                    // error popup.
                    if (!ValidateData())
                        break;
                    DialogResult = DialogResult.OK;
                    base.TpuFinishWindow();
                }
                break;

                case "Cancel":
                    DialogResult = DialogResult.Cancel;
                    base.TpuFinishWindow();
                    break;
			}
		}

		private void tpuRapidSymbolProperty_SelectionChanged(TpuPropertyGrid sender, ITpuPropertyItem value)
		{
			bool canZero = false;
			
			if (value != null && !string.IsNullOrEmpty(value.Type))
			{
				 // Exact, case-sensitive type match, unlike the case-insensitive checks in the
				 // Enter handler.
				 if(value.Type.Equals("num") || value.Type.Equals("dnum"))
					 if(!value.ReadOnly)
						canZero = true;
			}
			
			Menu.GetItem("Zero").Enabled = canZero;

			// Paste is allowed only when the copied item has the same type string as the selection
			// and the selection is writable.
			if (_copiedItem != null && _copiedItem.Type == tpuRapidSymbolProperty.Selection.Type && !value.ReadOnly)
				Menu.GetItem("Paste").Enabled = true;
			else
				Menu.GetItem("Paste").Enabled = false;
		}

		/// <summary>
		/// Invalid changes block closing unless the user cancelled. Changes made before any result
		/// is chosen block closing and open a Yes/No/Cancel prompt, whose answer TpuPopupFinished
		/// turns into a result before finishing the window.
		/// </summary>
		public override bool TpuCanCloseWindow()
		{
			if (DialogResult != DialogResult.Cancel && Changed && !ValidateData())
					return false;

			if (DialogResult == DialogResult.None && Changed)
			{
                TpuPopupMessage popup = new TpuPopupMessage(GetString("AskForValueHasChanged"), Buttons.Yes | Buttons.No | Buttons.Cancel | Buttons.Question, Buttons.Yes);
                base.TpuShowPopup(popup);

				return false;
			}

			return base.TpuCanCloseWindow();
		}

		public string GetValue()
		{
            // Returns the text of the first grid item; the grid must hold at least one item.
            return tpuRapidSymbolProperty.GetValue(tpuRapidSymbolProperty.Items[0]);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tpuRapidSymbolProperty = new TpuRapidSymbolProperty();
			this.SuspendLayout();
			// 
			// tpuRapidSymbolProperty
			// 
			this.tpuRapidSymbolProperty.AlwaysShowCursor = true;
			this.tpuRapidSymbolProperty.BackColor = System.Drawing.Color.White;
			this.tpuRapidSymbolProperty.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tpuRapidSymbolProperty.DoubleBuffered = true;
			this.tpuRapidSymbolProperty.Location = new System.Drawing.Point(0, 0);
			this.tpuRapidSymbolProperty.Name = "tpuRapidSymbolProperty";
			this.tpuRapidSymbolProperty.Size = new System.Drawing.Size(320, 192);
			this.tpuRapidSymbolProperty.TabIndex = 0;
			// 
			// TpuWndEditValue
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.tpuRapidSymbolProperty);
			this.Name = "TpuWndEditValue";
			this.Size = new System.Drawing.Size(320, 192);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
