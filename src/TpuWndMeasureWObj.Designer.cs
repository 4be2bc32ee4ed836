using DRAVEVIO.Robotics.Paint.TPU.Controls;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    partial class TpuWndMeasureWObj 
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private TpuRectangle rectMeasureWObj;
        private TpuGrid gridPoints;
        private TpuCheckbox cbUser;
        private TpuCheckbox cbObject;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.rectMeasureWObj = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuRectangle();
            this.gridPoints = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid();
            this.cbUser = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuCheckbox();
            this.cbObject = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuCheckbox();
            this.SuspendLayout();
            // 
            // rectMeasureWObj
            // 
            this.rectMeasureWObj.BackColor = System.Drawing.Color.WhiteSmoke;
            this.rectMeasureWObj.Color = System.Drawing.Color.Black;
            this.rectMeasureWObj.DoubleBuffered = false;
            this.rectMeasureWObj.Location = new System.Drawing.Point(3, 3);
            this.rectMeasureWObj.Name = "rectMeasureWObj";
            this.rectMeasureWObj.Size = new System.Drawing.Size(314, 186);
            this.rectMeasureWObj.Style = DRAVEVIO.Robotics.Paint.TPU.Controls.RectangleStyle.Rectangle;
            this.rectMeasureWObj.TabIndex = 0;
            this.rectMeasureWObj.Transparent = true;
            // 
            // gridPoints
            // 
            this.gridPoints.Background = System.Drawing.Color.White;
            this.gridPoints.Column = 0;
            this.gridPoints.ColumnsHeader = 0;
            this.gridPoints.DoubleBuffered = true;
            this.gridPoints.Location = new System.Drawing.Point(6, 69);
            this.gridPoints.Name = "gridPoints";
            this.gridPoints.Row = 0;
            this.gridPoints.RowsHeader = 1;
            this.gridPoints.Size = new System.Drawing.Size(308, 117);
            this.gridPoints.TabIndex = 3;
            this.gridPoints.WholeLineSelection = true;
            // 
            // cbUser
            // 
            this.cbUser.BackColor = System.Drawing.Color.White;
            this.cbUser.Checked = true;
            this.cbUser.DoubleBuffered = false;
            this.cbUser.Location = new System.Drawing.Point(6, 28);
            this.cbUser.Name = "cbUser";
            this.cbUser.Size = new System.Drawing.Size(308, 20);
            this.cbUser.TabIndex = 1;
            this.cbUser.Text = "User Frame";
            this.cbUser.TextAlign = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuCheckbox.TextAlignment.MiddleLeft;
            this.cbUser.CheckChanged += new DRAVEVIO.Robotics.Paint.Handler<DRAVEVIO.Robotics.Paint.TPU.Controls.TpuCheckbox,bool>(this.cbUser_CheckChanged);
            // 
            // cbObject
            // 
            this.cbObject.BackColor = System.Drawing.Color.White;
            this.cbObject.Checked = false;
            this.cbObject.DoubleBuffered = false;
            this.cbObject.Location = new System.Drawing.Point(6, 48);
            this.cbObject.Name = "cbObject";
            this.cbObject.Size = new System.Drawing.Size(308, 20);
            this.cbObject.TabIndex = 2;
            this.cbObject.Text = "Object Frame";
            this.cbObject.TextAlign = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuCheckbox.TextAlignment.MiddleLeft;
            this.cbObject.CheckChanged += new DRAVEVIO.Robotics.Paint.Handler<DRAVEVIO.Robotics.Paint.TPU.Controls.TpuCheckbox,bool>(this.cbObject_CheckChanged);
            // 
            // TpuWndMeasureWObj
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.cbObject);
            this.Controls.Add(this.cbUser);
            this.Controls.Add(this.gridPoints);
            this.Controls.Add(this.rectMeasureWObj);
            this.Name = "TpuWndMeasureWObj";
            this.Size = new System.Drawing.Size(320, 192);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
