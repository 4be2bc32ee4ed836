/*
 * Shows measured user and object frames in a grid and asks whether to apply them. The caller sets
 * UserFrame and/or ObjectFrame before activation. TpuActivate then builds one value column per
 * non-null frame, with the label column first and the unit column last. Rows hold X, Y and Z
 * translation and Rx, Ry and Rz rotation in degrees. The OK and Cancel handlers set DialogResult
 * and close the popup, so the caller reads DialogResult afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Paint.Convert;
using DRAVEVIO.Robotics.Paint.Math;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using IOFS = DRAVEVIO.Robotics.Paint.IO.FileServices;
using Log = DRAVEVIO.Robotics.Paint.Log2.Log2;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    public class TpuPopupMeasuringResults : TpuPopupBase
    {
        #region public
        private DialogResult m_DialogResult;
        public DialogResult DialogResult
        {
            get { return m_DialogResult; }
        }

        /// <summary>
        /// A null frame gets no column; both must be assigned before the popup is activated to be
        /// shown.
        /// </summary>
        public Transformation UserFrame;
        public Transformation ObjectFrame;
        #endregion

        #region constructor
        public TpuPopupMeasuringResults()
        {
            InitializeComponent();

            // The grid cannot take focus, so keypad navigation only moves between OK and Cancel.
            gridResults.SetTpuCanFocus(false);
            gridResults.TpuNavigateDown = btnOK.TabIndex;

            btnCancel.TpuNavigateUp = gridResults.TabIndex;
            btnCancel.TpuNavigateLeft = btnOK.TabIndex;
            // Pointing each button's Down at itself makes Down a no-op on the bottom row.
            btnCancel.TpuNavigateDown = btnCancel.TabIndex;

            btnOK.TpuNavigateUp = gridResults.TabIndex;
            btnOK.TpuNavigateRight = btnCancel.TabIndex;
            btnOK.TpuNavigateDown = btnOK.TabIndex;

            UserFrame = null;
            ObjectFrame = null;

            m_DialogResult = DialogResult.Cancel;
        }
        #endregion

        #region TPU overriden event functions
        //--------------------------------------------------
        // TpuActivate
        //--------------------------------------------------
        protected override void TpuActivate()
        {
            // Reset on every activation so a reused popup reports Cancel unless OK is pressed
            // again.
            base.TpuActivate();

            m_DialogResult = DialogResult.Cancel;

            // With neither frame set, the grid is left unsized and unfilled.
            if (UserFrame == null && ObjectFrame == null)
            {
                return;
            }

            if (UserFrame != null && ObjectFrame != null)
            {
                // Items are indexed [column, row]: four columns are label, user, object and unit,
                // and seven rows are the header plus six values.
                gridResults.SetSize(4, 7);
            }
            else
            {
                gridResults.SetSize(3, 7);
            }

            // The object frame takes column 2 when a user frame occupies column 1; otherwise it
            // moves into column 1.
            int userColumn = 1;
            int objectColumn = 1;

            if (UserFrame != null)
            {
                objectColumn++;
            }

            // Label and unit columns are fixed at 50; the frame columns share the rest of the
            // grid. For a 240-wide grid: (240 - 100) >> 1 gives 70 each with two frames, or 140
            // with one.
            const int columnWidth = 50;

            gridResults.Items.GetColumnInfo(0).Width = columnWidth;
            gridResults.Items.GetColumnInfo(gridResults.Items.Columns - 1).Width = columnWidth;

            if (gridResults.Items.Columns == 4)
            {
                gridResults.Items.GetColumnInfo(1).Width = (gridResults.ClientSize.Width - (columnWidth * 2)) >> 1;
                gridResults.Items.GetColumnInfo(2).Width = (gridResults.ClientSize.Width - (columnWidth * 2)) >> 1;
            }
            else
            {
                gridResults.Items.GetColumnInfo(1).Width = gridResults.ClientSize.Width - (columnWidth * 2);
            }

            // Column 0 holds the row labels; row 0 holds the column headers.
            gridResults.Items[0, 1].Text = "X";
            gridResults.Items[0, 2].Text = "Y";
            gridResults.Items[0, 3].Text = "Z";
            gridResults.Items[0, 4].Text = "Rx";
            gridResults.Items[0, 5].Text = "Ry";
            gridResults.Items[0, 6].Text = "Rz";

            // The last column holds the units, so its index follows the column count: 3 with two
            // frames, 2 with one.
            gridResults.Items[gridResults.Items.Columns - 1, 1].Text = "mm";
            gridResults.Items[gridResults.Items.Columns - 1, 2].Text = "mm";
            gridResults.Items[gridResults.Items.Columns - 1, 3].Text = "mm";
            gridResults.Items[gridResults.Items.Columns - 1, 4].Text = "°";
            gridResults.Items[gridResults.Items.Columns - 1, 5].Text = "°";
            gridResults.Items[gridResults.Items.Columns - 1, 6].Text = "°";


            double rx;
            double ry;
            double rz;

            if (UserFrame != null)
            {
                gridResults.Items[userColumn, 0].Text = GetString("User");
                // Translations are shown with one decimal and rotations with two.
                gridResults.Items[userColumn, 1].Text = UserFrame.Translation.X.ToString(1);
                gridResults.Items[userColumn, 2].Text = UserFrame.Translation.Y.ToString(1);
                gridResults.Items[userColumn, 3].Text = UserFrame.Translation.Z.ToString(1);

                // Euler angles come back in radians and are converted to degrees; for example 0.5
                // rad becomes about 28.65°.
                UserFrame.Rotation.ToEulerAgles(out rx, out ry, out rz);
                rx = rx * (180.0 / System.Math.PI);
                rz = rz * (180.0 / System.Math.PI);
                ry = ry * (180.0 / System.Math.PI);

                // Angles below 1e-6 degrees in magnitude are set to exactly 0 before formatting.
                if (System.Math.Abs(rx) < 0.000001)
                {
                    rx = 0;
                }
                if (System.Math.Abs(ry) < 0.000001)
                {
                    ry = 0;
                }
                if (System.Math.Abs(rz) < 0.000001)
                {
                    rz = 0;
                }

                gridResults.Items[userColumn, 4].Text = (rx).ToString(2);
                gridResults.Items[userColumn, 5].Text = (ry).ToString(2);
                gridResults.Items[userColumn, 6].Text = (rz).ToString(2);
            }

            if (ObjectFrame != null)
            {
                // Same layout as the user frame, written into the object column.
                gridResults.Items[objectColumn, 0].Text = GetString("Object");
                gridResults.Items[objectColumn, 1].Text = ObjectFrame.Translation.X.ToString(1);
                gridResults.Items[objectColumn, 2].Text = ObjectFrame.Translation.Y.ToString(1);
                gridResults.Items[objectColumn, 3].Text = ObjectFrame.Translation.Z.ToString(1);

                ObjectFrame.Rotation.ToEulerAgles(out rx, out ry, out rz);
                rx = rx * (180.0 / System.Math.PI);
                rz = rz * (180.0 / System.Math.PI);
                ry = ry * (180.0 / System.Math.PI);

                if (System.Math.Abs(rx) < 0.000001)
                {
                    rx = 0;
                }
                if (System.Math.Abs(ry) < 0.000001)
                {
                    ry = 0;
                }
                if (System.Math.Abs(rz) < 0.000001)
                {
                    rz = 0;
                }

                gridResults.Items[objectColumn, 4].Text = (rx).ToString(2);
                gridResults.Items[objectColumn, 5].Text = (ry).ToString(2);
                gridResults.Items[objectColumn, 6].Text = (rz).ToString(2);
            }
        }
        #endregion

        #region OnEnter
        //---------------------------------------------------------
        // OnEnter
        //---------------------------------------------------------
        void btnOK_OnEnter(Controls.TpuButton sender, TpuKeyEventArgs value)
        {
            // The result must be set before TpuFinishPopup, because the caller reads it once the
            // popup closes.
            m_DialogResult = DialogResult.OK;

            TpuFinishPopup();
        }

        void btnCancel_OnEnter(Controls.TpuButton sender, TpuKeyEventArgs value)
        {
            m_DialogResult = DialogResult.Cancel;

            TpuFinishPopup();
        }
        #endregion

        #region controls
        private System.ComponentModel.IContainer components;
        private Controls.TpuGrid gridResults;
        private Controls.TpuButton btnCancel;
        private Controls.TpuButton btnOK;
        /// <summary>
        /// A static prompt shown next to the buttons; no code here changes it.
        /// </summary>
        private Controls.TpuLabel lblSaveValues;
        #endregion

        #region Designer generated code
        //------------------------------------------------------
        // Dispose
        //------------------------------------------------------
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the child controls go through the base
            // Dispose.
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
            this.gridResults = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid();
            this.btnCancel = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuButton();
            this.btnOK = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuButton();
            this.lblSaveValues = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.SuspendLayout();
            // 
            // gridResults
            // 
            this.gridResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridResults.Background = System.Drawing.Color.White;
            this.gridResults.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.gridResults.Column = 0;
            this.gridResults.ColumnsHeader = 0;
            this.gridResults.DoubleBuffered = true;
            this.gridResults.Location = new System.Drawing.Point(3, 3);
            this.gridResults.Name = "gridResults";
            this.gridResults.Row = 0;
            this.gridResults.RowsHeader = 1;
            this.gridResults.ScrollBars = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuScrollableControlBase.enumScrollBars.None;
            this.gridResults.Size = new System.Drawing.Size(240, 158);
            this.gridResults.TabIndex = 1;
            this.gridResults.Transparent = false;
            this.gridResults.WholeLineSelection = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Alignment = System.Drawing.StringAlignment.Center;
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.btnCancel.DoubleBuffered = true;
            this.btnCancel.LineAlignment = System.Drawing.StringAlignment.Center;
            this.btnCancel.Location = new System.Drawing.Point(178, 165);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(65, 20);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Transparent = false;
            this.btnCancel.OnEnter += new DRAVEVIO.Robotics.Paint.TPU.EventHandler<DRAVEVIO.Robotics.Paint.TPU.Controls.TpuButton, DRAVEVIO.Robotics.Paint.TPU.TpuKeyEventArgs>(this.btnCancel_OnEnter);
            // 
            // btnOK
            // 
            this.btnOK.Alignment = System.Drawing.StringAlignment.Center;
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.btnOK.DoubleBuffered = true;
            this.btnOK.LineAlignment = System.Drawing.StringAlignment.Center;
            this.btnOK.Location = new System.Drawing.Point(107, 165);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(65, 20);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.Transparent = false;
            this.btnOK.OnEnter += new DRAVEVIO.Robotics.Paint.TPU.EventHandler<DRAVEVIO.Robotics.Paint.TPU.Controls.TpuButton, DRAVEVIO.Robotics.Paint.TPU.TpuKeyEventArgs>(this.btnOK_OnEnter);
            // 
            // lblSaveValues
            // 
            this.lblSaveValues.Alignment = System.Drawing.StringAlignment.Near;
            this.lblSaveValues.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.lblSaveValues.DoubleBuffered = false;
            this.lblSaveValues.LineAlignment = System.Drawing.StringAlignment.Near;
            this.lblSaveValues.Location = new System.Drawing.Point(4, 165);
            this.lblSaveValues.Name = "lblSaveValues";
            this.lblSaveValues.Size = new System.Drawing.Size(105, 20);
            this.lblSaveValues.TabIndex = 0;
            this.lblSaveValues.Text = "Apply changes?";
            this.lblSaveValues.Transparent = true;
            // 
            // TpuPopupMeasuringResults
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.gridResults);
            this.Controls.Add(this.lblSaveValues);
            this.Name = "TpuPopupMeasuringResults";
            this.Size = new System.Drawing.Size(246, 188);
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
    }
}
