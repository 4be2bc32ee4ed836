/*
 * Shows the program of one RAPID task with its program pointer location and the current speed
 * ratio, and lets shortcuts change speed, stepping mode and cycle mode or reset the program
 * pointer. TpuActivate picks the task and builds the TaskProgramView, TpuInitializeData subscribes
 * to controller and view events, TpuInitializeDataFinished binds the viewer and side panel, and
 * TpuDeactivate and TpuDeinitializeData undo these steps. Controller events and work queued to the
 * thread pool hand UI changes back through BeginInvoke. The text kept in _currentTaskModuleString
 * is shared by these paths to skip repeated label updates.
 */
using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Controls.TpuShortcutBar;
using DRAVEVIO.Robotics.Paint.TPU.Editor;
using DRAVEVIO.Robotics.Paint.TPU.Screens.RobotBase;
using System.Threading;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
  public partial class TpuWndExecution : DRAVEVIO.Robotics.Paint.TPU.TpuWindowBaseRobot
  {
    private const uint RobReturnSuccess = (uint)RobReturnCodes.Ok;

    private DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task _task;
    /// <summary>
    /// Recreated on every activation for the current task.
    /// </summary>
    private TaskProgramView _taskProgramView;
    /// <summary>
    /// Last text written to lblTaskName, compared case-insensitively so an unchanged
    /// task/module/routine path doesn't rewrite the label.
    /// </summary>
    private string _currentTaskModuleString;

    public TpuWndExecution()
    {
      InitializeComponent();

      // Adds a restriction tied to the controller being in Manual state; with no controller, none
      // is added.
      if (Controller != null)
      {
        AddAccessibilityHandler(new AccessibilityRestrictorControllerState(Controller, ControllerState.Manual));
      }
    }

    protected override void TpuActivate()
    {
      base.TpuActivate();

      lblSpeedValue.Text = String.Empty;
      lblTaskName.Text = String.Empty;

      // The task is looked up only once, from the task of the mechanical unit selected for
      // jogging; a task picked in TpuWndSelectTask is kept across activations.
      if (_task == null)
      {
        _task = Controller.Rapid.GetTask(Controller.Motion.GetMechanicalUnit(Controller.Motion.Jogging.MechanicalUnit).Task);
      }
      _taskProgramView = new TaskProgramView(_task);

    }

    protected override object TpuInitializeData()
    {
      // Base data first
      base.TpuInitializeData();

      // These subscriptions are undone one for one in TpuDeinitializeData.
      Controller.SpeedRatioChanged += new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller, int>(Controller_SpeedRatioChanged);
      Controller.Rapid.ExecutionCycleChanged += new Handler<Rapid, ExecutionCycle>(Rapid_ExecutionCycleChanged);
      Controller.Rapid.ExecutionModeChanged += new Handler<Rapid, ExecutionMode>(Rapid_ExecutionModeChanged);
      _taskProgramView.ModelUpdated += new EventHandler(_taskProgramView_ModelUpdated);

      return null;
    }

    protected override void TpuInitializeDataFinished(object data)
    {
      base.TpuInitializeDataFinished(data);

      tpuRapidProgramViewer.SetRapidProgram(_taskProgramView, null);
      tpuRapidProgramSidePanel.SetRapidProgram(_taskProgramView);

      // Fills the task and speed labels once, since the change events only report later changes.
      UpdateInformations();
      SetSpeedValueText(Controller.SpeedRatio);

    }

    protected override void TpuDeactivate()
    {
      base.TpuDeactivate();

      // Detaches the task from the view and unbinds both controls; the view itself is replaced on
      // the next activation.
      _taskProgramView.SetTask(null);
      tpuRapidProgramViewer.SetRapidProgram(null, null);
      tpuRapidProgramSidePanel.SetRapidProgram(null);

    }

    protected override void TpuDeinitializeData()
    {
      base.TpuDeinitializeData();

      // Removing a freshly created delegate works because delegates with the same target and
      // method compare equal.
      Controller.SpeedRatioChanged -= new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller, int>(Controller_SpeedRatioChanged);
      Controller.Rapid.ExecutionCycleChanged -= new Handler<Rapid, ExecutionCycle>(Rapid_ExecutionCycleChanged);
      Controller.Rapid.ExecutionModeChanged -= new Handler<Rapid, ExecutionMode>(Rapid_ExecutionModeChanged);
      _taskProgramView.ModelUpdated -= new EventHandler(_taskProgramView_ModelUpdated);
      // Cleared so the next UpdateInformations writes the label even if the text is unchanged.
      _currentTaskModuleString = null;

    }

    void _taskProgramView_ModelUpdated(object sender, EventArgs e)
    {
      UpdateInformations();
    }

    public override void OnTpuCommand(TpuShortcut sender)
    {
      base.OnTpuCommand(sender);

      // Controller calls are queued to the thread pool so they run off the UI thread; unknown IDs
      // fall through to default and do nothing.
      switch (sender.ID)
      {
        case "Task":

          TpuShowWindowAsInternal(new TpuWndSelectTask());
          break;
        case "Speed.25%":
          ThreadPool.QueueUserWorkItem(
          (o) =>
          {
            Speed.Ratio(Controller, 25);
          });
          break;
        case "Speed.100%":
          ThreadPool.QueueUserWorkItem(
          (o) =>
          {
            Speed.Ratio(Controller, 100);
          });
          break;
        case "Speed.Increase": ThreadPool.QueueUserWorkItem((o) => Speed.Increase(Controller)); break;
        case "Speed.Decrease": ThreadPool.QueueUserWorkItem((o) => Speed.Decrease(Controller)); break;
        case "Step":
          // Reads the current execution mode on a pool thread, then refreshes the step shortcut
          // highlights on the UI thread.
          ThreadPool.QueueUserWorkItem((o) =>
             BeginInvoke(
               new Handler<ExecutionMode>(UpdateExecutionModeShortcuts),
               new object[] { Controller.Rapid.ExecutionMode })); break;

        case "Step.In":
          ThreadPool.QueueUserWorkItem((o) => SetExecutionMode(ExecutionMode.StepIn)); break;
        case "Step.Over":
          ThreadPool.QueueUserWorkItem((o) => SetExecutionMode(ExecutionMode.StepOver)); break;
        case "Step.Out":
          ThreadPool.QueueUserWorkItem((o) => SetExecutionMode(ExecutionMode.StepOut)); break;
        case "Step.Motion":
          ThreadPool.QueueUserWorkItem((o) => SetExecutionMode(ExecutionMode.StepIntoMotion)); break;
        case "Cycle.Once":
          ThreadPool.QueueUserWorkItem((o) => SetCycleMode(ExecutionCycle.Once));
          break;
        case "Cycle.Forever":
          ThreadPool.QueueUserWorkItem((o) => SetCycleMode(ExecutionCycle.Forever));
          break;
        case "Cancel":
          ThreadPool.QueueUserWorkItem((o) => Cancel());
          break;
        default:
          break;
      }
    }

    private void SetExecutionMode(ExecutionMode mode)
    {
      Controller.Rapid.ExecutionMode = mode;
    }

    private void UpdateExecutionModeShortcuts(ExecutionMode executionMode)
    {
      // Clears all four step shortcuts first, so a mode not matched below leaves none selected.
      SetShortcutSelected(false, "Step.In");
      SetShortcutSelected(false, "Step.Over");
      SetShortcutSelected(false, "Step.Out");
      SetShortcutSelected(false, "Step.Motion");

      switch (executionMode)
      {
        case ExecutionMode.StepIn:
          SetShortcutSelected(true, "Step.In");
          break;
        case ExecutionMode.StepOver:
          SetShortcutSelected(true, "Step.Over");
          break;
        case ExecutionMode.StepOut:
          SetShortcutSelected(true, "Step.Out");
          break;
        case ExecutionMode.StepIntoMotion:
          SetShortcutSelected(true, "Step.Motion");
          break;
      }
    }

    private void UpdateExecutionCycleShortcuts(ExecutionCycle executionCycle)
    {
      // Same pattern as the step shortcuts: clear both, then select the matching one, if any.
      SetShortcutSelected(false, "Cycle.Once");
      SetShortcutSelected(false, "Cycle.Forever");

      switch (executionCycle)
      {
        case ExecutionCycle.Once:
          SetShortcutSelected(true, "Cycle.Once");
          break;
        case ExecutionCycle.Forever:
          SetShortcutSelected(true, "Cycle.Forever");
          break;
      }
    }

    private void SetShortcutSelected(bool value, string tpuShortcutName)
    {
      TpuShortcut tpuShortcut = Menu.GetItem(tpuShortcutName);

      // Shortcuts not present in the current menu are skipped.
      if (tpuShortcut != null)
        tpuShortcut.Selected = value;
    }

    protected override void TpuFinishedChildWindow(TpuWindowBase child)
    {
      base.TpuFinishedChildWindow(child);

      if (child is TpuWndSelectTask)
      {
        TpuWndSelectTask wnd = child as TpuWndSelectTask;
        if (wnd != null)
        {
          // The task changes only on OK with a non-null selection; the label is refreshed whatever
          // the result.
          if (wnd.DialogResult == System.Windows.Forms.DialogResult.OK)
          {
            if (wnd.Selection != null)
            {
              _task = wnd.Selection;
              _taskProgramView.SetTask(_task);
            }
          }
          UpdateInformations();
        }
      }
    }

    void Controller_SpeedRatioChanged(Controller.IRC5.Controller sender, int value)
    {
      // BeginInvoke queues the label update onto the control's thread, as the two handlers below
      // also do for shortcut highlights.
      BeginInvoke(new Handler<int>(SetSpeedValueText), new object[] { value });
    }

    void Rapid_ExecutionModeChanged(Controller.IRC5.Rapid.Rapid sender, ExecutionMode value)
    {
      BeginInvoke(new Handler<ExecutionMode>(UpdateExecutionModeShortcuts), value);
    }

    void Rapid_ExecutionCycleChanged(Controller.IRC5.Rapid.Rapid sender, ExecutionCycle value)
    {
      BeginInvoke(new Handler<ExecutionCycle>(UpdateExecutionCycleShortcuts), value);
    }

    private void SetSpeedValueText(int value)
    {
      // The "###" format prints no digits for zero, so 25 shows "25%", 100 shows "100%" and 0
      // shows just "%".
      lblSpeedValue.Text = value.ToString("###") + "%";
    }

    private void UpdateInformations()
    {
      System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
      // With no task nothing is built and the label keeps its text.
      if (_task != null)
      {
        if ((!string.IsNullOrEmpty(_task.Name)))
        {
          stringBuilder.Append(_task.Name);
        }

        // Module and routine are added only when the pointer is a ProgramPointer; for example task
        // T1, module M and routine R give "T1/M/R", and a pointer without a module gives "T1/R".
        if (_task.ProgramPointer is ProgramPointer)
        {
          ProgramPointer programPointer = (ProgramPointer)_task.ProgramPointer;
          if (!string.IsNullOrEmpty(programPointer.Module))
          {
            stringBuilder.Append("/");
            stringBuilder.Append(programPointer.Module);
          }
          if (!string.IsNullOrEmpty(programPointer.Routine))
          {
            stringBuilder.Append("/");
            stringBuilder.Append(programPointer.Routine);
          }
        }

        // Same text as last time, ignoring case, means nothing to update.
        if (stringBuilder.ToString().Equals(_currentTaskModuleString, StringComparison.InvariantCultureIgnoreCase))
          return;

        _currentTaskModuleString = stringBuilder.ToString();

        Action _delegate = delegate()
        {
          // Reads the field when it runs, so a queued update shows the latest text.
          lblTaskName.Text = _currentTaskModuleString;
        };

        if (InvokeRequired)
        {
          BeginInvoke(_delegate);
        }
        else
        {
          _delegate();
        }
      }
    }

    private void SetCycleMode(ExecutionCycle mode)
    {
      bool requestedMastership = false;

      // Mastership is requested only if not already held, and released only when this method took
      // it, so mastership this window already holds is left in place.
      if (!Controller.Rapid.IsMaster)
      {
        requestedMastership = true;
        Controller.Rapid.RequestMaster();
      }

      Controller.Rapid.CycleMode = mode;

      if (requestedMastership)
      {
        Controller.Rapid.ReleaseMaster();
      }
    }


    private void Cancel()
    {
      // No task means nothing to reset.
      if (_task == null)
        return;

      bool requestedMastership = false;

      if (!Controller.Rapid.IsMaster)
      {
        requestedMastership = true;
        Controller.Rapid.RequestMaster();
      }

      uint returncode = _task.ResetProgramPointer();
      // Any code other than Ok is shown to the user on the UI thread.
      if (returncode != RobReturnSuccess)
      {
        BeginInvoke(new Handler<uint>(TpuShowRobReturnCode), new object[] { returncode });
      }


      // Released only when requested above, as in SetCycleMode.
      if (requestedMastership)
      {
        Controller.Rapid.ReleaseMaster();
      }
    }
  }
}
