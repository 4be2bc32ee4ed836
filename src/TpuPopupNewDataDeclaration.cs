/*
 * Shows a popup for declaring new RAPID data of a given type in a writable module of a task, then
 * inserts the finished declaration into either a RapidProgram or a RapidDecleration. On activation
 * it fills the scope and storage lists and loads the task's writable modules on a thread-pool
 * thread. It then marshals the module list back to the UI and preselects the starting module.
 * Choosing a module generates a DataTemplate on a worker thread and applies its name, scope and
 * storage to the controls, which enables OK. The scope, storage and name controls then write back
 * into that shared template. After the popup closes with OK, the caller calls
 * CreateNewDataDeclaration to insert the template into the selected module.
 */
using System;
using System.Linq;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Img;
using DRAVEVIO.Robotics.Paint.TPU.RobApi2;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    /// <summary>
    /// After the popup finishes, the caller reads DialogResult, DataName, DataTemplate and
    /// SymbolType, and calls CreateNewDataDeclaration to insert.
    /// </summary>
    public class TpuPopupNewDataDeclaration : TpuPopupBase
    {
        #region Member fields
        /// <summary>
        /// Set only by the program constructor; whenever it is null, Insert and
        /// GenerateDataTemplate go through _rapidDecleration instead.
        /// </summary>
        private readonly RapidProgram _rapidProgram;
        private readonly RapidDecleration _rapidDecleration;
        /// <summary>
        /// Shown in lblTypeValue, and that label's text is what lbModules_OnCursorChanged passes to
        /// template generation.
        /// </summary>
        private readonly string _dataType;
        /// <summary>
        /// Copied into the template on OK unless it is empty or equals "&lt;EXP&gt;", ignoring
        /// case.
        /// </summary>
        private string _initialValue = string.Empty;
        /// <summary>
        /// Name of the module preselected once the module list is filled; the base constructor uses
        /// "robdata" and the other two replace it with their own module's name.
        /// </summary>
        private string _moduleName = string.Empty;
        /// <summary>
        /// Source of the modules offered in lbModules and of the name shown in lblTaskValue.
        /// </summary>
        private Task _task;
        #endregion

        #region C'tors
        public TpuPopupNewDataDeclaration(string dataType, string initialValue, Task task)
        {
            InitializeComponent();
            _dataType = dataType;
            _initialValue = initialValue;
            _moduleName = "robdata";
            lblTypeValue.Text = _dataType; 
            // Starts as Cancel, so every way of closing other than the OK handler reports Cancel.
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            _task = task;
        }   

        public TpuPopupNewDataDeclaration(RapidProgram rapidProgram, Task task,
            string dataType, string initialValue)
            : this(dataType, initialValue, task) 
        {
            _rapidProgram = rapidProgram;
            _moduleName = _rapidProgram.Module.Name;
            // The program case keeps the user on the modules list only as preselected; the list
            // cannot be changed.
            lbModules.Enabled = false; 
        }

        public TpuPopupNewDataDeclaration(RapidDecleration rapidDecleration, Task task,
             string dataType, string initialValue)
            : this(dataType, initialValue, task)
        {
            _rapidDecleration = rapidDecleration;
            _moduleName = rapidDecleration.Module.Name;
        }
        #endregion
        
        #region Publics properties
        /// <summary>
        /// Gets dialog result of pupup.
        /// </summary>
        public new System.Windows.Forms.DialogResult DialogResult { get; private set; }

        /// <summary>
        /// Gets the name of new created data declaration
        /// </summary>
        public string DataName 
        { 
            get 
            { 
                // Kept in step with the alpha pad result in TpuPopupFinished and with the template
                // name in AddDataTemplate.
                return padEditName.Text; 
            } 
        }

        /// <summary>
        /// Gets template of new created data declaration 
        /// </summary>
        public DataTemplate DataTemplate { get; private set; }

        /// <summary>
        /// Gets chosen symboltype for new created data declaration
        /// </summary>
        public SymbolType SymbolType
        {
            // Each storage item's Tag holds the SymbolType it stands for, so the cast reads it
            // back directly.
            get { return (SymbolType) lbStorageType.SelectedItem.Tag; }
        }
        #endregion

        /// <summary>
        /// Activate Popup
        /// </summary>
        protected override void TpuActivate()
        {
            base.TpuActivate();
            
            //set taskname
            lblTaskValue.Text = GetTaskName();

            //add Scope
            lbScope.Items.Add(
                new TpuListBox.TpuListBoxItem(GetString("Local"), "Local"));
            lbScope.Items.Add(
                new TpuListBox.TpuListBoxItem(GetString("Global"), "Global"));

            //Add Storage Type
            lbStorageType.Items.Add(new TpuListBox.TpuListBoxItem(TpuWindowBaseRobot.RobotResources.GetString(SymbolType.Constant),
                SymbolType.Constant));
            lbStorageType.Items.Add(new TpuListBox.TpuListBoxItem(TpuWindowBaseRobot.RobotResources.GetString(SymbolType.Persistent),
                SymbolType.Persistent));
            lbStorageType.Items.Add(new TpuListBox.TpuListBoxItem(TpuWindowBaseRobot.RobotResources.GetString(SymbolType.Variable),
                SymbolType.Variable));

            //add Modules
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
                                                              {
                                                                  // Module listing runs off the UI thread; a failure
                                                                  // is only logged, which leaves the module list empty
                                                                  // and OK disabled.
                                                                  try
                                                                  {
                                                                      AddModules();
                                                                  }
                                                                  catch (Exception ex)
                                                                  {
                                                                      Log.Exception(ex);
                                                                  }
                                                              });

            // The navigation below makes OK and Cancel wrap onto each other left and right, and
            // makes both move down to the name pad.
            TpuFocusControl(btnOK);
            btnOK.TpuNavigateRight = btnCancel.TabIndex;
            btnOK.TpuNavigateLeft = btnCancel.TabIndex;
            btnOK.TpuNavigateDown = padEditName.TabIndex;
            btnCancel.TpuNavigateRight = btnOK.TabIndex;
            btnCancel.TpuNavigateUp = lblStorage.TabIndex;
            btnCancel.TpuNavigateLeft = btnOK.TabIndex;
            btnCancel.TpuNavigateDown = padEditName.TabIndex;
            padEditName.TpuNavigateUp = btnOK.TabIndex;

            // OK stays disabled until AddDataTemplate has applied a generated template.
            btnOK.Enabled = false;
        }

        private void AddModules()
        {
            // Read-only modules are filtered out here, on the worker thread, before anything
            // touches the UI.
            var modules = _task.Modules.Where(module => !module.IsReadOnly())
                .ToList();

            // BeginInvoke posts the list update to the UI thread without blocking the worker
            // thread.
            BeginInvoke(new GuiDelegate(() =>
                                            {
                                                foreach (Module module in modules)
                                                {
                                                    lbModules.Items.Add(new TpuListBox.TpuListBoxItem(module.Name, module));
                                                }

                                                // Preselects by display text, so the constructor's
                                                // module, or "robdata", becomes the default target
                                                // when an item of that name exists.
                                                lbModules.SelectedText = _moduleName;
                                            }));
        }

        #region Create new data declaration
        
        //Add the data template donated by the rapid program
        private void AddDataTemplate(DataTemplate dataTemplate)
        {
            //Add name to pad
            padEditName.Text = DataTemplate.Name;
            // Forces a repaint so the generated name shows at once.
            padEditName.Invalidate();

            //Set Scope
            if (dataTemplate.Local)
                lbScope.SelectedText = GetString("Local");
            else
                lbScope.SelectedText = GetString("Global");

            //Set SymbolType
            lbStorageType.SelectedText = TpuWindowBaseRobot.RobotResources.GetString(DataTemplate.SymbolType);

            // This is the only place that enables OK, so confirming always implies that a template
            // has been applied.
            btnOK.Enabled = true;
        }

        private void btnCreate_OnEnter(TpuButton sender, TpuKeyEventArgs value)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
            // For example, an initial value of "5" replaces the generated value, while "" or
            // "<exp>" keeps the template's own value.
            if (!string.IsNullOrEmpty(_initialValue) && !_initialValue.Equals("<EXP>", StringComparison.OrdinalIgnoreCase))
                DataTemplate.Value = _initialValue;
            
            TpuFinishPopup();
        }

        private void btnCancel_OnEnter(TpuButton sender, TpuKeyEventArgs value)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            TpuFinishPopup();
        }

        private void editName_OnEnter(TpuPadEdit sender)
        {
            // Uses the shared alpha pad instance; its result returns through TpuPopupFinished, not
            // here.
            TpuPopupAlphaPad popup = TpuPopupAlphaPad.Instance;
            popup.Text = GetString("Name"); 
            popup.Value = padEditName.Text;
            TpuShowPopup(popup);
        }
        
        protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
        {
            base.TpuPopupFinished(tpuPopup);

            // Results from any popup other than the alpha pad are ignored after the base handling.
            TpuPopupAlphaPad poup = tpuPopup as TpuPopupAlphaPad;
            if (poup != null)
            {
                // A cancelled edit keeps the previous name.
                if (poup.DialogResult != System.Windows.Forms.DialogResult.OK)
                    return;

                padEditName.Text = poup.Value;
                padEditName.TpuInvalidate();

                // The template name is kept in step with the pad text, so DataName and the
                // inserted name agree; a template that arrives later brings its own name.
                if (DataTemplate != null)
                    DataTemplate.Name = poup.Value;
                return;
            }
        }

        /// <summary>
        /// Create the new data declaration in the textfile. 
        /// </summary>
        /// <returns>Position on one of the templates created.</returns>
        internal UInt32 CreateNewDataDeclaration()
        {
            // Inserts the template as it stands after the user's edits and the initial value
            // applied on OK.
            return Insert(DataTemplate);
        }

        private UInt32 Insert(DataTemplate dataTemplate)
        {
            if (_rapidProgram != null)
            {
                // The target module is the Tag of the currently selected list item, not
                // _moduleName.
                return _rapidProgram.Insert(dataTemplate, (Module)lbModules.SelectedItem.Tag);
            }
            else
            {
                return _rapidDecleration.Insert(dataTemplate, (Module)lbModules.SelectedItem.Tag);
            }
        }

        private string GetTaskName()
        {
            return _task.Name;
        }

        private DataTemplate GenerateDataTemplate(string type, Module module)
        {
            if (_rapidProgram != null)
            {
                return _rapidProgram.GenerateDataTemplate(type, module);
            }
            else
            {
                return _rapidDecleration.GenerateDataTemplate(type, module);
            }
        }

        private void lbScope_OnCursorChanged(int cursor)
        {
            // Before the first template arrives there is nothing to set; the template brings its
            // own scope.
            if (DataTemplate == null)
                return;
            // Scope is decided by comparing the selected display text with the localized "Local"
            // string; any other selection counts as global.
            if (lbScope.SelectedText.Equals(GetString("Local"), StringComparison.OrdinalIgnoreCase))
                DataTemplate.Local = true;
            else
                DataTemplate.Local = false;
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Handles key events 
        /// </summary>
        /// <param name="tpuKey"></param>
        protected override bool OnTpuKeyDown(TpuKeyEventArgs tpuKey)
        {
            // Only Return is handled here; every other key goes to the base class.
            enumKeys key = tpuKey.KeyData;
            switch (key)
            {
                case enumKeys.Return:
                    if (ActiveControl == btnOK) //OK button
                    {
                        btnOK.PerformPress();
                        return true;
                    }
                    else if (ActiveControl == btnCancel) //Cancel button
                    {
                        // Return on Cancel closes through TpuFinishWindow rather than through the
                        // button's own handler.
                        DialogResult = System.Windows.Forms.DialogResult.Cancel;
                        TpuFinishWindow();
                        return true;
                    }
                    else
                    {
                        // Return on any other control moves focus to OK, so a second Return
                        // confirms.
                        TpuFocusControl(btnOK);
                        return true;
                    }
            }

            return base.OnTpuKeyDown(tpuKey);
        }

        private void lbModules_OnCursorChanged(int cursor)
        {
            Module module = null;
            // Invoke runs synchronously on the UI thread, so the module is already read when it is
            // checked below.
            Invoke(new GuiDelegate(() =>
                {
                    TpuShowWaitingMessage(enumIndicatorText.Loading);
                    module = lbModules.SelectedItem.Tag as Module;
                }));

            if (module == null)
                return;

            System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                {
                    GuiDelegate guiTask = null;
                    try
                    {
                        // The template is generated on a worker thread from the type label text
                        // and the chosen module, and stored in the shared DataTemplate property.
                        DataTemplate = GenerateDataTemplate(lblTypeValue.Text, module);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                        DataTemplate = null;
                    }

                    // A failed generation leaves no template, so OK is disabled and the waiting
                    // message hidden instead of applying a template.
                    if (DataTemplate != null)
                    {
                        guiTask = () =>
                        {
                            AddDataTemplate(DataTemplate);
                            TpuHideMessage();
                        };

                        // Applying the template and hiding the waiting message both happen on the
                        // UI thread.
                        Invoke(guiTask);
                    }
                    else
                        Invoke(new GuiDelegate(() => { btnOK.Enabled = false; TpuHideMessage(); }));
                });
        }

        private void lbStorageType_OnCursorChanged(int cursor)
        {
            // The storage item's Tag holds the SymbolType the template is switched to; before
            // the first template arrives there is nothing to switch.
            if (DataTemplate == null)
                return;
            // Switches the shared template's storage class to match the newly selected item.
            DataTemplate.SymbolType = (SymbolType) lbStorageType.SelectedItem.Tag;
        }
        #endregion
        
        #region Generated code
        
        /// <summary>
        /// Required designer variable or the Compact Framework. 
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// If using the Compact Framework, Dispose() should not be called since
        /// the application can be terminated without notice.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer container is disposed only on explicit disposal and only if it was ever
            // created.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        private TpuLabel lblName;
        private TpuLabel lblStorage;
        private TpuPadEdit padEditName;
        private TpuListBox lbStorageType;
        private TpuLabel lblType;
        private TpuLabel lblTypeValue;
        private TpuListBox lbStorage;
        private TpuPadEdit edName;
        private TpuButton btnOK;
        private TpuLabel lblScope;
        private TpuListBox lbScope;
        private TpuLabel lblTask;
        private TpuLabel lblTaskValue;
        private TpuButton btnCancel;
        private TpuLabel lblModule;
        /// <summary>
        /// Holds one item per writable module, with the Module in its Tag. Moving its cursor
        /// regenerates the template for that module.
        /// </summary>
        private TpuListBox lbModules;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblName = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.lblStorage = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.padEditName = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuPadEdit();
            this.lbStorageType = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListBox();
            this.lblType = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.lblTypeValue = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.lbStorage = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListBox();
            this.edName = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuPadEdit();
            this.btnOK = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuButton();
            this.lblScope = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.lbScope = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListBox();
            this.lblTask = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.lblTaskValue = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.btnCancel = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuButton();
            this.lblModule = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.lbModules = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListBox();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.Alignment = System.Drawing.StringAlignment.Near;
            this.lblName.BackColor = System.Drawing.Color.White;
            this.lblName.DoubleBuffered = true;
            this.lblName.Location = new System.Drawing.Point(8, 7);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(91, 18);
            this.lblName.TabIndex = 0;
            this.lblName.Text = "Name:";
            this.lblName.Transparent = true;
            // 
            // lblStorage
            // 
            this.lblStorage.Alignment = System.Drawing.StringAlignment.Near;
            this.lblStorage.BackColor = System.Drawing.Color.White;
            this.lblStorage.DoubleBuffered = true;
            this.lblStorage.Location = new System.Drawing.Point(8, 79);
            this.lblStorage.Name = "lblStorage";
            this.lblStorage.Size = new System.Drawing.Size(91, 18);
            this.lblStorage.TabIndex = 6;
            this.lblStorage.Text = "Storage:";
            this.lblStorage.Transparent = true;
            // 
            // padEditName
            // 
            this.padEditName.BackColor = System.Drawing.Color.White;
            this.padEditName.DoubleBuffered = true;
            this.padEditName.Location = new System.Drawing.Point(105, 7);
            this.padEditName.Name = "padEditName";
            this.padEditName.SelectionArrows = false;
            this.padEditName.Size = new System.Drawing.Size(153, 18);
            this.padEditName.TabIndex = 1;
            this.padEditName.OnEnter += new DRAVEVIO.Robotics.Paint.Handler<DRAVEVIO.Robotics.Paint.TPU.Controls.TpuPadEdit>(this.editName_OnEnter);
            // 
            // lbStorageType
            // 
            this.lbStorageType.BackColor = System.Drawing.Color.White;
            this.lbStorageType.DoubleBuffered = false;
            this.lbStorageType.Location = new System.Drawing.Point(105, 79);
            this.lbStorageType.Name = "lbStorageType";
            this.lbStorageType.Size = new System.Drawing.Size(153, 18);
            this.lbStorageType.TabIndex = 7;
            this.lbStorageType.OnCursorChanged += new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListBox.TpuListBox_OnCursorChanged(this.lbStorageType_OnCursorChanged);
            // 
            // lblType
            // 
            this.lblType.Alignment = System.Drawing.StringAlignment.Near;
            this.lblType.BackColor = System.Drawing.Color.White;
            this.lblType.DoubleBuffered = false;
            this.lblType.Location = new System.Drawing.Point(8, 55);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(91, 18);
            this.lblType.TabIndex = 4;
            this.lblType.Text = "Type:";
            this.lblType.Transparent = true;
            // 
            // lblTypeValue
            // 
            this.lblTypeValue.Alignment = System.Drawing.StringAlignment.Near;
            this.lblTypeValue.BackColor = System.Drawing.Color.White;
            this.lblTypeValue.DoubleBuffered = false;
            this.lblTypeValue.Location = new System.Drawing.Point(105, 55);
            this.lblTypeValue.Name = "lblTypeValue";
            this.lblTypeValue.Size = new System.Drawing.Size(153, 18);
            this.lblTypeValue.TabIndex = 5;
            this.lblTypeValue.Transparent = true;
            // 
            // edName
            // 
            this.edName.DoubleBuffered = true;
            this.edName.Location = new System.Drawing.Point(105, 12);
            this.edName.Name = "edName";
            this.edName.SelectionArrows = false;
            this.edName.Size = new System.Drawing.Size(153, 18);
            this.edName.TabIndex = 2;
            // 
            // btnOK
            // 
            this.btnOK.Alignment = System.Drawing.StringAlignment.Center;
            this.btnOK.BackColor = System.Drawing.Color.White;
            this.btnOK.DoubleBuffered = true;
            this.btnOK.LineAlignment = System.Drawing.StringAlignment.Center;
            this.btnOK.Location = new System.Drawing.Point(61, 151);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(64, 24);
            this.btnOK.TabIndex = 12;
            this.btnOK.Text = "OK";
            this.btnOK.OnEnter += new DRAVEVIO.Robotics.Paint.TPU.EventHandler<DRAVEVIO.Robotics.Paint.TPU.Controls.TpuButton, DRAVEVIO.Robotics.Paint.TPU.TpuKeyEventArgs>(this.btnCreate_OnEnter);
            // 
            // lblScope
            // 
            this.lblScope.Alignment = System.Drawing.StringAlignment.Near;
            this.lblScope.BackColor = System.Drawing.Color.White;
            this.lblScope.DoubleBuffered = false;
            this.lblScope.Location = new System.Drawing.Point(8, 31);
            this.lblScope.Name = "lblScope";
            this.lblScope.Size = new System.Drawing.Size(91, 18);
            this.lblScope.TabIndex = 2;
            this.lblScope.Text = "Scope:";
            this.lblScope.Transparent = true;
            // 
            // lbScope
            // 
            this.lbScope.BackColor = System.Drawing.Color.White;
            this.lbScope.DoubleBuffered = true;
            this.lbScope.Location = new System.Drawing.Point(105, 31);
            this.lbScope.Name = "lbScope";
            this.lbScope.Size = new System.Drawing.Size(153, 18);
            this.lbScope.TabIndex = 3;
            this.lbScope.OnCursorChanged += new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListBox.TpuListBox_OnCursorChanged(this.lbScope_OnCursorChanged);
            // 
            // lblTask
            // 
            this.lblTask.Alignment = System.Drawing.StringAlignment.Near;
            this.lblTask.BackColor = System.Drawing.Color.White;
            this.lblTask.DoubleBuffered = false;
            this.lblTask.Location = new System.Drawing.Point(8, 103);
            this.lblTask.Name = "lblTask";
            this.lblTask.Size = new System.Drawing.Size(91, 18);
            this.lblTask.TabIndex = 8;
            this.lblTask.Text = "Task:";
            this.lblTask.Transparent = true;
            // 
            // lblTaskValue
            // 
            this.lblTaskValue.Alignment = System.Drawing.StringAlignment.Near;
            this.lblTaskValue.BackColor = System.Drawing.Color.White;
            this.lblTaskValue.DoubleBuffered = false;
            this.lblTaskValue.Location = new System.Drawing.Point(105, 103);
            this.lblTaskValue.Name = "lblTaskValue";
            this.lblTaskValue.Size = new System.Drawing.Size(153, 18);
            this.lblTaskValue.TabIndex = 9;
            this.lblTaskValue.Transparent = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Alignment = System.Drawing.StringAlignment.Center;
            this.btnCancel.BackColor = System.Drawing.Color.White;
            this.btnCancel.DoubleBuffered = true;
            this.btnCancel.LineAlignment = System.Drawing.StringAlignment.Center;
            this.btnCancel.Location = new System.Drawing.Point(139, 151);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(64, 24);
            this.btnCancel.TabIndex = 13;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.OnEnter += new DRAVEVIO.Robotics.Paint.TPU.EventHandler<DRAVEVIO.Robotics.Paint.TPU.Controls.TpuButton, DRAVEVIO.Robotics.Paint.TPU.TpuKeyEventArgs>(this.btnCancel_OnEnter);
            // 
            // lblModule
            // 
            this.lblModule.Alignment = System.Drawing.StringAlignment.Near;
            this.lblModule.BackColor = System.Drawing.Color.White;
            this.lblModule.DoubleBuffered = false;
            this.lblModule.Location = new System.Drawing.Point(8, 127);
            this.lblModule.Name = "lblModule";
            this.lblModule.Size = new System.Drawing.Size(91, 18);
            this.lblModule.TabIndex = 10;
            this.lblModule.Text = "Module:";
            this.lblModule.Transparent = true;
            // 
            // lbModules
            // 
            this.lbModules.BackColor = System.Drawing.Color.White;
            this.lbModules.DoubleBuffered = false;
            this.lbModules.Location = new System.Drawing.Point(105, 127);
            this.lbModules.Name = "lbModules";
            this.lbModules.Size = new System.Drawing.Size(153, 18);
            this.lbModules.TabIndex = 11;
            this.lbModules.OnCursorChanged += new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListBox.TpuListBox_OnCursorChanged(this.lbModules_OnCursorChanged);
            // 
            // TpuPopupNewDataDeclaration
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lbModules);
            this.Controls.Add(this.lbStorageType);
            this.Controls.Add(this.lbScope);
            this.Controls.Add(this.padEditName);
            this.Controls.Add(this.lblTaskValue);
            this.Controls.Add(this.lblModule);
            this.Controls.Add(this.lblTypeValue);
            this.Controls.Add(this.lblTask);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.lblStorage);
            this.Controls.Add(this.lblScope);
            this.Controls.Add(this.lblName);
            this.Name = "TpuPopupNewDataDeclaration";
            this.Size = new System.Drawing.Size(265, 180);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
