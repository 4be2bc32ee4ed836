namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    using DRAVEVIO.Robotics.Paint.TPU.Controls;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class TpuWndDataBrowser : TpuWindowBaseRobot
    {
        private IContainer components = null;
        private TpuRectangle tpuRectangle;
        private TpuLabel lblType;
        private TpuGrid gridData;
        private TpuLabel lblDataTypeValue;

        private void InitializeComponent()
        {
            //Suspend layout before settings!
            this.SuspendLayout();


            this.tpuRectangle = new TpuRectangle();
            this.lblType = new TpuLabel();
            this.gridData = new TpuGrid();
            this.lblDataTypeValue = new TpuLabel();

            // 
            // tpuRectangle
            // 
            this.tpuRectangle.BackColor = System.Drawing.Color.White;
            this.tpuRectangle.Color = System.Drawing.Color.Black;
            ((DRAVEVIO.Robotics.Paint.TPU.TpuControlBase)(this.tpuRectangle)).DoubleBuffered = false;
            this.tpuRectangle.Font = new System.Drawing.Font("Tahoma", 10F);
            this.tpuRectangle.Location = new System.Drawing.Point(3, 3);
            this.tpuRectangle.Name = "tpuRectangle";
            this.tpuRectangle.Size = new System.Drawing.Size(314, 38);
            this.tpuRectangle.Style = DRAVEVIO.Robotics.Paint.TPU.Controls.RectangleStyle.Around;
            this.tpuRectangle.TabIndex = 0;
            ((DRAVEVIO.Robotics.Paint.TPU.TpuControlBase)(this.tpuRectangle)).Transparent = true;
            // 
            // lblType
            // 
            this.lblType.Alignment = System.Drawing.StringAlignment.Near;
            this.lblType.BackColor = System.Drawing.Color.White;
            ((DRAVEVIO.Robotics.Paint.TPU.TpuControlBase)(this.lblType)).BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            ((DRAVEVIO.Robotics.Paint.TPU.TpuControlBase)(this.lblType)).DoubleBuffered = false;
            this.lblType.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblType.LineAlignment = System.Drawing.StringAlignment.Near;
            this.lblType.Location = new System.Drawing.Point(11, 13);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(68, 19);
            this.lblType.TabIndex = 2;
            this.lblType.Text = "Data type:";
            ((DRAVEVIO.Robotics.Paint.TPU.TpuControlBase)(this.lblType)).Transparent = true;
            // 
            // gridData
            // 
            this.gridData.BackColor = System.Drawing.Color.White;
            this.gridData.Background = System.Drawing.Color.White;
            this.gridData.Column = 0;
            this.gridData.ColumnsHeader = 0;
            ((TpuControlBase)(this.gridData)).DoubleBuffered = true;
            this.gridData.Font = new System.Drawing.Font("Tahoma", 10F);
            this.gridData.Location = new System.Drawing.Point(3, 47);
            this.gridData.Name = "gridData";
            this.gridData.Row = 0;
            this.gridData.RowsHeader = 1;
            this.gridData.ScrollBars = ((TpuScrollableControlBase.enumScrollBars)(TpuScrollableControlBase.enumScrollBars.None));
            this.gridData.Size = new System.Drawing.Size(314, 142);
            this.gridData.TabIndex = 3;
            ((TpuControlBase)(this.gridData)).Transparent = false;
            this.gridData.WholeLineSelection = true;
            this.gridData.OnEnter += new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid.TpuGrid_OnEnter(this.gridData_OnEnter);
            this.gridData.OnCursorChanged += new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuGrid.TpuGrid_OnCursorChanged(this.gridData_OnCursorChanged);
            // 
            // lblDataTypeValue
            // 
            this.lblDataTypeValue.Alignment = System.Drawing.StringAlignment.Near;
            this.lblDataTypeValue.BackColor = System.Drawing.Color.White;
            ((DRAVEVIO.Robotics.Paint.TPU.TpuControlBase)(this.lblDataTypeValue)).BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            ((DRAVEVIO.Robotics.Paint.TPU.TpuControlBase)(this.lblDataTypeValue)).DoubleBuffered = false;
            this.lblDataTypeValue.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblDataTypeValue.LineAlignment = System.Drawing.StringAlignment.Near;
            this.lblDataTypeValue.Location = new System.Drawing.Point(85, 13);
            this.lblDataTypeValue.Name = "lblDataTypeValue";
            this.lblDataTypeValue.Size = new System.Drawing.Size(224, 19);
            this.lblDataTypeValue.TabIndex = 2;
            ((DRAVEVIO.Robotics.Paint.TPU.TpuControlBase)(this.lblDataTypeValue)).Transparent = true;


            //
            // TpuWndDataBrowser
            //            
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.gridData);
            this.Controls.Add(this.lblDataTypeValue);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.tpuRectangle);
            this.Name = "TpuWndDataBrowser";            
            this.Size = new System.Drawing.Size(320, 192);      
           
            //Resume Layout in the end of init.
            this.ResumeLayout(false);
        }
    }
}
