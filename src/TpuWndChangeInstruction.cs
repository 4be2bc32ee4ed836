/*
 * Edits the arguments of one RAPID instruction in a two-column grid on the teach pendant window.
 * The constructor stores the program and the object. TpuInitializeData creates the Instruction if
 * there is none yet and posts the grid fill to the UI thread. Shortcut commands and grid events
 * then open a number pad, an alpha pad, a symbol selector, a value editor or a new-declaration
 * popup. Their results come back through TpuPopupFinished or TpuFinishedChildWindow, which write
 * into the shared _instruction with SetValue, set Changed and queue a rebuild of the grid. A
 * caller that gets DialogResult.OK calls ApplyChanges to write the edited text back into the
 * program.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.TPU;

using BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame;
using DRAVEVIO.Robotics.Paint.Convert;
using DRAVEVIO.Robotics.Paint.TPU.Controls.TpuShortcutBar;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.IO;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Paint;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;
using Variable = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Variable;


namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    /// <summary>
    /// Each data row tags column 0 with its Parameter and column 1 with the argument's initial
    /// RoutineArgument. The selection helpers read these tags back from the current row. A
    /// "Optional" shortcut in its sub menu switches the grid to a list of the optional arguments,
    /// where Enter adds or removes the selected one.
    /// </summary>
    public class TpuWndChangeInstruction : TpuWindowBaseRobot
    {
        /// <summary>
        /// Object the window was opened for; it is passed to the Instruction constructor and
        /// exposed through RobObject.
        /// </summary>
        private RobObject _robObject;

        /// <summary>
        /// Program that owns the instruction. It supplies the module, task variables and symbols
        /// for lookups, and ApplyChanges writes back into it.
        /// </summary>
        private RapidProgram _rapidProgram;

        /// <summary>
        /// Enumerator for the window result.
        /// 
        /// Possible values are:
        /// <list type="bullet">
        ///   <item>DialogResult.OK: An instruction has been selected by the operator and is available in the property Instruction. To replace the Instruction in the module, call the method ApplyChanges().</item>
        ///   <item>DialogResult.Cancel: The operator has discarded the changes.</item>
        /// </list>
        /// </summary>
        /// <returns>DialogResult</returns>
        public DialogResult DialogResult { get; private set; }

        /// <summary>
        /// Set by every path that writes into _instruction. While DialogResult is still None, a
        /// true value makes TpuCanCloseWindow ask whether to keep the changes before the window
        /// closes.
        /// </summary>
        public bool Changed { get; private set; }

        /// <summary>
        /// Grid row to put the cursor back on after a rebuild; -1 means no row is restored. The
        /// Value and Optional.Command commands save the current row here, and switching views
        /// resets it, so a new view starts at row 1.
        /// </summary>
        private int _row = -1;

        /// <summary>
        /// Designer controls are created first, because gridData and lblCurrentInstruction must
        /// exist before any grid method runs.
        /// </summary>
        public TpuWndChangeInstruction(RapidProgram rapidProgram, RobObject robObject)
        {
            InitializeComponent();
            _rapidProgram = rapidProgram;
            _robObject = robObject;
            // None marks that the operator has not yet decided, which TpuCanCloseWindow checks
            // together with Changed.
            DialogResult = DialogResult.None;
            Changed = false;
        }

        /// <summary>
        /// Event handler for TpuActivate
        /// 
        /// </summary>
        protected override void TpuActivate()
        {
            base.TpuActivate();
            // Each activation resets the grid to its header row and the argument column layout.
            // The data rows are added separately through AddInstructionToGrid.
            BuildGrid();
        }

        /// <summary>
        /// Initialize Window Data
        /// 
        /// </summary>
        protected override object TpuInitializeData()
        {
            base.TpuInitializeData();
            // The Instruction is created only once, so data initialised again keeps the edits
            // already made to it.
            if (_instruction == null)
            {
                _instruction = new Instruction(_rapidProgram, _robObject);
            }

            // Both calls are posted with BeginInvoke, so they run on the UI thread in posting
            // order. The rows are filled first, and the cursor handler then sees the filled grid.
            this.BeginInvoke(new Handler<Instruction>(AddInstructionToGrid), _instruction);
            // gridData_OnCursorChanged reads the selection from the grid itself, so the point
            // passed here only fills the delegate signature.
            this.BeginInvoke(new Handler<System.Drawing.Point>(gridData_OnCursorChanged), new System.Drawing.Point(gridData.Column, gridData.Row));

            return null;
        }

        private void BuildGrid()
        {
            // Two columns and one row, which is the header. Every earlier data row is dropped, so
            // a rebuild must always add the rows again afterwards.
            gridData.SetSize(2, 1);
            gridData.RowsHeader = 1;
            gridData.Row = 1;
            // Integer math gives the value column three fifths of the width. With the designer
            // width of 320 that is 320 / 5 * 3 = 192, and the argument column gets the remaining
            // 128.
            gridData.Items.GetColumnInfo(1).Width = gridData.Width / 5 * 3;
            gridData.Items.GetColumnInfo(0).Width = gridData.Width - gridData.Items.GetColumnInfo(1).Width;

            gridData.Items[0, 0].Text = GetString("Argument");
            gridData.Items[1, 0].Text = GetString("Value");
        }

        /// <summary>
        /// Same reset as BuildGrid, but for the optional-argument view. Here the status column gets
        /// two fifths, so at width 320 it is 128 and the argument column 192.
        /// </summary>
        private void BuildOptionalGrid()
        {
            gridData.SetSize(2, 1);
            gridData.RowsHeader = 1;
            gridData.Row = 1;
            gridData.Items.GetColumnInfo(1).Width = gridData.Width / 5 * 2;
            gridData.Items.GetColumnInfo(0).Width = gridData.Width - gridData.Items.GetColumnInfo(1).Width;

            gridData.Items[0, 0].Text = GetString("Argument");
            gridData.Items[1, 0].Text = GetString("Status");
        }

        /// <summary>
        /// Adds one row per parameter that the instruction currently uses. Each row carries the
        /// parameter name, its value text, the Parameter as a tag and the initial RoutineArgument
        /// as a tag. Any exception is logged rather than raised, so a failed fill leaves the grid
        /// with the rows added so far.
        /// </summary>
        private void AddInstructionToGrid(Instruction instruction)
        {
            try
            {
                if (instruction == null)
                {
                    return;
                }
                // The label shows the instruction text through the "Instruction" format string
                // from the resources.
                lblCurrentInstruction.Text = string.Format(GetString("Instruction"), instruction.Text);
                foreach (Parameter parameter in instruction.ParametersUsed)
                {
                    // AddRow() - 1 is taken as the index of the new row, because the header
                    // occupies row 0.
                    int row = gridData.Items.AddRow() - 1;
                    // When the row saved by a command is added again, the cursor moves to it.
                    // After an edit the operator stays on the argument they changed, as long as
                    // the row order is the same.
                    if (_row > -1 && _row.Equals(row))
                    {
                        gridData.Row = _row;
                    }
                    gridData.Items[0, row].Tag = parameter;
                    gridData.Items[0, row].Text = parameter.Name;
                    gridData.Items[1, row].Text = _instruction.GetValue(parameter);
                    // Column 1's tag is what GetSelectedRoutineArgument returns later. It lets the
                    // Value command and the symbol selector find the object behind the argument in
                    // the module.
                    RoutineArgument initialRoutineArgument = _instruction.GetInitialRoutineArgument(parameter);
                    gridData.Items[1, row].Tag = initialRoutineArgument;
                }
                gridData.Invalidate();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Lists only the optional parameters, those with Required == 0, together with whether each
        /// is in use. The first column shows a used parameter as \Name and an unused one as
        /// [\Name]. A leading "-" marks parameters that share a ParNum, which makes them
        /// alternatives for one argument position.
        /// </summary>
        private void AddOptionalArgumentsToGrid(Instruction instruction)
        {
            try
            {
                bool found = false;
                if (instruction != null && instruction.RoutineArgument != null)
                {
                    TextRange textRange = instruction.RoutineArgument.TextRange;
                    try
                    {
                        // A failure to read the argument text is only logged, so the rows below
                        // are still added even when the label cannot be updated.
                        lblCurrentInstruction.Text = string.Format(GetString("InstructionOptionalAgruments"), _rapidProgram.GetText(textRange));
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                    }
                }
                StringBuilder addParameter = new StringBuilder();
                StringBuilder status = new StringBuilder();
                // Each pass builds the row text in fresh StringBuilders, which are created again
                // at the end of the pass.
                for (int index = 0; index < instruction.ParametersAvailable.Count; index++)
                {
                    if (instruction.ParametersAvailable[index].Required == 0)
                    {
                        if (instruction.ParametersUsed.IndexOf(instruction.ParametersAvailable[index]) != -1)
                        {
                            addParameter.Append("\\");
                            addParameter.Append(instruction.ParametersAvailable[index].Name);
                            status.Append(GetString("Used"));
                        }
                        else
                        {
                            addParameter.Append("[");
                            addParameter.Append("\\");
                            addParameter.Append(instruction.ParametersAvailable[index].Name);
                            addParameter.Append("]");
                            status.Append(GetString("NotUsed"));
                        }
                        // found carries over from the previous optional parameter. It is true when
                        // that parameter had the same ParNum as this one, so this one also gets
                        // the "-" prefix.
                        if (found)
                        {
                            addParameter.Insert(0, "-");
                        }
                        if (index + 1 < instruction.ParametersAvailable.Count)
                        {
                            // Example: A and B with ParNum 3, then C with ParNum 4, all unused. A
                            // sees B next, gets "-" and sets found, giving "-[\A]". B gets "-"
                            // from found, sees C differ and clears found, giving "-[\B]". C is
                            // shown as "[\C]".
                            if (instruction.ParametersAvailable[index].ParNum == instruction.ParametersAvailable[index + 1].ParNum)
                            {
                                addParameter.Insert(0, "-");
                                found = true;
                            }
                            else
                            {
                                found = false;
                            }
                        }
                        int row = gridData.Items.AddRow() - 1;
                        if (_row > -1 && _row.Equals(row))
                        {
                            gridData.Row = _row;
                        }
                        // Column 0 is tagged with the Parameter so that Optional.Command and the
                        // cursor handler know which parameter the row stands for.
                        gridData.Items[0, row].Tag = instruction.ParametersAvailable[index];
                        gridData.Items[0, row].Text = addParameter.ToString();
                        gridData.Items[1, row].Text = status.ToString();

                        addParameter = new StringBuilder();
                        status = new StringBuilder();
                    }
                }
                gridData.Invalidate();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }
        #region [Tpu Methods and Handlers]

        /// <summary>
        /// Call if new shortcut bar value has selected
        /// 
        /// </summary>
        public override void OnTpuCommand(TpuShortcut sender)
        {
            // The base class handles the command first; the IDs below are the ones specific to
            // this window.
            base.OnTpuCommand(sender);

            switch (sender.ID)
            {
                case "Optional":
                    // A new view starts without a restored cursor row.
                    _row = -1;
                    // InSubMenu is true when the operator enters the Optional sub menu and false
                    // on leaving it. _optionalInsubMenu follows it, and Enter, cursor changes and
                    // closing all behave differently while it is set.
                    if (sender.InSubMenu)
                    {
                        _optionalInsubMenu = true;
                        // The rebuild is queued on a pool thread that only posts the steps back
                        // with BeginInvoke. The UI thread runs them in order: reset layout, add
                        // rows, then update the shortcut text for the current row.
                        System.Threading.ThreadPool.QueueUserWorkItem(delegate(object e)
                        {
                            this.BeginInvoke(new Handler(BuildOptionalGrid));
                            this.BeginInvoke(new Handler<Instruction>(AddOptionalArgumentsToGrid), _instruction);
                            this.BeginInvoke(new Handler<System.Drawing.Point>(gridData_OnCursorChanged), new System.Drawing.Point(gridData.Column, gridData.Row));
                        });
                    }
                    else
                    {
                        _optionalInsubMenu = false;
                        System.Threading.ThreadPool.QueueUserWorkItem(delegate(object e)
                        {
                            this.BeginInvoke(new Handler(BuildGrid));
                            this.BeginInvoke(new Handler<Instruction>(AddInstructionToGrid), _instruction);
                            this.BeginInvoke(new Handler<System.Drawing.Point>(gridData_OnCursorChanged), new System.Drawing.Point(gridData.Column, gridData.Row));
                        });
                    }
                    break;
                case "Optional.Command":
                    // The current row is kept so the cursor stays on the parameter just toggled
                    // once the optional grid is rebuilt.
                    _row = gridData.Row;
                    _selection = GetSelectedParameter();
                    // Adds the selected optional parameter if it is not in use, or removes it if
                    // it is. Changed is set because the instruction text differs afterwards.
                    _instruction.AddRemoveParameter(_selection);
                    Changed = true;
                    System.Threading.ThreadPool.QueueUserWorkItem(delegate(object e)
                    {
                        this.BeginInvoke(new Handler(BuildOptionalGrid));
                        this.BeginInvoke(new Handler<Instruction>(AddOptionalArgumentsToGrid), _instruction);
                        this.BeginInvoke(new Handler<System.Drawing.Point>(gridData_OnCursorChanged), new System.Drawing.Point(gridData.Column, gridData.Row));
                    });
                    break;
                case "Value":

                    // The row is saved before any editor opens, so the grid rebuilt after the edit
                    // puts the cursor back on it.
                    _row = gridData.Row;
                    _selection = GetSelectedParameter();
                    if (_selection == null)
                    {
                        return;
                    }
                    // A switch parameter has no value to edit, so Value does nothing for it.
                    if (_selection.IsSwitch())
                    {
                        return;
                    }
                    // The editors are tried in order, and the first one whose conditions match
                    // opens and ends the command. A numeric or identno argument with a value gets
                    // the number pad, a quoted string gets the alpha pad, and a boolean is toggled
                    // in place. Any other argument falls through to the value editor below.
                    if (TpuShowPopupTpuPopupNumPad())
                    {
                        return;
                    }
                    if (TpuShowPopupTpuPopupAlphaPad())
                    {
                        return;
                    }
                    if (ToggleBool())
                    {
                        return;
                    }

                    RobObject robObject = null;
                    RoutineArgument selectedRoutineArgument = GetSelectedRoutineArgument();
                    if (selectedRoutineArgument != null)
                    {
                        // Looks up the object at the start of the argument's text as a reference.
                        // With no RoutineArgument or no object found, Value does nothing further.
                        robObject = _rapidProgram.Module.GetObject(selectedRoutineArgument.TextRange.Start, Destination.Reference);
                    }
                    if (robObject != null)
                    {
                        TpuWndEditValue window = null;
                        // For anything but a reference expression, the editor also gets the module
                        // symbol at the argument's position. A reference expression is edited with
                        // the whole program instead.
                        if (robObject.ExpType != RobExpType.Reference_expression)
                        {
                            window = new TpuWndEditValue(_rapidProgram.Module, robObject, _rapidProgram.Module.GetSymbol(selectedRoutineArgument.TextRange.Start));
                        }
                        else
                        {
                            window = new TpuWndEditValue(_rapidProgram, robObject);
                        }
                        // The tag tells TpuFinishedChildWindow which parameter receives the edited
                        // value.
                        window.Tag = _selection;
                        TpuShowWindowAsInternal(window);
                    }
                    break;
                case "New":
                    TpuShowTpuPopupNewDataDeclaration();
                    break;

                case "Ok":
                    // With DialogResult no longer None, TpuCanCloseWindow does not raise the
                    // question about changed data while the window finishes.
                    DialogResult = DialogResult.OK;
                    TpuFinishWindow();
                    break;
                case "Cancel":
                    DialogResult = DialogResult.Cancel;
                    TpuFinishWindow();
                    break;
            }
        }


        /// <summary>
        /// Opens the shared number pad for a numeric or identno argument that has a value, and
        /// returns true when it did. The pad's range is the full int range.
        /// </summary>
        private bool TpuShowPopupTpuPopupNumPad()
        {
            string value = _instruction.GetValue(_selection);
            if ((_selection.IsNumeric() || _selection.IsIdentno()) && !string.IsNullOrEmpty(value))
                {
                    TpuPopupNumPad popup = TpuPopupNumPad.Instance;
                    popup.Label = _selection.Name;
                    popup.Min = int.MinValue;
                    popup.Max = int.MaxValue;
                    // A non-numeric value is taken as a task variable name, and that variable's
                    // value is shown when it is numeric; otherwise the pad starts at 0. Example:
                    // an argument "reg1" whose variable holds "5" shows 5. After OK,
                    // TpuPopupFinished writes the number itself, so the argument becomes the
                    // literal "5".
                    if (!IsNumber(value))
                    {
                        Variable variable = _rapidProgram.Module.Task.GetVariable(value);
                        if (variable != null)
                        {
                            value = variable.Value;
                        }
                        if (IsNumber(value))
                        {
                            popup.Value = Convert.Convert.ToDouble(value);
                        }
                        else
                        {
                            popup.Value = 0;
                        }
                    }
                    else
                    {
                        popup.Value = Convert.Convert.ToDouble(_instruction.GetValue(_selection));
                    }
                    // The tag carries the parameter to TpuPopupFinished, which writes the entered
                    // number into it.
                    popup.Tag = _selection;
                    TpuShowPopup(popup);
                    return true;
                }
            return false;
        }

        /// <summary>
        /// The pattern accepts an optional sign, optional digits, an optional dot and at least one
        /// final digit. "12", "-0.5" and ".5" match; "5." and "1e3" do not, so such texts are
        /// treated as variable names by the number pad.
        /// </summary>
        private bool IsNumber(string value)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^[-+]?[0-9]*\.?[0-9]+$");
            return regex.IsMatch(value);
        }

        /// <summary>
        /// Toggles a boolean argument that has a value in place, without a popup, writes the result
        /// as "TRUE" or "FALSE" and rebuilds the grid. It returns true when it handled the
        /// argument.
        /// </summary>
        private bool ToggleBool()
        {
            string value = _instruction.GetValue(_selection);
            bool result = false;
            if (_selection.IsBoolean() && !string.IsNullOrEmpty(value))
            {
                Variable variable = _rapidProgram.Module.Task.GetVariable(value);
                // A value starting with "<" is not parsed; it is set to FALSE.
                if (string.IsNullOrEmpty(value) || value.StartsWith("<"))
                {
                    result = false;
                }
                else if (variable != null)
                {
                    result = !Boolean.Parse(variable.Value);
                }
                else
                {
                    // Boolean.Parse ignores case, so a literal "TRUE" or "true" is read as true
                    // and then inverted.
                    result = Boolean.Parse(value);
                    result = !result;
                }

                _instruction.SetValue(_selection, result.ToString().ToUpper());
                Changed = true;
                // Only the rows are rebuilt here. Unlike the command paths, the cursor handler is
                // not posted, because this runs only in the argument view.
                System.Threading.ThreadPool.QueueUserWorkItem(delegate(object e)
                {
                    this.BeginInvoke(new Handler(BuildGrid));
                    this.BeginInvoke(new Handler<Instruction>(AddInstructionToGrid), _instruction);
                });
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens the shared alpha pad only for a string argument whose value starts with a quote,
        /// meaning a literal. A string argument holding a variable name falls through to the later
        /// handlers of the Value command.
        /// </summary>
        private bool TpuShowPopupTpuPopupAlphaPad()
        {
            string value = _instruction.GetValue(_selection);
            if (_selection.IsString() && !string.IsNullOrEmpty(value) && value.StartsWith("\"", StringComparison.OrdinalIgnoreCase))
            {
                TpuPopupAlphaPad popup = TpuPopupAlphaPad.Instance;
                popup.Text = _selection.Name;
                popup.Value = value;
                popup.Tag = _selection;
                TpuShowPopup(popup);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Event handler for TpuFinishedChildWindow
        /// 
        /// </summary>
        protected override void TpuFinishedChildWindow(TpuWindowBase child)
        {
            // Only TpuWndEditValue children are handled. Their result applies only when the Tag
            // set by the Value command is a Parameter and the editor ended with OK.
            base.TpuFinishedChildWindow(child);

            if (child is TpuWndEditValue)
            {
                TpuWndEditValue window = child as TpuWndEditValue;
                Parameter parameter = window.Tag as Parameter;
                if (parameter != null)
                {
                    if (window.DialogResult == DialogResult.OK)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(window.GetValue());
                        
                        // The editor's value text replaces the parameter's value unchanged, and a
                        // rebuild is queued to show it.
                        _instruction.SetValue(parameter, sb.ToString());
                        Changed = true;
                        System.Threading.ThreadPool.QueueUserWorkItem(delegate(object e)
                        {
                            this.BeginInvoke(new Handler(BuildGrid));
                            this.BeginInvoke(new Handler<Instruction>(AddInstructionToGrid), _instruction);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Opens the new-declaration popup with the selected parameter's data type and its current
        /// value. The popup is tagged with the parameter so that TpuPopupFinished can write the new
        /// data name into it.
        /// </summary>
        private void TpuShowTpuPopupNewDataDeclaration()
        {
            // Without a selected argument (e.g. an instruction with none) there is no data type.
            if (GetSelectedParameter() == null)
            {
                return;
            }
            string value = GetSelectedRoutineArgumentValue();

            TpuPopupNewDataDeclaration window = new TpuPopupNewDataDeclaration(_rapidProgram, _rapidProgram.Module.Task, GetSelectedParameter().DatType, value);
            window.Tag = GetSelectedParameter();
            TpuShowPopup(window);
        }

        /// <summary>
        /// Works out the value text for the selected argument in three cases. For a reference
        /// expression, or when no object is found, it returns the instruction's value for the
        /// parameter. For any other object it treats the grid's value text as a module variable
        /// name and returns that variable's value. Example: a row showing "p10", with p10 declared
        /// in the module, returns p10's value text. The InLinePoint action then writes that text
        /// into the argument.
        /// </summary>
        private string GetSelectedRoutineArgumentValue()
        {
            #region try to get selected value
            string value = string.Empty;
            TextPosition pos = TextPosition.Empty;
            RoutineArgument argument = null;
            RobObject robObject = null;
            Parameter parameter = null;

            argument = GetSelectedRoutineArgument();
            if (argument != null)
            {
                robObject = _rapidProgram.Module.GetObject(argument.TextRange.Start, Destination.Reference);
            }

            if (robObject != null  && robObject.ExpType == RobExpType.Reference_expression)
            {
                value = _instruction.GetValue(GetSelectedParameter());
            }
            else if (robObject == null)
            {
                parameter = GetSelectedParameter();
                if (parameter != null)
                {
                    value = _instruction.GetValue(parameter);
                }
            }
            else
            {
                Variable variable = _rapidProgram.Module.GetVariable(GetSelectedValue());
                if (variable != null)
                {
                    value = variable.Value;
                }
            }
            #endregion
            return value;
        }

        private List<Symbol> GetParameterSymbols(Parameter parameter)
        {
            // Returns null when the program, module or task is missing, so no symbol lookup runs.
            if (_rapidProgram == null || _rapidProgram.Module == null || _rapidProgram.Module.Task == null)
            {
                return null;
            }
            return _rapidProgram.Module.Task.GetSymbols(parameter.DatType, SymbolType.Program_Variable | SymbolType.Persistant_Variable | SymbolType.Constant);
        }

        /// <summary>
        /// Event handler for Buttonclick in gridData. 
        /// 
        /// </summary>
        private void gridData_OnEnter()
        {
            #region check for optional parameter
            // The grid may raise OnEnter off the UI thread; the call is re-posted to the UI thread
            // with no argument, as the handler takes none.
            if (InvokeRequired)
            {
                BeginInvoke(new TpuGrid.TpuGrid_OnEnter(gridData_OnEnter));
                return;
            }

            // In the optional view, Enter acts as the Use / Don't use shortcut on the selected row
            // rather than opening a selector.
            if (_optionalInsubMenu)
            {
                OnTpuCommand(Menu.GetItem("Optional.Command"));
                return;
            }


            #endregion
            #region try to get selected value
            string value = string.Empty;
            _selection = GetSelectedParameter();
            if (_selection == null)
            {
                return;
            }
            if (_selection.IsSwitch())
            {
                return;
            }
            // The current value and the object behind the argument are handed to the selector, so
            // it can start from what the argument holds now.
            value = _instruction.GetValue(_selection);

            RobObject robObject = null;
            RoutineArgument argument = GetSelectedRoutineArgument();
            if (argument != null)
            {
                robObject = _rapidProgram.Module.GetObject(argument.TextRange.Start, Destination.Reference);
            }

            #endregion

            TpuPopupSelectSymbol selector = new TpuPopupSelectSymbol(ResourceFolder, _rapidProgram, _selection, robObject, value);
            // The tag carries the parameter to TpuPopupFinished, which applies the chosen symbol
            // or action to it.
            selector.Tag = _selection;
            TpuShowPopup(selector);
        }

        /// <summary>
        /// Used only in the optional view. It relabels the Optional.Command shortcut so it offers
        /// "DontUse" for a parameter in use and "Use" for one that is not.
        /// </summary>
        private void gridData_OnCursorChanged(System.Drawing.Point cursor)
        {
            Parameter parameter = GetSelectedParameter();
            if (parameter == null)
            {
                return;
            }
            if (_optionalInsubMenu)
            {
                if (_instruction.ParametersUsed.IndexOf(parameter) != -1)
                {
                    SetShortcutText("Optional.Command", GetString("DontUse"));
                }
                else
                {
                    SetShortcutText("Optional.Command", GetString("Use"));
                }
            }
        }

        /// <summary>
        /// True while the optional-argument grid is shown. It changes the meaning of Enter, cursor
        /// moves and closing the window.
        /// </summary>
        private bool _optionalInsubMenu = false;
        /// <summary>
        /// set text for a shortcut specified by id to value.
        /// 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        private void SetShortcutText(string id, string value)
        {
            // A missing shortcut ID only leaves the text unchanged.
            TpuShortcut shortcut = Menu.GetItem(id);
            if (shortcut != null)
            {
                shortcut.Text = value;
            }
            shortcut.Invalidate();
        }

        /// <summary>
        /// set shortcut enabled specified by ID
        /// 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        private void SetShortcutEnabled(string id, bool value)
        {
            TpuShortcut shortcut = Menu.GetItem(id);
            if (shortcut != null)
            {
                shortcut.Enabled = value;
            }
        }


        /// <summary>
        /// Get selected parameter
        /// </summary>
        private Parameter GetSelectedParameter()
        {
            // Returns null when the cursor is past the last row or on the header row. Callers
            // treat null as "nothing selected" and do nothing.
            if (gridData.Items.Rows <= gridData.Row)
            {
                return null;
            }
            if (gridData.Row < gridData.RowsHeader)
            {
                return null;
            }
            // The as-cast also yields null when the row's tag is not a Parameter.
            return gridData.Items[0, gridData.Row].Tag as Parameter;
        }

        /// <summary>
        /// Returns the displayed text of the value column for the current row, or null outside the
        /// data rows. GetSelectedRoutineArgumentValue uses it as a variable name.
        /// </summary>
        private string GetSelectedValue()
        {
            if (gridData.Items.Rows <= gridData.Row)
            {
                return null;
            }
            if (gridData.Row < gridData.RowsHeader)
            {
                return null;
            }
            return gridData.Items[1, gridData.Row].Text;
        }

        /// <summary>
        /// Returns the RoutineArgument stored in the value column's tag of the current row. It
        /// returns null outside the data rows or when the tag is missing or of another type.
        /// </summary>
        private RoutineArgument GetSelectedRoutineArgument()
        {
            if (gridData.Items.Rows <= gridData.Row)
            {
                return null;
            }
            if (gridData.Row < gridData.RowsHeader)
            {
                return null;
            }
            return (gridData.Items[1, gridData.Row].Tag == null) ? null
                 : (
                     (gridData.Items[1, gridData.Row].Tag is RoutineArgument)
                     ? gridData.Items[1, gridData.Row].Tag as RoutineArgument
                     : null
                   );
        }

        /// <summary>
        /// get Griditem from a specific parameter name
        /// 
        /// </summary>
        private TpuGrid.TpuGridItem GetGridItem(Parameter parameter)
        {
            if (gridData.Items.Rows <= gridData.RowsHeader)
            {
                return null;
            }
            for (int i = gridData.RowsHeader; i < gridData.Items.Rows; i++)
            {
                if (gridData.Items[0, i].Tag is Parameter &&
                    ((Parameter)gridData.Items[0, i].Tag).Name.Equals(parameter.Name))
                {
                    return gridData.Items[1, i];
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Handles the result of a finished popup.
        /// </summary>
        protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
        {
            // Each popup type is handled by its own branch below. The branches that change the
            // instruction set Changed and queue the same two-step grid rebuild.
            base.TpuPopupFinished(tpuPopup);

            if (tpuPopup is TpuPopupNumPad)
            {
                TpuPopupNumPad popup = tpuPopup as TpuPopupNumPad;
                if (popup != null)
                {
                    // Any result other than OK discards the number entered.
                    if (popup.DialogResult != DialogResult.OK)
                    {
                        return;
                    }
                    Parameter parameter = popup.Tag as Parameter;
                    if (parameter != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        // The number is written back as text through Convert.ToString, replacing
                        // whatever the argument held before, including a variable name.
                        sb.Append(Convert.Convert.ToString(popup.Value));

                        _instruction.SetValue(parameter, sb.ToString());
                        Changed = true;

                        System.Threading.ThreadPool.QueueUserWorkItem(delegate(object e)
                        {
                            this.BeginInvoke(new Handler(BuildGrid));
                            this.BeginInvoke(new Handler<Instruction>(AddInstructionToGrid), _instruction);
                        });
                    }
                }
            }
            else if (tpuPopup is TpuPopupAlphaPad)
            {
                TpuPopupAlphaPad popup = tpuPopup as TpuPopupAlphaPad;
                if (popup != null)
                {
                    if (popup.DialogResult != DialogResult.OK)
                    {
                        return;
                    }
                    Parameter parameter = popup.Tag as Parameter;
                    if (parameter != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(popup.Value);
                        // Quotes are added only where missing, so "abc" and "\"abc\"" both end up
                        // as "\"abc\"". The length check makes an empty text (a lone ") become "".
                        if (parameter.IsString() && !sb.ToString().StartsWith("\""))
                        {
                            sb.Insert(0, "\"");
                        }
                        // Example: an entered abc becomes "abc" after both inserts, while an
                        // entered "abc" already has its quotes and stays as it is.
                        if (parameter.IsString() && (sb.Length < 2 || !sb.ToString().EndsWith("\"")))
                        {
                            sb.Insert(sb.Length, "\"");
                        }
                        
                        _instruction.SetValue(parameter, sb.ToString());
                        Changed = true;

                        System.Threading.ThreadPool.QueueUserWorkItem(delegate(object e)
                        {
                            this.BeginInvoke(new Handler(BuildGrid));
                            this.BeginInvoke(new Handler<Instruction>(AddInstructionToGrid), _instruction);
                        });
                    }
                }
            }
            else if (tpuPopup is TpuPopupSelectSymbol)
            {
                TpuPopupSelectSymbol popup = tpuPopup as TpuPopupSelectSymbol;
                if (popup != null)
                {
                    // Only Cancel is ignored here; any other result goes on to read the selection.
                    if (popup.DialogResult == DialogResult.Cancel)
                    {
                        return;
                    }
                    Parameter parameter = popup.Tag as Parameter;
                    // The selection is either a Symbol, whose name is written into the argument,
                    // or a string naming an action, handled in the else branch.
                    Symbol symbol = popup.Selection as Symbol;
                    if (symbol != null && parameter != null)
                    {
                        _instruction.SetValue(parameter, symbol.Name);
                        Changed = true;

                        System.Threading.ThreadPool.QueueUserWorkItem(delegate(object e)
                        {
                            this.BeginInvoke(new Handler(BuildGrid));
                            this.BeginInvoke(new Handler<Instruction>(AddInstructionToGrid), _instruction);
                        });
                    }
                    else
                    {
                        string action = popup.Selection as string;
                        if (string.IsNullOrEmpty(action))
                        {
                            return;
                        }
                        // "New" opens the data declaration popup for the same selected parameter.
                        if (action.Equals("New", StringComparison.OrdinalIgnoreCase))
                        {
                            TpuShowTpuPopupNewDataDeclaration();
                        }
                        else if (action.Equals("InLinePoint", StringComparison.OrdinalIgnoreCase))
                        {
                            string value = GetSelectedRoutineArgumentValue();
                            if (!string.IsNullOrEmpty(value))
                            {
                                _instruction.SetValue(parameter, value);
                                Changed = true;

                                System.Threading.ThreadPool.QueueUserWorkItem(delegate(object e)
                                {
                                    this.BeginInvoke(new Handler(BuildGrid));
                                    this.BeginInvoke(new Handler<Instruction>(AddInstructionToGrid), _instruction);
                                });
                            }
                        }
                        else if (action.Equals("Abc...", StringComparison.OrdinalIgnoreCase))
                        {
                            // "Abc..." opens the alpha pad with the selector's value. The result
                            // comes back through the AlphaPad branch above, which adds quotes for
                            // string parameters.
                            TpuPopupAlphaPad padPopup = TpuPopupAlphaPad.Instance;
                            padPopup.Text = _selection.Name;
                            padPopup.Value = popup.Value;
                            padPopup.Tag = _selection;
                            TpuShowPopup(padPopup);
                        }
                        else if (action.Equals("TRUE", StringComparison.OrdinalIgnoreCase) ||
                                 action.Equals("FALSE", StringComparison.OrdinalIgnoreCase))
                        {
                            var value = action;
                            if (!string.IsNullOrEmpty(value))
                            {
                                _instruction.SetValue(parameter, value);
                                Changed = true;

                                System.Threading.ThreadPool.QueueUserWorkItem(delegate(object e)
                                {
                                    this.BeginInvoke(new Handler(BuildGrid));
                                    this.BeginInvoke(new Handler<Instruction>(AddInstructionToGrid), _instruction);
                                });
                            }
                        }
                    }
                }
            }
            else if (tpuPopup is TpuPopupMessage)
            {
                TpuPopupMessage popup = tpuPopup as TpuPopupMessage;
                // Answer to the question from TpuCanCloseWindow. Yes keeps the changes and No
                // discards them, and both finish the window. Any other answer leaves the window
                // open.
                switch (popup.Result)
                {
                    case Buttons.Yes:
                        DialogResult = DialogResult.OK;
                        TpuFinishWindow();
                        break;
                    case Buttons.No:
                        DialogResult = DialogResult.Cancel;
                        TpuFinishWindow();
                        break;
                }
            }
            else if (tpuPopup is TpuPopupNewDataDeclaration)
            {
                TpuPopupNewDataDeclaration popup = tpuPopup as TpuPopupNewDataDeclaration;
                if (popup != null && popup.DialogResult == DialogResult.OK)
                {
                    uint returnCode = UInt32.MinValue;
                    // The declaration is created first, and a non-Ok return code is shown to the
                    // operator on the UI thread, with the argument left unchanged.
                    returnCode = popup.CreateNewDataDeclaration();
                    if (returnCode != (uint)RobReturnCodes.Ok)
                    {
                        this.BeginInvoke(new Handler<uint>(TpuShowRobReturnCode), returnCode);
                        return;
                    }
                    Parameter item = popup.Tag as Parameter;
                    if (item != null)
                    {
                        // The new name is written into the argument only when the module now finds
                        // a variable by that name.
                        Variable variable = _rapidProgram.Module.GetVariable(popup.DataTemplate.Name);
                        if (variable != null)
                        {
                            _instruction.SetValue(item, popup.DataTemplate.Name);
                            Changed = true;

                            System.Threading.ThreadPool.QueueUserWorkItem(delegate(object e)
                            {
                                this.BeginInvoke(new Handler(BuildGrid));
                                this.BeginInvoke(new Handler<Instruction>(AddInstructionToGrid), _instruction);
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Custom Cancel function of tpu window - 
        /// to be overruled if some action is to be taken when dialog is aborted.
        /// 
        /// </summary>
        public override bool TpuCanCloseWindow()
        {
            // While the optional view is shown, closing is refused and a Cancel key is passed to
            // the application instead.
            if (_optionalInsubMenu)
            {
                m_iTpuApplication.TpuKeyDown(new TpuKeyEventArgs(enumKeys.Cancel));
                return false;
            }
            // Unsaved changes with no decision yet bring up a Yes/No/Cancel question with Yes as
            // default, and the close is refused for now. The answer is acted on in the
            // TpuPopupMessage branch of TpuPopupFinished.
            if (DialogResult == DialogResult.None && Changed)
            {
                TpuPopupMessage messageBox = new TpuPopupMessage(GetString("AskForInstructionHasChanged"), Buttons.Yes | Buttons.No | Buttons.Cancel, Buttons.Yes);
                TpuShowPopup(messageBox);
                return false;
            }
            return base.TpuCanCloseWindow();
        }

        /// <summary>
        /// Apply changes after DialogResult.OK. This function updates the connecting module 
        /// with the current changes in the Instruction property.
        /// </summary>
        /// <returns>RAPID Response code.</returns>
        public uint ApplyChanges()
        {
            // Replaces the instruction in the program with the current text of _instruction and
            // returns the program's response code.
            return _rapidProgram.Replace(_instruction.ToString());
        }

        /// <summary>
        /// The single working copy of the instruction. It stays null until TpuInitializeData
        /// creates it, every edit path writes into it, and ApplyChanges reads it back.
        /// </summary>
        private Instruction _instruction = null;
        public Instruction Instruction
        {
            get
            {
                return _instruction;
            }
        }

        public RobObject RobObject
        {
            get
            {
                return _robObject;
            }
        }

        /// <summary>
        /// The currently _selected row in the grid
        /// </summary>
        Parameter _selection = null;

        #region [Generated Code]

        /// <summary>
        /// Clean up any resources being used.
        /// 
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer's component container is disposed only on an explicit Dispose, before
            // the base class releases the rest.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// 
        /// </summary>
        private void InitializeComponent()
        {
            this.gridData = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid();
            this.lblCurrentInstruction = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.SuspendLayout();
            // 
            // gridData
            // 
            this.gridData.BackColor = System.Drawing.Color.White;
            this.gridData.Background = System.Drawing.Color.White;
            this.gridData.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.gridData.Column = 0;
            this.gridData.ColumnsHeader = 0;
            this.gridData.DoubleBuffered = true;
            this.gridData.Location = new System.Drawing.Point(0, 30);
            this.gridData.Name = "gridData";
            this.gridData.Row = 0;
            this.gridData.RowsHeader = 1;
            this.gridData.ScrollBars = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuScrollableControlBase.enumScrollBars.None;
            this.gridData.Size = new System.Drawing.Size(320, 162);
            this.gridData.TabIndex = 1;
            this.gridData.Transparent = false;
            this.gridData.WholeLineSelection = true;
            this.gridData.OnEnter += new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid.TpuGrid_OnEnter(this.gridData_OnEnter);
            this.gridData.OnCursorChanged += new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid.TpuGrid_OnCursorChanged(this.gridData_OnCursorChanged);
            // 
            // lblCurrentInstruction
            // 
            this.lblCurrentInstruction.Alignment = System.Drawing.StringAlignment.Near;
            this.lblCurrentInstruction.BackColor = System.Drawing.Color.White;
            this.lblCurrentInstruction.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.lblCurrentInstruction.DoubleBuffered = false;
            this.lblCurrentInstruction.LineAlignment = System.Drawing.StringAlignment.Near;
            this.lblCurrentInstruction.Location = new System.Drawing.Point(0, 5);
            this.lblCurrentInstruction.Name = "lblCurrentInstruction";
            this.lblCurrentInstruction.Size = new System.Drawing.Size(320, 20);
            this.lblCurrentInstruction.TabIndex = 0;
            this.lblCurrentInstruction.Text = "-";
            this.lblCurrentInstruction.Transparent = true;
            // 
            // TpuWndChangeInstruction
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblCurrentInstruction);
            this.Controls.Add(this.gridData);
            this.Name = "TpuWndChangeInstruction";
            this.Size = new System.Drawing.Size(320, 192);
            this.ResumeLayout(false);

        }


        /// <summary>
        /// Grid with argument names in column 0 and values or status in column 1. Its tags link
        /// each row to its Parameter and RoutineArgument.
        /// </summary>
        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid gridData;

        /// <summary>
        /// Shows the full instruction text in the argument view, and the argument's program text in
        /// the optional view.
        /// </summary>
        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel lblCurrentInstruction;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #endregion
    }
}
