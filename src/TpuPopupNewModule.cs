/*
 * Asks for a new module's name and a type, "Program" or "System", then closes and leaves the
 * outcome in DialogResult, NewModuleName and NewModuleType for the caller to read. TpuActivate
 * shows the stored name, fills the type list and focuses OK, and TpuDeactivate empties the list
 * again. Editing the name opens the shared alpha pad, whose result comes back through
 * TpuPopupFinished.
 */
using System;
using System.Collections;
using System.Drawing;

using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
	internal class TpuPopupNewModule : TpuPopupBase
	{
		private System.ComponentModel.IContainer components;
		private TpuLabel lblNewModuleText;
		private TpuLabel lblNameText;
		private TpuLabel lblTypeText;
		private TpuPadEdit padEditName;
		private TpuListBox lbType;
		private TpuButton btnOK;
		private TpuButton btnCancel;

		/// <summary>
		/// Starts as Cancel, so the popup reports Cancel unless OnOK runs.
		/// </summary>
		private DialogResult _dialogResult = DialogResult.Cancel;
		private string _newModuleName = string.Empty;
		private string _newModuleType = string.Empty;

		public TpuPopupNewModule()
		{
			InitializeComponent();
			btnOK.OnEnter += delegate { OnOK(); };
			btnCancel.OnEnter += delegate { OnCancel(); };

			// Targets are TabIndex values: up from the name field (2) wraps to OK (5), up from
			// either button goes to the type list (4), down wraps to the name field, and left or
			// right swaps OK (5) and Cancel (6).
			padEditName.TpuNavigateUp = btnOK.TabIndex;
			btnOK.TpuNavigateUp = lbType.TabIndex;
			btnOK.TpuNavigateDown = padEditName.TabIndex;
			btnOK.TpuNavigateLeft = btnCancel.TabIndex;
			btnOK.TpuNavigateRight = btnCancel.TabIndex;
			btnCancel.TpuNavigateUp = lbType.TabIndex;
			btnCancel.TpuNavigateDown = padEditName.TabIndex;
			btnCancel.TpuNavigateLeft = btnOK.TabIndex;
			btnCancel.TpuNavigateRight = btnOK.TabIndex;
		}

		/// <summary>
		/// The name is only stored here; TpuActivate copies it into padEditName.
		/// </summary>
		public TpuPopupNewModule(string newModuleName) : this()
		{
			this._newModuleName = newModuleName;
		}

		protected override void TpuActivate()
		{
			base.TpuActivate();

			this.padEditName.Text = this._newModuleName;

			FillTypes();

			TpuFocusControl(btnOK);
		}

		protected override void TpuDeactivate()
		{
			base.TpuDeactivate();

			// Emptied so that the next activation, which calls FillTypes again, does not list each
			// type twice.
			this.lbType.Items.Clear();
		}

		private void FillTypes()
		{
			ArrayList types = new ArrayList();
			types.Add("Program");
			types.Add("System");

			this.lbType.AddFrom(types);
		}

		private void padEditName_OnEnter(TpuPadEdit sender)
		{
			TpuPopupAlphaPad popup = TpuPopupAlphaPad.Instance;
			popup.Text = this.lblNameText.Text;
			popup.Value = this.padEditName.Text;
			this.TpuShowPopup(popup);
		}

		protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
		{
			base.TpuPopupFinished(tpuPopup);

			TpuPopupAlphaPad popup = tpuPopup as TpuPopupAlphaPad;

			if (popup != null)
			{
				// A cancelled pad leaves both the field and _newModuleName unchanged.
				if (popup.DialogResult != DialogResult.OK)
					return;

				_newModuleName = popup.Value;
				this.padEditName.Text = _newModuleName;
			}
		}

		public DialogResult DialogResult
		{
			get { return _dialogResult; }
		}

		public string NewModuleName
		{
			get { return _newModuleName; }
		}

		public string NewModuleType
		{
			get { return _newModuleType; }
		}

		#region Onclick
		private void OnOK()
		{
			_newModuleName = this.padEditName.Text;
			_newModuleType = lbType.SelectedItem.Text;
			_dialogResult = DialogResult.OK;
			TpuFinishWindow();
		}

		private void OnCancel()
		{
			// Cleared so that a caller reading the properties after Cancel gets empty strings.
			_newModuleName = string.Empty;
			_newModuleType = string.Empty;
			_dialogResult = DialogResult.Cancel;
			TpuFinishWindow();
		}
		#endregion Onclick

		#region TPU
		protected override bool OnTpuKeyDown(TpuKeyEventArgs tpuKey)
		{
			enumKeys key = tpuKey.KeyData;

			switch (key)
			{
				// On either button Home closes with Cancel but does not clear the stored name or
				// type. On any other control it only moves focus to OK.
				case enumKeys.KEY_HOME:

					if (ActiveControl == btnOK)
					{
						_dialogResult = DialogResult.Cancel;
						TpuFinishWindow();
						return true;
					}

					if (ActiveControl == btnCancel)
					{
						_dialogResult = DialogResult.Cancel;
						TpuFinishWindow();
						return true;
					}

					TpuFocusControl(this.btnOK);

					return true;

				// End presses the focused button. On other controls it falls through to the base
				// handler.
				case enumKeys.KEY_END:

					if (ActiveControl == btnOK)
					{
						OnOK();
						return true;
					}

					if (ActiveControl == btnCancel)
					{
						OnCancel();
						return true;
					}

					break;
			}

			return base.OnTpuKeyDown(tpuKey);
		}
		#endregion TPU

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
			this.lblNewModuleText = new TpuLabel();
			this.lblNameText = new TpuLabel();
			this.lblTypeText = new TpuLabel();
			this.padEditName = new TpuPadEdit();
			this.lbType = new TpuListBox();
			this.btnOK = new TpuButton();
			this.btnCancel = new TpuButton();
			this.SuspendLayout();
			// 
			// lblNewModuleText
			// 
			this.lblNewModuleText.Alignment = StringAlignment.Near;
			this.lblNewModuleText.BackColor = Color.White;
			this.lblNewModuleText.DoubleBuffered = false;
			this.lblNewModuleText.Location = new Point(3, 3);
			this.lblNewModuleText.Name = "lblNewModuleText";
			this.lblNewModuleText.Size = new Size(294, 20);
			this.lblNewModuleText.TabIndex = 0;
			this.lblNewModuleText.Text = "New Module";
			this.lblNewModuleText.Transparent = true;
			// 
			// lblNameText
			// 
			this.lblNameText.Alignment = StringAlignment.Near;
			this.lblNameText.BackColor = Color.White;
			this.lblNameText.DoubleBuffered = false;
			this.lblNameText.Location = new Point(3, 60);
			this.lblNameText.Name = "lblNameText";
			this.lblNameText.Size = new Size(100, 20);
			this.lblNameText.TabIndex = 1;
			this.lblNameText.Text = "Name:";
			this.lblNameText.Transparent = true;
			// 
			// lblTypeText
			// 
			this.lblTypeText.Alignment = StringAlignment.Near;
			this.lblTypeText.BackColor = Color.White;
			this.lblTypeText.DoubleBuffered = false;
			this.lblTypeText.Location = new Point(3, 90);
			this.lblTypeText.Name = "lblTypeText";
			this.lblTypeText.Size = new Size(100, 20);
			this.lblTypeText.TabIndex = 3;
			this.lblTypeText.Text = "Type:";
			this.lblTypeText.Transparent = true;
			// 
			// padEditName
			// 
			this.padEditName.BackColor = Color.White;
			this.padEditName.DoubleBuffered = true;
			this.padEditName.Location = new Point(109, 60);
			this.padEditName.Name = "padEditName";
			this.padEditName.SelectionArrows = false;
			this.padEditName.Size = new Size(184, 20);
			this.padEditName.TabIndex = 2;
			this.padEditName.OnEnter += new Handler<TpuPadEdit>(this.padEditName_OnEnter);
			// 
			// lbType
			// 
			this.lbType.BackColor = Color.White;
			this.lbType.DoubleBuffered = false;
			this.lbType.Location = new Point(109, 90);
			this.lbType.Name = "lbType";
			this.lbType.Size = new Size(184, 20);
			this.lbType.TabIndex = 4;
			// 
			// btnOK
			// 
			this.btnOK.Alignment = StringAlignment.Center;
			this.btnOK.DoubleBuffered = true;
			this.btnOK.Font = new Font("Tahoma", 10F, FontStyle.Regular);
			this.btnOK.LineAlignment = StringAlignment.Center;
			this.btnOK.Location = new Point(161, 145);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(62, 20);
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.Alignment = StringAlignment.Center;
			this.btnCancel.BackColor = Color.DarkRed;
			this.btnCancel.DoubleBuffered = true;
			this.btnCancel.Font = new Font("Tahoma", 10F, FontStyle.Regular);
			this.btnCancel.LineAlignment = StringAlignment.Center;
			this.btnCancel.Location = new Point(231, 145);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(62, 20);
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "Cancel";
			// 
			// TpuPopupNewModule
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = Color.White;
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.lblTypeText);
			this.Controls.Add(this.lbType);
			this.Controls.Add(this.padEditName);
			this.Controls.Add(this.lblNameText);
			this.Controls.Add(this.lblNewModuleText);
			this.Name = "TpuPopupNewModule";
			this.Size = new Size(300, 172);
			this.ResumeLayout(false);
		}
	}
}
