/*
 * Shows the result of a teach: the minimum, maximum and mean error and the X, Y and Z translation
 * of a transformation. It also records which button closed the window. The five-argument
 * constructor stores the values, and TpuActivate turns them into a two-column grid. Each button
 * carries its Buttons value in Tag, so the single handler copies that value into Result and
 * finishes the window.
 */
using System.ComponentModel;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Paint.Convert;
using DRAVEVIO.Robotics.Paint.Math;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using System.Drawing;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    public class TpuPopupTeachResult : TpuPopupBase
    {
        #region private
        Buttons m_Result;
        Transformation m_Transformation;

        double m_Min;
        double m_Max;
        double m_Mean;
        #endregion

        #region public
        public Buttons Result
        {
            get { return m_Result; }
        }
        #endregion

        #region Constructor
        public TpuPopupTeachResult()
        {
            InitializeComponent();

            gridData.SetTpuCanFocus(false);
        }

        /// <summary>
        /// TpuActivate reads this transformation's translation, so it must be non-null by the time
        /// the popup is activated.
        /// </summary>
        public TpuPopupTeachResult(Transformation transformation, double min, double max, double mean, object tag)
            : this()
        {
            m_Transformation = transformation;

            m_Min = min;
            m_Max = max;
            m_Mean = mean;

            // The tag is stored on the popup itself.
            Tag = tag;
        }
        #endregion

        #region TpuActivate
        protected override void TpuActivate()
        {
            base.TpuActivate();

            // The grid is cleared and rebuilt on each activation; with RowsHeader set to 0, all
            // six rows hold data.
            gridData.Items.Clear();
            gridData.Items.SetSize(2, 6);
            gridData.RowsHeader = 0;

            gridData.Items.GetColumnInfo(0).Width = 100;
            // The value column takes the width left after the 100-pixel label column, less 1; at
            // the designer width of 218 it is 117.
            gridData.Items.GetColumnInfo(1).Width = gridData.Width - 1 - gridData.Items.GetColumnInfo(0).Width;

            gridData.Items.GetColumnInfo(0).Alignment = TpuGrid.TpuGridColumnInfo.TextAlignment.Near;

            gridData.Invalidate();

            // Column 0 holds the label text from GetString, and column 1 holds the value with one
            // decimal and " mm".
            gridData.Items[0, 0].Text = GetString("MinError");
            gridData.Items[1, 0].Text = m_Min.ToString(1) + " mm";

            gridData.Items[0, 1].Text = GetString("MaxError");
            gridData.Items[1, 1].Text = m_Max.ToString(1) + " mm";

            gridData.Items[0, 2].Text = GetString("MeanError");
            gridData.Items[1, 2].Text = m_Mean.ToString(1) + " mm";

            gridData.Items[0, 3].Text = GetString("X");
            gridData.Items[1, 3].Text = m_Transformation.Translation.X.ToString(1) + " mm";

            gridData.Items[0, 4].Text = GetString("Y");
            gridData.Items[1, 4].Text = m_Transformation.Translation.Y.ToString(1) + " mm";

            gridData.Items[0, 5].Text = GetString("Z");
            gridData.Items[1, 5].Text = m_Transformation.Translation.Z.ToString(1) + " mm";

            gridData.TpuInvalidate();


            // The handler is attached here, inside TpuActivate, rather than in the constructor.
            btnOK.OnEnter += btn_OnEnter;
            // btn_OnEnter reads this tag back, so every button wired to it needs a Buttons value
            // in Tag.
            btnOK.Tag = Buttons.OK;
            // Left and Right both point to the other button, so either key toggles between the
            // two.
            btnOK.TpuNavigateLeft = btnCancel.TabIndex;
            btnOK.TpuNavigateRight = btnCancel.TabIndex;

            btnCancel.OnEnter += btn_OnEnter;
            btnCancel.Tag = Buttons.Cancel;
            btnCancel.TpuNavigateLeft = btnOK.TabIndex;
            btnCancel.TpuNavigateRight = btnOK.TabIndex;
        }
        #endregion

        #region event functions
        void btn_OnEnter(Controls.TpuButton sender, TpuKeyEventArgs value)
        {
            // The cast throws if Tag does not hold a Buttons value.
            m_Result = (Buttons)sender.Tag;

            TpuFinishWindow();
        }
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
            // Only the designer container is disposed here; the controls themselves go through the
            // base Dispose.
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
            this.btnOK = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuButton();
            this.btnCancel = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuButton();
            this.gridData = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Alignment = System.Drawing.StringAlignment.Center;
            this.btnOK.DoubleBuffered = false;
            this.btnOK.LineAlignment = System.Drawing.StringAlignment.Center;
            this.btnOK.Location = new System.Drawing.Point(76, 129);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(64, 24);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "Ok";
            this.btnOK.Transparent = false;
            // 
            // btnCancel
            // 
            this.btnCancel.Alignment = System.Drawing.StringAlignment.Center;
            this.btnCancel.DoubleBuffered = false;
            this.btnCancel.LineAlignment = System.Drawing.StringAlignment.Center;
            this.btnCancel.Location = new System.Drawing.Point(148, 129);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(64, 24);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Transparent = false;
            // 
            // gridData
            // 
            this.gridData.BackColor = System.Drawing.Color.White;
            this.gridData.Background = System.Drawing.Color.White;
            this.gridData.Column = 0;
            this.gridData.ColumnsHeader = 0;
            this.gridData.DoubleBuffered = true;
            this.gridData.Location = new System.Drawing.Point(1, 0);
            this.gridData.Name = "gridItems";
            this.gridData.Row = 0;
            this.gridData.RowsHeader = 1;
            this.gridData.ScrollBars = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuScrollableControlBase.enumScrollBars.None;
            this.gridData.Size = new System.Drawing.Size(218, 122);
            this.gridData.TabIndex = 0;
            this.gridData.Transparent = false;
            this.gridData.WholeLineSelection = true;
            // 
            // TpuPopupTeachResult
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gridData);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Name = "TpuPopupTeachResult";
            this.Size = new System.Drawing.Size(220, 161);
            this.ResumeLayout(false);

        }

        #endregion
        #endregion
        private System.ComponentModel.IContainer components;
        private Controls.TpuButton btnOK;
        private Controls.TpuButton btnCancel;
        private Controls.TpuGrid gridData;
    }
}
