/*
 * Edits a wobjdata RAPID variable by measuring its user frame and object frame from taught points.
 * Modify stores the variable and resets all state, then activation fills the grid with one row per
 * needed point. ModPos stores the robot's current position in the selected row and in _userTrans
 * or _objectTrans, and OK, once every row has a point, queues MeasureWObj. That job computes the
 * frames and hands them back through BeginInvoke to a results popup; when the popup closes with
 * OK, TpuPopupFinished writes uframe and oframe and synchronizes the variable's module.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms ;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Resources;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls ;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal.TpuGuiBase;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.Data.Types;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion;
using DRAVEVIO.Robotics.Paint.Math;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
	public partial class TpuWndMeasureWObj : TpuWindowBaseRobot, IDataModifyer
	{
		/// <summary>
		/// The variable being edited; its Task and Module name are used to find where to
		/// synchronize after saving.
		/// </summary>
		private Variable _rapidVariable;
		/// <summary>
		/// Stays true until the first grid build for a moveable user frame has set up the
		/// checkboxes; Modify sets it back to true.
		/// </summary>
		private bool _first = true;
		/// <summary>
		/// Built lazily by the Wobjdata getter; Modify clears it so the next variable is read
		/// afresh.
		/// </summary>
		private Wobjdata _wobjdata;
		/// <summary>
		/// Slots 0, 1 and 2 hold the X1, X2 and Y1 points, as the ModPos switch assigns them; a
		/// null slot means the point is not yet taught.
		/// </summary>
		private Transformation[] _userTrans;
		private Transformation[] _objectTrans;

		public TpuWndMeasureWObj() :
			base()
		{
			this.InitializeComponent();

			// Modify allocates these arrays again, so points never carry over from one variable to
			// the next.
			this._userTrans = new Transformation[ 3 ];
			this._objectTrans = new Transformation[ 3 ];
		}

		string IDataModifyer.DataTypeName
		{
			get { return "wobjdata"; }
		}

		/// <summary>
		/// Called with the browser window that opens this one; a null variable changes nothing and
		/// shows nothing.
		/// </summary>
		void IDataModifyer.Modify( TpuWindowBase tpuWindowDataBrowser, Variable variable )
		{
			if ( variable == null )
				return;

			this._rapidVariable = variable;
			this._first = true;
			this._wobjdata = null;
			this._userTrans = new Transformation[ 3 ];
			this._objectTrans = new Transformation[ 3 ];
			this.rectMeasureWObj.Text = variable.Name;
			tpuWindowDataBrowser.TpuShowWindow( this );
		}

		protected override void TpuActivate()
		{
			base.TpuActivate();

			// Focus goes to the grid first, because ModPos only takes a point while the grid has
			// focus.
			this.TpuFocusControl( this.gridPoints );
			this.BuildGrid();
		}

		protected override void TpuDeactivate()
		{
			base.TpuDeactivate();

			// Only the rows are dropped; the taught points stay in the arrays, and BuildGrid
			// restores them on the next activation.
			this.gridPoints.Items.Clear();
		}

		private void cbObject_CheckChanged( TpuCheckbox sender, bool value )
		{
			// Rebuilding keeps already taught points, since each status cell is filled from the
			// arrays rather than from the old rows.
			this.BuildGrid();
		}

		private void cbUser_CheckChanged( TpuCheckbox sender, bool value )
		{
			this.BuildGrid();
		}

		private void BuildGrid()
		{
			try
			{
				this.gridPoints.Items.Clear();

				// A single header row of two columns, each half the client width, so a width of
				// 300 gives 150 per column.
				this.gridPoints.ColumnsHeader = 1;
				this.gridPoints.SetSize( 2, 1 );
				this.gridPoints.Items.GetColumnInfo( 0 ).Width = this.gridPoints.ClientSize.Width >> 1;
				this.gridPoints.Items.GetColumnInfo( 1 ).Width = this.gridPoints.ClientSize.Width >> 1;
				this.gridPoints.Items[ 0, 0 ].Text = this.GetString( "Point" );
				this.gridPoints.Items[ 1, 0 ].Text = this.GetString( "Status" );

				int row;

				// With a moveable user frame no user point rows are added, because MeasureWObj
				// then takes the user frame from the mechanical unit.
				if ( this.MoveableUserFrame )
				{
					// On the first build the user frame comes from the moving mechanical unit, so
					// its checkbox is forced on and disabled; checking an unchecked cbObject fires
					// CheckChanged, which rebuilds the grid, so this pass then returns early.
					if ( this._first )
					{
						this._first = false;
						// Quotes are stripped from the ufmec text, so a value of "\"A\"" is shown
						// as A.
						this.cbUser.Text = this.GetString( "UserFrameFrom" ) + this.Wobjdata.ufmec.Value.Replace( "\"", string.Empty );
						this.cbUser.SetChecked( true );
						this.cbUser.Enabled = false;
						if ( !this.cbObject.Checked )
						{
							this.cbObject.Checked = true;
							return;
						}
					}
				}
				else
				{
					// A fixed user frame restores the plain label and lets the user box be
					// toggled.
					this.cbUser.Text = this.GetString( "UserFrame" );
					this.cbUser.Enabled = true;

					if ( this.cbUser.Checked )
					{
						// The return of AddRow minus one is used as the index of the new row.
						row = this.gridPoints.Items.AddRow() - 1;
						this.gridPoints.Items[ 0, row ].Text = this.GetString( "UserPointX1" );
						// The column 0 Tag names the point slot; the ModPos switch reads it to
						// pick the array entry.
						this.gridPoints.Items[ 0, row ].Tag = "UserPointX1";

						if ( this._userTrans[ 0 ] != null )
						{
							// A non-null Tag in column 1 is what OK checks to decide that the row
							// has a point.
							this.gridPoints.Items[ 1, row ].Tag = this._userTrans[ 0 ];
							// The translation text has its square brackets trimmed and a space
							// added after each comma, so [1,2,3] becomes 1, 2, 3.
							this.gridPoints.Items[ 1, row ].Text = this._userTrans[ 0 ].Translation.ToString( 1 ).Trim( new char[] { '[', ']' } ).Replace( ",", ", " );
						}

						row = this.gridPoints.Items.AddRow() - 1;
						this.gridPoints.Items[ 0, row ].Text = this.GetString( "UserPointX2" );
						this.gridPoints.Items[ 0, row ].Tag = "UserPointX2";

						if ( this._userTrans[ 1 ] != null )
						{
							this.gridPoints.Items[ 1, row ].Tag = this._userTrans[ 1 ];
							this.gridPoints.Items[ 1, row ].Text = this._userTrans[ 1 ].Translation.ToString( 1 ).Trim( new char[] { '[', ']' } ).Replace( ",", ", " );
						}

						row = this.gridPoints.Items.AddRow() - 1;
						this.gridPoints.Items[ 0, row ].Text = this.GetString( "UserPointY1" );
						this.gridPoints.Items[ 0, row ].Tag = "UserPointY1";

						if ( this._userTrans[ 2 ] != null )
						{
							this.gridPoints.Items[ 1, row ].Tag = this._userTrans[ 2 ];
							this.gridPoints.Items[ 1, row ].Text = this._userTrans[ 2 ].Translation.ToString( 1 ).Trim( new char[] { '[', ']' } ).Replace( ",", ", " );
						}
					}
				}

				// Object rows always follow any user rows, in the order X1, X2, Y1.
				if ( this.cbObject.Checked )
				{
					row = this.gridPoints.Items.AddRow() - 1;
					this.gridPoints.Items[ 0, row ].Text = this.GetString( "ObjectPointX1" );
					this.gridPoints.Items[ 0, row ].Tag = "ObjectPointX1";

					if ( this._objectTrans[ 0 ] != null )
					{
						this.gridPoints.Items[ 1, row ].Tag = this._objectTrans[ 0 ];
						this.gridPoints.Items[ 1, row ].Text = this._objectTrans[ 0 ].Translation.ToString( 1 ).Trim( new char[] { '[', ']' } ).Replace( ",", ", " );
					}

					row = this.gridPoints.Items.AddRow() - 1;
					this.gridPoints.Items[ 0, row ].Text = this.GetString( "ObjectPointX2" );
					this.gridPoints.Items[ 0, row ].Tag = "ObjectPointX2";

					if ( this._objectTrans[ 1 ] != null )
					{
						this.gridPoints.Items[ 1, row ].Tag = this._objectTrans[ 1 ];
						this.gridPoints.Items[ 1, row ].Text = this._objectTrans[ 1 ].Translation.ToString( 1 ).Trim( new char[] { '[', ']' } ).Replace( ",", ", " );
					}

					row = this.gridPoints.Items.AddRow() - 1;
					this.gridPoints.Items[ 0, row ].Text = this.GetString( "ObjectPointY1" );
					this.gridPoints.Items[ 0, row ].Tag = "ObjectPointY1";

					if ( this._objectTrans[ 2 ] != null )
					{
						this.gridPoints.Items[ 1, row ].Tag = this._objectTrans[ 2 ];
						this.gridPoints.Items[ 1, row ].Text = this._objectTrans[ 2 ].Translation.ToString( 1 ).Trim( new char[] { '[', ']' } ).Replace( ",", ", " );
					}
				}
			}
			catch ( Exception exc )
			{
				// A failure is only logged, so the grid can be left with part of its rows.
				Log.Exception( exc );
			}
		}

		public bool MoveableUserFrame
		{
			get
			{
				try
				{
					// ufprog false means the user frame is held by a moving mechanical unit.
					return ( this.Wobjdata.ufprog.Value == false );
				}
				catch ( Exception exc )
				{
					Log.Exception( exc );
					// Rethrown, so BuildGrid and MeasureWObj see the failure and end in their own
					// handlers.
					throw;
				}
			}
		}

		internal Wobjdata Wobjdata
		{
			get
			{
				try
				{
					// Built at most once per variable; it stays null when no variable is set or
					// the record read returns null.
					if ( this._wobjdata == null
						&& this._rapidVariable != null )
					{
						RecordVariable rv = Variable.AsRecord( this.Controller.Rapid, this._rapidVariable );
						if ( rv != null )
							this._wobjdata = new Wobjdata( rv );
					}
				}
				catch ( Exception exc )
				{
					Log.Exception( exc );
					throw;
				}

				return this._wobjdata;
			}
		}

		public override void OnTpuCommand( TpuShortcutBar.TpuShortcut sender )
		{
			base.OnTpuCommand( sender );

			switch ( sender.ID )
			{
				case "ModPos":
					{
						try
						{
							if ( this.gridPoints.TpuFocused )
							{
								// The point is the current position of the jogged unit, in world
								// coordinates relative to wobj0, using the unit's own tool.
								MechanicalUnit mechUnit = this.Controller.Motion.GetMechanicalUnit( this.Controller.Motion.Jogging.MechanicalUnit );
								Transformation transNow = mechUnit.GetPosition( CoordinateSystem.World, "wobj0", mechUnit.Tool );

								this.gridPoints.Items[ 1, this.gridPoints.Row ].Tag = transNow;
								this.gridPoints.Items[ 1, this.gridPoints.Row ].Text = transNow.Translation.ToString( 1 ).Trim( new char[] { '[', ']' } ).Replace( ",", ", " );
								// The cell is repainted at once, since only its Text and Tag were
								// changed.
								this.gridPoints.InvalidateCell( 1, this.gridPoints.Row );

								// autoincrement row for point selection nr pointX1 = 0; pointX2 = 1; pointY1 = 2
								switch ( (string)this.gridPoints.Items[ 0, this.gridPoints.Row ].Tag )
								{
									case "UserPointX1":		this._userTrans[ 0 ] = transNow; this.gridPoints.Row++; break;
									case "UserPointX2":		this._userTrans[ 1 ] = transNow; this.gridPoints.Row++; break;
									case "UserPointY1":		this._userTrans[ 2 ] = transNow; this.gridPoints.Row++; break;
									case "ObjectPointX1":	this._objectTrans[ 0 ] = transNow; this.gridPoints.Row++; break;
									case "ObjectPointX2":	this._objectTrans[ 1 ] = transNow; this.gridPoints.Row++; break;
									case "ObjectPointY1":	this._objectTrans[ 2 ] = transNow; this.gridPoints.Row++; break;
								}
							}
						}
						catch ( Exception exc )
						{
							Log.Exception( exc );
						}
					}
					break;
				case "OK":
					{
						// Starts after the header rows; any row still without a point shows a
						// message and stops the measurement.
						for ( int i = this.gridPoints.RowsHeader; i < this.gridPoints.Items.Rows; i++ )
						{
							if ( this.gridPoints.Items[ 1, i ].Tag == null )
							{
								this.TpuShowPopup( new TpuPopupMessage( this.GetString( "ToViewPoints" ), Buttons.Yes ) );
								return;
							}
						}

						// The checkbox states are read here and passed as arguments, so the job
						// works with the choice made at the moment of OK.
						this.QueueJob2( this.MeasureWObj, this.cbUser.Checked, this.cbObject.Checked );
					}
					break;
				case "Cancel":
					this.TpuFinishWindow();
					break;
			}
		}

		private void MeasureWObj( object user1, object user2 )
		{
			try
			{
				// Arguments that are not bool end the job silently, before any waiting message is
				// shown.
				if ( !( user1 is bool ) || ! ( user2 is bool ) )
					return;

				bool userSelected = (bool)user1;
				bool objectSelected = (bool)user2;

				this.TpuShowWaitingMessage( enumIndicatorText.RetrievingData );

				// Calibration runs in the first task of the task list, while saving later uses the
				// variable's own task.
				Task task = this.Controller.Rapid.GetTask( this.Controller.Rapid.TaskList[0] );

				if ( task != null )
				{
					// Starts as a new Transformation, which stays in use if the moving unit's
					// workobject cannot be read as a record.
					Transformation userFrame = new Transformation();
					Transformation objectFrame;
					uint returnCode;

					// get user frame
					if ( this.MoveableUserFrame )
					{
						string ufmec = this.Wobjdata.ufmec.Value.Replace( "\"", string.Empty );
						MechanicalUnit mechUnit = this.Controller.Motion.GetMechanicalUnit( ufmec );
						// The user frame is then the Transformation of the workobject variable
						// that belongs to that unit.
						Variable moveableWobj = this.Controller.Rapid.GetVariable( mechUnit.Workobject );
						RecordVariable rv = Variable.AsRecord( this.Controller.Rapid, moveableWobj );
						if ( rv != null )
						{
							Wobjdata moveableWobjdata = new Wobjdata( rv );
							userFrame = moveableWobjdata.Transformation;
						}
					}
					else if ( !userSelected )
					{
						// With the user box unchecked, the frame already stored in the edited
						// wobjdata is used.
						userFrame = this.Wobjdata.Transformation;
					}
					else
					{
						// The three taught user points give the frame; the return code is shown
						// before it is checked.
						returnCode = task.CalibrateFrame( this._userTrans, out userFrame );
						this.TpuShowRobReturnCode( returnCode );

						// Any code other than Ok ends the job after hiding the waiting message,
						// with no results shown.
						if ( returnCode != (uint)RobReturnCodes.Ok )
						{
							this.TpuHideMessage();
							return;
						}
					}

					// get object frame
					if ( objectSelected )
					{
						// The object frame is calibrated relative to the user frame just obtained,
						// so a moveable or unchanged user frame also works here.
						returnCode = task.CalibrateObjectInFrame( userFrame, this._objectTrans, out objectFrame );
						this.TpuShowRobReturnCode( returnCode );

						if ( returnCode != (uint)RobReturnCodes.Ok )
						{
							this.TpuHideMessage();
							return;
						}
					}
					else
					{
						// Null marks the object frame as not measured, so saving leaves oframe
						// untouched.
						objectFrame = null;
					}

					this.TpuHideMessage();
					// BeginInvoke moves the results onto the window's thread before the popup is
					// built.
					this.BeginInvoke( new Handler<Transformation, Transformation>( this.ShowCalibrationResults ), new object[] { userFrame, objectFrame } );
				}
			}
			catch( Exception exc )
			{
				// The waiting message is hidden on failure too, so it cannot stay on screen.
				this.TpuHideMessage();
				Log.Exception( exc );
			}
		}

		private ITpuPropertyItem CreatePropertyItemTransformation( string name, Transformation tm )
		{
			try
			{
				// Builds a parent item whose children are X, Y and Z in mm and Rx, Ry and Rz in
				// degrees; on failure it logs and returns null.
				TpuPropertyValueItem valTransformation = new TpuPropertyValueItem( name, "", "" );

				valTransformation.Children.Add( new TpuPropertyValueItem( "X", tm.Translation.X, "mm" ) );
				valTransformation.Children.Add( new TpuPropertyValueItem( "Y", tm.Translation.Y, "mm" ) );
				valTransformation.Children.Add( new TpuPropertyValueItem( "Z", tm.Translation.Z, "mm" ) );

				double rx, ry, rz;

				tm.Rotation.ToEulerAgles( out rx, out ry, out rz );

				// Euler angles are turned from radians into degrees, so pi/2 becomes 90.
				rx *= 180 / System.Math.PI;
				ry *= 180 / System.Math.PI;
				rz *= 180 / System.Math.PI;

				// -0 -> 0
				if ( System.Math.Abs( rx ) < 0.000001 )
					rx = 0;
				if ( System.Math.Abs( ry ) < 0.000001 )
					ry = 0;
				if ( System.Math.Abs( rz ) < 0.000001 )
					rz = 0;

				valTransformation.Children.Add( new TpuPropertyValueItem( "Rx", rx, "°" ) );
				valTransformation.Children.Add( new TpuPropertyValueItem( "Ry", ry, "°" ) );
				valTransformation.Children.Add( new TpuPropertyValueItem( "Rz", rz, "°" ) );

				return valTransformation;
			}
			catch( Exception exc )
			{
				Log.Exception( exc );
				return null;
			}
		}

		private void ShowCalibrationResults( Transformation tmUser, Transformation tmObject )
		{
			try
			{
				// Nothing is shown when both frames are null.
				if ( tmUser == null && tmObject == null )
					return;

				TpuPopupMeasuringResults popup = new TpuPopupMeasuringResults();
				popup.ObjectFrame = tmObject;
				popup.UserFrame = tmUser;
				// The Tag carries both frames, user first and object second, because
				// TpuPopupFinished reads them back as a two-element array.
				popup.Tag = new Transformation[] { tmUser, tmObject };

				this.TpuShowPopup( popup );
			}
			catch(Exception exc)
			{
				Log.Exception( exc );
			}
		}

		protected override void TpuPopupFinished( TpuPopupBase tpuPopup )
		{
			try
			{
				base.TpuPopupFinished( tpuPopup );

				TpuPopupMeasuringResults pop = tpuPopup as TpuPopupMeasuringResults;
				// Only a results popup closed with OK saves anything; other popups just pass
				// through to the base handler.
				if ( pop != null && pop.DialogResult == DialogResult.OK )
				{
					this.TpuShowWaitingMessage( enumIndicatorText.SendingData );
					Transformation[] res = pop.Tag as Transformation[];
					if ( res != null
						&& res.Length == 2
						&& this.Wobjdata != null )
					{
						// Each frame is written only when present, so an object frame that was not
						// measured leaves oframe as it was.
						if ( res[ 0 ] != null )
							this.Wobjdata.uframe.SetFrom( res[ 0 ] );
						if ( res[ 1 ] != null )
							this.Wobjdata.oframe.SetFrom( res[ 1 ] );

						// The module is found through the variable's own task and module name.
						Task task = this.Controller.Rapid.GetTask( this._rapidVariable.Task );
						if(task != null)
						{
							Module module = task.GetModule(this._rapidVariable.Module);
							// Synchronization runs only when the module reports that its
							// persistent values are not yet in sync.
							if (module != null && !module.GetSyncPersStatus())
							{
								module.SynchronizePersistent();
							}
						}

						// The window closes only after a successful write; if the checks above
						// fail it stays open.
						this.TpuFinishWindow();
					}
				}

				// Reached on every path, so the sending message is always hidden, even when
				// nothing was saved.
				this.TpuHideMessage();
			}
			catch( Exception exc )
			{
				Log.Exception( exc );
				this.TpuHideMessage();
			}
		}
	}
}
