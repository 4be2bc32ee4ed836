/*
 * Shows the choices for one RAPID routine parameter and reports the one the user confirms. On
 * activation it posts fixed entries to the UI thread: "New" first, then an inline point for
 * robtarget and jointtarget parameters, TRUE and FALSE for booleans, and "Abc..." for strings. A
 * thread-pool thread then asks the task for symbols of the parameter's type visible at a text
 * position, and a posted callback sorts them, appends them with a CONST, VAR or PERS icon and
 * preselects the one named like Value. Confirming stores the item's Tag in Selection and sets
 * DialogResult to OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;
using DRAVEVIO.Robotics.Paint.TPU.Controls;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
	public class TpuPopupSelectSymbol : TpuPopupBase
	{
		private RapidProgram _rapidProgram = null;
		private Parameter _parameter = null;
		private System.ComponentModel.IContainer components;
		private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListView listView;
		private System.Windows.Forms.ImageList _imageList = new System.Windows.Forms.ImageList();

		public TpuPopupSelectSymbol(String resourceFolder, RapidProgram rapidProgram, Parameter parameter, RobObject robObject, String value)
			: base()
		{
			InitializeComponent();
			_parameter = parameter;
			_rapidProgram = rapidProgram;
			// RobObject may be null; Value is the current text and is only used to preselect a
			// symbol with the same name once loading ends.
			RobObject = robObject;
			Value = value;

			//Bitmaps
			InitializeImageList(resourceFolder);
			this.DialogResult = System.Windows.Forms.DialogResult.None;
		}

		private void InitializeImageList(String resourceFolder)
		{
			try
			{
				// The order fixes image indexes 0, 1 and 2, which GetSymbolImage returns for
				// CONST, VAR and PERS; if one file fails, the images after it are not added and
				// the error is logged.
				listView.ImageList.Images.Add(new Bitmap(resourceFolder + "Constant16.gif"));
				listView.ImageList.Images.Add(new Bitmap(resourceFolder + "Variable16.gif"));
				listView.ImageList.Images.Add(new Bitmap(resourceFolder + "Persistent16.gif"));
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.Paint.Logging.Log.Exception(ex);
			}
		}

		protected override void TpuActivate()
		{
			base.TpuActivate();
			// Paired with FinishedLoading at the end of the symbol callback, which is reached even
			// when the query throws.
			listView.StartLoading();
			// Messages posted with BeginInvoke run in posting order, so "New" is always first and
			// the fixed entries precede the symbols, whose callback is posted only after the query
			// on the pool thread.
			BeginInvoke(new Handler(AddNewItem));

			if (_parameter.DatType.Equals("robtarget", StringComparison.OrdinalIgnoreCase) ||
				_parameter.DatType.Equals("jointtarget", StringComparison.OrdinalIgnoreCase))
			{
				// An inline point is only offered for robtarget and jointtarget parameters whose
				// current object, if any, is not a constant.
				if (RobObject == null || RobObject.ExpType != RobExpType.Constant)
				{
					BeginInvoke(new Handler(AddInLineItem));
				}
			}

			if (_parameter.IsBoolean())
			{
				BeginInvoke(new Handler(AddBooleanItems));
			}

			if (_parameter.IsString())
			{
				BeginInvoke(new Handler(AddStringItem));
			}

            // Symbols are looked up from the start of the edited object, or from the program's
            // current object when no object was given.
            TextPosition textPos = _rapidProgram.CurrentRobObject.TextRange.Start;
            if (RobObject != null)
            {
                textPos = this.RobObject.TextRange.Start;
            }

            ThreadPool.QueueUserWorkItem(delegate(Object e)
            {
                // A failed query is logged and lists no symbols, so loading still finishes.
                List<Symbol> items = new List<Symbol>();
                try
                {
                    // The query passes the parameter's data type URL, the symbol kinds allowed by
                    // its mode, the module URL and the position, searching at that position.
                    items = _rapidProgram.Module.Task.GetSymbols(_parameter.GetDataTypeUrl(), Task.GetSearchSymbolTypes(_parameter.Mode), _rapidProgram.Module.Url, textPos, RobSymbolSearchMethod.AtPosition, true);
                }
                catch (Exception ex)
                {
                    DRAVEVIO.Robotics.Paint.Logging.Log.Exception(ex);
                }
                BeginInvoke(new Action(delegate
                {
                    Symbol foundItem = null;
                    // Sorting uses Symbol's own ordering and runs on the UI thread together with
                    // the adds.
                    items.Sort();
                    foreach (Symbol item in items)
                    {
                        // When several names match Value ignoring case, the last one in sorted
                        // order is the one selected.
                        if (AddListViewItem(item) == true)
                        {
                            foundItem = item;
                        }
                    }
                    if (foundItem != null)
                    {
                        this.listView.Select(foundItem.Name, StringComparison.Ordinal);
                    }
                    this.listView.Invalidate();
                    listView.FinishedLoading();
                }));
            });
		}

		private void AddNewItem()
		{
			// Fixed entries have no image (-1) and a string Tag, so Selection holds "New",
			// "InLinePoint", "TRUE", "FALSE" or "Abc..." instead of a Symbol.
			TpuListViewItem item = new TpuListViewItem(GetString("New"), -1, "New");
			this.listView.Items.Add(item);
			this.listView.Invalidate();
		}

		private void AddInLineItem()
		{
			TpuListViewItem item = new TpuListViewItem(GetString("InLinePoint"), -1, "InLinePoint");
			this.listView.Items.Add(item);
			this.listView.Invalidate();
		}

		private void AddBooleanItems()
		{
			TpuListViewItem item = new TpuListViewItem("TRUE", -1, "TRUE");
			this.listView.Items.Add(item);
			item = new TpuListViewItem("FALSE", -1, "FALSE");
			this.listView.Items.Add(item);
			this.listView.Invalidate();
		}

		private void AddStringItem()
		{
			TpuListViewItem item = new TpuListViewItem(GetString("Abc..."), -1, "Abc...");
			this.listView.Items.Add(item);
			this.listView.Invalidate();
		}


		private Boolean AddListViewItem(Symbol symbol)
		{
			TpuListViewItem item = new TpuListViewItem(symbol.Name, GetSymbolImage(symbol), symbol);
			this.listView.Items.Add(item);

			// Matching ignores case, so a Value of "p10" preselects a symbol named "P10".
			if (symbol.Name.Equals(Value, StringComparison.OrdinalIgnoreCase))
				return true;
			return false;
		}

		private Int32 GetSymbolImage(Symbol symbol)
		{
			switch (symbol.SymbolType)
			{
				case SymbolType.CONST:
					return 0;
				case SymbolType.VAR:
					return 1;
				case SymbolType.PERS:
					return 2;
			}
			// Other symbol types get no image, as the fixed entries do.
			return -1;
		}

		private void listView_OnEnter()
		{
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

		public RobObject RobObject
		{
			get;
			set;
		}

		public String Value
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
			// TpuPopupSelectSymbol
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.White;
			this.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
			this.Controls.Add(this.listView);
			this.Name = "TpuPopupSelectSymbol";
			this.Size = new System.Drawing.Size(280, 172);
			this.ResumeLayout(false);
		}

	}
}
