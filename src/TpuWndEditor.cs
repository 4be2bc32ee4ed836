/*
 * Implements the teach-pendant screen for viewing and editing a RAPID program module. It is built
 * around one RapidProgram object that the program viewer, line-number side panel, argument
 * selector and pick list all share. Activation creates that program from the task of the jogged
 * mechanical unit; data initialisation subscribes to program and controller events and wires the
 * panels; deinitialisation unsubscribes again. Shortcut commands and key presses are dispatched
 * here: controller calls mostly run on thread-pool workers, with results and shortcut states
 * posted back to the GUI thread through BeginInvoke. Edits needing user input open popups or child
 * windows, whose results return through TpuPopupFinished and TpuFinishedChildWindow, both of which
 * clear IgnorePointer.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Paint;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Convert;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;
using DRAVEVIO.Robotics.Paint.TPU.Controls.TpuShortcutBar;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Base;
using DRAVEVIO.Robotics.Paint.TPU.Screens.RobotBase;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    /// <summary>
    /// Handles the complete Rapid editing
    /// </summary>
    public class TpuWndEditor : TpuWindowBasePaint
    {

        #region Member Attributes

        /// <summary>
        /// Return code of an edit that has to be confirmed before it is forced.
        /// </summary>
        private const uint QueryRequiredReturnCode = (uint)RobReturnCodes.QueryRequired;

        /// <summary>
        /// Handles the complete Rapid Program.
        /// </summary>
        private RapidProgram _rapidProgram;

        /// <summary>
        /// Handles the pick list.
        /// </summary>
        private RapidPickList _rapidPickList;

        /// <summary>
        /// Handles the parameter list
        /// </summary>
        private RapidArguments _rapidArguments;

        /// <summary>
        /// True if pick list panel visible.
        /// </summary>
        private bool _pickListPanelVisible;

        /// <summary>
        /// True if info panel visible.
        /// </summary>
        private bool _infoPanelVisible;

        /// <summary>
        /// Information needed for deciding which shortcut buttons to lit
        /// </summary>
        private bool _inEditMenu;

        /// <summary>
        /// True if we are in speed menu
        /// </summary>
        private bool _inSpeedMenu;

        /// <summary>
        /// True if we are in enable menu
        /// </summary>
        private bool _inEnableMenu;

        /// <summary>
        /// True if we are in motion menu
        /// </summary>
        private bool _inMotionMenu;

        /// <summary>
        /// True if we are in Service Routine.
        /// </summary>
        private bool _inServiceRoutine;

        /// <summary>
        /// True if lines should be shown
        /// </summary>
        private bool _showLines = true;

        /// <summary>
        /// The last executed edit command.
        /// </summary>
        private CommandBase _lastCommand;

        /// <summary>
        /// Holds the info panel
        /// </summary>
        private TpuInfoPanel tpuInfoPanel;

        /// <summary>
        /// Holds the side panel on the left of the programview.
        /// </summary>
        private TpuRapidProgramSidePanel tpuRapidProgramSidePanel;

        /// <summary>
        /// Holds the program view
        /// </summary>
        private TpuRapidProgramViewer tpuRapidProgramViewer;

        /// <summary>
        /// Holds the pick list
        /// </summary>
        private TpuRapidPickListPanel tpuRapidPickListPanel;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion Member Attributes

        #region Constructors

        /// <summary>
        /// Constructor of TpuWndEditor object.
        /// </summary>
        public TpuWndEditor()
        {
            // Creates the four child panels first, because the lifecycle methods and layout code
            // below use them without null checks.
            InitializeComponent();

            // Accessibility handlers are added only when a controller exists at construction time;
            // without one, none are registered.
            if ( Controller != null )
            {
                // Both handlers get the same Controller, one keyed to the Motors controller state
                // and the other to Manual mode.
                AddAccessibilityHandler(
                    new AccessibilityRestrictorControllerState(
                       Controller, ControllerState.Motors ) );
                AddAccessibilityHandler( 
                    new AccessibilityControllerMode(
                       Controller, ControllerMode.Manual ));
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets a value of the Rapid Program.
        /// </summary>
        public RapidProgram RapidProgram
        {
            get
            {
                // Null until TpuActivate runs for the first time; after that the same instance is
                // kept across later activations and deinitialisations.
                return _rapidProgram;
            }
        }
        #endregion Properties

        #region Public Methods

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Initializes TPU application.
        /// </summary>
        protected override void TpuActivate()
        {
            // Base activation runs first, then every menu and panel flag is reset, so each
            // activation starts with the pick list hidden, no submenu remembered and the info
            // panel collapsed.
            base.TpuActivate();
            
            // The hidden panel must match _pickListPanelVisible being false below, since Enter,
            // arrow routing and TpuCanCloseWindow read only the flag.
            if (tpuRapidPickListPanel != null)
            {
                tpuRapidPickListPanel.Visible = false;
            }
            
            _pickListPanelVisible = false;
            _infoPanelVisible = false;
            _inEditMenu = false;
            _inSpeedMenu = false;
            _inEnableMenu = false;
            _inMotionMenu = false;
            // Hiding the info panel also writes Visible back into _infoPanelVisible and reruns
            // OnResize, so the viewer and side panel move back to the top edge.
            SetInfoPanelvisible(false);

            EnableView( false );

            // The program is created once, for the RAPID task owning the mechanical unit currently
            // selected for jogging; later activations reuse it even if the jogged unit has changed
            // since.
            if (_rapidProgram == null)
            {
                _rapidProgram = new RapidProgram(
                    Controller.Rapid.GetTask(Controller.Motion.
                        GetMechanicalUnit(Controller.Motion.Jogging.MechanicalUnit).Task
                    )
                );
            }

            // Cleared on every activation so a flag left by an edit that never finished does not
            // carry into the new session.
            _rapidProgram.IgnorePointer = false;
        }

        /// <summary>
        /// Initializes data the TPU application needs.
        /// </summary>
        /// <returns>A value containing the initialized data.</returns>
        protected override object TpuInitializeData()
        {
            // Dereferences _rapidProgram unconditionally, so TpuActivate must already have created
            // it. Each subscription here has a matching removal in TpuDeinitializeData, and the
            // pairs must be kept in step.
            Controller.Rapid.MasterChanged += new Handler<Controller.IRC5.Rapid.Rapid, Mastership>( Rapid_MasterChanged );
            _rapidProgram.ModelUpdated += new EventHandler(_rapidProgram_ModelUpdated);
            _rapidProgram.BusyUpdated += new EventHandler(_rapidProgram_BusyUpdated);
            _rapidProgram.ExecutionTypeChanged += new Handler<RobExecutionType>( _rapidProgram_ExecutionTypeChanged );

            // When no module is loaded yet the first available one is loaded; if that still leaves
            // no selected module, TpuInitializeDataFinished opens the modules window.
            if (_rapidProgram.Module == null)
            {
                _rapidProgram.LoadFirstAvailableModule();
            }

            // No data object is produced; TpuInitializeDataFinished only passes the value on to
            // its base.
            return null;
        }

        /// <summary>
        /// Initializes also some GUI components.
        /// </summary>
        /// <param name="data">The initialized data.</param>
        protected override void TpuInitializeDataFinished(object data)
        {
            base.TpuInitializeDataFinished(data);

            // Controller events are subscribed only when a controller exists, matching the guarded
            // removal in TpuDeinitializeData.
            if ( Controller != null)
            {
                Controller.SpeedRatioChanged += new Handler<Controller.IRC5.Controller, int>( Controller_SpeedRatioChanged );
                Controller.StateChanged += new Handler<Controller.IRC5.Controller, ControllerState>( Controller_StateChanged );
                // Every link from PaintController to the active applicator is checked because any
                // of them may be absent; the same chain guards the removal.
                if ( PaintController != null &&
                     PaintController.ActiveMechanicalUnit != null &&
                     PaintController.ActiveMechanicalUnit.ActiveApplicator != null)
                {

                    PaintController.ActiveMechanicalUnit.ActiveApplicator.EnabledChanged += new Handler<Applicator, bool>( ActiveApplicator_EnabledChanged );
                }
            }

            // The viewer needs _rapidArguments, so the argument list is created between handing
            // the program to the side panel and handing it to the viewer.
            tpuRapidProgramSidePanel.SetRapidProgram(_rapidProgram);

            _rapidArguments = new RapidArguments(_rapidProgram);
            // The argument selector works on the same program and shows five entries at a time.
            _rapidArguments.SetVisibleLines(5);

            tpuRapidProgramViewer.SetRapidProgram(_rapidProgram, _rapidArguments);

            // The pick list is built over the program's task rather than the selected module.
            _rapidPickList = new RapidPickList( _rapidProgram.Task );
            tpuRapidPickListPanel.SetRapidPickList(_rapidPickList);
            
            // Shortcut states are seeded from the model: FollowPP is selected when the program
            // follows the program pointer, and LineNumbers follows _showLines, which starts true.
            SetShortcutSelected(_rapidProgram.FollowPointer == FollowPointer.ProgramPointer, "View.FollowPP");
            SetShortcutSelected(_showLines, "View.LineNumbers");

            // If a service routine is already running when the screen opens, the ServRout menu is
            // made active and Call is disabled so a second routine cannot be started from here;
            // otherwise Call is enabled.
            if (ServiceRoutineRunning())
            {
                SetActiveMenuToServRout();
                SetShortcutEnabled(false, "ServRout.Call");
            }
            else
            {
                SetShortcutEnabled(true, "ServRout.Call");
            }

            // Without a selected module nothing can be shown, so the modules window opens as an
            // internal child; if it closes with still no selection, TpuFinishedChildWindow
            // finishes this window too.
            if (!_rapidProgram.HasSelectedModule())
            {
                TpuShowWindowAsInternal(new TpuWndModules(_rapidProgram));
            }
        }

        /// <summary>
        /// Deinitializes data the TPU application needs.
        /// </summary>
        protected override void TpuDeinitializeData()
        {
            base.TpuDeinitializeData();

            if (_rapidProgram != null)
            {
                // Removing handlers with freshly constructed delegates works because delegate
                // equality compares target and method, not the delegate instance.
                _rapidProgram.ModelUpdated -= new EventHandler(_rapidProgram_ModelUpdated);
                _rapidProgram.BusyUpdated -= new EventHandler(_rapidProgram_BusyUpdated);
                _rapidProgram.ExecutionTypeChanged -= new Handler<RobExecutionType>( _rapidProgram_ExecutionTypeChanged );

                // Panels are detached so they stop reading the program, while _rapidProgram itself
                // is kept for the next activation.
                tpuRapidProgramSidePanel.SetRapidProgram(null);
                tpuRapidProgramViewer.SetRapidProgram(null, null);
            }

            if ( Controller != null)
            {
                Controller.SpeedRatioChanged -= new Handler<Controller.IRC5.Controller, int>( Controller_SpeedRatioChanged );
                // The speed text is cleared and the panel is then driven as if the motors were
                // off, which hides it unless the speed menu flag is still set.
                SetInfoTextRight(string.Empty);
                Controller.StateChanged -= new Handler<Controller.IRC5.Controller, ControllerState>( Controller_StateChanged );
                // Posted rather than called, so the visibility update runs on the GUI thread after
                // deinitialisation returns.
                this.BeginInvoke(
                    new Handler<ControllerState>(SetInfoPanel), ControllerState.MotorsOff
                );

                if (PaintController != null &&
                    PaintController.ActiveMechanicalUnit != null &&
                    PaintController.ActiveMechanicalUnit.ActiveApplicator != null)
                {
                    PaintController.ActiveMechanicalUnit.ActiveApplicator.EnabledChanged -= new Handler<Applicator, bool>( ActiveApplicator_EnabledChanged );
                }
            }
            // Counterpart of the MasterChanged subscription made in TpuInitializeData.
            Controller.Rapid.MasterChanged -= new Handler<Controller.IRC5.Rapid.Rapid, Mastership>( Rapid_MasterChanged );
        }

        /// <summary>
        /// Check if we have write access to Rapid, first time we got it we need to refresh things before able to write.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="value">The new Mastership.</param>
        private void Rapid_MasterChanged(Controller.IRC5.Rapid.Rapid sender, Mastership value)
        {
            // Runs on a worker because the module and task list refresh goes to the controller.
            // The mastership value is not inspected: every change triggers the refresh, after
            // which ModPos and PickList are enabled by what the refreshed program allows.
            System.Threading.ThreadPool.QueueUserWorkItem( delegate
            {
                _rapidProgram.RefreshModulesAndTasklist();
                SetShortcutEnabled( _rapidProgram.CanModPos(), "ModPos" );
                SetShortcutEnabled( _rapidProgram.CanInsert(), "PickList" );
            }
            );
        }

        /// <summary>
        /// Called when active applicator have changed.
        /// </summary>
        /// <param name="sender">The applicator object.</param>
        /// <param name="value">True if enabled otherwise false.</param>
        private void ActiveApplicator_EnabledChanged(Applicator sender, bool value)
        {
            // The event may arrive off the GUI thread, so the Appl shortcut's selected state is
            // posted to mirror the applicator's new enabled flag.
            this.BeginInvoke(
                new Handler<bool, string>( SetShortcutSelected), value, "Appl"
            );
        }

        /// <summary>
        /// Called when state on robot have changed.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="value">The new value.</param>
        private void Controller_StateChanged( Controller.IRC5.Controller sender, ControllerState value )
        {
            // Info panel visibility follows every controller state change.
            SetInfoPanel( value );

            // Only while the motion submenu is open: NoMotion and Motion entries are enabled for
            // every state except MotorsOn, so the non-motion mode cannot be switched from the menu
            // with motors on.
            if(_inMotionMenu)
            {
                this.BeginInvoke( new Handler<bool>( EnableNonMotionExecutionShortcuts ),  value != ControllerState.MotorsOn );
            }
        }

        /// <summary>
        /// Enable of disables all shortcuts relating to non motion execution mode execution.
        /// </summary>
        /// <param name="value">True if every shortcut should be enabled</param>
        private void EnableNonMotionExecutionShortcuts( bool value )
        {
            SetShortcutEnabled( value, "Execution.Motion.NoMotion" );
            SetShortcutEnabled( value, "Execution.Motion.Motion" );
        }

        /// <summary>
        /// Sets the information in the infopanel.
        /// </summary>
        /// <param name="controllerState">The controller state.</param>
        private void SetInfoPanel( ControllerState controllerState )
        {
            // The speed menu forces the panel visible whatever the state, since the speed
            // percentage is written into it.
            if(_inSpeedMenu && ! _infoPanelVisible)
            {
                // Visibility changes are posted with BeginInvoke because this method is reached
                // from controller events and thread-pool workers as well as the GUI thread.
                this.BeginInvoke(new Handler<bool>(SetInfoPanelvisible), true);
            }

            // Example: MotorsOn with the panel hidden posts a show; MotorsOff with the panel
            // visible and the speed menu closed posts a hide; MotorsOff inside the speed menu
            // keeps it visible.
            switch (controllerState)
            {
                case ControllerState.MotorsOn:
                    if (!_infoPanelVisible)
                    {
                        this.BeginInvoke(new Handler<bool>(SetInfoPanelvisible), true);
                    }

                    break;
                default:
                    if (_infoPanelVisible && !_inSpeedMenu)
                    {
                        this.BeginInvoke(new Handler<bool>(SetInfoPanelvisible), false);
                    }

                    break;
            }

        }

        /// <summary>
        /// Makes infor panel visible or not visible.
        /// </summary>
        /// <param name="value">True if we want to make it visible otherwise false.</param>
        private void SetInfoPanelvisible(bool value)
        {
            // Visible is read back rather than assumed from value, so the flag matches what the
            // control reports.
            tpuInfoPanel.Visible = value;
            _infoPanelVisible = tpuInfoPanel.Visible;
            // OnResize moves the viewer and side panel below or back above the info panel; without
            // it they would overlap the panel or leave an empty strip where it was.
            OnResize(new EventArgs());
        }

        /// <summary>
        /// Handler for SpeedRatioChanged event
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="value">The new speed ratio value</param>
        private void Controller_SpeedRatioChanged( Controller.IRC5.Controller sender, int value )
        {
            // Both branches end the same way: the percentage text is set on the GUI thread and an
            // info message with the same text is posted after it.
            if(InvokeRequired)
            {
                // Off the GUI thread the whole update is marshalled; inside it the message is
                // posted again, so it is shown only after the text update has completed.
                BeginInvoke
                    (
                    (GuiDelegate)
                     ( delegate()
                       {
                            // The Percent resource is used as a format string filled with the new
                            // ratio.
                            SetInfoTextRight(string.Format(this.GetString("Percent"), value));
                            
                            this.BeginInvoke(
                                    new Handler<string, enumIndicatorType>( TpuShowMessage ),
                                    string.Format(this.GetString("Percent"), value),
                                    enumIndicatorType.Info
                                );
                       }
                     )
                    );
            }
            else
            {
                // Already on the GUI thread: the text is set directly and the message is posted
                // from a worker, so this handler returns before the message is shown.
                SetInfoTextRight(string.Format(this.GetString("Percent"), value));
                
                ThreadPool.QueueUserWorkItem(
                    delegate
                    {
                        this.BeginInvoke(
                                new Handler<string, enumIndicatorType>( TpuShowMessage ),
                                string.Format(this.GetString("Percent"), value),
                                enumIndicatorType.Info
                            );
                    }
                );
            }
        }

        /// <summary>
        /// Handles all the Tpu Shortcut commands this window provides.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        public override void OnTpuCommand( TpuShortcut sender )
        {
            // Dispatch on the shortcut ID string; IDs containing a dot are submenu entries.
            // Commands that call the controller run on thread-pool workers and post GUI updates
            // back, while popups and child windows are opened directly from this method.
            switch (sender.ID)
            {
                case "PickList":
                    // ToggleVisible returns the new visibility, kept in _pickListPanelVisible
                    // because key handling, UpdateEditSortcuts and TpuCanCloseWindow consult the
                    // flag rather than the panel.
                    _pickListPanelVisible = tpuRapidPickListPanel.ToggleVisible();
                    _rapidProgram_ModelUpdated(null, new EventArgs());
                    break;

                case "PickList.InsBefore":
                    // The InsBefore/InsAfter selected states are refreshed from ReplaceMode in
                    // _rapidProgram_ModelUpdated, not here.
                    _rapidProgram.SetReplaceMode(RobReplaceMode.InsBefore);
                    break;

                case "PickList.InsAfter":
                    _rapidProgram.SetReplaceMode(RobReplaceMode.InsAfter);
                    break;

                case "Modules":
                    {
                        // A new modules window is created on each request over the shared program;
                        // when it closes, TpuFinishedChildWindow checks that a module is still
                        // selected.
                        TpuWndModules tpuWndModules = new TpuWndModules( _rapidProgram );
                        TpuShowWindowAsInternal(tpuWndModules);
                    }
                    break;

                case "SetPP":
                    // Setting the program pointer goes to the controller, so it runs on a worker;
                    // SetPP reports non-Ok codes itself, and a NullReferenceException is logged
                    // instead of escaping the worker.
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            try
                            {
                                SetPP();
                            }
                            catch (NullReferenceException ex)
                            {
                                Log.Exception(ex);
                            }
                        }
                    );
                    break;

                case "ModPos":
                    // No position is modified here: a Yes/No question tagged "ModPos" is shown,
                    // and only Yes, handled in TpuPopupFinished, calls ModifyCurrentRobObject.
                    TpuShowPopup(
                        new TpuPopupMessage(
                            this.GetString("AskForModPos"),
                            Buttons.Question | Buttons.Yes | Buttons.No,
                            Buttons.Yes,
                            sender.ID
                        )
                    );
                    break;

                case "Speed":
                    // InSubMenu tells whether this press opened or closed the speed submenu;
                    // SetInfoPanel reads the flag to keep the info panel visible while the menu is
                    // open. Controller.State is read on a worker.
                    _inSpeedMenu = sender.InSubMenu;
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            SetInfoPanel(Controller.State);
                        }
                    );
                    break;

                case "Speed.25%":
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            // The displayed percentage is updated only by
                            // Controller_SpeedRatioChanged, not by this call.
                            Speed.Ratio(Controller, 25);
                        }
                    );
                    break;

                case "Speed.100%":
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            Speed.Ratio(Controller, 100);
                        }
                    );
                    break;

                // How far one step moves the ratio is left to the Speed helper.
                case "Speed.Increase":
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            Speed.Increase(Controller);
                        }
                    );
                    break;

                case "Speed.Decrease":
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            Speed.Decrease(Controller);
                        }
                    );
                    break;

                case "Appl":
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            // The toggle reads the applicator's current state on the worker; the
                            // Appl shortcut itself is updated only through
                            // ActiveApplicator_EnabledChanged.
                            ApplicatorEnableDisable();
                        }
                    );
                    break;

                case "Routines":
                    {
                        // TpuFinishedChildWindow has no branch for the routines window, so closing
                        // it only clears IgnorePointer.
                        TpuWndRoutines tpuWndRoutines = new TpuWndRoutines( _rapidProgram );
                        TpuShowWindowAsInternal(tpuWndRoutines);
                    }
                    break;

                case "Edit":
                    // Records whether the Edit submenu is open; UpdateEditSortcuts refreshes Copy,
                    // Paste and Delete only while it is.
                    _inEditMenu = sender.InSubMenu;
                    UpdateEditSortcuts();
                    break;

                case "Edit.Copy":
                    // Copy runs on a worker and reports either a Copied info message or the
                    // command's return code; unlike Paste and Delete it has no confirm-and-force
                    // path.
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            try
                            {
                                _lastCommand = new Copy( _rapidProgram );
                                if (_lastCommand.Execute())
                                {
                                    this.BeginInvoke( new Handler<string, enumIndicatorType>( TpuShowMessage ), this.GetString( "Copied" ), enumIndicatorType.Info );
                                }
                                else
                                {
                                    this.BeginInvoke( new Handler<uint>( TpuShowRobReturnCode ), _lastCommand.Result );
                                }
                            }
                            catch (NullReferenceException ex)
                            {
                                Log.Exception(ex);
                            }
                        }
                    );
                    break;

                case "Edit.Paste":
                    // Paste runs on the GUI thread because failure may need a confirmation popup.
                    // A QueryRequired result shows the formatted code with Yes/No/Help tagged with
                    // the shortcut ID; on Yes, TpuPopupFinished reruns _lastCommand in forced
                    // mode, so _lastCommand must still hold this Paste when the popup closes.
                    _lastCommand = new Paste( _rapidProgram );
                    if (!_lastCommand.Execute())
                    {
                        if (_lastCommand.Result == QueryRequiredReturnCode)
                        {
                            TpuPopupMessage tpuPopupMessage = new TpuPopupMessage( TpuWindowBaseRobot.FormatRobReturnCode( _lastCommand.Result ), Buttons.Yes | Buttons.No | Buttons.Help );
                            tpuPopupMessage.Tag = sender.ID;
                            TpuShowPopup( tpuPopupMessage );
                        }
                        else
                        {
                            // Any other failure code is shown directly, with no retry.
                            TpuShowRobReturnCode( _lastCommand.Result );
                        }
                    }
                    break;

                case "Edit.Delete":
                    // Same confirmation flow as Paste, with the popup tagged "Edit.Delete" and the
                    // forced retry casting _lastCommand to Delete.
                    _lastCommand = new Delete(_rapidProgram);
                    if (!_lastCommand.Execute())
                    {
                        if (_lastCommand.Result == QueryRequiredReturnCode)
                        {
                            TpuPopupMessage tpuPopupMessage = new TpuPopupMessage( TpuWindowBaseRobot.FormatRobReturnCode( _lastCommand.Result ), Buttons.Yes | Buttons.No | Buttons.Help );
                            tpuPopupMessage.Tag = sender.ID;
                            TpuShowPopup( tpuPopupMessage );
                        }
                        else
                        {
                            TpuShowRobReturnCode( _lastCommand.Result );
                        }
                    }
                    break;

                case "Edit.Value":
                    // Two objects are used: the editable object is what gets edited, and the
                    // current object's text start locates the symbol passed to the edit window.
                    // With no editable object the command does nothing.
                    RobObject currentObject = _rapidProgram.CurrentRobObject;
                    RobObject obj = _rapidProgram.GetEditableRobObject();
                    if (obj == null)
                    {
                        return;
                    }

                    // Set before the edit window opens; TpuFinishedChildWindow clears it when the
                    // window closes.
                    _rapidProgram.IgnorePointer = true;

                    TpuWndEditValue tpuWndEditValue =
                        new TpuWndEditValue(
                            _rapidProgram.Module,
                            obj,
                            _rapidProgram.Module.GetSymbol(currentObject.TextRange.Start)
                        );
                    TpuShowWindowAsInternal(tpuWndEditValue);
                    break;

                case "Edit.Find":
                    // The shared Instance pad is overwritten on every use; the tag "Edit.Find"
                    // routes its result to the search branch of TpuPopupFinished, and it opens on
                    // the last search text.
                    TpuPopupAlphaPad tpuPopupAlphaPad = TpuPopupAlphaPad.Instance;
                    tpuPopupAlphaPad.Text = this.GetString( "Find" );
                    tpuPopupAlphaPad.Value = _rapidProgram.LastSearchText;
                    tpuPopupAlphaPad.Tag = sender.ID;
                    TpuShowPopup( tpuPopupAlphaPad );
                    break;

                case "Edit.GoTo":
                    TpuPopupNumPad tpuPopupNumPad = TpuPopupNumPad.Instance;
                    TextRange textRange = _rapidProgram.TextRange;

                    tpuPopupNumPad.SetResources(Resources);

                    tpuPopupNumPad.Label = this.GetString( "GoTo" );
                    tpuPopupNumPad.Min = textRange.Start.Line;
                    tpuPopupNumPad.Max = textRange.End.Line;
                    tpuPopupNumPad.Value = _rapidProgram.Selection.Start.Line;
                    tpuPopupNumPad.Tag = sender.ID;
                    TpuShowPopup( tpuPopupNumPad );
                    break;

                case "Execution.SyntaxChk":
                    // Linking and checking run on a worker; SyntaxChk posts its popup or message
                    // back to the GUI thread.
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            SyntaxChk();
                        }
                    );
                    break;

                case "Execution.Step":
                    // Opening the step submenu reads the controller's current execution mode on a
                    // worker and highlights the matching entry.
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            this.BeginInvoke(
                                new Handler<ExecutionMode>( UpdateExecutionModeShortcuts ), Controller.Rapid.ExecutionMode
                            );
                        }
                    );
                    break;

                case "Execution.Step.In":
                    // Each step entry writes the mode to the controller and then highlights the
                    // requested mode; see SetExecutionMode.
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            SetExecutionMode( ExecutionMode.StepIn );
                        }
                    );
                    break;

                case "Execution.Step.Over":
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            SetExecutionMode( ExecutionMode.StepOver );
                        }
                    );
                    break;

                case "Execution.Step.Out":
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            SetExecutionMode( ExecutionMode.StepOut );
                        }
                    );
                    break;

                case "Execution.Step.Motion":
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            SetExecutionMode( ExecutionMode.Motion );
                        }
                    );
                    break;

                case "Execution.Cycle":
                    // Same pattern as Execution.Step, for the cycle mode.
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            this.BeginInvoke(
                                new Handler<ExecutionCycle>( UpdateExecutionCycleShortcuts ), Controller.Rapid.CycleMode
                            );
                        }
                    );
                    break;

                case "Execution.Cycle.Once":
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            SetCycleMode( ExecutionCycle.Once );
                        }
                    );
                    break;

                case "Execution.Cycle.Forever":
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            SetCycleMode( ExecutionCycle.Forever );
                        }
                    );
                    break;

                case "Execution.Motion":
                    // Remembering that the motion submenu is open lets Controller_StateChanged
                    // enable or disable its entries as the motors state changes. The current
                    // non-motion mode is queried on a worker and highlighted.
                    _inMotionMenu = sender.InSubMenu;
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            this.BeginInvoke(
                                new Handler<RobNonMotionExecutionMode>(
                                    UpdateNonMotionExecutionShortcuts
                                ),
                                Controller.Motion.GetNonMotionExecutionMode()
                            );
                        }
                    );
                    break;

                case "Execution.Motion.Motion":
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            // ExecutionMotion reports failure and then highlights whatever mode
                            // the controller reports afterwards, not necessarily the requested
                            // one.
                            ExecutionMotion(RobNonMotionExecutionMode.Motion);
                        }
                    );
                    break;

                case "Execution.Motion.NoMotion":
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            ExecutionMotion(RobNonMotionExecutionMode.NoMotion);
                        }
                    );
                    break;

                case "View.LineNumbers":
                    // The side panel is shown or hidden from the old value of _showLines before it
                    // is flipped; OnResize then runs ShowTpuRapidProgramSidePanel with the new
                    // value, which also moves and widens the viewer.
                    if (_showLines)
                    {
                        tpuRapidProgramSidePanel.Visible = false;
                    }
                    else
                    {
                        tpuRapidProgramSidePanel.Visible = true;
                    }

                    _showLines = !_showLines;

                    // The selected state is posted, so the shortcut updates after this handler
                    // returns.
                    this.BeginInvoke(
                            new Handler<bool, string>( SetShortcutSelected ),
                            _showLines, sender.ID
                       );

                    OnResize(new EventArgs());
                    break;
                    
                case "View.FollowPP":
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            // Toggles between following the program pointer and following nothing;
                            // any other FollowPointer value becomes ProgramPointer. The shortcut
                            // state is posted from the value read back afterwards.
                            _rapidProgram.FollowPointer = (_rapidProgram.FollowPointer == FollowPointer.ProgramPointer) ? FollowPointer.None : FollowPointer.ProgramPointer;

                            this.BeginInvoke(
                                 new Handler<bool, string>( SetShortcutSelected ),
                                 _rapidProgram.FollowPointer == FollowPointer.ProgramPointer, sender.ID
                            );
                        }
                    );
                    break;

                case "ServRout":
                    // While a routine runs, opening the ServRout menu makes it the active menu
                    // again.
                    if (ServiceRoutineRunning())
                    {
                        SetActiveMenuToServRout();
                    }
                    break;
                    
                case "ServRout.Call":
                    // Service routines are listed on a worker, then ServRoutCall shows the
                    // selection popup on the GUI thread. If a routine is already running, Call is
                    // only disabled.
                    if (!ServiceRoutineRunning())
                    {
                        ThreadPool.QueueUserWorkItem(
                            delegate
                            {
                                this.BeginInvoke(
                                    new Handler<IList<ServiceRoutine>, string>(
                                        ServRoutCall
                                    ),
                                    _rapidProgram.GetServiceRoutines(), 
                                    sender.ID
                                );
                            }
                        );
                    }
                    else
                    {
                        SetShortcutEnabled(false, "ServRout.Call");
                    }
                    break;

                case "ServRout.Cancel":
                    // Cancel is sent on a worker while Call is re-enabled immediately, before the
                    // cancel has completed.
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            _rapidProgram.CancelRoutine();
                        }
                    );

                    SetShortcutEnabled(true, "ServRout.Call");
                    break;
            }
        }

        #region Private Methods

        /// <summary>
        /// Sets the Service Routine to Active menu on tpu.
        /// </summary>
        private void SetActiveMenuToServRout()
        {
            // Makes the ServRout item the active menu and repaints the menu so the change shows.
            Menu.ActiveMenu = Menu.GetItem("ServRout"); 
            Menu.Invalidate();
        }


        /// <summary>
        /// Determines if a Service Routine is running, using the controllers Rapid program (not TPU Rapid Program)
        /// </summary>
        /// <returns><c>true</c> if a Service Routine is running, <c>false</c> if not.</returns>
        private bool ServiceRoutineRunning()
        {
            // True when either the program's cached execution type or the value queried from its
            // task is Service; the task is queried only when the cached value is not Service.
            return _rapidProgram.ExecutionType == RobExecutionType.Service || _rapidProgram.Task.GetExecutionType() == RobExecutionType.Service;
        }

        /// <summary>
        /// Sets the cycle mode of the program (once or forever).
        /// </summary>
        /// <param name="cycle">The execution cycle mode</param>
        private void SetCycleMode(ExecutionCycle cycle)
        {
            // Writes the cycle mode, then reads it back, so the highlighted entry reflects what
            // the controller now holds.
            Controller.Rapid.CycleMode = cycle;
            
            this.BeginInvoke(
                new Handler<ExecutionCycle>( UpdateExecutionCycleShortcuts ), Controller.Rapid.CycleMode
            );
        }

        /// <summary>
        /// Updates the execution cycle shortcuts.
        /// </summary>
        /// <param name="executionCycle">The execution cycle shortcuts indicator</param>
        private void UpdateExecutionCycleShortcuts(ExecutionCycle executionCycle)
        {
            // Both entries are cleared first so at most one ends up selected; a mode other than
            // Once or Forever leaves both cleared.
            this.SetShortcutSelected( false, "Execution.Cycle.Once" );
            this.SetShortcutSelected( false, "Execution.Cycle.Forever" );

            switch (executionCycle)
            {
                case ExecutionCycle.Once:
                    SetShortcutSelected( true, "Execution.Cycle.Once" );
                    break;
                case ExecutionCycle.Forever:
                    SetShortcutSelected( true, "Execution.Cycle.Forever" );
                    break;
            }
        }

        /// <summary>
        /// Sets the execution mode of the program.
        /// </summary>
        /// <param name="mode">The execution mode</param>
        private void SetExecutionMode(ExecutionMode mode)
        {
            // Unlike SetCycleMode, the requested mode is highlighted without reading it back from
            // the controller.
            Controller.Rapid.ExecutionMode = mode;
            this.BeginInvoke(
                new Handler<ExecutionMode>( UpdateExecutionModeShortcuts ),
                mode
            );

        }

        /// <summary>
        /// Updates the execution mode shortcuts.
        /// </summary>
        /// <param name="executionMode">The execution mode</param>
        private void UpdateExecutionModeShortcuts( ExecutionMode executionMode )
        {
            // All four step entries are cleared, then the one matching the mode is selected; any
            // other mode leaves none selected.
            this.SetShortcutSelected( false, "Execution.Step.In" );
            this.SetShortcutSelected( false, "Execution.Step.Over" );
            this.SetShortcutSelected( false, "Execution.Step.Out" );
            this.SetShortcutSelected( false, "Execution.Step.Motion" );

            switch (executionMode)
            {
                case ExecutionMode.StepIn:
                    SetShortcutSelected( true, "Execution.Step.In" );
                    break;
                case ExecutionMode.StepOver:
                    SetShortcutSelected( true, "Execution.Step.Over" );
                    break;
                case ExecutionMode.StepOut:
                    SetShortcutSelected( true, "Execution.Step.Out" );
                    break;
                case ExecutionMode.Motion:
                    SetShortcutSelected( true, "Execution.Step.Motion" );
                    break;
            }
        }

        /// <summary>
        /// Handler for setting non motion execution.
        /// </summary>
        /// <param name="mode">The Non Run Mode</param>
        private void ExecutionMotion(RobNonMotionExecutionMode mode)
        {
            // The program applies the mode through the controller and returns its return code.
            uint returnCode = _rapidProgram.SetNonMotionExecutionMode(Controller, mode);

            // A non-Ok code posts an error popup; the shortcuts are refreshed from the controller
            // either way.
            ShowReturnCodeIfNotOk(returnCode);

            this.BeginInvoke(
                new Handler<RobNonMotionExecutionMode>( UpdateNonMotionExecutionShortcuts ),
                Controller.Motion.GetNonMotionExecutionMode()
            );
        }

        /// <summary>
        /// Handler for Service Routine Call command.
        /// </summary>
        /// <param name="serviceRoutines">The list of Service Routines</param>
        /// <param name="tag">The tag identifying the calling shortcut button</param>
        /// <remarks>Called on GUI layer so we can invoke TpuShowPopup, could not do from ThreadPool</remarks>
        private void ServRoutCall( IList<ServiceRoutine> serviceRoutines, string tag )
        {
            // A null list shows nothing. The chosen routine is handled in the
            // TpuPopupSelectServiceRoutine branch of TpuPopupFinished.
            if (serviceRoutines != null)
            {
                TpuPopupSelectServiceRoutine tpuPopupSelectServiceRoutine = new TpuPopupSelectServiceRoutine( ResourceFolder, serviceRoutines );
                TpuShowPopup( tpuPopupSelectServiceRoutine );
            }
        }

        /// <summary>
        /// Sets the Program Pointer
        /// </summary>
        private void SetPP()
        {
            uint returnCode = 0;

            // Reached from a worker for the SetPP shortcut and from the GUI thread after the
            // SetPPtoCursor question; the error popup is posted so both callers work.
            returnCode = _rapidProgram.SetPP();

            if (returnCode != (uint) RobReturnCodes.Ok)
            {
                this.BeginInvoke(
                    new Handler<uint>( TpuShowRobReturnCode ), returnCode
                );
            }
        }

        /// <summary>
        /// Sets the Program Pointer to the main routine
        /// </summary>
        private void SetPPtoMain()
        {
            uint returnCode = 0;

            // Used after the SetPPtoMain question, raised when F5, F6 or Play is pressed outside a
            // procedure with no program pointer set.
            returnCode = _rapidProgram.SetPPtoMain();

            if (returnCode != (uint)RobReturnCodes.Ok)
            {
                this.BeginInvoke(
                        new Handler<uint>(TpuShowRobReturnCode), returnCode
                    );
            }
        }

        /// <summary>
        /// Initializes a syntax controlled link and reports any error.
        /// </summary>
        private void SyntaxChk()
        {
            StringBuilder sb = new StringBuilder();
            _rapidProgram.Link();
            
            IList<SyntaxError> list = _rapidProgram.CheckSyntax();
            // Error texts are concatenated without separators into one message, and the list is
            // passed along so that closing the popup moves the selection to the first error. A
            // null or empty list counts as no errors.
            if (list != null && list.Count > 0)
            {
                foreach (SyntaxError s in list)
                {
                    sb.Append(s.ToString());
                }
                this.BeginInvoke(
                        new Handler<string, IList<SyntaxError>>( TpuShowPopupSyntaxError ),
                        sb.ToString(), list
                    );
            }
            else
            {
                this.BeginInvoke(
                        new Handler<string, enumIndicatorType>( TpuShowMessage ),
                        this.GetString( "NoErrorsFound" ),
                        enumIndicatorType.Info
                    );
            }
        }

        /// <summary>
        /// Toggles the applicator state between enabled and disabled.
        /// </summary>
        private void ApplicatorEnableDisable()
        {
            // The current state decides the direction: enabled leads to Disable and disabled to
            // Enable. A false return posts an error message; success shows only through the Appl
            // shortcut via ActiveApplicator_EnabledChanged.
            if (PaintController.ActiveMechanicalUnit.ActiveApplicator.Enabled)
            {
                if (!PaintController.ActiveMechanicalUnit.ActiveApplicator.Disable())
                {
                    this.BeginInvoke(
                            new Handler<string, enumIndicatorType>( TpuShowMessage ),
                            this.GetString("DisablingApplicatorFailed"),
                            enumIndicatorType.Error
                        );
                }
            }
            else
            {
                if (!PaintController.ActiveMechanicalUnit.ActiveApplicator.Enable())
                {
                    this.BeginInvoke(
                        new Handler<string, enumIndicatorType>(TpuShowMessage),
                        this.GetString("EnablingApplicatorFailed"),
                        enumIndicatorType.Error
                    );
                }
            }
        }

        /// <summary>
        /// Shows a popup syntax error
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="list">A list of syntax errors</param>
        /// <remarks>
        /// This method was created to avoid the DangerousAccessOnMultipleThreads in GCne,
        /// the GCne doesn't support that we first call a foreign class CheckSyntax() that 
        /// returns a list object, to avoid the Danguoures we invoke a method to this 
        /// method that only takes known classes as arguments.
        /// </remarks>
        private void TpuShowPopupSyntaxError(string message, IList<SyntaxError> list)
        {
            // OK is the default button; as with the ModPos popup, the fourth argument is what
            // TpuPopupFinished later finds in Tag, here the error list.
            TpuShowPopup(
                new TpuPopupMessage(
                    message,
                    Buttons.OK | Buttons.Help,
                    Buttons.OK,
                    list
                )
            );
        }

        /// <summary>
        /// Sets the information text on the left side of the info panel
        /// </summary>
        /// <param name="text">The text</param>
        private void SetInfoTextLeft( string text )
        {
            // Callable from any thread; the panel update goes through InvokeIfNeeded.
            this.InvokeIfNeeded(
                     str => tpuInfoPanel.SetInfoTextLeft( str ), text );
        }

        /// <summary>
        /// Sets the information text on the right side of the info panel
        /// </summary>
        /// <param name="text">The text</param>
        private void SetInfoTextRight( string text )
        {
            this.InvokeIfNeeded(
                    str => tpuInfoPanel.SetInfoTextRight( str ), text);
        }

        /// <summary>
        /// Called by the rapid program when it busy updates.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event arguments</param>
        private void _rapidProgram_BusyUpdated(object sender, EventArgs e)
        {
            // Shows a Busy message while the program is busy and hides it when busy clears;
            // nothing is counted, so the latest event decides.
            if (_rapidProgram.Busy)
            {
                TpuShowMessage(this.GetString("Busy"));
            }
            else
            {
                TpuHideMessage();
            }
        }

        /// <summary>
        /// Called by the rapid program when it model updates.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event arguments</param>
        private void _rapidProgram_ModelUpdated(object sender, EventArgs e)
        {
            // Only events whose sender is a RapidProgram are handled; any other sender, null
            // included, returns immediately.
            RapidProgram rapidProgram = sender as RapidProgram;

            if (rapidProgram == null)
            {
                return;
            }

            // With a selected module the left info text is task name, slash, module name, e.g.
            // task T1 and module M give T1/M.
            if(rapidProgram.HasSelectedModule())
            {
                SetInfoTextLeft(
                    rapidProgram.Module.Task.Name + "/" + rapidProgram.Module.Name
                );
            }
            else
            {
                // handle no selected module
                if (TpuApplication.ActiveChildScreen == null || TpuApplication.ActiveChildScreen.GetType() != typeof(TpuWndModules))
                {
                    // When the modules window is not already the active child, an error message is
                    // posted, the calling thread waits 1.5 seconds, and a modules window is then
                    // opened to choose another module. If it is already active nothing is shown.
                    BeginInvoke(
                        new Handler(
                            delegate
                            {
                                TpuShowMessage(this.GetString("ModuleUnloadedFromTask"), enumIndicatorType.Error);
                            }
                        )
                    );
                    Thread.Sleep(1500);
                    BeginInvoke(
                        new Handler(
                            delegate
                            {
                                TpuShowWindowAsInternal(new TpuWndModules(_rapidProgram));
                            }
                        )
                    );
                }
                return;
            }

            // Read-only modules get the Edit menu disabled; both paths post the change from a
            // worker.
            if (rapidProgram.IsReadOnly)
            {
                DisableEditMenu();
            }
            else
            {
                EnableEditMenu();
            }

            // The shortcut refresh queries the program several times, so it runs on a worker. The
            // module is checked again because it may be gone by the time the worker runs, and a
            // NullReferenceException is logged instead of escaping.
            ThreadPool.QueueUserWorkItem(
                    delegate
                    {
                        try
                        {
                            if(rapidProgram.Module == null)
                            {
                                return;
                            }

                            // UpdateEditSortcuts posts its own updates; ModPos and PickList
                            // enabled states follow the program, and InsAfter or InsBefore is
                            // selected when ReplaceMode equals it.
                            UpdateEditSortcuts();
                            this.BeginInvoke(
                                new Handler<bool, string>( SetShortcutEnabled ), _rapidProgram.CanModPos(), "ModPos" );
                            this.BeginInvoke(
                                new Handler<bool, string>( SetShortcutEnabled ), _rapidProgram.CanInsert(), "PickList" );
                            this.BeginInvoke(
                                new Handler<bool, string>( SetShortcutSelected ), RapidProgram.ReplaceMode == RobReplaceMode.InsAfter, "PickList.InsAfter" );
                            this.BeginInvoke(
                                new Handler<bool, string>( SetShortcutSelected ), RapidProgram.ReplaceMode == RobReplaceMode.InsBefore, "PickList.InsBefore" );
                        }
                        catch (NullReferenceException ex)
                        {
                            Log.Exception(ex);
                        }
                    }
                );
        }

        /// <summary>
        /// Enabled the Edit Menu.
        /// </summary>
        private void EnableEditMenu()
        {
            // Hops to a worker only to post back; the Edit shortcut is enabled on the GUI thread.
            ThreadPool.QueueUserWorkItem(      
                delegate
                {
                    this.BeginInvoke(
                            new Handler<bool, string>( SetShortcutEnabled ), true, "Edit"
                        );
                }
            );
        }

        /// <summary>
        /// Disable the Edit Menu.
        /// </summary>
        private void DisableEditMenu()
        {
            // Mirror of EnableEditMenu, posting a disabled Edit shortcut.
            ThreadPool.QueueUserWorkItem(      
                delegate
                {
                    this.BeginInvoke(
                            new Handler<bool, string>( SetShortcutEnabled ), false, "Edit"
                        );
                }
            );
        }

        /// <summary>
        /// Handler for ExecutionTypeChanged in RapidProgram.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        private void _rapidProgram_ExecutionTypeChanged( RobExecutionType sender )
        {
            // Re-posts itself when called off the GUI thread, so the branch below runs on the GUI
            // thread.
            if (InvokeRequired)
            {
                BeginInvoke( new Handler<RobExecutionType>( _rapidProgram_ExecutionTypeChanged ), sender );
            }
            else
            {
                // During a service routine the viewer shows an overlay text and the side panel is
                // hidden; any other execution type clears the overlay and restores the side panel
                // if line numbers are on.
                if (sender == RobExecutionType.Service)
                {
                    _inServiceRoutine = true;
                    tpuRapidProgramViewer.OverlayMessage = this.GetString("UserRoutineText");
                    ShowTpuRapidProgramSidePanel();                    
                }
                else
                {
                    _inServiceRoutine = false;
                    tpuRapidProgramViewer.OverlayMessage = string.Empty;
                    ShowTpuRapidProgramSidePanel();                    
                }
            }
        }

        /// <summary>
        /// Shows or hides the side panel.
        /// </summary>
        private void ShowTpuRapidProgramSidePanel()
        {
            // The viewer takes over the side panel's width whenever the panel is hidden. With
            // designer sizes, a 320-pixel window and a 32-pixel side panel give the viewer Left 32
            // and Width 288; hidden, Left 0 and Width 320.
            if ( _inServiceRoutine || ! _showLines )
            {
                tpuRapidProgramSidePanel.Visible = false;
                tpuRapidProgramViewer.Left = 0;
                tpuRapidProgramViewer.Width = this.Width;
            }
            else
            {
                tpuRapidProgramSidePanel.Visible = true;
                tpuRapidProgramViewer.Left = tpuRapidProgramSidePanel.Right;
                tpuRapidProgramViewer.Width = this.Width - tpuRapidProgramSidePanel.Width;
            }
        }

        /// <summary>
        /// Updates all the Edit Shortcuts
        /// </summary>
        private void UpdateEditSortcuts()
        {
            // Copy, Paste and Delete are left untouched while the pick list or argument selection
            // is active, and refreshed only while the Edit submenu is open. The Can* queries run
            // on the calling thread, a worker when reached from _rapidProgram_ModelUpdated; only
            // the shortcut writes are posted.
            if (_pickListPanelVisible || (_rapidArguments != null && _rapidArguments.Enabled))
            {
                return;
            }

            if (_inEditMenu)
            {
                this.BeginInvoke(
                    new Handler<bool, string>(SetShortcutEnabled), _rapidProgram.CanCopy(), "Edit.Copy");
                this.BeginInvoke(
                    new Handler<bool, string>(SetShortcutEnabled), _rapidProgram.CanPaste(), "Edit.Paste");
                this.BeginInvoke(
                    new Handler<bool, string>(SetShortcutEnabled), _rapidProgram.CanDelete(), "Edit.Delete");
            }
        }

        /// <summary>
        /// Sets the shortcut value to enabled or disabled.
        /// </summary>
        /// <param name="value">The enabled value</param>
        /// <param name="tpuShortcutName">The name of the Shortcut.</param>
        private void SetShortcutEnabled(bool value, string tpuShortcutName)
        {
            // Unknown shortcut names are ignored, so a menu without this entry causes no error.
            TpuShortcut tpuShortcut = Menu.GetItem(tpuShortcutName);

            if (tpuShortcut != null)
            {
                tpuShortcut.Enabled = value;
            }
        }

        /// <summary>
        /// Sets the shortcut value to selected or unselected.
        /// </summary>
        /// <param name="value">The selected value</param>
        /// <param name="tpuShortcutName">The name of the Shortcut.</param>
        private void SetShortcutSelected( bool value, string tpuShortcutName )
        {
            // Same lookup as SetShortcutEnabled; missing names are ignored.
            TpuShortcut tpuShortcut = Menu.GetItem(tpuShortcutName);

            if (tpuShortcut != null)
            {
                tpuShortcut.Selected = value;
            }
        }

        /// <summary>
        /// Sets the Non Motion Execution Mode Shortcut.
        /// </summary>
        /// <param name="robNonMotionExecutionMode">The current value</param>
        private void UpdateNonMotionExecutionShortcuts(RobNonMotionExecutionMode robNonMotionExecutionMode)
        {
            // Exactly one of the two entries is selected for NoMotion or Motion; any other value
            // leaves both as they were.
            switch (robNonMotionExecutionMode)
            {
                case RobNonMotionExecutionMode.NoMotion:
                    SetShortcutSelected(true, "Execution.Motion.NoMotion");
                    SetShortcutSelected(false, "Execution.Motion.Motion");
                    break;
                case RobNonMotionExecutionMode.Motion:
                    SetShortcutSelected(false, "Execution.Motion.NoMotion");
                    SetShortcutSelected(true, "Execution.Motion.Motion");
                    break;
            }
        }

        /// <summary>
        /// Checks if one or more shift keys have been pressed.
        /// </summary>
        /// <returns></returns>
        private bool IsShiftPressed()
        {
            // Either shift key counts.
            return TpuKeyPressed(enumKeys.LShiftKey) || TpuKeyPressed(enumKeys.RShiftKey);
        }

        /// <summary>
        /// Handles Character Key on GUI layer
        /// </summary>
        /// <param name="tpuKey">Character pressed</param>
        protected override bool OnTpuKeyChar( TpuKeyEventArgs tpuKey )
        {
            // Returning true marks the key as handled; the base gets the key first.
            if (base.OnTpuKeyChar( tpuKey ))
            {
                return true;
            }

            // While the window is disabled every key is swallowed.
            if(!Enabled)
            {
                return true;
            }

            // F5, F6 and Play without a program pointer are intercepted here and replaced by a
            // question popup.
            if (SetPPifMissing( tpuKey ))
            {
                return true;
            }


            // Each arrow key maps to a direction, using its Shift variant while either shift key
            // is held. Enter is handled in place and leaves the direction at None.
            NavigationDirection navigationDirection = NavigationDirection.None;

            switch (tpuKey.KeyData)
            {
                case enumKeys.LeftArrowKey:
                    if (IsShiftPressed())
                    {
                        navigationDirection = NavigationDirection.ShiftLeft;
                    }
                    else
                    {
                        navigationDirection = NavigationDirection.Left;
                    }
                    break;
                case enumKeys.RightArrowKey:
                    if (IsShiftPressed())
                    {
                        navigationDirection = NavigationDirection.ShiftRight;
                    }
                    else
                    {
                        navigationDirection = NavigationDirection.Right;
                    }
                    break;
                case enumKeys.UpArrowKey:
                    if (IsShiftPressed())
                    {
                        navigationDirection = NavigationDirection.ShiftUp;
                    }
                    else
                    {
                        navigationDirection = NavigationDirection.Up;
                    }
                    break;
                case enumKeys.DownArrowKey:
                    if (IsShiftPressed())
                    {
                        navigationDirection = NavigationDirection.ShiftDown;
                    }
                    else
                    {
                        navigationDirection = NavigationDirection.Down;
                    }
                    break;

                case enumKeys.EnterKey:
                    // Enter goes to the first active target: the pick list, then the argument
                    // selector, then Shift+Enter as Edit.Value, and otherwise the current program
                    // object. Both program branches require the UAS_RAPID_CURRVALUE grant and show
                    // an error message without it.
                    if (_pickListPanelVisible)
                    {
                        ThreadPool.QueueUserWorkItem(
                            delegate
                            {
                                _rapidPickList.OnEnter(_rapidProgram);
                            }
                        );
                    }
                    else if (_rapidArguments != null && _rapidArguments.Enabled)
                    {
                        // The selector is switched off at once so later keys go back to the
                        // program, and a waiting indicator stays up while the worker runs.
                        _rapidArguments.Enabled = false;
                        TpuShowWaitingMessage(enumIndicatorText.Running);

                        ThreadPool.QueueUserWorkItem(
                            delegate
                            {
                                // A null variable means a marker entry was selected; the wait ends
                                // without an edit.
                                Variable variable = _rapidArguments.GetSelectedVariable();

                                // we have selected a variable marker, do nothing but end the wait
                                if (variable == null)
                                {
                                    _rapidProgram.IgnorePointer = false;
                                    this.BeginInvoke(new Handler(TpuHideMessage));
                                    return;
                                }

                                // A replace happens only when the chosen name differs from the one
                                // selected when the list opened, e.g. choosing v2 over v1 writes
                                // v2 while re-choosing v1 changes nothing. IgnorePointer is
                                // cleared and the wait hidden on both paths.
                                if (!_rapidArguments.InitialSelectedName.Equals(variable.Name))
                                {
                                    _lastCommand = new Replace(_rapidProgram, variable.Name);
                                    if (!_lastCommand.Execute())
                                    {
                                        this.BeginInvoke(new Handler<uint>(TpuShowRobReturnCode), _lastCommand.Result);
                                    }
                                }
                                _rapidProgram.IgnorePointer = false;

                                this.BeginInvoke(
                                    new Handler(TpuHideMessage)
                                );
                            }
                        );
                    }
                    else if(IsShiftPressed())
                    {
                            if (!Controller.UAS.CheckUserGrant("UAS_RAPID_CURRVALUE"))
                            {
                                TpuShowMessage(string.Format(GetString("UasNotGranted"), "UAS_RAPID_CURRVALUE"), enumIndicatorType.Error);
                                return true;
                            }
                        
                        // Reuses the Edit.Value command by passing its menu item as the sender.
                        OnTpuCommand(Menu.GetItem("Edit.Value"));
                    }
                    else
                    {
                        if (!Controller.UAS.CheckUserGrant("UAS_RAPID_CURRVALUE"))
                        {
                            TpuShowMessage(string.Format(GetString("UasNotGranted"), "UAS_RAPID_CURRVALUE"), enumIndicatorType.Error);
                            return true;
                        }
                        
                        // Called here on the key-handling thread, which OnEnterCurrentRobObject
                        // requires to be the GUI thread.
                        OnEnterCurrentRobObject();
                    }
                    break;

                default:
                    break;
            }

            // Enter and any key with no direction end here as handled.
            if (navigationDirection == NavigationDirection.None)
            {
                // handle no change
                return true;
            }

            // Arrow keys follow the same order as Enter: pick list, then argument selector, then
            // the program.
            if (_pickListPanelVisible)
            {
                _rapidPickList.Navigate( navigationDirection );
            }
            else if (_rapidArguments != null && _rapidArguments.Enabled)
            {
                _rapidArguments.Navigate( navigationDirection );
            }
            else
            {
                _rapidProgram.Navigate( navigationDirection );
            }

            return true;
        }

        /// <summary>
        /// Checks if cursor position is valid for stepping.
        /// </summary>
        /// <param name="tpuKey">The Key pressed</param>
        /// <returns>True if a popup is shown otherwise false.</returns>
        private bool SetPPifMissing( TpuKeyEventArgs tpuKey )
        {
            // Only F5, F6 and Play are checked; every other key returns false.
            if ((tpuKey.KeyData == enumKeys.F5 || tpuKey.KeyData == enumKeys.F6) || (tpuKey.KeyData == enumKeys.Play))
            {
                // Inside a procedure the question offers setting the pointer to the cursor (tag
                // SetPPtoCursor); outside, setting it to main (tag SetPPtoMain). The key is
                // dropped either way, so after Yes it must be pressed again.
                if (!_rapidProgram.IsPPSet())
                {
                    if (_rapidProgram.IsInsideProc())
                    {
                        this.TpuShowPopup( new TpuPopupMessage( this.GetString( "StepOrPlayWithoutPP" ),
                            Buttons.Question | Buttons.Yes | Buttons.No, Buttons.Yes, "SetPPtoCursor" ) );
                        return true;
                    }
                    else
                    {
                        this.TpuShowPopup( new TpuPopupMessage( this.GetString( "StepOrPlayOutsideProc" ),
                            Buttons.Question | Buttons.Yes | Buttons.No, Buttons.Yes, "SetPPtoMain" ) );
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Method on what to do when enter is pressed.
        /// </summary>
        /// <remarks>This method MUST run on GUI-layer to avoid a deadlock scenario.</remarks>
        private void OnEnterCurrentRobObject()
        {
            // Read-only modules are never edited from Enter.
            if (_rapidProgram.IsReadOnly)
            {
                return;
            }

            // Set before choosing an editor; the paths that finish an edit clear it again:
            // TpuPopupFinished, TpuFinishedChildWindow, the Boolean replace below, and Enter in
            // the argument list.
            _rapidProgram.IgnorePointer = true;

            // The program decides the editor: Numeric and String open a pad, Boolean toggles in
            // place, Value and Instruction open child windows, and Select enables the argument
            // list.
            switch (_rapidProgram.GetEditType())
            {
                case EditType.Numeric:
                    // A non-null result is a parameter inside an instruction; its selected text is
                    // reduced to the value part before editing.
                    ArgumentParameter toEdit = _rapidProgram.OnEnterCurrentRobObject();
                    if (toEdit != null)
                    {
                        string numberStr = string.Empty;

                        numberStr = _rapidProgram.GetSelectedText();
                        // the programmer wants us to skip including the name of the parameter => separate it...
                        if (toEdit.Parameter.Required == 0 && numberStr.IndexOf(":=") != -1)
                        {
                            // Example: selected text \V:=100 with Required equal to 0 becomes 100;
                            // the last := is used, so everything before it is dropped.
                            numberStr = numberStr.Substring(numberStr.LastIndexOf(":=") + 2);
                        }

                        // programmer want's us too set value to hard-coded default
                        if (numberStr.Equals("<EXP>", StringComparison.OrdinalIgnoreCase))
                        {
                            // The <EXP> placeholder, in any letter case, starts the pad at 0.
                            numberStr = "0";
                        }

                        TpuPopupNumPad tpuPopupNumPad = TpuPopupNumPad.Instance;

                        tpuPopupNumPad.SetResources(Resources);

                        // Labelled with the parameter name over the full Int32 range; tagging with
                        // the ArgumentParameter sends the result to the instruction-rebuild branch
                        // of TpuPopupFinished.
                        tpuPopupNumPad.Label = toEdit.Parameter.Name;
                        tpuPopupNumPad.Min = Int32.MinValue;
                        tpuPopupNumPad.Max = Int32.MaxValue;
                        // Convert.Convert resolves to the Convert class in the
                        // DRAVEVIO.Robotics.Paint.Convert namespace, not System.Convert; the text
                        // is turned into a double.
                        tpuPopupNumPad.Value = Convert.Convert.ToDouble( numberStr );
                        tpuPopupNumPad.Tag = toEdit;
                        TpuShowPopup( tpuPopupNumPad );
                    }
                    // handle weird case when WaitDI contains :=1 which is interpreted as DataType num!
                    else if (_rapidProgram.CurrentRobObject.DataType == "num" && _rapidProgram.CurrentRobObject.ExpType == RobExpType.Immediate)
                    {
                        // An immediate num value outside a parameter is edited the same way,
                        // labelled with its data type and tagged with the RobObject, so
                        // TpuPopupFinished replaces the selection through a Replace command.
                        string str = _rapidProgram.GetSelectedText();

                        TpuPopupNumPad tpuPopupNumPad = TpuPopupNumPad.Instance;

                        tpuPopupNumPad.SetResources(Resources);

                        tpuPopupNumPad.Label = _rapidProgram.CurrentRobObject.DataType;
                        tpuPopupNumPad.Min = Int32.MinValue;
                        tpuPopupNumPad.Max = Int32.MaxValue;
                        tpuPopupNumPad.Value = Convert.Convert.ToDouble( str );
                        tpuPopupNumPad.Tag = _rapidProgram.CurrentRobObject;
                        TpuShowPopup( tpuPopupNumPad );
                    }
                    break;

                case EditType.String:
                    // Syntax around the selected text is stripped for editing, and
                    // TpuPopupFinished adds it back where missing. Every branch tags the pad with
                    // the current object, which routes the result to the RobObject branch.
                    TpuPopupAlphaPad tpuPopupAlphaPad = TpuPopupAlphaPad.Instance;

                    switch (_rapidProgram.CurrentRobObject.ObjectType)
                    {
                        case RobObjectType.Variable:
                            tpuPopupAlphaPad.Text = RobObjectType.Variable.ToString();
                            string @vardec = _rapidProgram.GetSelectedText();
                            // Example: var x; becomes x, by skipping the 4-character prefix and
                            // dropping the last character.
                            tpuPopupAlphaPad.Value = @vardec.Substring( "var ".Length, @vardec.Length - "var ".Length - 1 );
                            tpuPopupAlphaPad.Tag = _rapidProgram.CurrentRobObject;
                            break;
                        case RobObjectType.JumpLabel:
                            tpuPopupAlphaPad.Text = RobObjectType.JumpLabel.ToString();
                            string @lblname = _rapidProgram.GetSelectedText();
                            // Example: lbl: becomes lbl.
                            tpuPopupAlphaPad.Value = @lblname.Substring( 0, @lblname.Length - 1 );
                            tpuPopupAlphaPad.Tag = _rapidProgram.CurrentRobObject;
                            break;
                        case RobObjectType.Comment:
                            tpuPopupAlphaPad.Text = RobObjectType.Comment.ToString();
                            string @comment = _rapidProgram.GetSelectedText();
                            // Example: !note has length 5, so Substring(1, 4) gives note.
                            tpuPopupAlphaPad.Value = @comment.Substring( "!".Length, @comment.Length - 1 );
                            tpuPopupAlphaPad.Tag = _rapidProgram.CurrentRobObject;
                            break;
                        case RobObjectType.GoToInstruction:
                            tpuPopupAlphaPad.Text = RobObjectType.GoToInstruction.ToString();
                            string @gotoinst = _rapidProgram.GetSelectedText();
                            // Example: GOTO lbl; has length 9, so Substring(5, 3) gives lbl.
                            tpuPopupAlphaPad.Value = @gotoinst.Substring( "GOTO ".Length, @gotoinst.Length - "GOTO ".Length - 1 );
                            tpuPopupAlphaPad.Tag = _rapidProgram.CurrentRobObject;
                            break;
                        case RobObjectType.ProcedureCall:
                            tpuPopupAlphaPad.Text = RobObjectType.ProcedureCall.ToString();
                            string @proccall = _rapidProgram.GetSelectedText();
                            // Example: %"A.B"%; is unwrapped to A.B.
                            tpuPopupAlphaPad.Value = UnWrapProcCallString(@proccall);
                            tpuPopupAlphaPad.Tag = _rapidProgram.CurrentRobObject;
                            break;
                        case RobObjectType.Identifier:
                            tpuPopupAlphaPad.Text = RobObjectType.Identifier.ToString();
                            string @ident = _rapidProgram.GetSelectedText();
                            // Identifier text goes into the pad unchanged, quotes included.
                            tpuPopupAlphaPad.Value = @ident;
                            tpuPopupAlphaPad.Tag = _rapidProgram.CurrentRobObject;
                            break;
                        case RobObjectType.ReturnInstruction:
                            tpuPopupAlphaPad.Text = RobObjectType.ReturnInstruction.ToString();
                            string @retstatmnt = _rapidProgram.GetSelectedText();
                            // Example: RETURN; becomes RETURN.
                            tpuPopupAlphaPad.Value = @retstatmnt.Substring( 0, @retstatmnt.Length - 1 );
                            tpuPopupAlphaPad.Tag = _rapidProgram.CurrentRobObject;
                            break;
                        default:
                            // Other object types open an untitled, empty pad; its result is quoted
                            // by the fallback branch of TpuPopupFinished.
                            tpuPopupAlphaPad.Text = "";
                            tpuPopupAlphaPad.Value = "";
                            tpuPopupAlphaPad.Tag = _rapidProgram.CurrentRobObject;
                            break;
                    }


                    TpuShowPopup( tpuPopupAlphaPad );

                    break;

                case EditType.Boolean:
                    ArgumentParameter argument = null;
                    // Boolean parameters are toggled in place without a pad.
                    argument = _rapidProgram.OnEnterCurrentRobObject();

                    if (argument != null)
                    {
                        string strVal = string.Empty;

                        strVal = _rapidProgram.GetSelectedText();
                        // the programmer wants us to skip including the name of the parameter => separate it...
                        if (argument.Parameter.Required == 0 && strVal.IndexOf(":=") != -1)
                        {
                            strVal = strVal.Substring(strVal.LastIndexOf(":=") + 2);
                        }

                        // programmer want's us too set value to hard-coded default
                        switch (strVal.ToUpper())
                        {
                            case "<EXP>":
                                strVal = "FALSE";
                                break;

                            case "TRUE":
                                strVal = "FALSE";
                                break;

                            case "FALSE":
                                strVal = "TRUE";
                                break;
                        }

                        // The whole enclosing instruction is rebuilt: the value is set on the
                        // parameter and the instruction text replaces its own text range.
                        RobObject outerObject = _rapidProgram.Module.GetObject( argument.Argument.TextRange.Start, Destination.Instruction );

                        // An object at that position that is not an instruction raises an
                        // exception.
                        if (outerObject.ObjectType != RobObjectType.Instruction)
                        {
                            throw new Exception( "Instruction not found from outerObject." );
                        }

                        Instruction newInstruction = new Instruction( _rapidProgram, outerObject );

                        if (argument != null)
                        {
                            // replace in parameter
                            newInstruction.SetValue( argument.Parameter, strVal );

                            // IgnorePointer is cleared right after the replace, since no popup or
                            // window will close to do it.
                            uint replaceRet = _rapidProgram.ReplaceTextInRange( newInstruction.TextRange, newInstruction.ToString() );
                            _rapidProgram.IgnorePointer = false;
                            ShowReturnCodeIfNotOk( replaceRet );
                        }
                    }
                    break;

                case EditType.Value:
                    // Value and Instruction open child windows; TpuFinishedChildWindow applies
                    // their changes on OK and clears IgnorePointer.
                    _rapidProgram.IgnorePointer = true;

                    TpuWndEditValue tpuWndEditValue =
                        new TpuWndEditValue(
                            _rapidProgram,
                            _rapidProgram.CurrentRobObject
                        );
                    TpuShowWindowAsInternal( tpuWndEditValue );
                    break;

                case EditType.Instruction:

                    _rapidProgram.IgnorePointer = true;

                    TpuWndChangeInstruction tpuWndChangeInstruction =
                        new TpuWndChangeInstruction(
                            _rapidProgram,
                            _rapidProgram.CurrentRobObject
                        );
                    TpuShowWindowAsInternal( tpuWndChangeInstruction );
                    break;

                case EditType.Select:
                    // When the argument list accepts the current object and text it is enabled;
                    // arrows and Enter then go to it until Enter or a close request disables it.
                    if (_rapidArguments.SetSelection(
                        _rapidProgram.CurrentRobObject,
                        _rapidProgram.GetSelectedText())
                        )
                    {
                        _rapidArguments.Enabled = true;
                    }
                    break;
                
            }
        }

        /// <summary>
        /// Gets the rapid representation of the string procedure call.
        /// Ex. "%\"Head5.Proc.Name\"%;" -> "Head5.Proc.Name"
        /// </summary>
        /// <param name="fullString"></param>
        /// <returns></returns>
        private string UnWrapProcCallString(string fullString)
        {
            // The prefix literal holds three characters, so the start is 2, and the suffix literal
            // holds four, so the length is the total minus five. Example: %"A.B"%; has eight
            // characters and yields Substring(2, 3), which is A.B.
            return fullString.Substring(
                "%\\\"".Length - 1, // "-1" removes the "
                fullString.Length - "\\\"%;".Length - 1 // second "-1" removes the %
            );
        }

        /// <summary>
        /// Adds the rapid representation to the given string procedure call.
        /// Ex. "Head5.Proc.Name" -> "%\"Head5.Proc.Name\"%;"
        /// </summary>
        /// <param name="coreString">The string to be prepended and appended with the rapid representation.</param>
        private void WrapProcCallString(ref StringBuilder coreString)
        {
            // Each part is added only if missing, so an already wrapped name is not wrapped twice.
            // Example: A.B becomes %"A.B"%; while %"A.B"%; stays as it is.
            if (!coreString.ToString().StartsWith("%\""))
            {
                coreString.Insert(0, "%\"");
            }

            if (!coreString.ToString().EndsWith("\"%;"))
            {
                coreString.Insert(coreString.Length, "\"%;");
            }
        }

        /// <summary>
        /// When got focus, refresh content
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            // The whole window is repainted on focus, so changes made while another window had
            // focus show up.
            this.Invalidate();
        }

        /// <summary>
        /// Handles a TpuPopup event, on GUI layer, and execute what the popup wanted to be
        /// Run asynch since no sync GUI methods apart from TpuShowPopup are allowed on GUI layer.
        /// </summary>
        /// <param name="tpuPopup"></param>
        /// <remarks>This method MUST run on GUI-layer to avoid a deadlock scenario.</remarks>
        protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
        {
            // Cleared before any branch, so it is reset for every popup, cancelled ones included.
            _rapidProgram.IgnorePointer = false;

            base.TpuPopupFinished(tpuPopup);

            // Popups are matched by type, then by Tag: a string tag names the command that opened
            // the popup, a list tag carries data. Each matched message branch returns, so at most
            // one action runs.
            if(tpuPopup is TpuPopupMessage)
            {
                TpuPopupMessage tpuPopupMessage = tpuPopup as TpuPopupMessage;

                if(tpuPopupMessage != null)
                {
                    // ModPos confirm popup window handling
                    if (tpuPopupMessage.Tag is string && ((String) tpuPopupMessage.Tag).Equals("ModPos"))
                    {
                        // Only Yes modifies the position, on a worker; the outcome is reported as
                        // an info message or a return-code popup.
                        if(tpuPopupMessage.Result == Buttons.Yes)
                        {
                            ThreadPool.QueueUserWorkItem(
                                delegate
                                {
                                    try
                                    {
                                        uint returnCode = _rapidProgram.ModifyCurrentRobObject();
                                        if (returnCode == (uint)RobReturnCodes.Ok)
                                        {
                                            this.BeginInvoke(
                                                 new Handler<string, enumIndicatorType>(
                                                    TpuShowMessage
                                                 ),
                                                 this.GetString("PositionWasModified"),
                                                 enumIndicatorType.Info
                                            );
                                        }
                                        else
                                        {
                                            this.BeginInvoke(
                                                new Handler<uint>(
                                                    TpuShowRobReturnCode
                                                ),
                                                returnCode
                                            );
                                        }
                                    }
                                    catch (NullReferenceException ex)
                                    {
                                        Log.Exception(ex);
                                    }

                                }
                            );
                        }

                        return;
                    }

                    // Paste confirm popup window handling
                    if (tpuPopupMessage.Tag is string && ((String) tpuPopupMessage.Tag).Equals("Edit.Paste"))
                    {
                        if(tpuPopupMessage.Result == Buttons.Yes)
                        {
                            ThreadPool.QueueUserWorkItem(
                                delegate
                                {
                                    try
                                    {
                                        // The forced retry reuses _lastCommand, relying on it
                                        // still being the Paste that returned QueryRequired.
                                        if(!((Paste) _lastCommand).Execute(RobQueryMode.Forced))
                                        {
                                            this.BeginInvoke( new Handler<uint>( TpuShowRobReturnCode ), _lastCommand.Result ); 
                                        }
                                    }
                                    catch (NullReferenceException ex)
                                    {
                                        Log.Exception(ex);
                                    }
                                }
                            );
                        }
                        return;
                    }

                    // Delete confirm popup window handling
                    if (tpuPopupMessage.Tag is string && ((String) tpuPopupMessage.Tag).Equals("Edit.Delete"))
                    {
                        if(tpuPopupMessage.Result == Buttons.Yes)
                        {
                            ThreadPool.QueueUserWorkItem(
                                delegate
                                {
                                    try
                                    {
                                        // Same forced retry for the Delete kept in _lastCommand.
                                        if(!((Delete) _lastCommand).Execute(RobQueryMode.Forced))
                                        {
                                            this.BeginInvoke( new Handler<uint>( TpuShowRobReturnCode ), _lastCommand.Result ); 
                                        }
                                    }
                                    catch (NullReferenceException ex)
                                    {
                                        Log.Exception(ex);
                                    }
                                }
                            );
                        }
                        return;
                    }

                    // PP confirm popup window handling
                    if (tpuPopupMessage.Tag is string && ((String) tpuPopupMessage.Tag).Equals("SetPPtoCursor"))
                    {
                        if (tpuPopupMessage.Result == Buttons.Yes)
                        {
                            // SetPP runs on the GUI thread here and posts any error itself.
                            SetPP();
                        }
                        return;
                    }
                    if (tpuPopupMessage.Tag is string && ((String)tpuPopupMessage.Tag).Equals("SetPPtoMain"))
                    {
                        if (tpuPopupMessage.Result == Buttons.Yes)
                        {
                            SetPPtoMain();
                        }
                        return;
                    }

                    // Selection confirm popup window handling
                    if (tpuPopupMessage.Tag is IList<SyntaxError> && (tpuPopupMessage.Tag != null))
                    {
                        IList<SyntaxError> syntaxErrors = tpuPopupMessage.Tag as IList<SyntaxError>;
                        if (syntaxErrors != null && syntaxErrors.Count > 0)
                        {
                            SyntaxError error = syntaxErrors[0];

                            ThreadPool.QueueUserWorkItem(
                                delegate
                                {
                                    try
                                    {
                                        _rapidProgram.SetSelectionToSyntaxError( error );
                                    }
                                    catch (NullReferenceException ex)
                                    {
                                        Log.Exception(ex);
                                    }
                                }
                            );
                        }
                        return;
                    }

                    // Save module confirm popup window handling
                    if (tpuPopupMessage.Tag is List<Module>)
                    {
                        // Yes saves the listed modules in a queued SaveModules job, which finishes
                        // the window on success; No finishes without saving; Cancel leaves the
                        // window open.
                        if (tpuPopupMessage.Result == Buttons.Yes)
                        {
                            List<Module> modules = tpuPopupMessage.Tag as List<Module>;
                            if (modules != null)
                            {
                                TpuShowMessage(this.GetString("SavingModules"));
                                QueueJob(new TpuGuiBase.WorkHandler(SaveModules), modules);
                            }
                        }
                        else if (tpuPopupMessage.Result == Buttons.No)
                        {
                            // don't save, just finish
                            this.BeginInvoke(new Handler(TpuFinishWindow));
                        }

                        return;
                    }
                }
            }

            if(tpuPopup is TpuPopupNumPad)
            {
                TpuPopupNumPad tpuPopupNumPad = tpuPopup as TpuPopupNumPad;
                if(tpuPopupNumPad != null)
                {
                    // A cancelled pad changes nothing.
                    if (tpuPopupNumPad.DialogResult != DialogResult.OK)
                    {
                        return;
                    }

                    // Go To is the top right button on editor
                    if (tpuPopupNumPad.Tag is string && ((String) tpuPopupNumPad.Tag).Equals("Edit.GoTo"))
                    {
                        TextRange textRange = _rapidProgram.TextRange;
                        int lineNr = (int) tpuPopupNumPad.Value;

                        if (lineNr < textRange.Start.Line)
                        {
                            _rapidProgram.SetSelection(textRange.Start.Line);
                            return;
                        }

                        if (lineNr > textRange.End.Line)
                        {
                            _rapidProgram.SetSelection(textRange.End.Line);
                            return;
                        }

                        _rapidProgram.SetSelection(lineNr);
                        return;
                    }

                    // Numeric parameter result: the instruction around the parameter is rebuilt
                    // with the value converted to text and written back over its own text range.
                    ArgumentParameter argumentParameter = tpuPopupNumPad.Tag as ArgumentParameter;
                    if (argumentParameter != null)
                    {
                        RobObject outerObject = _rapidProgram.Module.GetObject( argumentParameter.Argument.TextRange.Start, Destination.Instruction );

                        if (outerObject.ObjectType != RobObjectType.Instruction)
                        {
                            throw new Exception( "Instruction not found from outerObject." );
                        }

                        Instruction newInstruction = new Instruction( _rapidProgram, outerObject );

                        newInstruction.SetValue( argumentParameter.Parameter, Convert.Convert.ToString( tpuPopupNumPad.Value ) );

                        uint replaceRet = _rapidProgram.ReplaceTextInRange( newInstruction.TextRange, newInstruction.ToString() );
                        ShowReturnCodeIfNotOk( replaceRet );
                    }
                    else
                    {
                        // handle change weird case when WaitDI contains :=1 which is interpreted as DataType num!
                        RobObject robObject = tpuPopupNumPad.Tag as RobObject;
                        // Immediate num result: the value replaces the selected text through a
                        // Replace command kept in _lastCommand; StringBuilder.Append formats the
                        // double with the current culture.
                        if (robObject != null)
                        {
                            StringBuilder newVal = new StringBuilder();
                            newVal.Append(tpuPopupNumPad.Value);

                            _lastCommand = new Replace(_rapidProgram, newVal.ToString());
                            if (!_lastCommand.Execute())
                            {
                                this.BeginInvoke(new Handler<uint>(TpuShowRobReturnCode), _lastCommand.Result);
                            }
                        }
                    }
                }
            }
            else if(tpuPopup is TpuPopupAlphaPad)
            {
                TpuPopupAlphaPad tpuPopupAlphaPad = tpuPopup as TpuPopupAlphaPad;
                if(tpuPopupAlphaPad != null)
                {
                    if (tpuPopupAlphaPad.DialogResult != DialogResult.OK)
                    {
                        return;
                    }

                    // Text pad results for program objects get their syntax re-added where
                    // missing, then replace the selection through a Replace command.
                    RobObject robObject = tpuPopupAlphaPad.Tag as RobObject;
                    if (robObject != null)
                    {
                        StringBuilder newVal = new StringBuilder();
                        newVal.Append(tpuPopupAlphaPad.Value);

                        // Example by type: note becomes !note, lbl becomes lbl:, lbl becomes GOTO
                        // lbl; for a goto, x becomes var x;, RETURN becomes RETURN;, a string
                        // identifier abc becomes "abc", a bool identifier stays as typed, and any
                        // other type is quoted like a string.
                        if (robObject.ObjectType == RobObjectType.Comment)
                        {
                            if (!newVal.ToString().StartsWith("!"))
                            {
                                newVal.Insert(0, "!");
                            }
                        }
                        else if (robObject.ObjectType == RobObjectType.JumpLabel)
                        {
                            if (!newVal.ToString().EndsWith(":"))
                            {
                                newVal.Append(":");
                            }
                        }
                        else if (robObject.ObjectType == RobObjectType.GoToInstruction)
                        {
                            if (!newVal.ToString().StartsWith("GOTO "))
                            {
                                newVal.Insert(0, "GOTO ");
                            }
                            if (!newVal.ToString().EndsWith(";"))
                            {
                                newVal.Append(";");
                            }
                        }
                        else if (robObject.ObjectType == RobObjectType.ProcedureCall)
                        {
                            // Add rapid representation of string procedure call
                            WrapProcCallString(ref newVal);
                        }
                        else if (robObject.ObjectType == RobObjectType.ReturnInstruction)
                        {
                            if (!newVal.ToString().EndsWith(";"))
                            {
                                newVal.Append(";");
                            }
                        }
                        else if (robObject.ObjectType == RobObjectType.Variable)
                        {
                            if (!newVal.ToString().StartsWith("var "))
                            {
                                newVal.Insert(0, "var ");
                            }
                            if (!newVal.ToString().EndsWith(";"))
                            {
                                newVal.Append(";");
                            }
                        }
                        else if (robObject.ObjectType == RobObjectType.Identifier && robObject.DataType.ToLower().Equals("string", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (!newVal.ToString().StartsWith("\""))
                            {
                                newVal.Insert(0, "\"");
                            }
                            if (!newVal.ToString().EndsWith("\""))
                            {
                                newVal.Append("\"");
                            }
                        }
                        else if (robObject.ObjectType == RobObjectType.Identifier && robObject.DataType.ToLower().Equals("bool", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // don't add quote since a bool is always without quote in Rapid
                        }
                        else
                        {
                            if (!newVal.ToString().StartsWith("\""))
                            {
                                newVal.Insert(0, "\"");
                            }
                            if (!newVal.ToString().EndsWith("\""))
                            {
                                newVal.Append("\"");
                            }
                        }

                        // The RobObject branch returns here, so the Find check below only sees
                        // pads not tagged with an object.
                        _lastCommand = new Replace( _rapidProgram, newVal.ToString() );
                        if (!_lastCommand.Execute())
                        {
                            this.BeginInvoke( new Handler<uint>( TpuShowRobReturnCode ), _lastCommand.Result );
                        }
                        return;
                    }

                    // Find button 
                    if (tpuPopupAlphaPad.Tag is string && tpuPopupAlphaPad.Tag.Equals("Edit.Find") &&
                        tpuPopupAlphaPad.DialogResult == DialogResult.OK)
                    {
                        // The search runs on a worker; a result equal to TextRange.Default means
                        // not found and is reported with the searched text, otherwise the
                        // selection moves to the first line of the match.
                        string searchText = tpuPopupAlphaPad.Value;
                        
                        ThreadPool.QueueUserWorkItem(
                            delegate(object e)
                            {
                                try
                                {
                                    TextRange textRange = _rapidProgram.SearchText( searchText );
                                    if (textRange.Equals( TextRange.Default ))
                                    {
                                        this.BeginInvoke(
                                            new Handler<string, enumIndicatorType>(
                                                TpuShowMessage ),
                                                String.Format( this.GetString( "FollowingTextWasNotFound" ), searchText ),
                                                enumIndicatorType.Error );
                                        return;
                                    }
                                    _rapidProgram.SetSelection(
                                        textRange.Start.Line );
                                }
                                catch (NullReferenceException ex)
                                {
                                    Log.Exception(ex);
                                }
                            }
                        );
                    }

                }
            }
            else if( tpuPopup is TpuPopupSelectServiceRoutine)
            {
                TpuPopupSelectServiceRoutine tpuPopupSelectServiceRoutine = tpuPopup as TpuPopupSelectServiceRoutine;
                if (tpuPopupSelectServiceRoutine != null)
                {
                    // Only OK with a ServiceRoutine selection starts anything. The menu switches
                    // to ServRout and Call is disabled before the call is sent, then re-enabled if
                    // the controller returns an error.
                    ServiceRoutine serviceRoutine = tpuPopupSelectServiceRoutine.Selection as ServiceRoutine;
                    if(serviceRoutine != null && 
                        tpuPopupSelectServiceRoutine.DialogResult == DialogResult.OK)
                    {
                        SetActiveMenuToServRout();
                        SetShortcutEnabled(false, "ServRout.Call");

                        ThreadPool.QueueUserWorkItem(delegate(object e)
                        {
                            try
                            {
                                uint ret = _rapidProgram.CallServiceRoutine( serviceRoutine );
                                bool retval = ShowReturnCodeIfNotOk( ret );
                                if (!retval)
                                {
                                    SetShortcutEnabled( true, "ServRout.Call" );
                                }
                            }
                            catch (NullReferenceException ex)
                            {
                                Log.Exception(ex);
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Save these modules in the programs folder of the controller home directory
        /// </summary>
        /// <param name="user">List of modules to save</param>
        private void SaveModules(object user)
        {
            // Receives the module list queued from the save question; any other argument does
            // nothing.
            List<Module> modules = user as List<Module>;
            if (modules == null)
            {
                return;
            }

            bool showMessage = false;
            StringBuilder errorModules = new StringBuilder();

            // save the selected module(s) in the programs folder
            string fileName = Controller.TranslatePath("%HOME%/programs");
            // Modules go into the controller's home programs folder. Failed names are joined with
            // commas, e.g. A, B, and reported while the window stays open; if every save succeeds,
            // or the folder does not exist, the window finishes.
            if (Controller.FileServices.DirectoryExists(fileName))
            {
                foreach (Module m in modules)
                {
                    if (m.Save(fileName) != (uint)RobReturnCodes.Ok)
                    {
                        showMessage = true;
                        if (errorModules.Length > 0)
                        {
                            errorModules.Append(", ");
                        }
                        errorModules.Append(m.Name);
                    }
                }

                if (showMessage)
                {
                    TpuShowMessage(string.Format(GetString("ErrorSaving"),errorModules.ToString()), enumIndicatorType.Error);
                    return;
                }
            }

            this.BeginInvoke(new Handler(TpuFinishWindow));
        }

        /// <summary>
        /// Handles a child window closed
        /// </summary>
        /// <param name="child"></param>
        /// <remarks>This method MUST run on GUI-layer to avoid a deadlock scenario.</remarks>
        protected override void TpuFinishedChildWindow(TpuWindowBase child)
        {
            try
            {
                // The base runs first; a null child is ignored apart from the finally block.
                base.TpuFinishedChildWindow( child );
                if (child == null)
                {
                    return;
                }

                if (child is TpuWndModules)
                {
                    // if we were unable to select a module (user press ESC) go back to base screen
                    if (!_rapidProgram.HasSelectedModule())
                    {
                        // Closing the modules window without selecting a module finishes this
                        // editor as well.
                        TpuFinishWindow();
                    }

                    // A module with syntax errors still opens, with an information popup shown
                    // over it.
                    if (_rapidProgram.SyntaxErrorInModule())
                    {
                        TpuShowPopup(
                                new TpuPopupMessage(
                                    this.GetString("NotAllowedToEditSyntax"),
                                    Buttons.OK | Buttons.Information
                                )
                            );
                    }
                    return;
                }

                if (child is TpuWndChangeInstruction)
                {
                    TpuWndChangeInstruction tpuWndChangeInstruction = child as TpuWndChangeInstruction;
                    if (tpuWndChangeInstruction.DialogResult == DialogResult.OK)
                    {
                        // Change-instruction results are applied only on OK, and a non-Ok return
                        // code is shown.
                        ShowReturnCodeIfNotOk( tpuWndChangeInstruction.ApplyChanges() );
                    }
                    return;
                }

                if (child is TpuWndEditValue)
                {
                    TpuWndEditValue tpuWndEditValue = child as TpuWndEditValue;
                    if (tpuWndEditValue.DialogResult == DialogResult.OK)
                    {
                        // Edit-value results are applied only on OK.
                        tpuWndEditValue.ApplyChanges();
                    }
                    return;
                }
            }
            finally
            {
                // Whatever the child was, and even if applying its changes throws, IgnorePointer
                // is cleared when a child window finishes.
                _rapidProgram.IgnorePointer = false;
            }
        }

        /// <summary>
        /// Shows a popup if return code from robot contain an error.
        /// </summary>
        /// <param name="hr">The return value in question</param>
        /// <returns>false if return value not Ok otherwise true.</returns>
        private bool ShowReturnCodeIfNotOk(uint hr)
        {
            // Returns true for Ok so callers can branch on success, as the service routine call
            // does; the popup is posted so this works from workers.
            if (hr != (uint) RobReturnCodes.Ok)
            {
                this.BeginInvoke( new Handler<uint>( TpuShowRobReturnCode ), hr );
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requests permission to close this window
        /// </summary>
        /// <returns>True if permission granted</returns>
        public override bool TpuCanCloseWindow()
        {
            // Closing is refused in stages, each returning false: an open pick list is closed
            // first, then an active argument selection, then unsaved changes raise a save question
            // whose Yes or No finishes the window itself.
            if (_pickListPanelVisible)
            {
                // Sending the PickList command toggles the panel off and updates the flag; the
                // menu is then reset and repainted.
                this.OnTpuCommand(Menu.GetItem("PickList"));
                Menu.Reset();
                Menu.Invalidate();
                return false;
            }

            if(_rapidArguments != null && _rapidArguments.Enabled)
            {
                _rapidArguments.Enabled = false;
                return false;
            }

            // Only the current module is offered for saving, wrapped in a list that becomes the
            // popup tag; no question is asked when its symbol is set to ignore changes.
            if (_rapidProgram != null && _rapidProgram.Module != null && _rapidProgram.Module.IsChanged && ! _rapidProgram.Module.RobSymbol.IgnoreChanges)
            {
                TpuPopupBase tpuPopupBase = new TpuPopupMessage( string.Format( this.GetString( "AskForSaveFollowingModules" ), _rapidProgram.Module.Name ),
                    Buttons.Question | Buttons.Yes | Buttons.No | Buttons.Cancel, Buttons.Yes );
                List<Module> list = new List<Module>();
                list.Add( _rapidProgram.Module );
                tpuPopupBase.Tag = list;
                TpuShowPopup( tpuPopupBase );
                return false;
            }

            return base.TpuCanCloseWindow();
        }

        /// <summary>
        /// Called when this window resize
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize( e );

            // Layout is rebuilt on every resize from the info panel's actual visibility and
            // _showLines, then both program panels repaint.
            ShowTpuInfoPanel( tpuInfoPanel.Visible );
            ShowTpuRapidProgramSidePanel();
            tpuRapidProgramSidePanel.Invalidate();
            tpuRapidProgramViewer.Invalidate();
        }

        /// <summary>
        /// Decides the layout of the window, depending on if or not info panel is visible.
        /// </summary>
        /// <param name="value">True if infor panel is visible</param>
        private void ShowTpuInfoPanel(bool value)
        {
            // A visible info panel pushes both program panels down to its bottom edge, 16 at
            // designer size; when hidden, they start at the top.
            if (value)
            {
                tpuRapidProgramSidePanel.Top = tpuInfoPanel.Bottom;
                tpuRapidProgramViewer.Top = tpuInfoPanel.Bottom;
            }
            else
            {
                tpuRapidProgramSidePanel.Top = 0;
                tpuRapidProgramViewer.Top = 0;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.tpuRapidPickListPanel = new TpuRapidPickListPanel();
            this.tpuRapidProgramViewer = new TpuRapidProgramViewer();
            this.tpuRapidProgramSidePanel = new TpuRapidProgramSidePanel();
            this.tpuInfoPanel = new TpuInfoPanel();
            this.SuspendLayout();
            this.tpuRapidPickListPanel.BackColor = Color.WhiteSmoke;
            this.tpuRapidPickListPanel.BorderFrame = BorderFrame.None;
            this.tpuRapidPickListPanel.Dock = DockStyle.Right;
            this.tpuRapidPickListPanel.FontSize = 10F;
            this.tpuRapidPickListPanel.Location = new Point( 270, 0 );
            this.tpuRapidPickListPanel.Name = "tpuRapidPickListPanel";
            this.tpuRapidPickListPanel.Size = new Size( 50, 192 );
            this.tpuRapidPickListPanel.TabIndex = 3;
            this.tpuRapidProgramViewer.Anchor = AnchorStyles.Left;
            this.tpuRapidProgramViewer.BorderFrame = BorderFrame.None;
            this.tpuRapidProgramViewer.FontSize = 10F;
            this.tpuRapidProgramViewer.Location = new Point( 32, 0 );
            this.tpuRapidProgramViewer.Name = "tpuRapidProgramViewer";
            this.tpuRapidProgramViewer.Size = new Size( 288, 192 );
            this.tpuRapidProgramViewer.TabIndex = 2;
            this.tpuRapidProgramSidePanel.Anchor = AnchorStyles.Left;
            this.tpuRapidProgramSidePanel.BackColor = Color.WhiteSmoke;
            this.tpuRapidProgramSidePanel.BorderFrame = BorderFrame.None;
            this.tpuRapidProgramSidePanel.FontSize = 10F;
            this.tpuRapidProgramSidePanel.Location = new Point( 0, 0 );
            this.tpuRapidProgramSidePanel.Name = "tpuRapidProgramSidePanel";
            this.tpuRapidProgramSidePanel.Size = new Size( 32, 192 );
            this.tpuRapidProgramSidePanel.TabIndex = 1;
            this.tpuInfoPanel.BackColor = Color.WhiteSmoke;
            this.tpuInfoPanel.DoubleBuffered = true;
            this.tpuInfoPanel.Location = new Point( 0, 0 );
            this.tpuInfoPanel.Name = "tpuInfoPanel";
            this.tpuInfoPanel.Size = new Size( 320, 16 );
            this.tpuInfoPanel.TabIndex = 0;
            this.tpuInfoPanel.Transparent = false;
            this.tpuInfoPanel.Visible = false;
            this.AutoScaleDimensions = new SizeF( 96F, 96F );
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.White;
            this.Controls.Add( this.tpuRapidPickListPanel );
            this.Controls.Add( this.tpuRapidProgramViewer );
            this.Controls.Add( this.tpuRapidProgramSidePanel );
            this.Controls.Add( this.tpuInfoPanel );
            this.Name = "TpuWndEditor";
            this.Size = new Size( 320, 192 );
            this.ResumeLayout( false );
        }
        #endregion Private Methods

        #endregion
    }
}
