/*
 * Shows the routines of a RAPID program's module in a three-column grid of name, module and type,
 * and lets the user load a routine or declare a new one. Activation builds the header row.
 * TpuInitializeData fetches all routines and posts AddRoutines through BeginInvoke, which clears
 * the data rows and adds one row per routine, with the routine's symbol stored in the row's Tag.
 * Pressing Enter on a row loads that routine on a thread-pool thread. The New shortcut opens a
 * declaration popup, and an accepted popup inserts a procedure into the module and refills the
 * grid.
 */
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.TPU.Controls;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    public class TpuWndRoutines : TpuWindowBaseRobot
    {
        /// <summary>
        /// The task is taken only when the program has a module; otherwise _task stays null.
        /// </summary>
        public TpuWndRoutines(RapidProgram rapidProgram)
        {
            InitializeComponent();

            InitializeImageList();

            _rapidProgram = rapidProgram;

            if (_rapidProgram.Module != null)
            {
                _task = rapidProgram.Module.Task;
            }
        }

        private void InitializeImageList()
        {
            // If one bitmap fails to load, the exception is logged and the remaining bitmaps are
            // not added, so the later image indexes have no image behind them.
            try
            {
                // The order matters: GetSymbolImage returns 0, 1 and 2 for procedure, function and
                // trap, matching the order in which these bitmaps are added.
                tpuGridData.ImageList.Images.Add(new Bitmap(this.ResourceFolder + "Procedure16.gif"));
                tpuGridData.ImageList.Images.Add(new Bitmap(this.ResourceFolder + "Function16.gif"));
                tpuGridData.ImageList.Images.Add(new Bitmap(this.ResourceFolder + "Trap16.gif"));
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        protected override void TpuActivate()
        {
            base.TpuActivate();

            BuildGrid();
        }

        private void BuildGrid()
        {
            // Three columns and a single row, which is the header; row 1, the first row after the
            // header, is made current.
            tpuGridData.SetSize(3, 1);
            tpuGridData.RowsHeader = 1;
            tpuGridData.Row = 1;

            tpuGridData.Items.GetColumnInfo(2).Width = 96;
            tpuGridData.Items.GetColumnInfo(1).Width = 96;
            // The Name column takes whatever width the two fixed 96-pixel columns leave; on a
            // 320-pixel grid that is 320 - 192 = 128.
            tpuGridData.Items.GetColumnInfo(0).Width = tpuGridData.Width - (tpuGridData.Items.GetColumnInfo(1).Width + tpuGridData.Items.GetColumnInfo(2).Width);

            tpuGridData.Items[0, 0].Text = GetString("Name");
            tpuGridData.Items[1, 0].Text = GetString("Module");
            tpuGridData.Items[2, 0].Text = GetString("Type");
        }

        protected override object TpuInitializeData()
        {
            base.TpuInitializeData();

            // A program without a module, which the constructor allows, lists no routines.
            if (_rapidProgram.Module == null)
                return null;
            // The list is fetched here, and AddRoutines runs on the control's thread through
            // BeginInvoke; the method returns null in every case.
            List<RobSymbolBase> routines = _rapidProgram.Module.GetRoutines(SymbolType.ALL_ROUTINES);
            BeginInvoke(new Handler<List<RobSymbolBase>>(AddRoutines), routines);
            return null;
        }

        private void AddRoutines(List<RobSymbolBase> routines)
        {
            // Drops every row below the header count, so repeated calls replace the list rather
            // than append to it.
            tpuGridData.Items.TruncRows(tpuGridData.RowsHeader);
            foreach (RobSymbolBase robSymbolBase in routines)
            {
                AddItemToGrid(robSymbolBase);
            }
        }

        private void SetShortcutEnabled(bool value, string tpuShortcutName)
        {
            TpuShortcutBar.TpuShortcut shortcut = Menu.GetItem(tpuShortcutName);
            if (shortcut != null)
            {
                shortcut.Enabled = value;
            }
        }

        private void AddItemToGrid(RobSymbolBase robSymbolBase)
        {
            try
            {
                // The code treats AddRow's result as the row count, so subtracting one gives the
                // index of the row just added.
                int row = tpuGridData.Items.AddRow() - 1;
                // GetSelectedRoutine reads the symbol back from this Tag.
                tpuGridData.Items[0, row].Tag = robSymbolBase;
                tpuGridData.Items[0, row].ImageIndex = GetSymbolImage(robSymbolBase);
                tpuGridData.Items[0, row].Text = robSymbolBase.Name;
                tpuGridData.Items[1, row].Text = robSymbolBase.ModuleName;
                tpuGridData.Items[2, row].Text = robSymbolBase.Type.ToString();

                tpuGridData.Invalidate();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        private int GetSymbolImage(RobSymbolBase robSymbolBase)
        {
            switch (robSymbolBase.Type)
            {
                case RobSymbolType.PROCEDURE:
                    return 0;

                case RobSymbolType.FUNCTION:
                    return 1;

                case RobSymbolType.TRAP:
                    return 2;

                // Any other symbol type yields -1, which is outside the three images added to the
                // list.
                default:
                    return -1;
            }
        }

        private RobSymbolBase GetSelectedRoutine()
        {
            // Returns null when the current row is past the last row, inside the header, or
            // carries no symbol. For example, with one header row and two routines, Rows is 3, and
            // only Row 1 or 2 yields a routine.
            if (tpuGridData.Items.Rows <= tpuGridData.Row)
            {
                return null;
            }

            if (tpuGridData.Row < tpuGridData.RowsHeader)
            {
                return null;
            }

            if (tpuGridData.Items[0, tpuGridData.Row].Tag == null)
            {
                return null;
            }

            return tpuGridData.Items[0, tpuGridData.Row].Tag as RobSymbolBase;
        }

        private void gridData_OnEnter()
        {
            var robSymbolBase = GetSelectedRoutine();

            if (robSymbolBase != null)
            {
                // The IsSubmitInProgress check is made on the pool thread just before loading, so
                // a routine chosen while a submit runs is ignored.
                ThreadPool.QueueUserWorkItem((o) =>
                {
                    if (_rapidProgram.IsSubmitInProgress == false)
                    {
                        _rapidProgram.LoadProgram(robSymbolBase);
                    }
                });
            }
        }

        public override void OnTpuCommand(TpuShortcutBar.TpuShortcut sender)
        {
            base.OnTpuCommand(sender);
            // Only the New shortcut gets extra handling here; every other ID is handled by the
            // base class alone.
            if (sender.ID == "New")
                TpuShowPopup(new TpuPopupNewRoutineDeclaration(_rapidProgram));
        }

        /// <summary>
        /// An accepted new routine is declared as an empty procedure before the module's ENDMODULE.
        /// </summary>
        protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
        {
            base.TpuPopupFinished(tpuPopup);
            var popup = tpuPopup as TpuPopupNewRoutineDeclaration;
            if (popup == null || popup.DialogResult != DialogResult.OK)
                return;
            var module = _rapidProgram.Module;
            ulong changeCount;
            // The text is inserted at column 1 of the line where the module declaration ends,
            // using InsertPreviousLine. For the name Foo with Local unset, it adds a blank line,
            // then PROC Foo(), a <SMT> placeholder and ENDPROC, each indented; LOCAL is prefixed
            // when the popup asks for it.
            uint result = module.Insert(RobReplaceMode.InsertPreviousLine, new TextPosition(module.GetSymbolDecl(module.RobSymbol.Url)[0].End.Line, 1),
                "\r\n    " + (popup.Local ? "LOCAL " : "") + "PROC " + popup.NewName + "()\r\n        <SMT>\r\n    ENDPROC\r\n", RobQueryMode.Ask, out changeCount);
            // On failure, the return code is shown and the grid is left as it was. On success, the
            // grid is rebuilt from the module's current routines, which now include the new
            // procedure.
            if (result != (uint)DRAVEVIO.Robotics.Paint.Controller.IRC5.RobReturnCodes.Ok)
                TpuShowRobReturnCode(result);
            else
                AddRoutines(module.GetRoutines(SymbolType.ALL_ROUTINES));
        }

        #region Boiler Plat Initialization code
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tpuGridData = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid();
            this.SuspendLayout();
            // 
            // tpuGridData
            // 
            this.tpuGridData.BackColor = System.Drawing.Color.White;
            this.tpuGridData.Background = System.Drawing.Color.White;
            this.tpuGridData.Column = 0;
            this.tpuGridData.ColumnsHeader = 0;
            this.tpuGridData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tpuGridData.DoubleBuffered = true;
            this.tpuGridData.Location = new System.Drawing.Point(0, 0);
            this.tpuGridData.Name = "gridData";
            this.tpuGridData.Row = 0;
            this.tpuGridData.RowsHeader = 1;
            this.tpuGridData.Size = new System.Drawing.Size(320, 192);
            this.tpuGridData.TabIndex = 0;
            this.tpuGridData.WholeLineSelection = true;
            this.tpuGridData.OnEnter += gridData_OnEnter;
            // 
            // TpuWndRoutines
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.tpuGridData);
            this.Name = "TpuWndRoutines";
            this.Size = new System.Drawing.Size(320, 192);
            this.ResumeLayout(false);
        }

        #endregion
        private System.ComponentModel.IContainer components;
        private TpuGrid tpuGridData;
        private RapidProgram _rapidProgram;
        private DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task _task;
        #endregion
    }
}
