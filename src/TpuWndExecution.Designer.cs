namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
  partial class TpuWndExecution
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
      this.tpuRapidProgramViewer = new DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.TpuRapidProgramViewer();
      this.tpuRapidProgramSidePanel = new DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.TpuRapidProgramSidePanel();
      this.lblTask = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
      this.lblSpeed = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
      this.tpuRectangle = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuRectangle();
      this.lblTaskName = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
      this.lblSpeedValue = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
      this.SuspendLayout();
      // 
      // tpuRapidProgramViewer
      // 
      this.tpuRapidProgramViewer.Anchor = System.Windows.Forms.AnchorStyles.Left;
      this.tpuRapidProgramViewer.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
      this.tpuRapidProgramViewer.FontSize = 10F;
      this.tpuRapidProgramViewer.Location = new System.Drawing.Point(32, 21);
      this.tpuRapidProgramViewer.Name = "tpuRapidProgramViewer";
      this.tpuRapidProgramViewer.Size = new System.Drawing.Size(288, 171);
      this.tpuRapidProgramViewer.TabIndex = 2;
      // 
      // tpuRapidProgramSidePanel
      // 
      this.tpuRapidProgramSidePanel.Anchor = System.Windows.Forms.AnchorStyles.Left;
      this.tpuRapidProgramSidePanel.BackColor = System.Drawing.Color.WhiteSmoke;
      this.tpuRapidProgramSidePanel.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
      this.tpuRapidProgramSidePanel.FontSize = 10F;
      this.tpuRapidProgramSidePanel.Location = new System.Drawing.Point(0, 21);
      this.tpuRapidProgramSidePanel.Name = "tpuRapidProgramSidePanel";
      this.tpuRapidProgramSidePanel.Size = new System.Drawing.Size(32, 171);
      this.tpuRapidProgramSidePanel.TabIndex = 1;
      // 
      // lblTask
      // 
      this.lblTask.Alignment = System.Drawing.StringAlignment.Near;
      this.lblTask.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
      this.lblTask.DoubleBuffered = true;
      this.lblTask.Font = new System.Drawing.Font("Tahoma", 10F);
      this.lblTask.LineAlignment = System.Drawing.StringAlignment.Center;
      this.lblTask.Location = new System.Drawing.Point(4, 2);
      this.lblTask.Name = "lblTask";
      this.lblTask.Size = new System.Drawing.Size(39, 16);
      this.lblTask.TabIndex = 0;
      this.lblTask.Text = "Task:";
      this.lblTask.Transparent = true;
      // 
      // lblSpeed
      // 
      this.lblSpeed.Alignment = System.Drawing.StringAlignment.Far;
      this.lblSpeed.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
      this.lblSpeed.DoubleBuffered = true;
      this.lblSpeed.LineAlignment = System.Drawing.StringAlignment.Center;
      this.lblSpeed.Location = new System.Drawing.Point(225, 2);
      this.lblSpeed.Name = "lblSpeed";
      this.lblSpeed.Size = new System.Drawing.Size(48, 16);
      this.lblSpeed.TabIndex = 2;
      this.lblSpeed.Text = "Speed:";
      this.lblSpeed.Transparent = true;
      // 
      // tpuRectangle
      // 
      this.tpuRectangle.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
      this.tpuRectangle.Color = System.Drawing.Color.Black;
      this.tpuRectangle.DoubleBuffered = true;
      this.tpuRectangle.Location = new System.Drawing.Point(0, 20);
      this.tpuRectangle.Name = "tpuRectangle";
      this.tpuRectangle.Size = new System.Drawing.Size(320, 10);
      this.tpuRectangle.Style = DRAVEVIO.Robotics.Paint.TPU.Controls.RectangleStyle.LineBot;
      this.tpuRectangle.TabIndex = 4;
      this.tpuRectangle.Transparent = true;
      // 
      // lblTaskName
      // 
      this.lblTaskName.Alignment = System.Drawing.StringAlignment.Near;
      this.lblTaskName.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
      this.lblTaskName.DoubleBuffered = true;
      this.lblTaskName.LineAlignment = System.Drawing.StringAlignment.Center;
      this.lblTaskName.Location = new System.Drawing.Point(49, 2);
      this.lblTaskName.Name = "lblTaskName";
      this.lblTaskName.Size = new System.Drawing.Size(181, 16);
      this.lblTaskName.TabIndex = 1;
      this.lblTaskName.Transparent = true;
      // 
      // lblSpeedValue
      // 
      this.lblSpeedValue.Alignment = System.Drawing.StringAlignment.Far;
      this.lblSpeedValue.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
      this.lblSpeedValue.DoubleBuffered = true;
      this.lblSpeedValue.LineAlignment = System.Drawing.StringAlignment.Center;
      this.lblSpeedValue.Location = new System.Drawing.Point(279, 2);
      this.lblSpeedValue.Name = "lblSpeedValue";
      this.lblSpeedValue.Size = new System.Drawing.Size(38, 16);
      this.lblSpeedValue.TabIndex = 3;
      this.lblSpeedValue.Transparent = true;
      // 
      // TpuWndExecution
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.lblSpeedValue);
      this.Controls.Add(this.lblSpeed);
      this.Controls.Add(this.lblTaskName);
      this.Controls.Add(this.lblTask);
      this.Controls.Add(this.tpuRapidProgramViewer);
      this.Controls.Add(this.tpuRapidProgramSidePanel);
      this.Controls.Add(this.tpuRectangle);
      this.Name = "TpuWndExecution";
      this.Size = new System.Drawing.Size(320, 192);
      this.ResumeLayout(false);

    }

    #endregion

    private TpuRapidProgramSidePanel tpuRapidProgramSidePanel;
    private TpuRapidProgramViewer tpuRapidProgramViewer;
    private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel lblTask;
    private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel lblSpeed;
    private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuRectangle tpuRectangle;
    private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel lblTaskName;
    private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel lblSpeedValue;
  }
}
