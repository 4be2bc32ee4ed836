/*
 * Declares a new procedure by asking for a name, a Local or Global scope and a type, where the
 * type list holds only Procedure. TpuActivate fills the lists, sets Local to true and queues
 * FetchDefaultName on the thread pool. That worker asks the program's module for a default
 * procedure name. It then uses BeginInvoke to post SetDefaultName, so the name field is written on
 * the control's own thread. The name can be changed through the shared alpha pad, whose OK result
 * returns in TpuPopupFinished. After the popup finishes, the caller reads DialogResult, NewName or
 * DataName, and Local.
 */
using System;
using System.Drawing;

using DRAVEVIO.Common.Extension;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
	public class TpuPopupNewRoutineDeclaration : TpuPopupBase
	{
		private RapidProgram _rapidProgram;

		private System.ComponentModel.IContainer components;
		private TpuLabel lblName;
		private TpuPadEdit padEditName;
		private TpuLabel lblType;
		private TpuListBox lbStorage;
		private TpuPadEdit edName;
		private TpuButton btnOK;
		private TpuLabel lblScope;
		private TpuListBox lbScope;
		private TpuButton btnCancel;
		private TpuListBox lbType;

		public TpuPopupNewRoutineDeclaration()
		{
			InitializeComponent();

			// Cancel is the default, so the popup reports Cancel unless btnCreate_OnEnter runs.
			DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// This constructor is required before activation, because FetchDefaultName dereferences _rapidProgram.
		/// </summary>
		public TpuPopupNewRoutineDeclaration(RapidProgram rapidProgram)
			: this()
		{
			_rapidProgram = rapidProgram;
		}

		public DialogResult DialogResult { get; private set; }

		public string DataName
		{
			get { return padEditName.Text; }
		}

		protected override void TpuActivate()
		{
			base.TpuActivate();

			// Each item pairs display text from GetString with a fixed key.
			// lbScope_OnCursorChanged compares against the display text, not the key.
			lbScope.Items.Add(new TpuListBox.TpuListBoxItem(this.GetString("Local"), "Local"));
			lbScope.Items.Add(new TpuListBox.TpuListBoxItem(this.GetString("Global"), "Global"));
			// Set directly to match the first scope item, Local, before any cursor change has
			// fired.
			Local = true;

			lbType.Items.Add(new TpuListBox.TpuListBoxItem(this.GetString("Procedure"), "Procedure"));

			// Until SetDefaultName runs on the UI thread, the name field keeps whatever text it
			// already had.
			System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(FetchDefaultName));

			TpuFocusControl(btnOK);
			btnOK.TpuNavigateRight = btnCancel.TabIndex;
			btnOK.TpuNavigateLeft = btnCancel.TabIndex;
			btnOK.TpuNavigateDown = padEditName.TabIndex;
			btnCancel.TpuNavigateRight = btnOK.TabIndex;
			btnCancel.TpuNavigateUp = lbType.TabIndex;
			btnCancel.TpuNavigateLeft = btnOK.TabIndex;
			btnCancel.TpuNavigateDown = padEditName.TabIndex;
			padEditName.TpuNavigateUp = btnOK.TabIndex;
		}

		private void FetchDefaultName(object state)
		{
			BeginInvoke(new Handler<string>(SetDefaultName), new object[] { _rapidProgram.Module.GetDefaultName(SymbolType.Procedure) });
		}

		private void SetDefaultName(string name)
		{
			padEditName.Text = name;
			// Invalidated so the field repaints with the fetched name.
			padEditName.TpuInvalidate();
		}

		private void btnCreate_OnEnter(TpuButton sender, TpuKeyEventArgs value)
		{
			DialogResult = DialogResult.OK;
			TpuFinishPopup();
		}

		private void btnCancel_OnEnter(TpuButton sender, TpuKeyEventArgs value)
		{
			DialogResult = DialogResult.Cancel;
			TpuFinishPopup();
		}

		private void editName_OnEnter(TpuPadEdit sender)
		{
			TpuPopupAlphaPad popup = TpuPopupAlphaPad.Instance;
			popup.Text = this.GetString("Name");
			popup.Value = padEditName.Text;
			TpuShowPopup(popup);
		}

		protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
		{
			base.TpuPopupFinished(tpuPopup);

			TpuPopupAlphaPad popup = tpuPopup as TpuPopupAlphaPad;

			if (popup != null)
			{
				if (popup.DialogResult != DialogResult.OK)
					return;

				// Only an OK result from the pad replaces the name. A cancelled pad leaves the
				// field as it was.
				padEditName.Text = popup.Value;
				padEditName.TpuInvalidate();
			}
		}

		private void lbScope_OnCursorChanged(int cursor)
		{
			// Case-insensitive match on the localized Local text. Selecting Local sets Local to
			// true, and any other entry, such as Global, sets it to false.
			if (lbScope.SelectedText.Equals(this.GetString("Local"), StringComparison.CurrentCultureIgnoreCase))
			{
				Local = true;
				return;
			}

			Local = false;
		}

		#region TPU
		protected override bool OnTpuKeyDown(TpuKeyEventArgs tpuKey)
		{
			enumKeys key = tpuKey.KeyData;

			switch (key)
			{
				case enumKeys.KEY_HOME:

					// On either button Home closes with Cancel. Elsewhere it only moves focus to
					// OK, and other keys go to the base handler.
					if (ActiveControl == btnOK)
					{
						DialogResult = DialogResult.Cancel;
						TpuFinishWindow();
						return true; 
					}

					if (ActiveControl == btnCancel)
					{
						DialogResult = DialogResult.Cancel;
						TpuFinishWindow();
						return true;
					}

					TpuFocusControl(this.btnOK);

					return true;
			}

			return base.OnTpuKeyDown(tpuKey);
		}
		#endregion TPU

		/// <summary>
		/// Reads the field live, so it returns the same text as DataName.
		/// </summary>
		public string NewName
		{
			get { return padEditName.Text; }
		}

		public bool Local { get; set; }

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lblName = new TpuLabel();
			this.padEditName = new TpuPadEdit();
			this.lblType = new TpuLabel();
			this.lbStorage = new TpuListBox();
			this.edName = new TpuPadEdit();
			this.btnOK = new TpuButton();
			this.lblScope = new TpuLabel();
			this.lbScope = new TpuListBox();
			this.btnCancel = new TpuButton();
			this.lbType = new TpuListBox();
			this.SuspendLayout();
			// 
			// lblName
			// 
			this.lblName.Alignment = StringAlignment.Near;
			this.lblName.BackColor = Color.White;
			this.lblName.DoubleBuffered = true;
			this.lblName.Location = new Point(8, 7);
			this.lblName.Name = "lblName";
			this.lblName.Size = new Size(91, 18);
			this.lblName.TabIndex = 0;
			this.lblName.Text = "Name:";
			this.lblName.Transparent = true;
			// 
			// padEditName
			// 
			this.padEditName.BackColor = Color.White;
			this.padEditName.DoubleBuffered = true;
			this.padEditName.Location = new Point(105, 7);
			this.padEditName.Name = "padEditName";
			this.padEditName.SelectionArrows = false;
			this.padEditName.Size = new Size(153, 18);
			this.padEditName.TabIndex = 1;
			this.padEditName.OnEnter += new Handler<TpuPadEdit>(this.editName_OnEnter);
			// 
			// lblType
			// 
			this.lblType.Alignment = StringAlignment.Near;
			this.lblType.BackColor = Color.White;
			this.lblType.DoubleBuffered = false;
			this.lblType.Location = new Point(8, 55);
			this.lblType.Name = "lblType";
			this.lblType.Size = new Size(91, 18);
			this.lblType.TabIndex = 4;
			this.lblType.Text = "Type:";
			this.lblType.Transparent = true;
			// 
			// lbStorage
			// 
			this.lbStorage.DoubleBuffered = false;
			this.lbStorage.Location = new Point(105, 60);
			this.lbStorage.Name = "lbStorage";
			this.lbStorage.Size = new Size(153, 18);
			this.lbStorage.TabIndex = 3;
			// 
			// edName
			// 
			this.edName.DoubleBuffered = true;
			this.edName.Location = new Point(105, 12);
			this.edName.Name = "edName";
			this.edName.SelectionArrows = false;
			this.edName.Size = new Size(153, 18);
			this.edName.TabIndex = 2;
			// 
			// btnOK
			// 
			this.btnOK.Alignment = StringAlignment.Center;
			this.btnOK.BackColor = Color.White;
			this.btnOK.DoubleBuffered = true;
			this.btnOK.LineAlignment = StringAlignment.Center;
			this.btnOK.Location = new Point(61, 90);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(64, 24);
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "OK";
			this.btnOK.OnEnter += new EventHandler<TpuButton, TpuKeyEventArgs>(this.btnCreate_OnEnter);
			// 
			// lblScope
			// 
			this.lblScope.Alignment = StringAlignment.Near;
			this.lblScope.BackColor = Color.White;
			this.lblScope.DoubleBuffered = false;
			this.lblScope.Location = new Point(8, 31);
			this.lblScope.Name = "lblScope";
			this.lblScope.Size = new Size(91, 18);
			this.lblScope.TabIndex = 2;
			this.lblScope.Text = "Scope:";
			this.lblScope.Transparent = true;
			// 
			// lbScope
			// 
			this.lbScope.BackColor = Color.White;
			this.lbScope.DoubleBuffered = true;
			this.lbScope.Location = new Point(105, 31);
			this.lbScope.Name = "lbScope";
			this.lbScope.Size = new Size(153, 18);
			this.lbScope.TabIndex = 3;
			this.lbScope.OnCursorChanged += new TpuListBox.TpuListBox_OnCursorChanged(this.lbScope_OnCursorChanged);
			// 
			// btnCancel
			// 
			this.btnCancel.Alignment = StringAlignment.Center;
			this.btnCancel.BackColor = Color.White;
			this.btnCancel.DoubleBuffered = true;
			this.btnCancel.LineAlignment = StringAlignment.Center;
			this.btnCancel.Location = new Point(139, 90);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(64, 24);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.OnEnter += new EventHandler<TpuButton, TpuKeyEventArgs>(this.btnCancel_OnEnter);
			// 
			// lbType
			// 
			this.lbType.BackColor = Color.White;
			this.lbType.DoubleBuffered = true;
			this.lbType.Location = new Point(105, 55);
			this.lbType.Name = "lbType";
			this.lbType.Size = new Size(153, 18);
			this.lbType.TabIndex = 5;
			this.lbType.OnCursorChanged += new TpuListBox.TpuListBox_OnCursorChanged(this.lbScope_OnCursorChanged);
			// 
			// TpuPopupNewRoutineDeclaration
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = Color.White;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.lbType);
			this.Controls.Add(this.lbScope);
			this.Controls.Add(this.padEditName);
			this.Controls.Add(this.lblType);
			this.Controls.Add(this.lblScope);
			this.Controls.Add(this.lblName);
			this.Name = "TpuPopupNewRoutineDeclaration";
			this.Size = new Size(265, 120);
			this.ResumeLayout(false);
		}
	}
}
