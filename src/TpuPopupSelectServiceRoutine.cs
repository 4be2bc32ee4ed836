/*
 * Shows a list of service routines, all with one procedure icon, and reports the one the user
 * confirms. The constructor builds the list view and loads its single image. Activation hands the
 * routine list to a thread-pool thread, which posts each routine back to the UI thread, where it
 * is appended as an item. Pressing enter stores the highlighted item's Tag in Selection, sets
 * DialogResult to OK and calls TpuFinishPopup; until then DialogResult stays None.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.TPU.Controls;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
	public class TpuPopupSelectServiceRoutine : TpuPopupBase
	{
		/// <summary>
		/// Only the reference is kept, so the caller's list is the one enumerated when the popup is
		/// activated.
		/// </summary>
		private IList<ServiceRoutine> _serviceRoutines = null;
		private System.ComponentModel.IContainer components;
		private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListView listView;
		private System.Windows.Forms.ImageList _imageList = new System.Windows.Forms.ImageList();

		public TpuPopupSelectServiceRoutine(String resourceFolder, IList<ServiceRoutine> serviceRoutines)
			: base()
		{
			InitializeComponent();
			_serviceRoutines = serviceRoutines;

			//Bitmaps
			InitializeImageList(resourceFolder);
			this.DialogResult = System.Windows.Forms.DialogResult.None;
		}

		private void InitializeImageList(String resourceFolder)
		{
			try
			{
				// This becomes image index 0, which is the only index GetSymbolImage returns; a
				// load failure is logged rather than thrown out of the constructor.
				listView.ImageList.Images.Add(new Bitmap(resourceFolder + "Procedure16.gif"));
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(ex);
			}
		}

		protected override void TpuActivate()
		{
			base.TpuActivate();
			// The list is walked off the UI thread, but each add is posted with BeginInvoke
			// because the list view must be changed on the thread that owns it; items appear in
			// the list's order.
			ThreadPool.QueueUserWorkItem(delegate(Object e) {
				foreach (ServiceRoutine item in _serviceRoutines)
				{
					BeginInvoke(new Handler<ServiceRoutine>(AddListViewItem), item);
				}
			});
		}

		private void AddListViewItem(ServiceRoutine serviceRoutine)
		{
			// The routine itself is the item's Tag, so confirming an item hands back that
			// ServiceRoutine object through Selection.
			TpuListViewItem item = new TpuListViewItem(serviceRoutine.Name, GetSymbolImage(serviceRoutine), serviceRoutine);
			this.listView.Items.Add(item);
			this.listView.Invalidate();
		}

		private Int32 GetSymbolImage(ServiceRoutine serviceRoutine)
		{
			return 0;
		}

		private void listView_OnEnter()
		{
			// Cursor is the highlighted index in the list, and its item's Tag is what the caller
			// receives.
			Selection = listView.Items[listView.Cursor].Tag;
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
			TpuFinishPopup();
		}

		public Object Selection
		{
			get;
			private set;
		}

		public DialogResult DialogResult
		{
			get;
			private set;
		}

		public Object Tag
		{
			get;
			set;
		}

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
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.listView = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListView();
			this.SuspendLayout();
			// 
			// listView
			// 
			this.listView.BackColor = System.Drawing.Color.White;
			this.listView.DoubleBuffered = true;
			this.listView.Location = new System.Drawing.Point(0, 0);
			this.listView.Name = "listView";
			this.listView.Size = new System.Drawing.Size(280, 172);
			this.listView.TabIndex = 0;
			this.listView.ViewMode = TpuListView.ViewModes.SmallIcon;
			this.listView.OnEnter += new TpuListView.TpuListView_OnEnter(this.listView_OnEnter);
			// 
			// TpuPopupSelectRobSymbol
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.White;
			this.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
			this.Controls.Add(this.listView);
			this.Name = "TpuPopupSelectRobSymbol";
			this.Size = new System.Drawing.Size(280, 172);
			this.ResumeLayout(false);
		}
	}
}
