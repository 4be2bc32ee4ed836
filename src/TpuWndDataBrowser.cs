/*
 * Shows the RAPID data instances of one data type in a three-column grid of name, value and
 * module, and lets the user edit, create, delete and save them. TpuActivate builds the empty grid
 * and a DataBrowserController, TpuInitializeData fills the grid, and TpuInitializeDataFinished
 * re-enables the view; later reloads go through LoadVariables, queued as jobs or posted with
 * BeginInvoke. BuildGrid posts one AddItem per variable and then FinishedLoading, which restores a
 * selection and updates the shortcut bar. Each data row carries its Variable in the column 0 tag
 * and its Module in the column 2 tag, and the command, cursor and popup handlers read the
 * selection back through those tags. Confirmation popups are told apart in TpuPopupFinished by
 * their class and by the type of their Tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Resources;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;
using DRAVEVIO.Robotics.Paint.TPU.Screens.RobotBase;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint;
using DRAVEVIO.Robotics.Paint.IO;
using DRAVEVIO.Robotics.Paint.Drawing;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;
using Module = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module;
using Variable = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Variable;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    /// <summary>
    /// Summary description for TpuWndDataBrowser.
    /// </summary>
    public partial class TpuWndDataBrowser : TpuWindowBaseRobot
    {
        /// <summary>
        /// Type shown when the window opens; the constructor copies it into _dataType, which the
        /// data type selection popup later replaces.
        /// </summary>
        private const string _DefaultType = "tooldata";
        /// <summary>
        /// Currently browsed data type, shown in lblDataTypeValue and passed to every variable
        /// lookup; it is compared ignoring case against the modifyers' type names.
        /// </summary>
        private string _dataType;
        /// <summary>
        /// Created anew on each TpuActivate and set to null in TpuDeactivate, so the methods that
        /// use it rely on the window being active.
        /// </summary>
        private DataBrowserController _dataBrowserController = null;
        /// <summary>
        /// Built once by BuildImageList; the ImageIndex values set in AddItem refer to its image
        /// order.
        /// </summary>
        private ImageList _imageList = null;
        /// <summary>
        /// Filled in TpuInitialize from the "Modifyers" configuration attribute; FinishedLoading
        /// uses it to show "Edit.Define", and OnTpuCommand hands the selected variable to the first
        /// matching entry.
        /// </summary>
        private List<IDataModifyer> _modifyers = new List<IDataModifyer>();

        #region TPU windows Constructor/Destructor
        /// <summary>
        /// TpuWndDataBrowser constructor.
        /// </summary>
        public TpuWndDataBrowser()
        {
            // The designer setup must run first so gridData and the labels exist before anything
            // touches them.
            InitializeComponent();
            _dataType = _DefaultType;
            if (Controller != null)
            {
                // Both accessibility handlers are built from Controller, so they are registered
                // only when a controller is present; without one the window gets neither.
                AddAccessibilityHandler(new AccessibilityRestrictorControllerState(Controller, ControllerState.Stop));
                AddAccessibilityHandler(new AccessibilityControllerMode(Controller, ControllerMode.Auto));
            }
        }
        #endregion

        protected override bool TpuInitialize(ITpuApplication iTpuApplication, XmlNode xmlConfiguration)
        {
            // A failing base initialization stops here and the modifyer list stays empty.
            if (!base.TpuInitialize(iTpuApplication, xmlConfiguration))
                return false;         

            XmlElement xmlElement = xmlConfiguration as XmlElement;
            if ((xmlElement != null) && xmlElement.HasAttribute("Modifyers"))
            {
                // The attribute is a ';'-separated list of names; for "A;;B" the split yields "A",
                // "" and "B", and the empty middle entry is skipped below.
                string modifyers = xmlElement.Attributes["Modifyers"].Value;
                IDataModifyer modifyer = null;
                foreach (string modifyerName in modifyers.Split(';'))
                {
                    if (modifyerName.Length > 0)
                    {
                        // Each name is resolved through the application's DataManager; names that
                        // yield null are dropped, and a name listed twice is added twice.
                        modifyer = iTpuApplication.DataManager.GetObject<IDataModifyer>(modifyerName);
                        if (modifyer != null)
                            _modifyers.Add(modifyer);
                    }
                }
            }
            // Returns true whether or not the attribute was present, so a missing or empty list
            // only means no type gets "Edit.Define".
            return true;
        }


        #region TPU Window Overload methods
        /// <summary>
        /// Called when the TPU window and all its child controls have been
        /// successfully initialized. The initialization is performed by the TPU
        /// infrastructure before the window becomes visible.
        /// </summary>
        protected override void TpuActivate()
        {
            base.TpuActivate();
            // A fresh controller per activation pairs with TpuDeactivate setting it to null, so no
            // controller instance is kept across a deactivation.
            _dataBrowserController = new DataBrowserController(Controller);
            // The view stays disabled until TpuInitializeDataFinished, after the data has been
            // loaded.
            EnableView(false);
            try
            {
                // Build the image list
                BuildImageList();

                // Clear the data grid
                gridData.Items.Clear();

                // Setup default grid
                gridData.Items.SetSize(3, 1);

                // Row 0 is the single header row (RowsHeader is 1 in the designer), so data rows
                // start at index 1.
                gridData.Items[0, 0].Text = GetString("Name");
                gridData.Items[1, 0].Text = GetString("Value");
                gridData.Items[2, 0].Text = GetString("Module");

                // Setup default column width
                gridData.Items.GetColumnInfo(0).Width = 100;
                gridData.Items.GetColumnInfo(2).Width = 100;
                // Column 1 takes whatever width is left after the two fixed 100-pixel columns;
                // with the designer width of 314 it gets 314 - 200 = 114.
                gridData.Items.GetColumnInfo(1).Width = gridData.Width - (gridData.Items.GetColumnInfo(0).Width + gridData.Items.GetColumnInfo(2).Width);

                // Shows the type before the variables arrive, so the label is right even while the
                // grid is still empty.
                lblDataTypeValue.Text = _dataType;

                gridData.TpuInvalidate();
            }
            catch (Exception error)
            {
                // Any failure while setting up the grid is only logged; activation carries on with
                // whatever was set up.
                Log.Exception(error);
            }
        }

        private void BuildImageList()
        {
            try
            {
                // Don't rebuild the image list if it alredy exist
                if (_imageList != null)
                    return;

                // The list is created only on the first call; later activations reuse it and
                // return above.
                _imageList = new ImageList();
                _imageList.ImageSize = new Size(24, 24);

                // Load image and insert it into the list.			
                _imageList.Images.Add(new Bitmap(ResourceFolder + "Variable16.gif"));
                // Insert order fixes the indexes: 0 for variable, 1 for constant, 2 for
                // persistent, matching the switch in AddItem.
                _imageList.Images.Add(new Bitmap(ResourceFolder + "Constant16.gif"));
                _imageList.Images.Add(new Bitmap(ResourceFolder + "Persistent16.gif"));

                // The grid gets the list only after all three images have loaded; a missing file
                // throws, is logged, and the grid is left without it.
                gridData.ImageList = _imageList;
            }
            catch (Exception error)
            {
                Log.Exception(error);
            }
        }

        /// <summary>
        /// Fetches the variables of the current type from the controller created in TpuActivate and
        /// hands them to BuildGrid with the waiting message on and no row to select.
        /// </summary>
        protected override object TpuInitializeData()
        {
            base.TpuInitializeData();

            List<Variable> variables = _dataBrowserController.GetVariables(_dataType);
            this.BuildGrid(variables, true, "");

            // No data object is passed on; TpuInitializeDataFinished only enables the view.
            return null;
        }

        protected override void TpuInitializeDataFinished(object data)
        {
            base.TpuInitializeDataFinished(data);
            // Re-enables the view that TpuActivate disabled.
            EnableView(true);
        }


        /// <summary>
        /// Called when the TPU window is going to be deactivated by the TPU framework.
        /// If possible, controller resources like RAPID data instances should be stored
        /// locally in the TPU window object to be able to be released here. It is recommended
        /// that TpuDectivate release the controller resources rather than Dispose.
        /// </summary>
        protected override void TpuDeactivate()
        {
            base.TpuDeactivate();
            // Drops the controller; the next TpuActivate creates a new one before data is loaded
            // again.
            _dataBrowserController = null;

            // Clear the data grid
            gridData.Items.Clear();
        }
        #endregion

        /// <summary>
        /// Fills the grid from a variable list by posting the grid changes to the UI thread with
        /// BeginInvoke, in the order truncate, one AddItem per variable, then FinishedLoading with
        /// the row name to select. showMessage only matters for a non-empty list, and selection
        /// must not be null because FinishedLoading reads its length.
        /// </summary>
        void BuildGrid(List<Variable> variables, bool showMessage, string selection)
        {
            try
            {
                if (showMessage && (variables != null) && (variables.Count > 0))
                {
                    // No waiting message for a null or empty list, since no rows follow.
                    TpuShowWaitingMessage();
                }

                // Truncating to RowsHeader keeps only the header row, and because it is posted
                // first it runs before the AddItem calls posted below.
                BeginInvoke(new Handler<int>(gridData.Items.TruncRows), gridData.RowsHeader);

                if ((variables != null) && (variables.Count > 0))
                {
                    // Sorts the caller's list in place, so rows appear in the order the Variable
                    // comparison defines.
                    variables.Sort();

                    Module module = null;
                    string moduleName = null;
                    foreach (Variable variable in variables)
                    {
                        // The module is looked up once per variable, so a module shared by many
                        // variables is fetched each time.
                        module = _dataBrowserController.GetModule(variable.Module);
                        // A module with unsaved changes is shown with a trailing star, so "MyMod"
                        // becomes "MyMod*"; the Save shortcut is enabled by the same IsChanged
                        // test.
                        moduleName = module.Name;
                        if (module.IsChanged)
                            moduleName += "*";

                        // The value text is produced here, before posting, and the Module object
                        // goes along as the tag that GetModuleFromSelectedItem later reads from
                        // column 2.
                        BeginInvoke(new Handler<Variable, string, string, string, object>(AddItem), variable, variable.Name, variable.Value.ToString(), moduleName, module);
                    }
                }
                else
                {
                    // With nothing to add, the grid is only repainted so the truncation shows.
                    BeginInvoke(new Handler(gridData.Invalidate));
                }

                // Posted last so it runs after every AddItem and sees the complete set of rows.
                BeginInvoke(new Handler<string>(FinishedLoading), selection);

                if (showMessage && (variables != null) && (variables.Count > 0))
                {
                    // Hides the message shown at the start, under the same condition.
                    TpuHideMessage();
                }
            }
            catch (Exception error)
            {
                Log.Exception(error);
            }
        }

        /// <summary>
        /// Appends one data row on the UI thread: column 0 gets the name, a symbol-kind icon and
        /// the Variable as tag, column 1 the value text, column 2 the module text and the module
        /// object as tag.
        /// </summary>
        void AddItem(Variable variable, string name, string value, string module, object tag)
        {
            try
            {
                // Add a row
                int row = gridData.Items.AddRow() - 1;
                // AddRow's result minus one is used as the index of the new row, so with only the
                // header present the first variable lands in row 1.
                gridData.Items[0, row].Text = name;
                // This tag is what GetVariable reads back for editing, deleting and "Edit.Define".
                gridData.Items[0, row].Tag = variable;

                // The image index follows the order in which BuildImageList added the images.
                switch (variable.DefinitionType)
                {
                    case RobSymbolType.Variable:
                        gridData.Items[0, row].ImageIndex = 0;
                        break;

                    case RobSymbolType.Constant:
                        gridData.Items[0, row].ImageIndex = 1;
                        break;

                    case RobSymbolType.Persistent:
                        gridData.Items[0, row].ImageIndex = 2;
                        break;

                    default:
                        // Any other symbol kind gets -1, which points at no image in the list.
                        gridData.Items[0, row].ImageIndex = -1;
                        break;

                }
                gridData.Items[1, row].Text = value;
                gridData.Items[2, row].Text = module;
                gridData.Items[2, row].Tag = tag;
                // Read-only variables are drawn grey in all three columns.
                if (variable.ReadOnly)
                {
                    gridData.Items[0, row].Color = Color.Gray;
                    gridData.Items[1, row].Color = Color.Gray;
                    gridData.Items[2, row].Color = Color.Gray;
                }
                // Repaints after every row, so the grid fills in as the posted calls run.
                gridData.Invalidate();
            }
            catch (Exception error)
            {
                Log.Exception(error);
            }
        }

        /// <summary>
        /// Runs on the UI thread after all rows are added: selects the row named by selection,
        /// moves a row index past the end back to row 1 (for example row 5 after a reload to 3
        /// rows), calls the cursor handler directly so Save follows the resulting row, and sets up
        /// "Edit.Define".
        /// </summary>
        void FinishedLoading(string selection)
        {
            try
            {
                // An empty selection keeps the current row; otherwise the first data row whose
                // name matches ignoring case is selected, and no match also leaves the row as it
                // was.
                if (selection.Length > 0)
                {
                    // The search starts at RowsHeader so the header text in row 0 can never match.
                    for (int row = gridData.RowsHeader; row < gridData.Items.Rows; row++)
                    {
                        if (gridData.Items[0, row].Text.Equals(selection, StringComparison.OrdinalIgnoreCase))
                        {
                            gridData.Row = row;
                            break;
                        }
                    }
                }

                // Check if the row is more than the total rows that is visible
                if (gridData.Row > (gridData.Items.Rows - 1) && gridData.Items.Rows > 0)
                    gridData.Row = 1;

                // trigger cursor moved
                gridData_OnCursorChanged(new Point(gridData.Column, gridData.Row));

                // "Edit.Define" starts disabled and hidden, and is turned on only when a
                // configured modifyer's type name equals the browsed type ignoring case.
                TpuShortcutBar.TpuShortcut shortcut = Menu.GetItem("Edit.Define");
                if (shortcut != null)
                {
                    shortcut.Enabled = false;
                    shortcut.Visible = false;
                    foreach (IDataModifyer modifyer in _modifyers)
                    {
                        if (modifyer.DataTypeName.Equals(_dataType, StringComparison.OrdinalIgnoreCase))
                        {
                            shortcut.Enabled = true;
                            shortcut.Visible = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                Log.Exception(error);
            }
        }


        /// <summary>
        /// Handles the grid's OnEnter event: after the user-grant check it opens a TpuWndEditValue
        /// for the selected variable, and TpuFinishedChildWindow applies the edit when that window
        /// closes with OK.
        /// </summary>
        private void gridData_OnEnter()
        {
            // Users without the "UAS_RAPID_CURRVALUE" grant get a warning naming that grant and no
            // editor opens.
            if (!Controller.UAS.CheckUserGrant("UAS_RAPID_CURRVALUE"))
            {               
                TpuShowMessage(String.Format(GetString("UasNotGranted"), "UAS_RAPID_CURRVALUE"), enumIndicatorType.Warning);           
                return;
            }
            Variable variable = GetVariable();
            if (variable != null)
            {
                // Both tags of the row are needed; a row without a Module tag in column 2 opens
                // nothing.
                Module module = this.GetModuleFromSelectedItem();
                if (module == null)
                    return;

                // The value object is fetched through the controller for the row's module and
                // handed to the editor together with the variable's symbol.
                RobObject value = _dataBrowserController.GetRobObject(variable, module);
                TpuShowWindowAsInternal(new TpuWndEditValue(module, value, variable.RobSymbol));
            }
        }

        /// <summary>
        /// Handle cursor moved events on the data grid
        /// </summary>
        /// <param name="cursor">The new cursor position</param>
        private void gridData_OnCursorChanged(Point cursor)
        {
            // Get the current set of operations
            TpuShortcutBar.TpuShortcut save = null;
            // Menu may be null, in which case there is no Save item to update.
            if (Menu != null)
                save = Menu.GetItem("Save");

            // Can the data on the current collumn and row be saved
            Module module = GetModuleFromSelectedItem();

            // Yes, if it's an module and its changed
            if (save != null)
                save.Enabled = module != null && module.IsChanged;           
        }


        /// <summary>
        /// Returns the Module stored in column 2 of the current row, or null when there is no item
        /// or its tag is not a Module.
        /// </summary>
        private Module GetModuleFromSelectedItem()
        {
            TpuGrid.TpuGridItem gridItem = null;
            if (gridData != null && gridData.Items != null)
                gridItem = gridData.Items[2, gridData.Row];

            if (gridItem == null)
                return null;

            return (gridItem.Tag) as Module;
        }

        /// <summary>
        /// Returns the Variable tag from column 0 of the current row, or null when the item is
        /// missing or holds no Variable.
        /// </summary>
        private Variable GetVariable()
        {
            TpuGrid.TpuGridItem gridItem = gridData.Items[0, gridData.Row];
            if (gridItem == null)
                return null;

            return (gridItem.Tag) as Variable;
        }


        /// <summary>
        /// Shortcut-bar commands; the base class handles each command first, then this switch.
        /// Popups opened here finish in TpuPopupFinished, where the popup's class and Tag pick the
        /// follow-up.
        /// </summary>
        public override void OnTpuCommand(TpuShortcutBar.TpuShortcut sender)
        {
            try
            {
                // Let the base class handle it first
                base.OnTpuCommand(sender);

                switch (sender.ID)
                {
                    // Ask before saving the selected module
                    case "Save":
                        {
                            // Save applies to the module of the selected row; without one nothing
                            // happens.
                            Module module = GetModuleFromSelectedItem();
                            if (module == null)
                                return;

                            // The module goes into the popup's Tag so TpuPopupFinished treats the
                            // answer as a save confirmation.
                            TpuPopupMessage tpuPopup = new TpuPopupMessage(String.Format(GetString("AreYouSureYouWantToSave"), module.Name), Buttons.YesNo, Buttons.No, module);
                            TpuShowPopup(tpuPopup);
                            break;
                        }

                    // Toggle between used or all data types
                    case "DataTypes.Used":
                    // Both entries show the same selection popup and differ only in the list
                    // offered: the used data types or all data types from the controller.
                    case "DataTypes.All":
                        {
                            try
                            {
                                List<string> dataTypes = new List<string>();
                                if (sender.ID == "DataTypes.Used")
                                    dataTypes.AddRange(_dataBrowserController.GetUsedDataTypes());
                                else
                                    dataTypes.AddRange(_dataBrowserController.GetAllDataTypes());
                                // Sorted with the default string comparison before being offered.
                                dataTypes.Sort();

                                TpuPopupSelect tpuSelect = new TpuPopupSelect(GetString("SelectDataType"), dataTypes);
                                // The current type is preselected; TpuPopupFinished reloads only
                                // if the user confirms with OK.
                                tpuSelect.Selection = _dataType;

                                TpuShowPopup(tpuSelect);
                            }
                            catch (Exception error)
                            {
                                Log.Exception(error);
                            }
                            break;
                        }
                    // Check new datadeclarion option
                    case "New":
                        {
                            // New declarations go into the first writable module of the
                            // controller's task; with none, the command does nothing.
                            Module module = _dataBrowserController.Task.GetFirstWritableModule();
                            if (module == null) { return; }

                            // Create new decleration
                            RapidDecleration declate = new RapidDecleration(module);
                            // The popup is seeded with the current type; the declaration is
                            // created in TpuPopupFinished after OK.
                            TpuPopupNewDataDeclaration tpuPopupNew = new TpuPopupNewDataDeclaration(declate, module.Task, _dataType, null);

                            // Show the new pouup dialog
                            TpuShowPopup(tpuPopupNew);
                            break;
                        }

                    // Check delete data and then the yes button
                    case "Edit.Delete":
                        {
                            // Delete applies to the selected row's variable and only asks here;
                            // the deletion itself starts from TpuPopupFinished.
                            Variable variable = GetVariable();
                            if (variable == null)
                                return;

                            // The Variable as Tag marks this popup as a delete confirmation.
                            TpuPopupMessage tpuPopup = new TpuPopupMessage(String.Format(GetString("AreYouSureYouWantToDelete"), variable.Name), Buttons.YesNo, Buttons.No, variable);
                            TpuShowPopup(tpuPopup);
                            break;
                        }

                    // Edit all data of the selected type
                    case "Edit.Define":
                        {
                            // Only the first modifyer whose type name matches the variable's type
                            // ignoring case is called; with no match nothing happens.
                            Variable variable = GetVariable();
                            if (variable == null)
                                return;

                            foreach (IDataModifyer modifyer in _modifyers)
                            {
                                if (variable.Type.Equals(modifyer.DataTypeName, StringComparison.OrdinalIgnoreCase))
                                {
                                    modifyer.Modify(this, variable);
                                    break;
                                }
                            }
                            break;
                        }

                    // Refresh is the same as select new data type
                    case "Refresh":
                        {
                            // Same reload as after choosing a data type, with the type left
                            // unchanged.
                            RefreshVariables();
                            break;
                        }
                }
            }
            catch (Exception error)
            {
                Log.Exception(error);
            }
        }

        /// <summary>
        /// Empties the data rows at once and queues LoadVariables with no selection, so
        /// FinishedLoading keeps the current row or moves it back to row 1.
        /// </summary>
        private void RefreshVariables()
        {
            gridData.Items.TruncRows(gridData.RowsHeader);
            QueueJob(new WorkHandler(LoadVariables), null);
        }

        /// <summary>
        /// Reloads the current type from ActiveTask and rebuilds the grid; a string argument names
        /// the row to select afterwards, anything else selects nothing, and the busy message is
        /// hidden at the end.
        /// </summary>
        private void LoadVariables(object selection)
        {
            try
            {
                // The is-test is already false for null, so null and non-string values both take
                // the empty-selection branch.
                if (selection != null && selection is string)
                {
                    BuildGrid(ActiveTask.GetVariables(_dataType), true, selection as string);
                }
                else
                {
                    BuildGrid(ActiveTask.GetVariables(_dataType), true, String.Empty);
                }

                TpuHideMessage();
            }
            catch (Exception error)
            {
                Log.Exception(error);
            }
        }

        /// <summary>
        /// Handles each popup this window opens, checked in turn by class: data type selection, new
        /// declaration, then messages, whose Tag tells a save (Module), a delete (Variable) or the
        /// answer to the "PPWillBeLost" warning (the first delete popup) apart.
        /// </summary>
        protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
        {
            try
            {
                base.TpuPopupFinished(tpuPopup);


                // Check data type selection result
                TpuPopupSelect tpuSelect = tpuPopup as TpuPopupSelect;
                if (tpuSelect != null)
                {
                    if (tpuSelect.DialogResult == DialogResult.OK)
                    {
                        // Only OK changes the type; the label is updated and the rows are emptied
                        // before the reload is queued.
                        _dataType = tpuSelect.Selection as string;
                        lblDataTypeValue.Text = _dataType;

                        gridData.Items.TruncRows(gridData.RowsHeader);
                        QueueJob(new WorkHandler(LoadVariables), null);
                    }
                    return;
                }

                // Check new datadeclaration yes or no popup result
                TpuPopupNewDataDeclaration tpuPopupNewDataDeclaration = tpuPopup as TpuPopupNewDataDeclaration;
                // A cancelled declaration popup falls through to the return without reloading.
                if (tpuPopupNewDataDeclaration != null)
                {
                    if (tpuPopupNewDataDeclaration.DialogResult == DialogResult.OK)
                    {
                        // The declaration is created on a thread-pool thread so the UI thread
                        // stays free while it runs; a failure is logged. LoadVariables is then
                        // marshalled back with the new name as the selection, so after the reload
                        // the new declaration's row is selected, and it hides the busy message.
                        ThreadPool.QueueUserWorkItem((obj) =>
                        {
                            TpuShowMessage(GetString("Busy"));
                            try
                            {
                                tpuPopupNewDataDeclaration.CreateNewDataDeclaration();
                            }
                            catch (Exception error)
                            {
                                Log.Exception(error);
                            }
                            BeginInvoke(new Handler<object>(LoadVariables), tpuPopupNewDataDeclaration.DataTemplate.Name);
                        });
                    }
                    return;
                }

                // check delete yes or no popup
                TpuPopupMessage tpuMessage = tpuPopup as TpuPopupMessage;
                if (tpuMessage != null)
                {
                    // Check save option
                    if (tpuMessage.Tag is Module)
                    {
                        // Only Yes saves; No ends here without a change.
                        if (tpuMessage.Result == Buttons.Yes)
                        {
                            Module module = tpuMessage.Tag as Module;
                            if (module == null)
                                return;

                            // Sync first
                            if (!module.GetSyncPersStatus())
                                module.SynchronizePersistent();

                            // Get path
                            string path = string.Empty;
                            // Persistent data was synchronized just above when GetSyncPersStatus
                            // reported false; if GetFullPath throws, the failure is logged and
                            // path stays empty, which leads to the failure message without calling
                            // Save.
                            try
                            {
                                path = module.GetFullPath();
                            }
                            catch (Exception error)
                            {
                                Log.Exception(error);
                            }
                            // Success needs both a path and a Save return code equal to
                            // RobReturnCodes.Ok; the failure message shows the module name and the
                            // path, which may be empty.
                            if (!string.IsNullOrEmpty(path) && module.Save(path) == (uint)RobReturnCodes.Ok)
                            {
                                TpuShowMessage(string.Format(GetString("ModuleSaved"), module.Name), enumIndicatorType.OK);

                                // Reload variables
                                gridData.Items.TruncRows(gridData.RowsHeader);
                                // Reloaded so the star after the module name and the Save state
                                // match the saved module.
                                QueueJob(new WorkHandler(LoadVariables), null);
                            }
                            else
                            {
                                TpuShowMessage(string.Format(GetString("FailedToSaveModule"), module.Name, path), enumIndicatorType.Warning);
                            }
                        }
                        return;
                    }

                    // Check delete option
                    if (tpuMessage.Tag != null && tpuMessage.Tag is Variable)
                    {
                        if (tpuMessage.Result == Buttons.Yes)
                        {
                            // When IsPPSet reports true, a second popup asks before deleting; this
                            // popup becomes its Tag so the variable can be found again.
                            if (_dataBrowserController.IsPPSet())
                            {
                                TpuShowPopup(new TpuPopupMessage(GetString("PPWillBeLost"), Buttons.YesNo, Buttons.No, tpuMessage));
                            }
                            else
                            {
                                // Without that warning the delete runs as a queued job with dropPP
                                // false.
                                QueueJob(new WorkHandler(DeleteDataType), tpuPopup.Tag);
                            }
                        }
                        return;
                    }

                    // User responds to pp set info
                    if (tpuMessage.Tag != null && tpuMessage.Tag is TpuPopupMessage && tpuMessage.Result == Buttons.Yes)
                    {
                        // The inner popup's Tag is the Variable from the first confirmation; the
                        // forced delete runs on a thread-pool thread with dropPP true.
                        TpuPopupMessage deleteDataPopup = tpuMessage.Tag as TpuPopupMessage;

                        ThreadPool.QueueUserWorkItem(_ =>
                        {
                            DeleteDataTypeForce(deleteDataPopup.Tag, true);
                        });
                    }
                    // Messages with any other Tag, or a No to the warning, end here.
                    return;
                }
            }
            catch (Exception error)
            {
                Log.Exception(error);
            }
        }

        /// <summary>
        /// When the value editor closes with OK its changes are applied and the grid reloaded;
        /// other child windows or results only reach the base class.
        /// </summary>
        protected override void TpuFinishedChildWindow(TpuWindowBase child)
        {
            base.TpuFinishedChildWindow(child);

            // Check modified value
            TpuWndEditValue editValueWindow = child as TpuWndEditValue;
            if (editValueWindow != null)
            {
                if (editValueWindow.DialogResult == DialogResult.OK)
                {
                    editValueWindow.ApplyChanges();
                    QueueJob(new WorkHandler(LoadVariables), null);
                }
            }
        }

        /// <summary>
        /// Job entry point for a delete confirmed without the warning; passes dropPP as false.
        /// </summary>
        public void DeleteDataType(object tag)
        {
            DeleteDataTypeForce(tag, false);
        }

        /// <summary>
        /// Deletes the variable through the controller; on RobReturnCodes.Ok the rows are cleared
        /// on the UI thread and a reload is queued, otherwise the return code is shown on the UI
        /// thread. It can run on a thread-pool thread, which is why grid and message changes go
        /// through BeginInvoke.
        /// </summary>
        public void DeleteDataTypeForce(object tag, bool dropPP)
        {
            try
            {
                Variable variable = tag as Variable;
                uint returnCode = _dataBrowserController.DeleteDataType(variable, dropPP);
                if (returnCode == (uint)RobReturnCodes.Ok)
                {
                    BeginInvoke(new Handler(() => { gridData.Items.TruncRows(gridData.RowsHeader); }));
                    QueueJob(new WorkHandler(LoadVariables), null);
                }
                else
                {
                    BeginInvoke(new Handler<uint>(TpuShowRobReturnCode), returnCode);
                }
            }
            catch (Exception error)
            {
                Log.Exception(error);
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
