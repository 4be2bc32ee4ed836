/*
 * Lists the RAPID modules of the task that owns the currently jogged mechanical unit in a
 * three-column grid, and lets the user load, unload, create, save and delete modules, or press
 * Enter on a row to set that module on the RapidProgram and close the window. Command handlers
 * queue controller work on thread pool workers, and results, errors and popups go back to the UI
 * thread through BeginInvoke. After a successful change, _task_Changed rebuilds the module list,
 * filtered by the static ShowSystemModules flag and sorted, and AddModulesToGrid redraws the rows.
 * Multi-step flows run through popups whose Tag records the next step, and TpuPopupFinished
 * chooses that step from the popup type and the Tag type. TpuInitializeData subscribes to the
 * task's Changed event and TpuDeinitializeData unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using DRAVEVIO.Robotics.Paint;
using System.IO;
using Log = DRAVEVIO.Robotics.Paint.Logging.Log;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    public class TpuWndModules : TpuWindowBaseRobot
    {
        #region Nested classes
        /// <summary>
        /// Used as a popup Tag to carry a module, the command ID it belongs to ("Unload" or
        /// "Delete") and an optional file path. Module is null when only a file on disk is meant.
        /// </summary>
        public struct ModuleInfo
        {
            private Module _module;
            private string _info;
            private string _path;

            public Module Module
            {
                get
                {
                    return _module;
                }
            }

            public string Info
            {
                get
                {
                    return _info;
                }
            }

            public string Path
            {
                get
                {
                    return _path;
                }
            }

            /// <summary>
            /// Path starts as an empty string, not null, so callers that never give a path still
            /// read a non-null value.
            /// </summary>
            public ModuleInfo(Module module, string info)
            {
                _module = module;
                _info = info;
                _path = "";
            }

            /// <summary>
            /// Chains to the two-argument constructor first and then overwrites the empty path.
            /// </summary>
            public ModuleInfo(Module module, string info, string path) : this(module, info)
            {
               _path = path;
            }
        }
        #endregion

        #region Private members
        /// <summary>
        /// Cast once to uint so it compares directly with the uint codes returned by the task
        /// calls.
        /// </summary>
        private const uint RobReturnCodeOk = (uint)RobReturnCodes.Ok;
        /// <summary>
        /// Return code that LoadModule answers with the ambiguous-module-name popup instead of the
        /// generic return-code message.
        /// </summary>
        private const uint RobReturnCodeAmbiguousModule = 0xC0049003;

        Task _task;
        RapidProgram _rapidProgram;
        /// <summary>
        /// Static, so the system-module filter set through the SysMods shortcut carries over to
        /// later instances of this window.
        /// </summary>
        static bool _showSystemModules;
        /// <summary>
        /// Starts as the program's module in TpuInitializeData and is overwritten on Enter, with
        /// null when the cursor is not on a module row.
        /// </summary>
        Module _selection = null;
        /// <summary>
        /// Row to highlight when the grid is filled: the program's module at construction, then the
        /// name of a browsed load file or a new module.
        /// </summary>
        private string _currentModuleName = string.Empty;
        /// <summary>
        /// Stays true until a row matching _currentModuleName has been selected, so later refreshes
        /// do not move the user's cursor.
        /// </summary>
        private bool _first = true;
        private IContainer components = null;
        private TpuGrid gridModules;
        #endregion

        #region Public members
        public Module Selection
        {
            get { return _selection; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Reads the current module name before the designer setup, so the first grid fill can put
        /// the cursor on that module.
        /// </summary>
        public TpuWndModules(RapidProgram rapidProgram) 
        {
            _rapidProgram = rapidProgram;
            if (_rapidProgram != null && _rapidProgram.Module != null)
            {
                _currentModuleName = _rapidProgram.Module.Name;
            }

            InitializeComponent();
        }
        #endregion

        #region TpuWindowBaseRobot overrides
        /// <summary>
        /// Builds only the header row. Module rows arrive later through AddModulesToGrid.
        /// </summary>
        protected override void TpuActivate()
        {
            base.TpuActivate();
            BuildGrid();
        }

        /// <summary>
        /// Resolves the task in three steps: jogged mechanical unit, then its task name, then the
        /// RAPID task. With no task it returns early without subscribing or filling the grid. The
        /// "PleaseWait" message is hidden again by AddModulesToGrid once the first list is drawn.
        /// </summary>
        protected override object TpuInitializeData()
        {
            base.TpuInitializeData();

            _task = Controller.Rapid.GetTask(Controller.Motion.GetMechanicalUnit(Controller.Motion.Jogging.MechanicalUnit).Task);

            if (_task == null)
                return null;

            _task.Changed += new Handler<Task>(_task_Changed);

            BeginInvoke(new Handler<string, enumIndicatorType>(TpuShowMessage), GetString("PleaseWait"), enumIndicatorType.Warning);

            // Direct call for the first fill, since the Changed event only fires on later changes.
            _task_Changed(_task);

            _selection = _rapidProgram.Module;

            SetShortcutSelected(ShowSystemModules, "SysMods");

            return null;
        }

        /// <summary>
        /// Removing a newly created delegate works because delegate equality compares target and
        /// method, so this detaches the handler added in TpuInitializeData.
        /// </summary>
        protected override void TpuDeinitializeData()
        {
            base.TpuDeinitializeData();

            if (_task != null)
            {
                _task.Changed -= new Handler<Task>(_task_Changed);
            }
        }
        #endregion

        #region Public properties
        public static bool ShowSystemModules
        {
            get { return _showSystemModules; }
            set { _showSystemModules = value; }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Returns the module tagged in column 0 of the cursor row. Example with RowsHeader 1 and
        /// Items.Rows 4: rows 1 to 3 give modules, while row 0 (header) and row 4 give null.
        /// </summary>
        private Module GetSelection()
        {
            if (gridModules.Items.Rows <= gridModules.Row)
                return null;

            if (gridModules.Row < gridModules.RowsHeader)
                return null;

            return gridModules.Items[0, gridModules.Row].Tag as Module;
        }

        /// <summary>
        /// Does nothing when the menu has no shortcut with that name.
        /// </summary>
        private void SetShortcutSelected(bool value, string tpuShortcutName)
        {
            TpuShortcutBar.TpuShortcut item = Menu.GetItem(tpuShortcutName);
            if (item != null)
            {
                item.Selected = value;
            }
        }

        /// <summary>
        /// Called on a worker thread. Returns true only for an OK code, and then refreshes the
        /// list. An ambiguous-name code shows the replace popup, and any other failure shows the
        /// code.
        /// </summary>
        private bool LoadModule(string fullPath, LoadMode loadMode)
        {
            uint result = _task.LoadModule(fullPath, loadMode);

            if (result == RobReturnCodeAmbiguousModule)
            {
                BeginInvoke(new Handler<string>(TpuShowPopupAmbiguousModuleName), fullPath);
            }
            else if (result != RobReturnCodeOk)
            {
                BeginInvoke(new Handler<uint>(TpuShowRobReturnCode), result);
            }
            else
            {
                _task_Changed(_task);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the module from the task by name. Its file is not touched. If the program was
        /// using this module (compared case-sensitively here), the program's module is cleared.
        /// </summary>
        private bool UnloadModule(Module module)
        {
            uint result = _task.DeleteModule(module.Name);

            if (result != RobReturnCodeOk)
            {
                BeginInvoke(new Handler<uint>(TpuShowRobReturnCode), result);
            }
            else
            {
                if (_rapidProgram.Module != null && _rapidProgram.Module.Name == module.Name)
                {
                    _rapidProgram.SetModule(null);
                }

                _task_Changed(_task);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Joins the module's directory and task file name with "/", deletes that file, then
        /// removes the module from the task. If GetFullPath throws, the error is logged and nothing
        /// is deleted or removed.
        /// </summary>
        private bool DeleteModule(Module module)
        {
            string directory = string.Empty;
            string fileName = _task.GetModuleFileName(module.Name);

            try
            {
                directory = module.GetFullPath();
            }
            catch (Exception e)
            {
                Log.Exception(e);
                return false;
            }

            string filePath = directory + "/" + fileName;
            _task.FileSystem.FileServices.DeleteFile(filePath);

            uint result = _task.DeleteModule(module.Name);

            if (result != RobReturnCodeOk)
            {
                BeginInvoke(new Handler<uint>(TpuShowRobReturnCode), result);
            }
            else
            {
                // Unlike UnloadModule, this compares names ignoring case before clearing the
                // program's module.
                if (_rapidProgram.Module != null && _rapidProgram.Module.Name.Equals(module.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    _rapidProgram.SetModule(null);
                }

                _task_Changed(_task);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Exceptions from Save are logged and return false. Error codes are shown in a popup. On
        /// success the list is refreshed so the " *" marker is recomputed from IsChanged.
        /// </summary>
        private bool SaveModule(Module module)
        {
            uint result = 0;

            try
            {
                result = module.Save();
            }
            catch (Exception e)
            {
                Log.Exception(e);
                return false;
            }

            if (result != RobReturnCodeOk)
            {
                BeginInvoke(new Handler<uint>(TpuShowRobReturnCode), result);
            }
            else
            {
                _task_Changed(_task);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Attributes start with no flags, and only SysModule can be added. On success nothing is
        /// shown and the list is not refreshed from here.
        /// </summary>
        private bool CreateModule(string name, string template, bool sysModule)
        {
            ModuleAttributes attributes = default(ModuleAttributes);

            if (sysModule)
            {
                attributes |= ModuleAttributes.SysModule;
            }

            uint result = _task.CreateModule(name, template, attributes);

            if (result == RobReturnCodeOk)
                return true;

            BeginInvoke(new Handler<uint>(TpuShowRobReturnCode), result);
            return false;
        }
        #endregion

        #region Events
        /// <summary>
        /// Runs on the event's thread, a worker thread or the caller of TpuInitializeData.
        /// Non-system modules are always kept, and system modules only while ShowSystemModules is
        /// set. Example: with the flag off, modules A (not System) and B (System) give [A].
        /// </summary>
        private void _task_Changed(Task sender)
        {
            List<Module> modules = new List<Module>();

            foreach (Module module in _task.Modules)
            {
                 if (ShowSystemModules && (module.Type & ModuleType.System) != 0)
                 {
                    modules.Add(module);
                 }
                 else if ((module.Type & ModuleType.System) == 0)
                 {
                     modules.Add(module);
                 }
            }

            modules.Sort();

            // The grid is only touched on the UI thread, so the sorted list is handed over through
            // BeginInvoke.
            BeginInvoke(new Handler<List<Module>>(AddModulesToGrid), modules);
        }

        /// <summary>
        /// Each case answers one shortcut ID. Work that reaches the controller either goes to the
        /// thread pool or waits behind a popup handled in TpuPopupFinished.
        /// </summary>
        public override void OnTpuCommand(TpuShortcutBar.TpuShortcut sender)
        {
            base.OnTpuCommand(sender);

            switch (sender.ID)
            {
                case "Load":
                    {
                        // Opens a browser on the programs folder under %HOME%. The "Load" Tag
                        // tells TpuPopupFinished to load the chosen file.
                        Action loadFileBrowserAction = delegate() 
                        {
                            string path = Controller.TranslatePath("%HOME%/programs");
                            TpuPopupBrowser popup = new TpuPopupBrowser(Controller.FileServices, Controller.TranslatePath("%HOME%/"), "programs", GetString("OpenModule"));
                            popup.Tag = sender.ID;
                            TpuShowPopup(popup);
                        };

                        // When the program pointer is set, the browse step is stored as the Tag of
                        // a Yes/No popup and runs only after Yes.
                        if (_rapidProgram.IsPPSet())
                        {
                            TpuPopupMessage popup = new TpuPopupMessage(GetString("PPWillBeLost"), (Buttons.Yes | Buttons.No | Buttons.Default), Buttons.Yes);
                            popup.Tag = loadFileBrowserAction;
                            TpuShowPopup(popup);
                        }
                        else
                        {
                            loadFileBrowserAction.Invoke();
                        }

                        break;
                    }

                case "Unload":
                    {
                        // No selection, or the cursor on the header, leaves the command with no
                        // effect.
                        Module module = GetSelection();

                        if (module == null)
                            break;

                        // A flag test, so a module whose Type carries flags besides System is
                        // refused as well.
                        if ((module.Type & ModuleType.System) != 0)
                        {
                            BeginInvoke(new Handler<string, enumIndicatorType>(TpuShowMessage), GetString("SystemModuleNotUnloaded"), enumIndicatorType.Error);
                        }
                        else if (module.IsChanged)
                        {
                            // A module with unsaved changes needs confirmation. The "Unload" Info
                            // routes a Yes to UnloadModule.
                            TpuShowPopupModuleChangedUnloadLoseChanges(new ModuleInfo(module, sender.ID));
                        }
                        else
                        {
                            ThreadPool.QueueUserWorkItem(delegate(object v) { UnloadModule(module); });
                        }
                        break;
                    }

                case "New":
                    {
                        // The default name is derived from the programs folder and the task's
                        // modules. Creation happens in TpuPopupFinished after the dialog closes
                        // with OK.
                        string programsPath = Controller.TranslatePath("%HOME%/programs");
                        string defaultName = RapidProgram.GetDefaultName(programsPath, Controller.FileServices, _task);

                        TpuPopupNewModule popup = new TpuPopupNewModule(defaultName);
                        TpuShowPopup(popup);
                        break;
                    }

                case "Delete":
                    {
                        string programsPath = Controller.TranslatePath("%HOME%/programs");
                        // Deletion starts from a file picked in the browser, not from the grid
                        // selection.
                        TpuPopupBrowser popup = new TpuPopupBrowser(Controller.FileServices, Controller.TranslatePath("%HOME%/"), "programs", GetString("DeleteModule"));
                        popup.Tag = sender.ID;
                        TpuShowPopup(popup);
                        break;
                    }

                case "Save":
                    {
                        // Saves the grid selection, not the program's module.
                        Module module = GetSelection();

                        if (module == null)
                            break;

                        if (module.IsReadOnly())
                        {
                            // Called directly because this handler is already on the UI thread.
                            TpuShowMessage(GetString("ModuleIsReadOnly"), enumIndicatorType.Error);
                            break;
                        }
                        else
                        {
                            ThreadPool.QueueUserWorkItem(delegate(object v) { SaveModule(module); });
                        }
                        break;
                    }

                case "SysMods":
                    {
                        // Copies the shortcut's Selected state into the static flag, then rebuilds
                        // the filtered list on a worker.
                        WaitCallback loadSystemModules = delegate(object v)
                        {
                            ShowSystemModules = Menu.GetItem(sender.ID).Selected;
                            _task_Changed(_task);
                        };
                    
                        ThreadPool.QueueUserWorkItem(loadSystemModules);
                        break;
                    }


                default:
                    break;
            }
        }
        #endregion

        #region UI—related methods
        /// <summary>
        /// Three columns and one header row. Columns 1 and 2 each get a third of the width and
        /// column 0 gets the rest, so rounding slack goes to the name. Example: width 320 gives
        /// 106, 106 and 108.
        /// </summary>
        private void BuildGrid()
        {
            gridModules.SetSize(3, 1);
            gridModules.RowsHeader = 1;

            // Set column widths after size is proparly set
            gridModules.Items.GetColumnInfo(1).Width = gridModules.Width / 3;
            gridModules.Items.GetColumnInfo(2).Width = gridModules.Width / 3;
            gridModules.Items.GetColumnInfo(0).Width = gridModules.Width - gridModules.Items.GetColumnInfo(1).Width - gridModules.Items.GetColumnInfo(2).Width;

            gridModules.Items[0, 0].Text = GetString("Name");
            gridModules.Items[1, 0].Text = GetString("Task");
            gridModules.Items[2, 0].Text = GetString("Type");
        }

        /// <summary>
        /// Runs on the UI thread. It cuts the grid back to the header and appends one row per
        /// module, so each refresh replaces the old rows. Exceptions are logged.
        /// </summary>
        private void AddModulesToGrid(List<Module> modules)
        {
            try
            {
                   gridModules.Items.TruncRows(gridModules.RowsHeader);    // delete all rows under header

                   foreach (Module module in modules)
                   {
                      // AddRow returns the new row count, so minus one gives the new row's index.
                      int index = gridModules.Items.AddRow() - 1;

                      gridModules.Items[0, index].Tag = module;
                      gridModules.Items[0, index].Text = module.Name;

                      // A trailing " *" marks modules with unsaved changes.
                      if (module.IsChanged) gridModules.Items[0, index].Text += " *";

                      gridModules.Items[1, index].Text = module.Task.Name;

                      // Case-insensitive match against the remembered name. It selects the row
                      // only once per window, because _first stays false afterwards.
                      if (_first && !string.IsNullOrEmpty(_currentModuleName) && _currentModuleName.Equals(module.Name, StringComparison.OrdinalIgnoreCase))
                      {
                         gridModules.Row = index;
                         _first = false;
                      }

                      if ((module.Type & ModuleType.Dynamic) != 0)
                      {
                         // The Dynamic flag is stripped and the rest's enum name is used as a
                         // string key. Example: Type System|Dynamic shows GetString("Dynamic") + "
                         // " + GetString("System").
                         gridModules.Items[2, index].Text = GetString("Dynamic") + " " + GetString((module.Type & ~ModuleType.Dynamic).ToString());
                      }
                      else
                      {
                         gridModules.Items[2, index].Text = GetString((module.Type & ~ModuleType.Dynamic).ToString());
                      }

                      // View-only modules are grayed in all three columns.
                      if (module.IsViewOnly())
                      {
                         gridModules.Items[0, index].Color = Color.Gray;
                         gridModules.Items[1, index].Color = Color.Gray;
                         gridModules.Items[2, index].Color = Color.Gray;
                      }
                   }

                  gridModules.Invalidate();
                  
                  TpuHideMessage();
             }
             catch (Exception e)
             {
                  Log.Exception(e);
             }
        }

        /// <summary>
        /// Enter on a module row makes it the program's module and closes the window. Enter on the
        /// header leaves Selection null and the window open.
        /// </summary>
        private void gridModules_OnEnter()
        {
            _selection = GetSelection();

            if (_selection != null)
            {
              _rapidProgram.SetModule(_selection);
              TpuFinishWindow();
            }
        }

        /// <summary>
        /// When the cursor sits one past the last row, it moves back one. Example: Rows 4 and Row 4
        /// moves the cursor to 3.
        /// </summary>
        private void UpdateCursorIfLastElement()
        {
            if (gridModules.Row == gridModules.Items.Rows)
            {
                gridModules.Row--;
            }
        }
        #endregion

        /// <summary>
        /// The path stored as the string Tag is reloaded with LoadMode.Replace if the user answers
        /// Yes.
        /// </summary>
        private void TpuShowPopupAmbiguousModuleName(string fullPath)
        {
            TpuPopupMessage popup = new TpuPopupMessage(GetString("AmbiguousModuleName"), Buttons.Yes | Buttons.No | Buttons.AutoSize);
            popup.Tag = fullPath;
            TpuShowPopup(popup);
        }


        /// <summary>
        /// The Tag carries Info "Unload", so TpuPopupFinished unloads the module on Yes.
        /// </summary>
        private void TpuShowPopupModuleChangedUnloadLoseChanges(ModuleInfo moduleInfo)
        {
            TpuPopupMessage popup = new TpuPopupMessage(string.Format(GetString("ModuleChangedUnloadLoseChanges"), moduleInfo.Module.Name), Buttons.Yes | Buttons.No | Buttons.Warning | Buttons.Default);
            popup.Tag = moduleInfo;
            TpuShowPopup(popup);
        }

        /// <summary>
        /// The popup is named so it can be told apart from other message popups. Its ModuleInfo Tag
        /// is routed in TpuPopupFinished by Info and Module, like the other confirmations.
        /// </summary>
        private void TpuShowPopupConfirmLoosePP(ModuleInfo moduleInfo)
        {
            TpuPopupMessage popup = new TpuPopupMessage(string.Format(GetString("PPInModuleWillBeLost"), moduleInfo.Module.Name), Buttons.Yes | Buttons.No | Buttons.Warning | Buttons.Default);
            popup.Tag = moduleInfo;
            popup.Name = "tpuPopupMessageConfirmLoosePP";
            TpuShowPopup(popup);
        }

        #region helpers
        /// <summary>
        /// For a module that is loaded in the task. With Info "Delete" and a non-null Module, Yes
        /// leads to DeleteModule, which removes both the file and the module.
        /// </summary>
        private void TpuShowPopupConfirmDeleteModule(ModuleInfo moduleInfo)
        {
           TpuPopupMessage popup = new TpuPopupMessage(string.Format(GetString("ConfirmDeleteModule"), moduleInfo.Module.Name), Buttons.Yes | Buttons.No | Buttons.Warning | Buttons.Default);
           popup.Tag = moduleInfo;
           TpuShowPopup(popup);
        }

        /// <summary>
        /// For a file with no loaded module of that name. Module is null, so Yes deletes only the
        /// file at path.
        /// </summary>
        private void TpuShowPopupConfirmDeleteModule(string moduleName, string tag, string path)
        {
           TpuPopupMessage popup = new TpuPopupMessage(string.Format(GetString("ConfirmDeleteModule"), moduleName), Buttons.Yes | Buttons.No | Buttons.Warning | Buttons.Default);

           popup.Tag = new ModuleInfo(null, tag, path);
           TpuShowPopup(popup);
        }

        /// <summary>
        /// Exact, case-sensitive comparison. Returns the first match, or null when no module has
        /// that name.
        /// </summary>
        private Module FindModuleInTaskModules(string moduleName)
        {
           foreach (Module module in _task.Modules)
           {
              if (module.Name == moduleName)
              {
                 return module;
              }
           }
           return null;
        }

        /// <summary>
        /// Takes the text between the last '/' and the last '.'. Example: "/HOME/programs/Mod1.mod"
        /// gives "Mod1". With no '/' the start is 0, and with no '.' the result stays empty.
        /// </summary>
        private string GetModuleNameFromFullPath(string fullPath)
        {
           string moduleName = "";
           int moduleNameStartIndex = fullPath.LastIndexOf('/') + 1;
           int moduleNameEndIndex = fullPath.LastIndexOf(".");

           if (moduleNameStartIndex != -1 && moduleNameEndIndex != -1)
           {
              moduleName = fullPath.Substring(moduleNameStartIndex, moduleNameEndIndex - moduleNameStartIndex);
           }
           return moduleName;
        }
        #endregion helpers


        #region TpuPopupBase overrides
        /// <summary>
        /// The popup type and the type of its Tag choose the follow-up. A browser Tag of "Load" or
        /// "Delete" is the command that opened it. A message Tag holding a string is a path to
        /// reload with LoadMode.Replace. A ModuleInfo Tag is an unload or delete confirmation, and an Action
        /// Tag is work that waits on a Yes.
        /// </summary>
        protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
        {
            base.TpuPopupFinished(tpuPopup);

            // TpuPopupBrowser closed
            TpuPopupBrowser tpuPopupBrowser = tpuPopup as TpuPopupBrowser;
            // Only browsers opened by this window carry a string Tag naming the command.
            if (tpuPopupBrowser != null && tpuPopupBrowser.Tag is string)
            {
                // Load
                if (tpuPopupBrowser.Tag.Equals("Load")) 
                {
                    if (tpuPopupBrowser.Selection != null)
                    {
                        string fullPath = tpuPopupBrowser.Selection.FullPath;

                        // Same name extraction as GetModuleNameFromFullPath. The name is stored so
                        // AddModulesToGrid can highlight the loaded module.
                        int moduleNameStartIndex = fullPath.LastIndexOf('/') + 1;
                        int moduleNameEndIndex = fullPath.LastIndexOf(".");

                        if (moduleNameStartIndex != -1 && moduleNameEndIndex != -1)
                          _currentModuleName = fullPath.Substring(moduleNameStartIndex, moduleNameEndIndex - moduleNameStartIndex);

                        ThreadPool.QueueUserWorkItem(delegate(object v) 
                        {
                            // On failure, an existing file at fullPath + ".modx" leads to the
                            // replace popup. Errors from the existence check are logged.
                            if (LoadModule(fullPath, LoadMode.Add) == false)
                            {
                                try
                                {
                                    if (Controller.FileServices.FileExists(fullPath + ".modx"))
                                    {
                                        BeginInvoke(new Handler<string>(TpuShowPopupAmbiguousModuleName), fullPath);
                                    }
                                }
                                catch (Exception exc)
                                {
                                    Log.Exception(exc);
                                }
                            }
                        });
                    }
                }

                    // Delete
                else if(tpuPopupBrowser.Tag.Equals("Delete")) 
                {
                    if (tpuPopupBrowser.Selection != null)
                    {
                        string fullPath = tpuPopupBrowser.Selection.FullPath;

                        //Get module name from full path
                        string moduleName = GetModuleNameFromFullPath(fullPath);
                        // A loaded module with the file's name is deleted together with its file.
                        // Otherwise only the file path goes to the confirmation.
                        Module selectedModuleToDelete = FindModuleInTaskModules(moduleName);

                        if (selectedModuleToDelete != null)
                        {
                            // The browser Tag is "Delete", so the ModuleInfo's Info is "Delete"
                            // and a Yes is not treated as an unload.
                            ThreadPool.QueueUserWorkItem(delegate(object v) { BeginInvoke(new Handler<ModuleInfo>(TpuShowPopupConfirmDeleteModule), new ModuleInfo(selectedModuleToDelete, tpuPopupBrowser.Tag.ToString())); });
                        }
                        else
                        {
                            ThreadPool.QueueUserWorkItem(delegate(object v) { BeginInvoke(new Handler<string, string, string>(TpuShowPopupConfirmDeleteModule), moduleName, tpuPopupBrowser.Tag.ToString(), fullPath); });
                        }
                    }
                }
            }

            // confirmation required
            TpuPopupMessage tpuPopupMessage = tpuPopup as TpuPopupMessage;
            if (tpuPopupMessage != null)
            {
                // Loading of modx file
                if (tpuPopupMessage.Tag is string)
                {
                    // This Tag comes from the ambiguous-name popup, and Yes replaces the existing
                    // module with the file at that path.
                    if (tpuPopupMessage.Result == Buttons.Yes)
                    {
                        string fullPath = tpuPopupMessage.Tag as string;
                        ThreadPool.QueueUserWorkItem(delegate(object v) { LoadModule(fullPath, LoadMode.Replace); });
                    }
                }

                // Confirmation to unload a changed module, or to delete a module's file (of a
                // loaded module, or only the file at Path)
                else if (tpuPopupMessage.Tag is ModuleInfo)
                {
                    if (tpuPopupMessage.Result == Buttons.Yes)
                    {
                        // Example: ModuleInfo(null, "Delete", path) reaches the middle branch and
                        // deletes only the file.
                        ModuleInfo moduleInfo = (ModuleInfo)tpuPopupMessage.Tag;
                        if (moduleInfo.Info == "Unload")
                            ThreadPool.QueueUserWorkItem(delegate(object v) { UnloadModule(moduleInfo.Module); });
                        else if (moduleInfo.Module == null)
                            ThreadPool.QueueUserWorkItem(delegate(object v) { _task.FileSystem.FileServices.DeleteFile(moduleInfo.Path); });
                        else
                            ThreadPool.QueueUserWorkItem(delegate(object v) { DeleteModule(moduleInfo.Module); });
                    }
                }
                else if (tpuPopupMessage.Tag is Action)
                {
                    if (tpuPopupMessage.Result == Buttons.Yes)
                    {
                        // Invoked on the UI thread, which the stored Load step needs because it
                        // opens another popup.
                        Action yesAction = tpuPopupMessage.Tag as Action;
                        yesAction.Invoke();
                    }
                }
            }

            // New module created
            TpuPopupNewModule tpuPopupNewModule = tpuPopup as TpuPopupNewModule;
            if (tpuPopupNewModule != null)
            {
                // Cancelling the dialog creates nothing. The type string is compared to "System"
                // ignoring case to decide the SysModule attribute, and the module is created with
                // an empty template.
                if (tpuPopupNewModule.DialogResult == DialogResult.OK)
                {
                    string newModuleName = tpuPopupNewModule.NewModuleName;
                    _currentModuleName = newModuleName;
                    bool isSysmod = tpuPopupNewModule.NewModuleType.Equals("System", StringComparison.OrdinalIgnoreCase);
                    ThreadPool.QueueUserWorkItem(delegate(object v) { CreateModule(newModuleName, "", isSysmod); });
                }
            }
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Disposes the designer component container, if any, before the base window.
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
        /// The grid fills the window with whole-line selection and one header row, and Enter is
        /// wired to gridModules_OnEnter. The window scales by DPI.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridModules = new TpuGrid();
            this.SuspendLayout();
            // 
            // gridModules
            // 
            this.gridModules.BackColor = System.Drawing.Color.WhiteSmoke;
            this.gridModules.Background = System.Drawing.Color.White;
            this.gridModules.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.gridModules.Column = 0;
            this.gridModules.ColumnsHeader = 0;
            this.gridModules.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridModules.DoubleBuffered = true;
            this.gridModules.Location = new System.Drawing.Point(0, 0);
            this.gridModules.Name = "gridModules";
            this.gridModules.Row = 0;
            this.gridModules.RowsHeader = 1;
            this.gridModules.ScrollBars = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuScrollableControlBase.enumScrollBars.None;
            this.gridModules.Size = new System.Drawing.Size(320, 192);
            this.gridModules.TabIndex = 0;
            this.gridModules.Transparent = false;
            this.gridModules.WholeLineSelection = true;
            this.gridModules.OnEnter += new TpuGrid.TpuGrid_OnEnter(this.gridModules_OnEnter);
            // 
            // TpuWndModules
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.gridModules);
            this.Name = "TpuWndModules";
            this.Size = new System.Drawing.Size(320, 192);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
