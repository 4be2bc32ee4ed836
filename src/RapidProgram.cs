using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using DRAVEVIO.Robotics.Paint.Threading;
using DRAVEVIO.Robotics.Paint.Logging;
using Module = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
  public class RapidProgram : IRapidProgramView
  {
    #region Fields
    /// <summary>
    /// Supplies the pointers, module list, syntax check and linking; it is fixed at construction
    /// while the shown module changes through SetModule.
    /// </summary>
    private DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task _task;
    /// <summary>
    /// Edit paths call WaitOne on this with the value their module call returned, and
    /// _module_TextChanged calls Set with each change's value after reloading the lines; 8000 is
    /// passed to its constructor unchanged.
    /// </summary>
    private ChangeCountResetEvent<ulong> _changeCountEvent = new ChangeCountResetEvent<ulong>(8000);
    /// <summary>
    /// Values recorded after the editor's own edits; a TextChanged carrying a listed value removes
    /// it once and raises no ModelUpdated, because the edit path fires its own update afterwards.
    /// </summary>
    private List<ulong> _changeCountToIgnore = new List<ulong>();
    /// <summary>
    /// While true, FireModelUpdated() with suspension checking does nothing; edit paths set it
    /// around their module call and clear it before firing a single update.
    /// </summary>
    private bool _suspendModelUpdatedEvent;

    /// <summary>
    /// Backing delegate for ModelUpdated; whether it is null decides if the pointer handlers are
    /// hooked.
    /// </summary>
    private event EventHandler _modelUpdated;
    private string _lastSearchText = string.Empty;
    /// <summary>
    /// Program-pointer range expected after inserting lines above the pointer; a default TextRange
    /// means no expectation. Pointer events inside it only redraw the view.
    /// </summary>
    private TextRange _expectedPPRange;
    /// <summary>
    /// Range of the last pointer event, set in ProgramPointer_Changed's finally block; used to tell
    /// a backward pointer jump from a shift caused by an insert.
    /// </summary>
    private TextRange _previousPPRange;
    #endregion

    #region Properties
    /// <summary>
    /// Debug use.
    /// </summary>
    public DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task Task { get { return _task; } }
    /// <summary>
    /// Number of visible lines in view.
    /// </summary>
    public int VisibleLines { get { return _visibleLines; } }
    /// <summary>
    /// The Module.
    /// </summary>
    public DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module Module { get { return _module; } }
    /// <summary>
    /// When true no changes to the program are allowed. No changes in the UI will be shown.
    /// </summary>
    public bool IsReadOnly { get { return _isReadOnly; } set { _isReadOnly = value; } }
    /// <summary>
    /// The current RobObject, based on the _selectedLine property.
    /// </summary>
    public DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.RobObject CurrentRobObject { get { return _currentRobObject; } }
    /// <summary>
    /// The line that selection is set on.
    /// </summary>
    public int SelectedLine
    {
      get { return _selectedLine; }
      // Every assignment through this setter also tells _lines the new selected line, while direct
      // writes to _selectedLine, as in LoadProgram, do not.
      protected set { _selectedLine = value; _lines.UpdateSelectedLine(_selectedLine); }
    }
    /// <summary>
    /// The top line in the view.
    /// </summary>
    public int TopLine { get { return _topLine; } }
    /// <summary>
    /// The current TextRange that matches the CurrentRobObject.
    /// </summary>
    public DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.TextRange Selection
    {
      get
      {
        if ( _currentRobObject != null ) return _currentRobObject.TextRange;
        else return new TextRange();
      }
    }
    /// <summary>
    /// Insert mode, either replace text or insert a new line before or after current line.
    /// Only used when inserting instructions, use CurrentRobObject.ReplaceMode as usual.
    /// </summary>
    public static RobReplaceMode ReplaceMode { get { return _replaceMode; } private set { _replaceMode = value; } }

    /// <summary>
    /// Both object fields are volatile because the thread-pool work queued by GetText and the
    /// public methods read and replace them; readers such as CanModPos copy them into locals once
    /// before testing.
    /// </summary>
    private volatile RobObject _currentRobObject;
    /// <summary>
    /// Remembers a statement spanning several lines while the selection is inside it, so Up and
    /// Down look at the object at the cursor on its inner lines instead of the whole statement.
    /// </summary>
    private volatile RobObject _multLineRobObject;

    private bool _isReadOnly;
    /// <summary>
    /// Cached pointer type; Undefined triggers a lazy read in ExecutionType, and
    /// ProgramPointer_Changed overwrites it when an event reports another type.
    /// </summary>
    private RobExecutionType _executionType;
    /// <summary>
    /// Detect when editor is busy trying to get the CurrentRobObject.
    /// Good idea to check if Busy usin getter and setter.
    /// </summary>
    public bool Busy
    {
      get { return _busy; }
      // Raises BusyUpdated synchronously on every assignment; callers assign inside _lockObject,
      // so BusyUpdated handlers run while the lock is held.
      private set { _busy = value; FireBusyUpdated(); }
    }
    /// <summary>
    /// If set editor will follow ProgramPointer or MotionPointer.
    /// </summary>
    public FollowPointer FollowPointer
    {
      // _ignorePointer starts true and is static, so until some instance sets IgnorePointer to
      // false this returns None everywhere and both pointer handlers never move the selection.
      get { if ( _ignorePointer ) return FollowPointer.None; else return _followPP; }
      // The value goes to the static _followPP, shared by all instances.
      set { _followPP = value; }
    }
    /// <summary>
    /// Possible to not use FollowPointer depending on local unit state.
    /// </summary>
    public bool IgnorePointer
    {
      get { return _ignorePointer; }
      set { _ignorePointer = value; }
    }
    /// <summary>
    /// Get execution type.
    /// </summary>
    public RobExecutionType ExecutionType
    {
      get
      {
        if ( _executionType == RobExecutionType.Undefined )
        {
          // Read from the task's program pointer on first access only.
          _executionType = _task.ProgramPointer.Type;
        }
        return _executionType;
      }
    }
    private Controller.IRC5.Controller RobotController
    {
      get
      {
        if ( _controller == null )
        {
          // Fetched from the task on first use and kept afterwards.
          _controller = _task.Rapid.Controller;
        }
        return _controller;
      }
    }
    #endregion

    #region Events
    /// <summary>
    /// Indicates that the Model need to be updated, call the GetLines() method to get the lines.
    /// </summary>
    public event EventHandler ModelUpdated
    {
      add
      {
        lock ( _lockObject )
        {
          // The first subscriber hooks the pointer events; ConnectToPpEvents does nothing without
          // a module, which is why SetModule reconnects them when listeners already exist.
          if ( _modelUpdated == null )
          {
            ConnectToPpEvents();
          }
          _modelUpdated += value;
        }
      }
      remove
      {
        lock ( _lockObject )
        {
          _modelUpdated -= value;
          // After the last subscriber leaves, the pointer handlers are unhooked, so a view with no
          // listeners ignores pointer movement.
          if ( _modelUpdated == null )
          {
            RemovePpEvents();
          }
        }
      }
    }

    /// <summary>
    /// Raised with the new type from ProgramPointer_Changed when a pointer event reports a
    /// different type.
    /// </summary>
    public event Handler<RobExecutionType> ExecutionTypeChanged;

    /// <summary>
    /// Raised from the Busy setter each time it is assigned, true or false.
    /// </summary>
    public event EventHandler BusyUpdated;
    #endregion

    public RapidProgram( DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task task )
    {
      // Created first because every guarded member locks on it.
      _lockObject = new object( );
      _rapidDecleration = new RapidDecleration( );
      _task = task;
    }

    #region Public methods
    public void SetModule( DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module module )
    {
      // The whole switch runs under _lockObject, so adding or removing ModelUpdated listeners
      // cannot interleave with the handler rewiring.
      lock ( _lockObject )
      {
        // Handlers for the old module and the pointers are detached before the switch so its
        // events stop arriving.
        RemovePpEvents();
        _task.Changed -= new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task>( _task_Changed );
        if ( _module != null )
        {
          _module.TextChanged -= new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module, UInt64>( _module_TextChanged );
        }

        _module = module;

        // _rapidDecleration is told about the new module too, including null, before the read-only
        // state is decided.
        _rapidDecleration.SetModule(module);

        if ( _module != null )
        {
          // A module that is view-only, read-only, or named in any syntax error of the task opens
          // read-only; otherwise editing is allowed.
          if ( _module.IsViewOnly() || _module.IsReadOnly() ||   
                SyntaxErrorInModule() )
          {
            IsReadOnly = true;
          }
          else
          {
            IsReadOnly = false;
          }
          _module.IsNoStepIn();
          _module.TextChanged += new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module, UInt64>( _module_TextChanged );
        }

        // Initialize clears the tracked objects and queues the text load; the selection is set by
        // that queued work, so it is not final when SetModule returns.
        Initialize();

        if ( _module != null )
        {
          // Attached only when a module is shown, because _task_Changed exists to drop the shown
          // module once the task no longer lists it.
          _task.Changed += new Handler<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task>( _task_Changed );
        }

        if ( _modelUpdated != null )
        {
          // Reattached only if ModelUpdated already has listeners; otherwise the first add
          // accessor call attaches them.
          ConnectToPpEvents();
        }
      }
    }

    private void ConnectToPpEvents()
    {
      if ( _module != null )
      {
        // Needs a module because both handlers compare the pointer's module with Module.Name.
        _task.ProgramPointer.Changed += ProgramPointer_Changed;
        _task.MotionPointer.Changed += MotionPointer_Changed;
      }
    }

    private void RemovePpEvents()
    {
      _task.ProgramPointer.Changed -= ProgramPointer_Changed;
      _task.MotionPointer.Changed -= MotionPointer_Changed;
    }
    
    private void MotionPointer_Changed( ExecutionPointer sender )
    {
      try
      {
        // Acts only when following the motion pointer; events naming another module are ignored,
        // while an empty module name passes the filter.
        if ( FollowPointer != DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.FollowPointer.MotionPointer ) return;
        if ( !String.IsNullOrEmpty( sender.Module ) )
          if ( sender.Module != this.Module.Name ) return;

        // While the task is not running the pointer only causes a redraw; the selection follows it
        // only during execution.
        if ( _module.Task.ExecutionState != ExecutionState.Running )
        {
          FireModelUpdated( );
          return;
        }

        SetSelection( sender.Range.Start.Line );
      }
      catch ( NullReferenceException e )
      {
        // A NullReferenceException, for example from Module.Name when no module is shown, is
        // logged instead of reaching the pointer's event source.
        Log.Exception( e );
      }
    }

    /// <summary>
    /// This method is called when program pointer changes, will update the selection to the new position.
    /// </summary>
    /// <param name="sender"></param>
    protected virtual void ProgramPointer_Changed( ExecutionPointer sender )
    {
      try
      {
        // The type is refreshed from every event before any filtering, so ExecutionTypeChanged
        // fires even when the selection stays put.
        if ( sender.Type != _executionType )
        {
          _executionType = sender.Type;
          FireExecutionTypeChanged( );
        }
        // When the controller is in a violation state, or the editor is not following the program
        // pointer, the view is only refreshed for this module. The selection is never moved in
        // that case.
        if ( ( RobotController.State & Controller.IRC5.ControllerState.Violation ) != 0 || FollowPointer != FollowPointer.ProgramPointer )
        {
          if ( !String.IsNullOrEmpty( sender.Module ) && sender.Module != this.Module.Name ) return;
          FireModelUpdated( );
          return;
        }
        lock (_lockObject)
        {
          if (_expectedPPRange != new TextRange() && _expectedPPRange.Contains(sender.Range))
          {
            if (sender.Range.Start.Line < _previousPPRange.Start.Line)
            {
              _expectedPPRange = new TextRange();
              ProgramPointer_Changed(sender);
              return;                
            }
            else
            {
              FireModelUpdated();
              return;
            }
          }
          // Any event outside the expected range ends the expectation.
          _expectedPPRange = new TextRange();
        }
        // A pointer in another named module switches the shown module before the selection is set.
        if ( !String.IsNullOrEmpty( sender.Module ) )
          if ( sender.Module != this.Module.Name )
            SetModule( _task.GetModule( sender.Module ) );


        // A start line of zero or less has nothing to select, so only a redraw happens.
        if ( sender.Range.Start.Line <= 0 )
        {
          FireModelUpdated( );
          return;
        }

        SetSelection( sender.Range.Start.Line );
      }
      catch ( NullReferenceException e )
      {
        Log.Exception( e );
      }
      finally { _previousPPRange = sender.Range; }
    }

    #endregion

    #region Private methods

    public void SetReplaceMode( RobReplaceMode replaceMode )
    {
      ReplaceMode = replaceMode;
      FireModelUpdated( );
    }

    #region EventCallbacks
    private void _module_TextChanged( Module sender, ulong value )
    {
      // The lines are reloaded before Set is called, so an edit path released from WaitOne finds
      // _lines already holding the new text.
      ReloadText( );
      _changeCountEvent.Set( value );
      lock ( _lockObject )
      {
        // The procedure range cached by GetProcRobObject is discarded on every text change, since
        // lines may have moved.
        _currentProcTextRange = new TextRange();
        // A value recorded by the editor's own edit is consumed here and suppresses this update.
        // FireModelUpdated(false) below ignores _suspendModelUpdatedEvent, so changes from
        // elsewhere redraw even during an edit.
        if ( _changeCountToIgnore.Contains( value ) )
        {
          _changeCountToIgnore.Remove( value );
          return;
        }
      }
      FireModelUpdated(false);
    }

    private void _task_Changed( DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task sender )
    {
      // If the shown module is no longer among the task's modules, SetModule(null) empties the
      // view; Equals decides membership.
      if ( Module == null ) return;
      IList<DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module> modules = sender.Modules;
      foreach ( var module in modules )
      {
        if ( module.Equals( Module ) )
        {
          return;
        }
      }
      SetModule( null );
    }
    #endregion

    #region Init

    private void Initialize()
    {
      // Starting line: the pointer's line when the pointer is in this module, else the start line
      // of the second entry of the main procedure's symbol-declaration list when it is non-zero,
      // else -1.
      int line = -1;
      if (_module != null && _module.Task != null && _module.Task.ProgramPointer != null &&
          _module.Name == _module.Task.ProgramPointer.Module)
      {        
          line = _module.Task.ProgramPointer.Range.Start.Line;        
      }
      else if (_module != null)
      {
        TextRange[] tr = _module.GetRapidObjectListExt(_module.RobSymbol.Url + "/" + _module.GetMainProcName(), 
        Controller.IRC5.Rapid.ObjectListType.SymbolDecl);
        if (tr != null && tr.Length > 1 && tr[1].Start.Line != 0)
        {
          line = tr[1].Start.Line;        
        }
      }

      // Objects of the previous module are dropped so navigation does not compare against them.
      ClearRobObjects();

      _topLine = line;
      // Returns at once; the selection and the redraw happen on the thread pool.
      GetText(line);
    }

    private void ReloadText()
    {
      // Unlike GetText, the selection and tracked objects are kept; only the lines and the module
      // range are refreshed.
      int currentLine = SelectedLine;
        _lines.SetModule( _module, currentLine, _visibleLines);
      _moduleTextRange = _lines.GetModuleTextRange();
    }
    #endregion

    /// <summary>
    /// Runs in a separate thread. If Program Pointer is not used, call FireModelUpdated()(once) after this method.
    /// </summary>
    private void GetText(int selectedLine)
    {
      // run in a separate thread, so that this method returns immediately.
      System.Threading.ThreadPool.QueueUserWorkItem(delegate(Object o)
      {
        // With no module the lines are cleared and an empty view is announced.
        try
        {          
          if ( _module == null )
          {
            _lines.Clear( );
            FireModelUpdated( );
            return;
          }

          // _topLine = -1 makes UpdateTopLine, reached through FindCurrentRobObject, compute the
          // window around the new selection.
          _lines.SetModule( _module, selectedLine, _visibleLines );
          _moduleTextRange = _lines.GetModuleTextRange( );
          _topLine = -1;

          SelectedLine = selectedLine;
          FindCurrentRobObject(NavigationDirection.Down);
          FireModelUpdated( );
          
        }
        catch ( LinesDictionaryException e )
        {
          // On a lines failure or a null reference the view is emptied and redrawn rather than
          // left showing stale text.
          Log.Exception( e );
          _lines.Clear( );
          FireModelUpdated();
        }
        catch ( NullReferenceException e )
        {
          Log.Exception( e );
          _lines.Clear( );
          FireModelUpdated();
        }
      } );
    }
    #endregion

    #region Selection methods

    public uint DeleteSelection( RobQueryMode robQueryMode, out ulong cc )
    {
      // The object is first recomputed as a Left step, and the deletion targets the range that
      // step selects.
      FindCurrentRobObject(NavigationDirection.Left);
      return Module.Delete(Selection, robQueryMode, out cc);
    }
    #endregion

    #region Search methods

    private TextPosition GetPositionOfSignificantText( TextPosition start )
    {
      // Searches Down by default.
      return GetPositionOfSignificantText( start, NavigationDirection.Down );
    }

    private TextPosition GetPositionOfSignificantText( TextPosition start, NavigationDirection direction )
    {
      return _lines.GetPositionOfSignificantText( start, direction );
    }

    /// <summary>
    /// Helper method to find CurrentRobObject based on direction.
    /// </summary>
    /// <param name="direction"></param>
    private void FindCurrentRobObject( NavigationDirection direction )
    {
      // Shift variants pick the object the same way as plain moves; they differ only in
      // UpdateTopLine and in Navigate's line changes.
      switch ( direction )
      {
        case NavigationDirection.Left:
        case NavigationDirection.ShiftLeft:
          FindCurrentRobObjectLeft( );
          break;
        case NavigationDirection.Right:
        case NavigationDirection.ShiftRight:
          FindCurrentRobObjectRight( );
          break;
        case NavigationDirection.Down:
        case NavigationDirection.ShiftDown:
          FindCurrentRobObjectDown( );
          break;
        case NavigationDirection.Up:
        case NavigationDirection.ShiftUp:
          FindCurrentRobObjectUp( );
          break;
      }
      // Runs for every direction, keeping two lines of margin around the selection inside the
      // view.
      UpdateTopLine( direction );
    }

    private void FindCurrentRobObjectRight( )
    {
      // Right never leaves the selected line: any candidate on a different line than the old
      // object is replaced by the old object.
      TextPosition currentPos = GetCurrentPosition();
      RobObject oldObject;
      lock ( _lockObject )
      {
        if ( _currentRobObject == null )
        {
          // Without a current object the statement at the cursor is the starting point; if there
          // is none, Right does nothing.
          FindRobObjectStatment( currentPos );
        }
        if ( _currentRobObject == null )
        {
          return;
        }
        oldObject = _currentRobObject;
        // Next sibling; an optional-argument separator is replaced by the object found at its own
        // start with Destination.Current.
        _currentRobObject = _module.GetObject( _currentRobObject.TextRange.Start, Destination.NextSibling );

        if ( _currentRobObject != null && _currentRobObject.ObjectType == RobObjectType.OptionalArgumentSeparator )
        {
          _currentRobObject = _module.GetObject( _currentRobObject.TextRange.Start, Destination.Current );
        }

        // When the sibling lies on a later line than the cursor, the statement at the cursor is
        // tried; if that is the object already selected, the first significant text right of
        // column 1 on its line is taken.
        if ( _currentRobObject != null && _currentRobObject.TextRange.Start.Line > currentPos.Line )
        {
          _currentRobObject = _module.GetObject( currentPos, Destination.Statement );
          if ( _currentRobObject == null )
          {
            _currentRobObject = oldObject;
          }
          if ( oldObject != null && oldObject.Equals( _currentRobObject ) )
          {
            TextPosition tp = new TextPosition(_currentRobObject.TextRange.Start.Line, 1 );
            tp = GetPositionOfSignificantText( tp, NavigationDirection.Right );
            _currentRobObject = _module.GetObject( tp, Destination.Current );
          }
        }

        // A null result, or one on another line than the old object, restores the old object.
        if ( _currentRobObject == null || ( _currentRobObject != null &&
          oldObject != null && _currentRobObject.TextRange.Start.Line != oldObject.TextRange.Start.Line ) )
        {
          _currentRobObject = oldObject;
        }

        if ( _currentRobObject != null )
        {
          // Optional arguments are entered: the selection lands on the argument's expression, or
          // on its name reference when the expression start equals TextPosition.Empty.
          if ( _currentRobObject.ObjectType.Equals( RobObjectType.OptionalArgument ) )
          {
            object robObjectChilren = _module.GetObjectChildren( _currentRobObject.TextRange );
            RobObjectChildren.OptionalArgument optionalArgument = robObjectChilren as RobObjectChildren.OptionalArgument;
            // When the children are not an OptionalArgument, the optional argument itself stays
            // selected.
            if ( optionalArgument == null )
              return;
            if ( optionalArgument.Expression.Start.Equals( TextPosition.Empty ) )
            {
              _currentRobObject = _module.GetObject( optionalArgument.ObjectNameReference.Start, Destination.Current );
            }
            else
            {
              _currentRobObject = _module.GetObject( optionalArgument.Expression.Start, Destination.Current );
            }
          }
        }
      }
    }


    private void FindCurrentRobObjectLeft( )
    {
      TextPosition currentPos = GetCurrentPosition();
      TextPosition temp;
      int tmpLine = 1,tmpColumn=1; 
      RobObject oldObject;
      lock ( _lockObject )
      {
        if ( _currentRobObject == null )
        {
          FindRobObjectStatment(currentPos);
        }
        if ( _currentRobObject != null )
        {
          tmpLine = _currentRobObject.TextRange.Start.Line;
          tmpColumn = _currentRobObject.TextRange.Start.Column;
        }

        temp = new TextPosition(tmpLine, tmpColumn);

        // Left takes the object at the nearest significant text before the current object's start.
        temp = GetPositionOfSignificantText(temp, NavigationDirection.Left);        
        oldObject = _currentRobObject;
        _currentRobObject = _module.GetObject( temp, Destination.Current );

        // If that lies on an earlier line than the cursor, the statement at the cursor is tried;
        // when that is the old object again, the search runs leftward from column 1 of the
        // following line instead.
        if (_currentRobObject != null && _currentRobObject.TextRange.Start.Line < currentPos.Line)
        {
          _currentRobObject = _module.GetObject(currentPos, Destination.Statement);
          if ( _currentRobObject == null )
          {
            _currentRobObject = oldObject;
          }
          if ( oldObject != null && oldObject.Equals( _currentRobObject ) )
          {
            TextPosition tp = new TextPosition(currentPos.Line + 1,1);
            tp = GetPositionOfSignificantText(tp, NavigationDirection.Left);
            _currentRobObject = _module.GetObject( tp, Destination.Current );
          }
        }

        if ( _currentRobObject == null )
        {
          return;
        }

        // Separators and optional-argument names are replaced by their parent, and an
        // OptionalArgument triggers one more Left step from itself; the nested call re-enters
        // _lockObject on the same thread.
        switch ( _currentRobObject.ObjectType )
        {
          case RobObjectType.ArgumentSeperator:
          case RobObjectType.ParameterSeperator:
          case RobObjectType.OptionalArgumentName:
            _currentRobObject = _module.GetObject( _currentRobObject.TextRange.Start, Destination.Parent );
            break;
          case RobObjectType.OptionalArgument:
            FindCurrentRobObjectLeft( );
            break;
        }
      }
    }

    /// <summary>
    /// Navigate up, and possibly set CurrentRobObject, ModifyedOrInserted to false.
    /// </summary>
    private void FindCurrentRobObjectUp( )
    {
      // Up first tries the whole statement at the cursor and falls back to smaller objects.
      TextPosition currentPos = GetCurrentPosition();
      RobObject oldObject;
      bool currentRobObjectIsNotNull;
      RobObject prevObject;
      lock ( _lockObject )
      {
        oldObject = _currentRobObject;
        FindRobObjectStatment( currentPos );
        currentRobObjectIsNotNull = _currentRobObject != null;

        // Multi-line tracking ends once _selectedLine is outside the remembered object's lines.
        ClearMultiLineObjectIfNeeded( );

        if ( currentRobObjectIsNotNull && IsMultiLine( _currentRobObject ) )
        {
          _multLineRobObject = _currentRobObject;
        }

        // Multiline check
        if ( _multLineRobObject != null && _currentRobObject != null &&
            _currentRobObject.Equals( _multLineRobObject ) )
        {
          // Inside a multi-line statement the object at the cursor is used, unless it starts where
          // the statement starts; an Undefined object moves the selection up one more line, and
          // SetSelection then runs Up navigation again.
          prevObject = _currentRobObject;
          _currentRobObject = _module.GetObject( currentPos, Destination.Current );
          TextPosition tp = _currentRobObject.TextRange.Start;
          if ( tp.Equals( _multLineRobObject.TextRange.Start ) )
          {
            _currentRobObject = prevObject;
          }
          else
          {
            if ( _currentRobObject.ObjectType == RobObjectType.Undefined )
            {
              SetSelection( _selectedLine - 1, false );
              return;
            }
          }
        }

        // With no statement at the cursor, procedure declarations and expressions nested in the
        // old object are skipped upward and an ArgumentList line downward; each skip goes through
        // SetSelection, which navigates again in the direction of the new line.
        if ( _currentRobObject == null )
        {
          _currentRobObject = _module.GetObject( currentPos, Destination.Current );

          if ( _currentRobObject != null && _currentRobObject.ObjectType == RobObjectType.ProcedureDeclaration )
          {
            SetSelection( _selectedLine - 1, false );
            return;
          }
          else if ( _currentRobObject != null && _currentRobObject.ObjectType == RobObjectType.ArgumentList )
          {
            SetSelection( _selectedLine + 1, false );
            return;
          }
          else if ( ( oldObject != null && _currentRobObject != null && oldObject.TextRange.Contains( _currentRobObject.TextRange ) ) ||
            ( _currentRobObject != null && _currentRobObject.ObjectType.ToString( ).ToLower( ).Contains( "expression" ) ) )
          {
            _currentRobObject = oldObject;
            SetSelection( _selectedLine - 1, false );
            return;
          }
        }
      }
    }

    private void FindCurrentRobObjectDown( )
    {
      // Down mirrors Up: the statement at the cursor first, then smaller objects, stepping one
      // more line whenever the result would not advance.
      TextPosition currentPos = GetCurrentPosition();
      RobObject oldObject;
      lock ( _lockObject )
      {
        oldObject = _currentRobObject;
        FindRobObjectStatment( currentPos );
        bool currentRobObjectIsNotNull = _currentRobObject != null;

        ClearMultiLineObjectIfNeeded( );

        // Multiline check
        if ( _multLineRobObject != null && _currentRobObject != null &&
            _currentRobObject.Equals( _multLineRobObject ) )
        {
           // Inside a multi-line statement the object at the cursor replaces it; an Undefined one
           // moves one more line down.
           _currentRobObject = _module.GetObject( currentPos, Destination.Current );
          if ( _currentRobObject.ObjectType == RobObjectType.Undefined )
          {
            SetSelection( _selectedLine + 1, false );
            return;
          }
        }

        if ( _currentRobObject == null )
        {
          // Without a statement, an object nested inside the old one (unless that was an
          // ArgumentList) or a procedure declaration restores the old object and moves one line
          // down.
          _currentRobObject = _module.GetObject( currentPos, Destination.Current );
          if ( _currentRobObject != null && oldObject != null && oldObject.ObjectType != RobObjectType.ArgumentList)
          {
           

            if ( oldObject.TextRange.Contains(_currentRobObject.TextRange ) )
            {
              _currentRobObject = oldObject;
              SetSelection( _selectedLine + 1, false );
              return;
            }
          }
          if (_currentRobObject != null && _currentRobObject.ObjectType == RobObjectType.ProcedureDeclaration)
          {
            _currentRobObject = oldObject;
            SetSelection( _selectedLine + 1, false );
            return;
          }
        }

        // When the new object starts above the old one the selection moves down a line; unlike the
        // steps above this does not return, so the checks below still run with the flag captured
        // earlier.
        if ( !HaveNavigatedDown( oldObject ) )
        {
          SetSelection( _selectedLine + 1, false );
        }

        if ( currentRobObjectIsNotNull && IsMultiLine( _currentRobObject ) )
        {
          _multLineRobObject = _currentRobObject;
        }

        //ugly hack to always get to latest seperator in a  multi line routine call
        if ( currentRobObjectIsNotNull && _currentRobObject.ObjectType == RobObjectType.RoutineArgumentSeperator )
        {
          // For a routine-argument separator, the object kept is the one found at the separator's
          // start with Destination.Current.
          RobObject ro = _currentRobObject;
          _currentRobObject = _module.GetObject( ro.TextRange.Start ,Destination.Parent);          
          _currentRobObject = _module.GetObject( ro.TextRange.Start, Destination.NextSibling );
          _currentRobObject = _module.GetObject( ro.TextRange.Start, Destination.Current );

        }
      }
    }

    private void ClearMultiLineObjectIfNeeded( )
    {
      if ( _multLineRobObject != null )
      {
        if ( ( _multLineRobObject.TextRange.End.Line < _selectedLine ) |
          ( _multLineRobObject.TextRange.Start.Line > _selectedLine ) )
        {
          _multLineRobObject = null;
        }
      }
    }

    private void ClearRobObjects()
    {
      _currentRobObject = null;
      _multLineRobObject = null;
    }

    private bool HaveNavigatedDown( RobObject oldObject )
    {
      // True when either object is missing or the new object starts on the old one's line or
      // below; false only when it starts above.
      return _currentRobObject == null || oldObject == null || !( _currentRobObject.TextRange.Start.Line < oldObject.TextRange.Start.Line );
    }

    private bool IsContainerObject( RobObject robObject )
    {
      switch ( robObject.ObjectType )
      {
        case RobObjectType.ArgumentList:
        case RobObjectType.ProcedureDeclaration:
        case RobObjectType.FunctionStatement:
        case RobObjectType.PartList:
        case RobObjectType.PartName:
        case RobObjectType.RoutineStatement:
        case RobObjectType.RoutineArgument:
        case RobObjectType.Parameter:
          return true;
      }
      return false;
    }

    private void FindRobObjectStatment(TextPosition currentPos)
    {
      // Get RobObject from current position start parent, search on statment level
      // Use current position not CurrentRobObject start position , because soon there will be different objects returned
      // depending on target mode config parameter.
      _currentRobObject = _module.GetObject( currentPos, Destination.Statement );
    }

    private TextPosition GetCurrentPosition( )
    {
      // Column 1 of the selected line, moved Down to the first significant text, is where all
      // object lookups start.
      TextPosition currentPos = new TextPosition(_selectedLine, 1);
      currentPos = GetPositionOfSignificantText( currentPos );
      return currentPos;
    }

    private bool IsMultiLine( RobObject robObject )
    {
      if ( robObject != null )
      {
        return robObject.TextRange.IsMultiLine( );
      }
      return false;
    }
    #endregion
    void FireModelUpdated()
    {
      FireModelUpdated( true );
    }
    void FireModelUpdated(bool checkSuspended)
    {
      // Pass false to raise the event even while an edit has suspended it, as _module_TextChanged
      // does.
      if ( checkSuspended )
      {
        lock ( _lockObject )
        {
          if ( _suspendModelUpdatedEvent == true )
          {
            return;
          }
        }
      }
      // Handlers run synchronously on the calling thread, which may be the thread-pool thread
      // queued by GetText.
      if ( _modelUpdated != null )
      {
        _modelUpdated(this, new EventArgs( ) );
      }
    }

    void FireBusyUpdated()
    {
      if ( BusyUpdated != null )
      {
        BusyUpdated( this, new EventArgs( ) );
      }
    }

    void FireExecutionTypeChanged( )
    {
      if ( ExecutionTypeChanged != null )
      {
        ExecutionTypeChanged( _executionType );
      }
    }
    /// <summary>
    /// Not lineNumber is part of the Text Lines, Modules with Parts will have a higher line number beyond the modules code.
    /// </summary>
    /// <param name="lineNumber"></param>
    /// <returns></returns>
    public string GetLine( int lineNumber )
    {
      return _lines.GetLine( lineNumber );
    }

    /// <summary>
    /// Returns the module hierarchy.
    /// Not line numbers are part of the Text Lines, Modules with Parts will have a higher line number beyond the modules code.
    /// </summary>
    ///
    public string[] GetLines()
    {
      try
      {
        // Returns _visibleLines lines starting at _topLine; any exception is logged and null
        // returned, so callers must handle null.
        return _lines.GetLines( _topLine, _visibleLines );
      }
      catch ( Exception e )
      {
        Log.Exception( e );
        return null;
      }
    }

    #region Navigate
    /// <summary>
    /// Retreive top line's value to update RapidProgram view. 
    /// </summary>
    /// <param name="direction"></param>
    private void UpdateTopLine( NavigationDirection direction )
    {
      // A top line of -1 asks for a fresh layout: the selection goes two lines below the top, or
      // for ShiftUp to the bottom, and the window is pulled back so it does not pass the module's
      // last line. Example: 12 visible lines, selected 30, module ending at 100 gives top 28;
      // selected 98 would give 96 ending at 107, so top becomes 89.
      if ( _topLine == -1 )
      {
        if ( direction == NavigationDirection.ShiftUp )
        {
          _topLine = _selectedLine + 1 - _visibleLines;
        }
        else
        {
          _topLine = _selectedLine - 2 > 1 ? SelectedLine - 2 : 1;
          if ( _topLine + _visibleLines - 1 > _moduleTextRange.End.Line )
          {
            _topLine = _moduleTextRange.End.Line - _visibleLines + 1 > 0 ? _moduleTextRange.End.Line - _visibleLines + 1 : 1;
          }
        }
        if ( _topLine < 1 )
        {
          _topLine = 1;
        }
      }
      while ( ( _topLine + _visibleLines - 1 ) < ( _selectedLine + 2 ) )
      {
        _topLine++;
        if ( _topLine + _visibleLines - 1 > _moduleTextRange.End.Line )
        {
          _topLine = _moduleTextRange.End.Line - _visibleLines + 1 > 0 ? _moduleTextRange.End.Line - _visibleLines + 1 : 1;
          break;
        }
      }
      // The top line never goes below 1.
      while ( ( _selectedLine - 2 ) < _topLine )
      {
        _topLine--;
        if ( _topLine < 1 )
        {
          _topLine = 1;
          break;
        }
      }

    }

    public string GetSelectedText()
    {
      if ( _currentRobObject != null )
      {
        // Text comes back trimmed from GetText(TextRange).
        return GetText( _currentRobObject.TextRange );
      }
      return string.Empty;
    }

    public void Navigate( NavigationDirection direction )
    {
      // Without a module navigation is ignored and no ModelUpdated fires.
      if ( _module == null ) return;
      Procedure currentProc;
      TextRange[] moduleTextRanges;
      int topLine;
      Procedure proc;
      TextRange[] moduleTextRanges2;
      switch ( direction )
      {
        case NavigationDirection.Up:
          // Up and Down move one line; the clamp and snap below settle the final line.
          SelectedLine -= 1;
          break;

        case NavigationDirection.ShiftUp:
          // ShiftUp pages up within the current routine: the selection goes to the line above the
          // view, but not above the line after the declaration's start; if that leaves it where it
          // was, only a redraw happens. Outside a routine it moves one line.
          currentProc = GetCurrentRoutine( );
          if ( currentProc != null )
          {
            moduleTextRanges = _module.GetSymbolDecl( currentProc.Url );
            topLine = SelectedLine;
            SelectedLine = TopLine - 1;
            if ( SelectedLine <= moduleTextRanges[0].Start.Line )
            {
              SelectedLine = moduleTextRanges[0].Start.Line + 1;
              if ( topLine == SelectedLine )
              {
                FireModelUpdated( );
                return;
              }
            }
            _topLine = -1;
          }
          else
          {
            SelectedLine -= 1;
          }
          break;

        case NavigationDirection.Down:
          SelectedLine += 1;
          break;

        case NavigationDirection.ShiftDown:
          // ShiftDown pages down: the selection goes to the first line below the view, capped at
          // the line before the routine's end; outside a routine the line is left for the clamp
          // and snap.
          proc = GetCurrentRoutine( );
          if ( proc != null )
          {
            moduleTextRanges2 = _module.GetSymbolDecl( proc.Url );
            SelectedLine = TopLine + VisibleLines;
            if ( SelectedLine >= moduleTextRanges2[0].End.Line )
            {
              SelectedLine = moduleTextRanges2[0].End.Line - 1;
            }
            _topLine = -1;
          }
          break;
      }
      // Clamped to the module's first and last line before snapping.
      if ( _selectedLine > _moduleTextRange.End.Line ) SelectedLine = _moduleTextRange.End.Line;
      if ( _selectedLine < 1 ) SelectedLine = 1;

      //Do not use GetPositionOfSignificantText when navigating left or right.
      if ( direction != NavigationDirection.Left && direction != NavigationDirection.Right )
      {
        // The line is moved to significant text searched in the direction of travel.
        SelectedLine = GetPositionOfSignificantText( new TextPosition( _selectedLine, 1 ),
                                                     direction ).Line;
      }
      FindCurrentRobObject(direction);
      FireModelUpdated( );
    }

    public uint SetPP( )
    {
      if ( _module != null )
      {
        uint result;
        // Mastership is requested when this client lacks it; a failed request returns
        // RequestMaster's code.
        if ( !_module.Task.Rapid.IsMaster && !_module.Task.Rapid.RequestMaster( out result ) )
        {
          return result;
        }
        Procedure proc = GetCurrentRoutine();
        // No routine at the selected line means the pointer cannot be placed; the same constant is
        // returned when there is no module.
        if ( proc == null ) return 0xC004FFFE;
        if ( ( _module.Task.ProgramPointer.Module == null ) ||
          ( _module.Task.ProgramPointer.Module != _module.Name ) )
        {
          // need to move the pp to the current position in other module,
          // to be a valid position set the pointer to the suroundning procedure.

          result = _module.Task.ProgramPointer.SetUrl( proc.Url );
          if ( result != (uint)Controller.IRC5.RobReturnCodes.Ok ) return result;
        }
        else
        { //need to move PP to other procedure in same module
          // Within the same module the pointer is first moved to the routine URL only if it
          // currently sits in a different routine.
          Procedure ppCurrentProc = _module.GetRoutine(_task.ProgramPointer.Range.Start); //current PP position
          if ( ppCurrentProc == null ) return 0xC004FFFE;
          if ( ppCurrentProc.Name != proc.Name )
          {
            result = _module.Task.ProgramPointer.SetUrl( proc.Url );
            if ( result != (uint)Controller.IRC5.RobReturnCodes.Ok ) return result;
          }
        }
        // Finally the pointer is set to the first significant text of the selected line in this
        // module.
        return _module.Task.ProgramPointer.Set( _module.Name, GetPositionOfSignificantText( new TextPosition( _selectedLine, 1 ) ) );
      }
      return 0xC004FFFE;
    }

    internal uint SetPPtoMain()
    {
      if ( _module != null )
      {
        uint result;
        if ( !_module.Task.Rapid.IsMaster && !_module.Task.Rapid.RequestMaster( out result ) )
        {
          return result;
        }

        // The URL is built from the task name, module name and main procedure name.
        return _module.Task.ProgramPointer.SetUrl( "/RAPID/" + _task.Name+"/"+_module.Name+"/"+_module.GetMainProcName());     
      }
      return 0xC004FFFE;
    }


    private Procedure GetCurrentRoutine()
    {
      // The routine containing the first significant text of the selected line, or null outside
      // any routine.
      TextPosition currentPos = GetPositionOfSignificantText(new TextPosition(_selectedLine, 1));
      return _module.GetRoutine( currentPos );
    }

    /// <summary>
    /// Get text in the given range.
    /// </summary>
    public string GetText( TextRange textRange )
    {
      return _lines.GetText( textRange ).Trim();
    }

    /// <summary>
    /// Set selection and retrive data from Controller Module based on values from Client Module.
    /// </summary>
    /// <param name="lineNumber">The controller file line number.</param>
    internal void SetSelection( int lineNumber )
    {
      SetSelection( lineNumber, true );
    }

    internal void SetSelection( TextPosition pos )
    {
      // Selects exactly the object at pos; when none is found, selection and view stay unchanged
      // and no event fires.
      RobObject ro = _module.GetObject( pos, Destination.Current );
      if ( ro != null )
      {
        SelectedLine = ro.TextRange.Start.Line;
        _topLine = -1;
        _currentRobObject = ro;
        // Right only serves to recompute the -1 top line with the selection two lines below the
        // top.
        UpdateTopLine( NavigationDirection.Right );
        FireModelUpdated( );
      }
    }

    public TextRange TextRange
    {
      get
      {
        if ( _module != null )
        {
          return _module.TextRange;
        }
        return TextRange.Default;
      }
    }

    public string LastSearchText { get
    {
      // An empty stored text is filled from the current selection, so the first search proposes
      // the selected text; searching for an empty string makes the next read do this again.
      if ( _lastSearchText == string.Empty )
      {
        _lastSearchText = GetSelectedText();
      }
      return _lastSearchText;
    } }

    internal TextRange SearchText( string text )
    {
      // Without a current object the search starts after TextRange.Default's end.
      TextRange textRange = TextRange.Default;
      if ( CurrentRobObject != null )
      {
        textRange = CurrentRobObject.TextRange;
      }
      // The search starts one column past the end of the current object (SearchText below adds
      // it), so the current match is skipped.
      return SearchText( textRange, text );
    }

    internal TextRange SearchText( TextRange range, string text )
    {
      _lastSearchText = text;
      if ( Module == null ) return TextRange.Default;
      TextPosition pos = range.End;
      pos.Column += 1;
      TextPosition textPosition = Module.SearchText( pos, text );
      if ( textPosition.Equals( TextPosition.Empty ) )
      {
        textPosition = Module.SearchText( Module.TextRange.Start, text );
      }
      // The match position is turned into the object there; no object gives TextRange.Default.
      RobObject ro = _module.GetObject( textPosition, Destination.Current );
      if ( ro == null ) return TextRange.Default;
      return ro.TextRange;
    }

    /// <summary>
    /// Set selection and retrive data from Controller Module based on values from Client Module.
    /// </summary>
    /// <param name="lineNumber">The controller file line number.</param>
    /// <param name="fireModel">Set to true if event ModelUpdated should be fired.</param>
    private void SetSelection( int lineNumber, bool fireModel )
    {
      // A target above the current line navigates Up, anything else Down; the direction decides
      // both the snapping and the object search.
      NavigationDirection nd = NavigationDirection.Down;
      if ( lineNumber < _selectedLine )
      {
        nd = NavigationDirection.Up;
      }
      SelectedLine = GetPositionOfSignificantText( new TextPosition( lineNumber, 1 ), nd ).Line;
      // -1 forces UpdateTopLine to recompute the window around the new line.
      _topLine = -1;

      FindCurrentRobObject(nd);
      if ( fireModel )
      {
        FireModelUpdated(  );
      }
    }


    public void SetVisibleLines( int numberOfLines )
    {
      // The top line is recomputed so the selection keeps its margin in the resized view.
      _visibleLines = numberOfLines;
      _topLine = -1;
      UpdateTopLine( NavigationDirection.Down );
      FireModelUpdated();
    }
    #endregion

    #region Modifying methods

    /// <summary>
    /// Start ModPos query dialog in controller.
    /// </summary>
    /// <returns></returns>
    public uint ModifyCurrentRobObject( )
    {
      if ( _module != null && _currentRobObject != null )
      {
        return _module.ModifyPosition( _currentRobObject.TextRange );
      }
      return 0xC004FFFE;
    }



    public bool CanModPos( )
    {
      // Fields are read once into locals because other threads may replace them between the checks
      // and the call.
      var robObject = _currentRobObject;
      var mod = _module;
      if ( mod == null || robObject == null ) return false;
      // Instructions and jointtarget or robtarget data qualify only if the module reports position
      // ranges for the selection.
      if ( robObject.ObjectType == RobObjectType.Instruction )
      {
        return mod.GetModifyPositionRanges( Selection ) != null;
      }
      else if ( robObject.DataType == "jointtarget" || robObject.DataType == "robtarget" )
        return mod.GetModifyPositionRanges( Selection ) != null;
      return false;
    }

    public bool CanCopy( )
    {
      var robObject = _currentRobObject;
      if ( robObject == null ) return false;
      switch ( robObject.ObjectType )
      {
        case RobObjectType.Instruction:
        case RobObjectType.OptionalArgumentSeparator:
        case RobObjectType.String:
        case RobObjectType.Expression:
          return true;
      }
      return false;
    }


    /// <summary>
    /// Get the text in the current selection and out it in the clipboard
    /// </summary>
    public uint Copy( )
    {
      uint result = 0;

      // The text is captured now as a string, so Paste inserts it even if the module changes
      // afterwards; with empty text 0 is returned and no update fires.
      _copiedRobObject = _currentRobObject;
      _copiedTextRange = _copiedRobObject.TextRange;
      _copiedText = GetText( _copiedTextRange );
      if ( _copiedText.Length > 0 )
      {
        result = (uint)Controller.IRC5.RobReturnCodes.Ok;
        _copiedRobObject = _currentRobObject;
        FireModelUpdated( );
      }
      return result;
    }


    public bool CanPaste( )
    {
      var currentRobObject = _currentRobObject;
      var copiedRobObject = _copiedRobObject;
      // Copied instructions may go only outside argument lists and onto the listed object kinds;
      // anything else is allowed when both objects share a data type other than "<NONE>".
      if ( copiedRobObject == null || currentRobObject == null ) return false;
      if ( copiedRobObject.ObjectType == RobObjectType.Instruction )
      {
        RobObject parent = Module.GetObject( currentRobObject.TextRange.Start, Destination.Parent );
        if ( parent != null && parent.ObjectType == RobObjectType.ArgumentList )
        {
          return false;
        }
        switch ( currentRobObject.ObjectType )
        {
          case RobObjectType.Argument:
          case RobObjectType.RobString:
          case RobObjectType.PersistentVariable:
          case RobObjectType.Constant:
          case RobObjectType.Procedure:
          case RobObjectType.RobFunction:
          case RobObjectType.SystemFunction:
          case RobObjectType.EntityFunction:
          case RobObjectType.RobFunctionName:
          case RobObjectType.RoutineArgumentSeperator:
          case RobObjectType.FunctionStatement:
          case RobObjectType.PartList:
          case RobObjectType.PartName:
          case RobObjectType.RoutineStatement:
          case RobObjectType.JointTarget:
          case RobObjectType.Instruction:
          case RobObjectType.ProcedureCall:
            return true;
        }
      }

      if ( copiedRobObject.DataType.Equals( currentRobObject.DataType ) && copiedRobObject.DataType != "<NONE>" )
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// (Only) replace the signifcant parts in the text range.
    /// </summary>
    public uint Replace( string text )
    {
      return Replace( text, RobQueryMode.Ask );
    }


    private uint Replace( string text, RobQueryMode robQueryMode )
    {
      if ( _currentRobObject == null )
        return 0xC004FFFE;

      // Replaces the whole range of the current object.
      return ReplaceTextInRange( _currentRobObject.TextRange, text, robQueryMode );
    }

    public uint ReplaceTextInRange( TextRange textRange, string text, RobQueryMode robQueryMode = RobQueryMode.Ask )
    {
      lock ( _lockObject )
      {
        // While suspended, pointer events and other FireModelUpdated() calls during the edit
        // cannot redraw; the final call below is the single update.
        _suspendModelUpdatedEvent = true;
      }

      uint result = 0;
      ulong cc = 0;

      result = Module.Replace( textRange, text, robQueryMode, out cc );
      lock ( _lockObject )
      {
        // The value is recorded even when the replace failed.
        _changeCountToIgnore.Add( cc );
      }
      if ( result == (uint)Controller.IRC5.RobReturnCodes.Ok )
      {
        // Old objects refer to pre-edit text, so they are cleared and the object is searched anew
        // with Down once the lines are reloaded.
        ClearRobObjects();
        _changeCountEvent.WaitOne(4000, cc);
        FindCurrentRobObjectDown();
      }
      lock ( _lockObject )
      {
        // Cleared before the final fire so that call is not swallowed.
        _suspendModelUpdatedEvent = false;
      }

      FireModelUpdated();
      return result;
    }

    private uint Insert( string text, RobQueryMode robQueryMode, TextRange textRange, RobReplaceMode robReplaceMode, bool needSemicolon )
    {
      lock ( _lockObject )
      {
        _suspendModelUpdatedEvent = true;
      }

      uint result = 0;
      StringBuilder buf = new StringBuilder();
      int currentline = textRange.Start.Line;
      // Each mode builds a format with {0} for the text. Example: InsertNextLine on a range
      // starting in column 5 gives a CR LF pair, four spaces, the text and ";" when needSemicolon,
      // and the selection then goes to the line after the range's end; the other modes keep the
      // start line.
      if ( robReplaceMode == RobReplaceMode.Replace )
      {
        buf.Append( "{0}" );
        if ( needSemicolon )
        {
          buf.Append( ";" );
        }
        currentline = textRange.Start.Line;
      }
      else if ( robReplaceMode == RobReplaceMode.InsertPreviousLine )
      {
        buf.Append( "{0}" );
        if ( needSemicolon )
        {
          buf.Append( ";" );
        }
        buf.Append( "\r\n" );
        buf.Append( Indent( textRange.Start.Column - 1 ) );
        currentline = textRange.Start.Line;
      }
      else if ( robReplaceMode == RobReplaceMode.InsertNextLine )
      {
        buf.Append( "\r\n" );
        buf.Append( Indent( textRange.Start.Column - 1 ) );
        buf.Append( "{0}" );
        if ( needSemicolon )
        {
          buf.Append( ";" );
        }
        currentline = textRange.End.Line + 1;
      }
      TextPosition tpr = new TextPosition(textRange.Start.Line, textRange.Start.Column );
      // Insert
      ulong cc = 0;
      // The text is a format argument, so braces in it are inserted literally; the range's start
      // is passed for every mode together with the mode itself.
      result = Module.Insert( robReplaceMode, tpr,
                                       string.Format( buf.ToString(), text ), robQueryMode,
                                       out cc );
      lock ( _lockObject )
      {
        _changeCountToIgnore.Add( cc );
      }

      if ( result == (uint)Controller.IRC5.RobReturnCodes.Ok )
      {
        ClearRobObjects();
        _changeCountEvent.WaitOne(4000, cc);
        // The selection moves without firing; the update comes once below.
        SetSelection( currentline, false );
      }
      lock ( _lockObject )
      {
        _suspendModelUpdatedEvent = false;
      }

      FireModelUpdated();
      return result;
    }

    /// <summary>
    /// Insert text using current RobObject position and ReplaceMode
    /// </summary>
    public uint Paste( )
    {
      return Paste(RobQueryMode.Ask);
    }
    public uint Paste(RobQueryMode robQueryMode )
    {
      // Paste needs a prior successful Copy; empty copied text throws instead of returning a code.
      if ( _copiedText.Length == 0 )
        throw new Exception( "Copied text is empty!" );

      if ( _copiedRobObject != null && _currentRobObject != null &&
        _copiedRobObject.ObjectType == RobObjectType.Instruction )
      {
        // Copied instructions are inserted with the static ReplaceMode, except onto an argument,
        // which is replaced; no semicolon is appended on this path.
        RobReplaceMode insertionMode = ReplaceMode;
        if ( _currentRobObject.ObjectType == RobObjectType.Argument )
        {
          insertionMode = RobReplaceMode.Replace;
        }
        return Insert(_copiedText, robQueryMode, _currentRobObject.TextRange, insertionMode, false );
      }
      else
      {
        if ( _currentRobObject != null )
        {
          // Anything else overwrites the current object's range with the copied text.
          return ReplaceTextInRange( _currentRobObject.TextRange, _copiedText, robQueryMode );
        }
        else
          return 0xC004FFFE;
      }
    }

    /// <summary>
    /// Can node be deleted?
    /// </summary>
    /// <returns></returns>
    public bool CanDelete( )
    {
      var robObject = _currentRobObject;
      if ( robObject == null ) return false;
      switch ( robObject.ObjectType )
      {
        case RobObjectType.Statement:
        case RobObjectType.Argument:
        case RobObjectType.Function:
        case RobObjectType.ProcedureDeclaration:
        case RobObjectType.Operator:
        case RobObjectType.RobVariable:
        case RobObjectType.RobString:
        case RobObjectType.PersistentVariable:
        case RobObjectType.EntityFunction:
        case RobObjectType.RobFunctionName:
        case RobObjectType.RoutineArgumentSeperator:
        case RobObjectType.FunctionStatement:
        case RobObjectType.PartList:
        case RobObjectType.PartName:
        case RobObjectType.RoutineStatement:
        case RobObjectType.JointTarget:
        case RobObjectType.Instruction:
        case RobObjectType.RoutineArgument:
        case RobObjectType.Parameter:
        case RobObjectType.ArgumentSeperator:
        case RobObjectType.RobPath:
        case RobObjectType.ProcedureCall:
        case RobObjectType.RobInstructionOrProcedure:
        case RobObjectType.End:
        case RobObjectType.MotionInstruction:
        case RobObjectType.NonPositionInstruction:
          return true;
      }
      return false;
    }

    /// <summary>
    /// Check if argument is last of mandatory values. may be different if there are
    /// optional arguments
    /// </summary>
    /// <param name="robObject"></param>
    /// <returns></returns>
    private static bool IsLastRemainingObject( RobObject robObject )
    {
      // Example: the only argument of a list, 1 of 1, is true here; 2 of 2 satisfies only
      // IsLastObject.
      return ( robObject.ListLength == robObject.ListNumber && robObject.ListLength == 1 );
    }

    private static bool IsLastObject( RobObject robObject )
    {
      return ( robObject.ListLength == robObject.ListNumber );
    }

    private static bool IsFirstObject(RobObject robObject)
    {
      return (robObject.ListNumber == 1);
    }

    public uint Delete()
    {
      return Delete(RobQueryMode.Ask);
    }

    /// <summary>
    /// Delete current rob object
    /// </summary>
    public uint Delete(RobQueryMode robQueryMode)
    {
      return Delete(robQueryMode, _currentRobObject);
    }

    private uint Delete( RobQueryMode robQueryMode, RobObject robObject )
    {
      if ( !CanDelete() ) return 0xC004841C;
      uint result = 0;
      ulong cc = 0;

      if ( robObject == null ) return result = 0;

      lock ( _lockObject )
      {
        // A call while Busy is set returns 0x00010000 at once, so two edits cannot overlap.
        if ( _busy == true ) return 0x00010000;
        Busy = true;
      }
      lock ( _lockObject )
      {
        _suspendModelUpdatedEvent = true;
      }

      TextRange tr = robObject.TextRange;
      // Despite the names, the previous and next siblings are fetched; they decide how much text
      // is removed.
      RobObject startParent = Module.GetObject(tr.Start, Destination.PreviousSibling);
      RobObject endParent = Module.GetObject(tr.End, Destination.NextSibling);
      string replacement = string.Empty;
      int cline = robObject.TextRange.End.Line;
      // The only element is replaced by the "<SMT>" text that ModuleTemplate also contains; when
      // no sibling shares the object's first or last line, its columns are set to 1 and -1 before
      // the replace, while an object sharing a line with a sibling keeps its exact range.
      if ( IsLastRemainingObject( robObject ) )
      {
        replacement = "<SMT>";
      }
      else if ( startParent == null || tr.Start.Line != startParent.TextRange.Start.Line )
      {
        if ( endParent == null || tr.End.Line != endParent.TextRange.Start.Line )
        {
          tr.Start.Column = 1;
          tr.End.Column = -1;
        }
      }

      result = Module.Replace( tr, replacement, robQueryMode,
                               out cc );
      lock ( _lockObject )
      {
        _changeCountToIgnore.Add( cc );
      }
      if ( result == (uint)Controller.IRC5.RobReturnCodes.Ok )
      {
        ClearRobObjects();
        _changeCountEvent.WaitOne(4000, cc);

        // After deleting the only element the selection stays on its line (the placeholder);
        // after deleting the last element it goes to the line above the old end. Otherwise it
        // re-finds the object at the current line.
        if (IsLastRemainingObject(robObject))
        {
          SetSelection(cline, false);
        }
        else if (IsLastObject(robObject))
        {
          SetSelection(cline - 1, false);
        }
        else
        {
          FindCurrentRobObject(NavigationDirection.Down);
        }        
      }
      lock ( _lockObject )
      {
        _suspendModelUpdatedEvent = false;
      }

      FireModelUpdated();
      lock ( _lockObject )
      {
        // Busy is released after the final update, so ModelUpdated handlers still see it true.
        Busy = false;
      }

      return result;
    }

    public static string Indent( int count )
    {
      // Returns count spaces; a negative count makes PadLeft throw ArgumentOutOfRangeException,
      // for example when Insert gets a range starting in column 0.
      return string.Empty.PadLeft( count );
    }
    #endregion

    #region enter

    public ArgumentParameter OnEnterCurrentRobObject( )
    {
      if ( _currentRobObject == null )
      {
        return null;
      }

      // The symbol at the start of the first routine argument's range supplies the parameters the
      // selection is matched against; with no arguments null is returned.
      List<RoutineArgument> argList = _module.GetRoutineArguments( _currentRobObject.TextRange.Start,0, -1 );
      if ( argList != null && argList.Count > 0 )
      {
        var instructionNameRange = argList[ 0 ].TextRange;

        var instructionSymbol = Module.GetSymbol( instructionNameRange.Start );
        var instructionParameters = InstructionParameters(instructionSymbol);
        return GetArgumentParameter( Selection, argList, instructionParameters );

      }


      return null;
    }

    internal ArgumentParameter GetArgumentParameter( TextRange selection, List<RoutineArgument> routineArguments, List<Parameter> instructionParameters )
    {
      foreach ( RoutineArgument routineArgument in routineArguments )
      { //Are we really inside a instruction argument
        // The first argument containing the selection that has a parameter with equal ParNo and
        // AltNo wins; parameters are tried in the order InstructionParameters returns.
        if ( routineArgument.TextRange.Contains( selection ) )
        {
          foreach ( Parameter parameter in instructionParameters )
          {
            if ( routineArgument.ParNo == parameter.ParNum && routineArgument.AltNo == parameter.AltNum )
            {
              return new ArgumentParameter( routineArgument, parameter );
            }
          }
        }
      }
      return null;
    }

    private List<Parameter> InstructionParameters( RobSymbolBase instruction )
    {
      // Exact-match search for Parameter symbols under the instruction's URL; the list is reversed
      // before returning, which sets the order GetArgumentParameter tries them in.
      List<Parameter> pars = RobSymbolHelper.SearchSymbolsByRegularExpression( Module.RCP,
                                                                               Module.Url, true,
                                                                               RobSymbolSearchOutput.RobSymbols,
                                                                               "",
                                                                               RobSymbolSearchMethod.ExactMatch,
                                                                               instruction.Url,
                                                                               SymbolType.Parameter ).ToTypedList<Parameter>( );

      pars.Reverse( );
      return pars;
    }
    #endregion

    #region Template
    public static string GetDefaultName( string fullProgramPath , DRAVEVIO.Robotics.Paint.IO.FileServices.FileServices fileservices  ,Controller.IRC5.Rapid.Task task)
    {
      // Returns the first of M1, M2, ... with neither a "<name>.mod" file in the directory nor a
      // task module of that name, both compared case-insensitively; a missing directory counts as
      // empty. Example: a file M1.mod and a module m2 give M3.
      if ( task == null || fileservices == null ) return string.Empty;
      string newName = string.Empty;
      int i = 1;
      ICollection<FileInfo> files ;
      if ( fileservices.DirectoryExists( fullProgramPath ))
      {
        files = fileservices.GetFiles(fullProgramPath, string.Empty);
      }
      else
      {
        files = new List<FileInfo>();
      }

      IList<Module> modules = task.Modules;
      do
      {
        newName = string.Format( "M{0}", i++ );
        foreach ( var file in files )
        {
          if ( file.Name.Equals( newName + ".mod", StringComparison.OrdinalIgnoreCase ) )
          {
            newName = string.Empty;
            break;
          }
        }
        if ( newName.Length > 0 )
        {
          foreach ( Module module in modules )
          {
            if ( module.Name.Equals( newName, StringComparison.OrdinalIgnoreCase ) )
            {
              newName = string.Empty;
              break;
            }
          }
        }
      } while ( newName.Length == 0 );
      return newName;
    }

    public static string ModuleTemplate()
    {
      // %MODULE% and %ATTRIBUTES% stay as tokens in the returned text; nothing here replaces them.
      return @"MODULE %MODULE% %ATTRIBUTES%
  PROC main%MODULE%()
    <SMT>
  ENDPROC

ENDMODULE
";
    }

    /// <summary>
    /// Handed every module through SetModule; used for data declarations and data templates.
    /// </summary>
    private RapidDecleration _rapidDecleration;


    public IList<SyntaxError> CheckSyntax()
    {
        // Checks the whole task, not only the shown module; SyntaxErrorInModule filters the
        // result.
        return _task.CheckSyntax();
    }

    /// <summary>
    /// Create template from GetDeclaration and GetText in add rapid pickerlist
    /// If something is to be inserted before the PP, set expectedPPRange, so that
    /// the ModelUpdated can evaluate if it's a new model or an event especting the PP to
    /// move.
    /// </summary>
    /// <param name="pickListEntry"></param>
    public uint Insert( PickListEntry pickListEntry )
    {
      // Returns without setting Busy when there is no entry or nothing is selected. Every later
      // return path clears Busy again.
      if ( pickListEntry == null ) return 0x00048006;
      if ( CurrentRobObject == null ) return 0xC004FFFE;
      lock ( _lockObject )
      {
        if ( _busy == true ) return 0x00010000;
        Busy = true;
      }
      // The expectation starts empty for each insert and grows one line per line added above the
      // program pointer, so pointer events caused by these inserts only redraw in
      // ProgramPointer_Changed.
      _expectedPPRange = new TextRange();
      TextRange tr = CurrentRobObject.TextRange;
      RobReplaceMode insertMode = _replaceMode;
      // An argument target is always replaced, whatever ReplaceMode says.
      if ( CurrentRobObject.ObjectType == RobObjectType.Argument )
      {
        insertMode = RobReplaceMode.Replace;
      }

      Template template;
      // Keywords get a keyword template; anything else an instruction template, which is cast to
      // InstructionTemplate below to read its arguments.
      if ( pickListEntry.Keyword )
      {
        template = Module.GenerateKeywordTemplate(pickListEntry.RapidName, this.CurrentRobObject.TextRange.Start);
      }
      else
      {
        template = Module.GenerateInstructionTemplate( pickListEntry.RapidName, CurrentRobObject.TextRange.Start );
      }

      if ( !pickListEntry.Keyword )
      {
        var instructionTemplateArguments = ( (InstructionTemplate)( template ) ).Arguments.Where( x => x.DeclarationData );
        foreach ( InstructionTemplateArgument argument in instructionTemplateArguments )
        {
          // Each argument marked DeclarationData gets its declaration inserted at the first range
          // of the module's data-declaration list, one call per argument.
          TextRange[] extractRange = Module.GetRapidObjectListExt( Module.RobSymbol.Url, ObjectListType.DataDecl );
          TextRange textRange = extractRange[ 0 ];
          UInt64 cc = 0;

          lock ( _lockObject )
          {
            if ( IsInsertPlaceAbovePP( textRange.Start.Line ) )
            {
                if (_expectedPPRange == new TextRange())
                    _expectedPPRange = _task.ProgramPointer.Range;
              _expectedPPRange.End.Line += 1;
            }
          }
          uint success = _rapidDecleration.InsertDataDecl( Module, textRange, argument.GetDataDeclaration( ), out cc );
          if ( success == (uint)Controller.IRC5.RobReturnCodes.Ok )
          {
            lock ( _lockObject )
            {
              _changeCountToIgnore.Add( cc );
            }
            // Each successful declaration moves the target range down one line, matching the extra
            // line in the module.
            tr.Start.Line += 1;
            tr.End.Line += 1;
          }
          else
          {
            lock ( _lockObject )
            {
              Busy = false;
            }
            // The first failing declaration ends the insert with its code; declarations already
            // inserted stay.
            return success;
          }
        }
      }
      lock ( _lockObject )
      {
        if ( IsInsertPlaceAbovePP( SelectedLine ) )
        {
            if (_expectedPPRange == new TextRange())
                _expectedPPRange = _task.ProgramPointer.Range;
        }
        // This end-line increment is applied for the main insert regardless of the check above it.
        _expectedPPRange.End.Line += 1;
      }

      // Instructions get a semicolon appended, keywords do not.
      uint returnValue = Insert( template.ToString(), RobQueryMode.Ask, tr, insertMode, !pickListEntry.Keyword );
      lock ( _lockObject )
      {
        Busy = false;
      }
      return returnValue;
    }

    private bool IsInsertPlaceAbovePP( int line )
    {
      // Strictly above the pointer's start line, and only when the pointer names a module.
      if (IsPPSet() && line < _module.Task.ProgramPointer.Range.Start.Line)
        return true;
      return false;
    }

    private bool IsSelectionAboveOrOnPP()
    {
      if (IsPPSet() && SelectedLine <= _module.Task.ProgramPointer.Range.Start.Line)
      {
        return true;
      }
      return false;
    }

    private TextRange GetPP()
    {
      return _module.Task.ProgramPointer.Range;
    }

    /// <summary>
    /// Get list of writeable modules in active task.
    /// </summary>
    /// <returns></returns>
    public List<Controller.IRC5.Rapid.Internal.Module> GetReadWriteModules()
    {
      List<Controller.IRC5.Rapid.Internal.Module> modules = new List<Controller.IRC5.Rapid.Internal.Module>();
      // Each name is resolved by the task Url plus "/" plus the name; results that are not the
      // internal Module type, are read-only or have Encode set are left out.
      foreach ( string s in Module.Task.GetModuleNames( ) )
      {
        Controller.IRC5.Rapid.Internal.Module m =
          Module.Task.GetRobSymbol( Module.Task.Url+"/" + s ) as Controller.IRC5.Rapid.Internal.Module;
        if ( m != null && !m.ReadOnly && !m.Encode)
        {
          modules.Add( m );
        }
      }
      return modules;
    }


    #region DataTemplate

    /// <summary>
    /// Get Template containing the default initiation values for datatype.
    /// </summary>
    /// <param name="dataType"></param>
    /// <returns></returns>
    public Controller.IRC5.Rapid.DataTemplate GenerateDataTemplate( string dataType )
    {
      return GenerateDataTemplate( dataType, _module );
    }

    /// <summary>
    /// Get Template containing the default initiation values for datatype.
    /// </summary>
    /// <returns></returns>
    public Controller.IRC5.Rapid.DataTemplate GenerateDataTemplate( string dataType, Controller.IRC5.Rapid.Module module )
    {
      return _rapidDecleration.GenerateDataTemplate( dataType, module );
    }

    /// <summary>
    /// Insert data declaration based on template on first data decleration line in the module.
    /// </summary>
    /// <param name="template"></param>
    /// <returns></returns>
    public uint Insert( Controller.IRC5.Rapid.DataTemplate template )
    {
      return Insert( template, _module );
    }

    /// <summary>
    /// Insert data declaration based on template on first data decleration line in the supplied module.
    /// </summary>
    /// <param name="template"></param>
    /// <returns></returns>
    public uint Insert( Controller.IRC5.Rapid.DataTemplate template, Controller.IRC5.Rapid.Module module )
    {
      if ( template == null || module == null ) return 0x00048006;
      lock ( _lockObject )
      {
        if ( _busy == true ) return 0x00010000;
        Busy = true;
      }

      // The declaration goes to the first range of the module's data-declaration list while Busy
      // blocks other edits.
      TextRange[] extractRange = module.GetRapidObjectListExt( module.RobSymbol.Url, ObjectListType.DataDecl );
      TextRange textRange = extractRange[ 0 ];
      UInt64 cc = 0;
      uint success = _rapidDecleration.InsertDataDecl( module, textRange, template.ToString(), out cc );
      if ( success == (uint)Controller.IRC5.RobReturnCodes.Ok )
      {
        ClearRobObjects();
      }
      // WaitOne runs whether or not the insert succeeded.
      _changeCountEvent.WaitOne(4000, cc);
      // The selection moves one line down, and ModelUpdated fires through SetSelection.
      SetSelection( _selectedLine + 1 );
      lock ( _lockObject )
      {
        Busy = false;
      }

      return success;
    }
    #endregion DataTemplate

    public EditType GetEditType()
    {
      RobObject modObject = null;
      var currentRobObject = CurrentRobObject;
      if (currentRobObject == null) return EditType.None;
      // Decisions run in order: the freshly fetched object's expression type, then the current
      // object's type, then parameter metadata for string expressions and optional arguments;
      // everything else falls back to Select.
      modObject = _module.GetObject( currentRobObject.TextRange.Start, Destination.Current );
      if ( modObject == null ) return EditType.None;
      if (modObject.ExpType == RobExpType.String)
      {
        // String expressions edit as text only for string or bool data; any other data type edits
        // numerically.
        if ( modObject.DataType.ToLower().Equals( "string", StringComparison.InvariantCultureIgnoreCase ) || modObject.DataType.ToLower().Equals( "bool", StringComparison.InvariantCultureIgnoreCase ) )
        {
          return EditType.String;
        }
        return EditType.Numeric;
      }
      else if ( modObject.ExpType == RobExpType.Data )
      {
        return EditType.Value;
      }
      else if ( modObject.ExpType == RobExpType.BinaryData && modObject.DataType.ToLower().Equals( "num", StringComparison.InvariantCultureIgnoreCase ) && modObject.ObjectType == RobObjectType.Argument )
      {
        return EditType.Numeric;
      }

      switch (currentRobObject.ObjectType)
       {
        case RobObjectType.RobString:
        case RobObjectType.RobFunctionName:
        case RobObjectType.RoutineArgumentSeperator:
        case RobObjectType.ProcedureCall:
        case RobObjectType.RobInstructionOrProcedure:
          return EditType.String;
        case RobObjectType.Instruction:
          return EditType.Instruction;
        case RobObjectType.String:
          if (currentRobObject.ExpType == RobExpType.Literal)
          {
            return EditType.String;
          }
          break;
      }
      // Parameter metadata decides here: numeric and boolean parameters map directly, otherwise a
      // "DatTyp" property equal to "num" on the data type's symbol gives Numeric.
      if (currentRobObject.ExpType == RobExpType.String || currentRobObject.ObjectType == RobObjectType.OptionalArgument || currentRobObject.ObjectType == RobObjectType.OptionalArgumentSeparator )
      {
        var argumentParameter = OnEnterCurrentRobObject();
        if (argumentParameter == null) return EditType.None;
          if (argumentParameter.Parameter == null)
          {
              return EditType.None;
          }
          else if (argumentParameter.Parameter.IsNumeric())
          {
              return EditType.Numeric;
          }
          else if (argumentParameter.Parameter.IsBoolean())
          {
              return EditType.Boolean;
          }

        var dataUrl = argumentParameter.Parameter.GetDataTypeUrl();
        if (string.IsNullOrEmpty(dataUrl))
        {
            return EditType.None;
        }
          var symbol = _module.Task.GetSymbolPropertiesFromBase(dataUrl);
          if (symbol != null)
          {
              string dt = symbol.GetValue("DatTyp");
              if (dt != null && dt.Equals("num", StringComparison.OrdinalIgnoreCase))
              {
                  return EditType.Numeric;
              }
          }

        return EditType.Select;
      }
      
      return EditType.Select;
    }

    /// <summary>
    /// First see if the within procdecl range (main)
    /// </summary>
    /// <returns></returns>
    private TextRange GetProcRobObject()
    {
      // Climbs from the current object, or the object at the cursor, to its ProcedureDeclaration;
      // when a parent has the child's type the grandparent is taken instead. Reaching the top
      // without a declaration returns the cached _currentProcTextRange.
      RobObject robObject = _currentRobObject;
      if ( robObject == null )
      {
        robObject = _module.GetObject( GetCurrentPosition(), Destination.Current );
      }
      while ( robObject.ObjectType != RobObjectType.ProcedureDeclaration )
      {
        RobObject parent  = _module.GetObject( robObject.TextRange.Start, Destination.Parent );
        if ( parent == null ) return _currentProcTextRange;
        if ( parent.ObjectType == robObject.ObjectType )
        {
          parent = _module.GetObject( robObject.TextRange.Start, Destination.GrandParent );
        }
        robObject = parent;
      }


      //test to see if above main and if it exists
      TextPosition temp = robObject.TextRange.Start;
      // The name is probed just after "PROC ", then after "LOCAL PROC ". Example: a declaration
      // starting at column 3 is probed at column 8, then at column 14.
      temp.Column += ( "PROC " ).Length;
      RobSymbolBase robSymbolBase = _module.GetSymbol( temp );
      if ( robSymbolBase == null )
      {
        temp = robObject.TextRange.Start;
        temp.Column += ( "LOCAL PROC " ).Length;
        robSymbolBase = _module.GetSymbol( temp );
      }
      if ( robSymbolBase != null )
      {
        TextRange[] tr = _module.GetRapidObjectListExt( robSymbolBase.Url, ObjectListType.SymbolDecl );

        lock ( _lockObject )
        {
          // The first symbol-declaration range is cached until the next text change clears it.
          _currentProcTextRange = tr[ 0 ];
          return _currentProcTextRange;
        }

      }
      else return _currentProcTextRange;
    }
    /// <summary>
    /// return true if current rapid object is not inside an argument/optional argument
    /// </summary>
    /// <returns></returns>
    internal bool CanInsert()
    {
      // Insertion needs a writable module, a defined current object and a parent that is not an
      // argument list.
      if ( IsReadOnly ) return false;
      var modelObject = _currentRobObject;
      if ( modelObject == null || modelObject.ObjectType == RobObjectType.Undefined ) return false;
      var parent = _module.GetObject( modelObject.TextRange.Start, Destination.Parent );
      if ( parent == null || parent.ObjectType == RobObjectType.ArgumentList ) return false;
      return true;
    }

    public uint CallServiceRoutine( ServiceRoutine serviceRoutine )
    {
      return _task.CallServiceRoutine( serviceRoutine );
    }

    internal void CancelRoutine()
    {
      _task.CancelRoutine();
    }

    public uint SetNonMotionExecutionMode( Controller.IRC5.Controller controller, Controller.IRC5.Motion.RobNonMotionExecutionMode mode )
    {
      return controller.Motion.SetNonMotionExecutionMode( mode );
    }


    public uint Link()
    {
      return _task.Link();
    }


    public bool SyntaxErrorInModule()
    {
        IList<SyntaxError> se = CheckSyntax();
        // Without a module or any task error the answer is false; module names compare
        // case-insensitively.
        if (se.Count == 0 || _module == null)
        {
            return false;
        }

        foreach (SyntaxError error in se)
        {
            if (error.Module.Equals(_module.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
        }


        return false;
    }


    public void SetSelectionToSyntaxError(SyntaxError syntaxError)
    {
        if (Module != null)
        {
            // Another module is loaded only when one is already shown; the selection then goes to
            // the error's line and ModelUpdated fires.
            if (!syntaxError.Module.Equals(Module.Name, StringComparison.OrdinalIgnoreCase))
            {
                SetModule(Task.GetModule(syntaxError.Module));
            }
        }
        SetSelection(syntaxError.Position.Line);
    }


    internal bool IsInsideProc()
    {
        Procedure currentProc = GetCurrentRoutine();
        return (currentProc != null);
    }
    #endregion Insert


    public RobObject GetEditableRobObject()
    {
      var currentRobObject = _currentRobObject;
      var mod = _module;
      if ( currentRobObject == null || mod == null ) return null;
      RobObject robObject = mod.GetObject( currentRobObject.TextRange.Start, Destination.Current );
      if ( robObject == null ) return null;

      // Only String objects whose expression type is not String are returned; the object is
      // re-fetched at the current object's start.
      if ( robObject.ObjectType == RobObjectType.String && robObject.ExpType != RobExpType.String )
      {
        return robObject;
      }

      return null;
    }



    public void LoadFirstAvailableModule()
    {
      if ( RobotController == null || RobotController.Rapid == null || _task == null ) return;
      // Preference: the program pointer's module, then the motion pointer's, then the first module
      // with the Programme or NormalShared flag whose type is not exactly SystemModule.
      if ( _task.ProgramPointer != null && !String.IsNullOrEmpty( _task.ProgramPointer.Module ) )
      {
        SetModule( _task.GetModule( _task.ProgramPointer.Module ) );
      }
      else if ( _task.MotionPointer != null && !String.IsNullOrEmpty( _task.MotionPointer.Module ) )
      {
        SetModule( _task.GetModule( _task.MotionPointer.Module ) );
      }
      else
      {
        foreach ( Module mod in _task.Modules )
        {
          if ( ( mod.Type & ModuleType.Programme ) != 0 || ( mod.Type & ModuleType.NormalShared ) != 0 )
            if ( mod.Type != ModuleType.SystemModule )
            {
              SetModule( mod );
              return;
            }
        }
      }
    }

    /// <summary>
    /// Reads the shown module's write access anew, e.g. after the mastership changed.
    /// </summary>
    public void RefreshModulesAndTasklist()
    {
      lock ( _lockObject )
      {
        if ( _module != null )
        {
          // Same rule SetModule applies when a module is shown.
          IsReadOnly = _module.IsViewOnly() || _module.IsReadOnly() || SyntaxErrorInModule();
        }
      }
    }

    /// <summary>
    /// True while LoadProgram moves the view to a routine.
    /// </summary>
    public bool IsSubmitInProgress { get { return _submitInProgress; } }

    /// <summary>
    /// Shows the routine chosen in the routines window: its module becomes the shown module and
    /// the selection moves to the routine's declaration.
    /// </summary>
    public void LoadProgram( RobSymbolBase routine )
    {
      // Kept true for the whole call, and reset even on exceptions, so IsSubmitInProgress reports
      // the move while it runs.
      _submitInProgress = true;
      try
      {
        // The module is switched only when the routine belongs to another one, compared
        // case-insensitively.
        if ( _module == null || !routine.ModuleName.Equals( _module.Name, StringComparison.OrdinalIgnoreCase ) )
        {
          SetModule( _task.GetModule( routine.ModuleName ) );
        }
        TextRange[] tr = _module.GetSymbolDecl( routine.Url );
        if ( tr != null && tr.Length > 0 )
        {
          // The selection runs down from the declaration, past comments, to the first statement.
          ClearRobObjects();
          // _selectedLine is set directly so each SetSelection step moves Down from the
          // declaration line, stopping at the first object that is not a Comment or at the
          // declaration's end line.
          _selectedLine = tr[0].Start.Line;
          do
          {
            SetSelection( _selectedLine + 1, false );
          }
          while ( _currentRobObject != null && _currentRobObject.ObjectType == RobObjectType.Comment && _selectedLine < tr[0].End.Line );
          // One redraw after the loop, since every step passes false.
          FireModelUpdated();
        }
      }
      finally
      {
        _submitInProgress = false;
      }
    }

    public bool HasSelectedModule()
    {
      return !(_module == null);
    }


    internal IList<ServiceRoutine> GetServiceRoutines()
    {
      return _task.GetServiceRoutines();
    }

    internal bool IsPPSet()
    {
      // The pointer counts as set whenever it names a module.
      return !String.IsNullOrEmpty(_task.ProgramPointer.Module);
    }

    #region fields

    /// <summary>
    /// Guards the tracked objects, the ignore list, the suspension flag, Busy and the pointer
    /// expectation; a C# lock is reentrant, which the recursive navigation relies on.
    /// </summary>
    private object _lockObject;

    private TextRange _copiedTextRange = TextRange.Default;
    private string _copiedText = string.Empty;

    private TextRange _moduleTextRange;
    private Module _module;
    /// <summary>
    /// Holds the shown module's text lines; GetLine, GetLines and every significant-text search go
    /// through it.
    /// </summary>
    private ILines _lines = new LinesDictionary();
    private int _selectedLine = 1;
    /// <summary>
    /// -1 marks the top line for recomputation by UpdateTopLine.
    /// </summary>
    private int _topLine = 1;
    /// <summary>
    /// View height used until SetVisibleLines is called.
    /// </summary>
    private int _visibleLines = 12;

    private volatile RobObject _copiedRobObject;
    /// <summary>
    /// Static, so the insertion mode is shared by all instances; InsertNextLine by default.
    /// </summary>
    private static RobReplaceMode _replaceMode = RobReplaceMode.InsertNextLine;
    /// <summary>
    /// Cache for GetProcRobObject; reset by every module text change.
    /// </summary>
    private TextRange _currentProcTextRange = new TextRange();
    /// <summary>
    /// _followPP and _ignorePointer are static and shared by all instances.
    /// </summary>
    private static FollowPointer _followPP = FollowPointer.ProgramPointer;
    private static Boolean _ignorePointer = true;
    private readonly int TOP_LINE_BUFFER = 2;

    private bool _busy;
    private volatile bool _submitInProgress;
    /// <summary>
    /// Filled on first use of RobotController.
    /// </summary>
    private Controller.IRC5.Controller _controller;
    #endregion
  }
}
