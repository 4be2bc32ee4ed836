/*
 * Lets the user teach the tool centre point of a RAPID tooldata variable on the pendant.
 * IDataModifyer.Modify stores the variable and shows the window. Data initialisation then finds
 * the task that holds that variable, and the finished step builds a grid with one row per
 * calibration point. ModPos records the jogged unit's current world position into the selected
 * row. OK runs CalibrateTCP and shows the result in a popup; accepting that popup writes the frame
 * into a Tooldata and synchronizes the variable's persistent module under mastership.
 * m_Transformations is the shared state between grid and calibration: it is sized by
 * CalibrationMode, and slot i belongs to grid row i+1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Math;
using DRAVEVIO.Robotics.Paint.Resources;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Controls.TpuShortcutBar;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.Data.Types;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    public class TpuWndDefineTool : TpuWindowBaseRobot, IDataModifyer
    {
        /// <summary>
        /// Must be set through Modify before the window is shown, because data initialisation reads
        /// its Type and the finished step skips grid setup when it is null.
        /// </summary>
        private Controller.IRC5.Rapid.Variable m_Variable;
        /// <summary>
        /// First task whose variables of m_Variable's type include it; if none matches it stays
        /// null and CalibrateTCP returns without calibrating or showing anything.
        /// </summary>
        private Controller.IRC5.Rapid.Task m_Task;
        /// <summary>
        /// One slot per taught point, with null meaning not yet taught; grid row 0 is the header,
        /// so row r maps to slot r-1.
        /// </summary>
        private Transformation[] m_Transformations;
        private TcpCalibrationMode m_CalibrationMode;
        /// <summary>
        /// Popup choices for the Method command, built lazily on the first command and then reused.
        /// </summary>
        private List<TcpCalibrationItem> m_CalibrationModes;
        private IContainer components;
        private TpuLabel lblTxtTool;
        private TpuGrid gridData;
        private TpuLabel lblTxtMethod;
        private TpuLabel lblTool;
        private TpuLabel lblMethod;

        /// <summary>
        /// Starts in four-point mode with four empty slots, matching what the CalibrationMode
        /// setter would allocate for that mode.
        /// </summary>
        public TpuWndDefineTool()
        {
            InitializeComponent();
            m_CalibrationMode = TcpCalibrationMode.FourPoint;
            m_Transformations = new Transformation[4];
        }


        private string MethodText
        {
            get
            {
                return GetString(CalibrationMode);
            }
        }

        /// <summary>
        /// Setting the mode replaces the array, so every taught point is discarded even when the
        /// same mode is chosen again. A value outside the three cases leaves the array as it was.
        /// </summary>
        internal TcpCalibrationMode CalibrationMode
        {
            get
            {
                return m_CalibrationMode;
            }
            set
            {
                m_CalibrationMode = value;
                lblMethod.Text = MethodText;
                switch (CalibrationMode)
                {
                    case TcpCalibrationMode.ThreePoint:
                        m_Transformations = new Transformation[3];
                        break;

                    case TcpCalibrationMode.FourPoint:
                        m_Transformations = new Transformation[4];
                        break;

                    case TcpCalibrationMode.FivePoint:
                        m_Transformations = new Transformation[5];
                        break;

                    default:
                        break;
                }
            }
        }

        protected override bool TpuInitialize(ITpuApplication iTpuApplication, System.Xml.XmlNode xmlConfiguration)
        {
            return base.TpuInitialize(iTpuApplication, xmlConfiguration);
        }

        /// <summary>
        /// Runs on the data-initialisation path and returns no data object; any exception,
        /// including one from reading m_Variable, is logged and swallowed.
        /// </summary>
        protected override object TpuInitializeData()
        {
            try
            {
                base.TpuInitializeData();
                foreach (Controller.IRC5.Rapid.Task task in Controller.Rapid.Tasks)
                {
                    if (task.GetVariables(m_Variable.Type).IndexOf(m_Variable) != -1)
                    {
                        m_Task = task;
                        break;
                    }
                }
            }
            catch (Exception exc) { Log.Exception(exc); }
            return null;
        }

        /// <summary>
        /// OK is disabled before the grid is built, and FillGridItems enables it again only when
        /// every slot holds a point.
        /// </summary>
        protected override void TpuInitializeDataFinished(object data)
        {
            try
            {
                base.TpuInitializeDataFinished(data);
                this.SetOKButton(false);
                if (this.m_Variable != null)
                {
                    this.lblTool.Text = this.m_Variable.Name;
                    this.lblMethod.Text = this.MethodText;
                    this.gridData.Items.Clear();
                    this.gridData.Items.SetSize(2, 1);
                    this.gridData.Items[0, 0].Text = this.GetString("Point");
                    this.gridData.Items[1, 0].Text = this.GetString("Status");
                    this.gridData.RowsHeader = 1;
                    this.gridData.Items.GetColumnInfo(0).Width = 120;
                    // The status column takes the remaining width; for the designer width of 320
                    // this is 320 - 1 - 120 = 199.
                    this.gridData.Items.GetColumnInfo(1).Width = this.gridData.Width - 1 - this.gridData.Items.GetColumnInfo(0).Width;
                    this.gridData.Items.GetColumnInfo(0).Alignment = TpuGrid.TpuGridColumnInfo.TextAlignment.centerLeft;
                    this.gridData.Invalidate();
                    this.FillGridItems();
                    base.TpuFocusFirst();
                }
            }
            catch (Exception exc) { Log.Exception(exc); }
        }

        /// <summary>
        /// Each call stores the position in World coordinates with wobj0 and tool0, then steps to
        /// the next row, so repeated presses teach the points in grid order.
        /// </summary>
        private void ModPos()
        {
            try
            {
                Transformation tfPos = Controller.Motion.GetMechanicalUnit(Controller.Motion.Jogging.MechanicalUnit).GetPosition(DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion.CoordinateSystem.World, "wobj0", "tool0");
                // Row minus header count gives the slot; selecting row 3 with one header row
                // writes slot 2.
                this.m_Transformations[this.gridData.Row - this.gridData.RowsHeader] = tfPos;
                this.gridData.Items[1, this.gridData.Row].Tag = tfPos;
                this.gridData.Items[1, this.gridData.Row].Text = tfPos.Translation.ToString();
                this.gridData.InvalidateCell(1, this.gridData.Row);
                // On the last row the selection stays put, so a further ModPos overwrites that
                // point.
                if (this.gridData.Row + 1 < this.gridData.Items.Rows)
                {
                    this.gridData.Row++;
                    this.gridData.Invalidate();
                }
                SetOKButton(EnableOKButton());
            }
            catch (Exception exc) { Log.Exception(exc); }
        }

        /// <summary>
        /// The nRow - 1 mapping assumes exactly one header row, which matches RowsHeader as set in
        /// the designer and in TpuInitializeDataFinished.
        /// </summary>
        private void SetGridDataItem(int nRow)
        {
            try
            {
                if (m_Transformations[nRow - 1] != null)
                {
                    gridData.Items[1, nRow].Tag = m_Transformations[nRow - 1];
                    gridData.Items[1, nRow].Text = m_Transformations[nRow - 1].ToString();
                }
                else
                {
                    gridData.Items[1, nRow].Tag = null;
                    gridData.Items[1, nRow].Text = GetString("Undefined");
                }
            }
            catch (Exception exc) { Log.Exception(exc); }
        }

        /// <summary>
        /// Rebuilds the data rows from m_Transformations, so rows keep their taught values after a
        /// mode change only when the array was not replaced.
        /// </summary>
        private void FillGridItems()
        {
            try
            {
                // Drops every row below the header before rows are re-added.
                gridData.Items.TruncRows(gridData.RowsHeader);

                // AddRow returns the new row count, so subtracting one gives the index of the row
                // just added; the first data row is 1.
                int nIndex = gridData.Items.AddRow() - 1;
                gridData.Items[0, nIndex].Text = GetString("Point1");
                SetGridDataItem(nIndex);

                nIndex = gridData.Items.AddRow() - 1;
                gridData.Items[0, nIndex].Text = GetString("Point2");
                SetGridDataItem(nIndex);

                nIndex = gridData.Items.AddRow() - 1;
                gridData.Items[0, nIndex].Text = GetString("Point3");
                SetGridDataItem(nIndex);

                // Three rows are always added, then one more for four-point and two more for
                // five-point, so the row count matches the array length the setter allocated (3, 4
                // or 5).
                switch (CalibrationMode)
                {
                    case TcpCalibrationMode.FourPoint:
                        nIndex = gridData.Items.AddRow() - 1;
                        gridData.Items[0, nIndex].Text = GetString("ElongatorPointZ");
                        SetGridDataItem(nIndex);
                        break;

                    case TcpCalibrationMode.FivePoint:
                        nIndex = gridData.Items.AddRow() - 1;
                        gridData.Items[0, nIndex].Text = GetString("ElongatorPointX");
                        SetGridDataItem(nIndex);

                        nIndex = gridData.Items.AddRow() - 1;
                        gridData.Items[0, nIndex].Text = GetString("ElongatorPointZ");
                        SetGridDataItem(nIndex);
                        break;

                    default:
                        break;
                }
                // Keeps the selection on a real row after the grid shrinks; for example, row 5
                // selected in five-point mode falls outside a three-point grid (4 rows counting
                // the header) and is reset to row 1.
                if (gridData.Row > gridData.Items.Rows - 1 && gridData.Items.Rows > 0)
                {
                    gridData.Row = 1;
                }
                gridData.TpuInvalidate();
                SetOKButton(EnableOKButton());
            }
            catch (Exception exc) { Log.Exception(exc); }
        }

        /// <summary>
        /// GetHashCode on a null slot throws NullReferenceException, which the catch turns into
        /// false, so the result is true only when all slots hold a transformation.
        /// </summary>
        private bool EnableOKButton()
        {
            try
            {
                for (int i = 0; i < this.m_Transformations.Length; i++)
                {
                    this.m_Transformations[i].GetHashCode();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Failures, such as a menu without an OK item, are logged and do not propagate.
        /// </summary>
        private void SetOKButton(bool value)
        {
            try
            {
                this.Menu.GetItem("OK").Enabled = value;
                this.Menu.GetItem("OK").Invalidate();
            }
            catch (Exception exc) { Log.Exception(exc); }
        }

        /// <summary>
        /// x, y and z are reported to the result popup; the ThreePoint call and the first step of
        /// the other modes fill them.
        /// </summary>
        private void CalibrateTCP()
        {
            try
            {
                uint nResult = (uint)DRAVEVIO.Robotics.Paint.Controller.IRC5.RobReturnCodes.Ok;
                double x, y, z;
                Transformation tRefPosTcp = new Transformation();
                x = y = z = 0;

                if (m_Task == null)
                    return;

                // Three-point mode passes the taught points directly to CalibrateTCP. Four- and
                // five-point modes first calibrate the first three points as a three-point TCP,
                // then feed that result plus the remaining points into the real mode.
                switch (CalibrationMode)
                {
                    case TcpCalibrationMode.ThreePoint:
                        nResult = m_Task.CalibrateTCP(CalibrationMode, m_Transformations, out tRefPosTcp, out x, out y, out z);
                        break;

                    case TcpCalibrationMode.FourPoint:
                    case TcpCalibrationMode.FivePoint:
                        double nx, ny, nz;
                        Transformation[] elemTransformation;
                        if (CalibrationMode == TcpCalibrationMode.FourPoint)
                        {
                            // Four-point uses slots 0..2 for the three-point step, since 4 - 1 =
                            // 3; five-point uses the same three slots, since 5 - 2 = 3.
                            elemTransformation = new Transformation[m_Transformations.Length - 1];
                        }
                        else
                        {
                            elemTransformation = new Transformation[m_Transformations.Length - 2];
                        }
                        for (int i = 0; i < elemTransformation.Length; i++)
                        {
                            elemTransformation[i] = m_Transformations[i];
                        }
                        nResult = m_Task.CalibrateTCP(TcpCalibrationMode.ThreePoint, elemTransformation, out tRefPosTcp, out x, out y, out z);
                        if (tRefPosTcp != null)
                        {
                            // The reference's rotation is reset to (1,0,0,0) before it goes into
                            // the second calibration.
                            tRefPosTcp.Rotation.Set(1, 0, 0, 0);

                            List<Transformation> tcpTrafoList = new List<Transformation>();
                            tcpTrafoList.Add(tRefPosTcp);

                            // The loop starts at slot 2 (3 - 1), so the list is reference, Point3,
                            // ElongatorPointZ for four-point, or reference, Point3,
                            // ElongatorPointX, ElongatorPointZ for five-point.
                            for (int i = elemTransformation.Length - 1; i < m_Transformations.Length; i++)
                            {
                                tcpTrafoList.Add(m_Transformations[i]);
                            }
                            // The nx, ny and nz from this call are not passed on; the popup still
                            // shows the x, y and z from the three-point step.
                            nResult = m_Task.CalibrateTCP(CalibrationMode, tcpTrafoList.ToArray(), out tRefPosTcp, out nx, out ny, out nz);
                        }
                        break;

                    default:
                        break;
                }
                // The return code is shown first; a null frame then produces the error popup, and
                // any other frame produces the teach-result popup that TpuPopupFinished handles.
                TpuShowRobReturnCode(nResult);
                if (tRefPosTcp == null)
                {
                    TpuShowPopup(new TpuPopupMessage(GetString("UnableToTeachTCP"), Buttons.OK | Buttons.IconError));
                }
                else
                {
                    TpuShowPopup(new TpuPopupTeachResult(tRefPosTcp, x, y, z, tRefPosTcp));
                }
            }
            catch (Exception exc) { Log.Exception(exc); }
        }

        protected override void TpuPopupFinished(TpuPopupBase tpuPopup)
        {
            try
            {
                base.TpuPopupFinished(tpuPopup);
                // After a method selection the grid is rebuilt even when the popup was cancelled;
                // in that case the mode and the points stay unchanged.
                if (tpuPopup is TpuPopupSelect)
                {
                    TpuPopupSelect popupSelect = tpuPopup as TpuPopupSelect;
                    if (popupSelect.DialogResult == DialogResult.OK)
                    {
                        if (popupSelect.Selection is TcpCalibrationItem)
                        {
                            CalibrationMode = (popupSelect.Selection as TcpCalibrationItem).Mode;
                        }
                    }
                    FillGridItems();
                }
                else if (tpuPopup is TpuPopupTeachResult && (tpuPopup as TpuPopupTeachResult).Result == Buttons.OK)
                {
                    // Only a teach-result popup closed with OK reaches this point; its Tag carries
                    // the calibrated frame.
                    Transformation tfTcPosTcp = (tpuPopup as TpuPopupTeachResult).Tag as Transformation;
                    if (tfTcPosTcp != null)
                    {
                        // Mastership is requested only when it is not already held, so it is
                        // released only when this method took it.
                        bool bRelease = !Controller.Rapid.IsMaster;
                        if (bRelease)
                        {
                            Controller.Rapid.RequestMaster();
                        }
                        // Builds a Tooldata from the variable's record and copies the calibrated
                        // frame into its tframe.
                        Tooldata toolData = new Tooldata(DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Variable.AsRecord(Controller.Rapid, m_Variable));
                        toolData.tframe.SetFrom(tfTcPosTcp);

                        Controller.IRC5.Rapid.Module module = null;
                        // Tasks are searched in order for the variable's module; only the first
                        // one found is synchronized, and the loop then stops.
                        foreach (Controller.IRC5.Rapid.Task task in Controller.Rapid.Tasks)
                        {
                            if (task != null)
                            {
                                if (m_Variable != null)
                                {
                                    module = task.GetModule(m_Variable.Module);
                                }
                                if (module != null)
                                {
                                    module.SynchronizePersistent();
                                    break;
                                }
                            }
                        }

                        if (bRelease)
                        {
                            Controller.Rapid.ReleaseMaster();
                        }
                        TpuFinishWindow();
                    }
                }
            }
            catch (Exception exc) { Log.Exception(exc); }
        }

        /// <summary>
        /// The base handler runs before the local dispatch on the shortcut ID; IDs not listed here
        /// are ignored.
        /// </summary>
        public override void OnTpuCommand(TpuShortcut sender)
        {
            base.OnTpuCommand(sender);
            try
            {
                if (sender.ID != null)
                {
                    switch (sender.ID)
                    {
                        case "OK":
                            CalibrateTCP();
                            break;
                        case "Cancel":
                            TpuFinishWindow();
                            break;
                        case "ModPos":
                            ModPos();
                            break;
                        case "Method":
                            if (m_CalibrationModes == null)
                            {
                                m_CalibrationModes = new List<TcpCalibrationItem>();
                                FillCalibrationModes();
                            }
                            TpuPopupSelect popupSelect = new TpuPopupSelect(this.GetString("Method"), m_CalibrationModes);
                            // The popup's selection is preset from the current mode.
                            popupSelect.Selection = m_CalibrationMode;
                            TpuShowPopup(popupSelect);
                            break;

                    }
                }
            }
            catch (Exception exc) { Log.Exception(exc); }
        }

        /// <summary>
        /// Fills m_CalibrationModes, which must already exist; calling this a second time appends
        /// duplicate entries.
        /// </summary>
        public void FillCalibrationModes()
        {
            // GetFields on an enum also returns its instance value field, so the IsStatic test
            // keeps only the enum members.
            System.Reflection.FieldInfo[] fieldInfos = typeof(TcpCalibrationMode).GetFields();
            foreach (System.Reflection.FieldInfo fieldInfo in fieldInfos)
            {
                if (fieldInfo.IsStatic)
                {
                    // The display text is looked up by the key made of the enum's full type name,
                    // a dot and the member name, and the member's value is recovered by a
                    // case-insensitive parse of its name.
                    m_CalibrationModes.Add(
                        new TcpCalibrationItem(
                            GetString(fieldInfo.DeclaringType.FullName + "." + fieldInfo.Name),
                            (TcpCalibrationMode)System.Enum.Parse(typeof(TcpCalibrationMode), fieldInfo.Name, true)
                        )
                    );
                }
            }
        }

        #region IDataModifyer Members

        /// <summary>
        /// Names the RAPID data type this editor handles.
        /// </summary>
        string IDataModifyer.DataTypeName
        {
            get
            {
                return "tooldata";
            }
        }

        /// <summary>
        /// Stores the variable before showing the window, so the initialisation steps that run
        /// after showing can read it.
        /// </summary>
        void IDataModifyer.Modify(TpuWindowBase tpuWindowDataBrowser, Controller.IRC5.Rapid.Variable variable)
        {
            m_Variable = variable;
            tpuWindowDataBrowser.TpuShowWindow(this);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the two caption labels and their value labels at the top and the grid from y = 51
        /// across the full 320-pixel width.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTxtTool = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.gridData = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid();
            this.lblTxtMethod = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.lblTool = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.lblMethod = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.SuspendLayout();
            // 
            // lblTxtTool
            // 
            this.lblTxtTool.Alignment = System.Drawing.StringAlignment.Near;
            this.lblTxtTool.BackColor = System.Drawing.Color.White;
            this.lblTxtTool.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.lblTxtTool.DoubleBuffered = false;
            this.lblTxtTool.LineAlignment = System.Drawing.StringAlignment.Center;
            this.lblTxtTool.Location = new System.Drawing.Point(3, 3);
            this.lblTxtTool.Name = "lblTxtTool";
            this.lblTxtTool.Size = new System.Drawing.Size(60, 18);
            this.lblTxtTool.TabIndex = 0;
            this.lblTxtTool.Text = "Tool:";
            this.lblTxtTool.Transparent = true;
            // 
            // gridData
            // 
            this.gridData.BackColor = System.Drawing.Color.White;
            this.gridData.Background = System.Drawing.Color.White;
            this.gridData.Column = 0;
            this.gridData.ColumnsHeader = 0;
            this.gridData.DoubleBuffered = true;
            this.gridData.Location = new System.Drawing.Point(0, 51);
            this.gridData.Name = "gridItems";
            this.gridData.Row = 0;
            this.gridData.RowsHeader = 1;
            this.gridData.ScrollBars = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuScrollableControlBase.enumScrollBars.None;
            this.gridData.Size = new System.Drawing.Size(320, 141);
            this.gridData.TabIndex = 4;
            this.gridData.Transparent = false;
            this.gridData.WholeLineSelection = true;
            // 
            // lblTxtMethod
            // 
            this.lblTxtMethod.Alignment = System.Drawing.StringAlignment.Near;
            this.lblTxtMethod.BackColor = System.Drawing.Color.White;
            this.lblTxtMethod.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.lblTxtMethod.DoubleBuffered = false;
            this.lblTxtMethod.LineAlignment = System.Drawing.StringAlignment.Center;
            this.lblTxtMethod.Location = new System.Drawing.Point(3, 27);
            this.lblTxtMethod.Name = "lblTxtMethod";
            this.lblTxtMethod.Size = new System.Drawing.Size(60, 18);
            this.lblTxtMethod.TabIndex = 2;
            this.lblTxtMethod.Text = "Method:";
            this.lblTxtMethod.Transparent = true;
            // 
            // lblTool
            // 
            this.lblTool.Alignment = System.Drawing.StringAlignment.Near;
            this.lblTool.BackColor = System.Drawing.Color.White;
            this.lblTool.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.lblTool.DoubleBuffered = false;
            this.lblTool.LineAlignment = System.Drawing.StringAlignment.Center;
            this.lblTool.Location = new System.Drawing.Point(69, 3);
            this.lblTool.Name = "lblTool";
            this.lblTool.Size = new System.Drawing.Size(248, 18);
            this.lblTool.TabIndex = 1;
            this.lblTool.Transparent = true;
            // 
            // lblMethod
            // 
            this.lblMethod.Alignment = System.Drawing.StringAlignment.Near;
            this.lblMethod.BackColor = System.Drawing.Color.White;
            this.lblMethod.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.lblMethod.DoubleBuffered = false;
            this.lblMethod.LineAlignment = System.Drawing.StringAlignment.Center;
            this.lblMethod.Location = new System.Drawing.Point(69, 27);
            this.lblMethod.Name = "lblMethod";
            this.lblMethod.Size = new System.Drawing.Size(248, 18);
            this.lblMethod.TabIndex = 1;
            this.lblMethod.Transparent = true;
            // 
            // TpuWndDefineTool
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gridData);
            this.Controls.Add(this.lblTxtMethod);
            this.Controls.Add(this.lblMethod);
            this.Controls.Add(this.lblTool);
            this.Controls.Add(this.lblTxtTool);
            this.Name = "TpuWndDefineTool";
            this.Size = new System.Drawing.Size(320, 192);
            this.ResumeLayout(false);

        }
    }
}
