/*
 * A window that lists the RAPID tasks in a two-column grid of name and execution state and lets
 * the user pick one with Enter. TpuInitializeData returns the controller's task list, and
 * TpuInitializeDataFinished adds one row per task from a task list passed as data, keeping each
 * Task in the first cell's Tag. Enter on a task row stores that task in Selection, sets
 * DialogResult to OK and closes the window; otherwise DialogResult stays Cancel. Activation builds
 * the header row and subscribes to Enter, and deactivation undoes both, so repeated activation
 * does not register the handler twice.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using Task = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    public class TpuWndSelectTask : TpuWindowBaseRobot
    {
        Task _selection;

        public TpuWndSelectTask()
        {
            InitializeComponent();
            // Stays Cancel unless a task row is chosen with Enter.
            DialogResult = TPU.DialogResult.Cancel;
        }

        public DialogResult DialogResult { get; private set; }


        /// <summary>
        /// Null until a task has been chosen.
        /// </summary>
        public Task Selection
        {
            get
            {
                return _selection;
            }
        }

        #region TPU Handling

        protected override void TpuActivate()
        {
            base.TpuActivate();

            gridTasks.Items.Clear();
            // Two columns and one row, which is the header row filled just below.
            gridTasks.SetSize( 2, 1 );
            gridTasks.Items[ 0, 0 ].Text = GetString( "Title.Name" );
            gridTasks.Items[ 1, 0 ].Text = GetString( "Title.State" );
            // Each column gets half the client width; a 320-pixel-wide window gives 160 pixels per
            // column.
            gridTasks.Items.GetColumnInfo( 0 ).Width = ClientSize.Width >> 1;
            gridTasks.Items.GetColumnInfo( 1 ).Width = ClientSize.Width >> 1;
            // Paired with the unsubscribe in TpuDeactivate.
            gridTasks.OnEnter += gridTasks_OnEnter;
        }

        protected override void TpuDeactivate()
        {
            base.TpuDeactivate();

            gridTasks.OnEnter -= gridTasks_OnEnter;
            // Removes the header and task rows; the next activation rebuilds the header.
            gridTasks.Items.Clear();
        }


        protected override void TpuInitializeDataFinished(object data)
        {
            base.TpuInitializeDataFinished(data);

            try
            {
                IList<Task> tasks = data as IList<Task>;
                if (tasks != null)
                {
                    // Rows are only added once the two-column layout from TpuActivate is in place.
                    if (gridTasks.Items.Columns < 2)
                    {
                        return;
                    }
                    int nRow;
                    foreach (Task task in tasks)
                    {
                        // The new row is the last one, so its index is the row count minus one.
                        nRow = gridTasks.Items.AddRow() - 1;

                        gridTasks.Items[0, nRow].Text = task.Name;
                        // Read back by gridTasks_OnEnter to find which task the row stands for.
                        gridTasks.Items[0, nRow].Tag = task;
                        // The execution state is shown through its resource string.
                        gridTasks.Items[1, nRow].Text = RobotResources.GetString(task.ExecutionState);
                    }
                    gridTasks.Invalidate();
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        protected override object TpuInitializeData()
        {
            base.TpuInitializeData();

            // The task list returned here is what the rows are built from.
            return Controller.Rapid.Tasks;
        }

        #endregion

        #region Event Handling

        void gridTasks_OnEnter()
        {
            // Yields null if the current row carries no task tag, such as the header row before
            // the tasks are listed; Enter then chooses nothing.
            _selection = gridTasks.Items[0, gridTasks.Row].Tag as Task;
            if (_selection == null)
                return;
            DialogResult = TPU.DialogResult.OK;
            TpuFinishWindow();
        }

        #endregion


        #region TPU

        #region TPU Internal

        /// <summary>
        /// Disposes the designer component container, when one exists, along with the window.
        /// </summary>
        protected override
        void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #endregion

        #region TPU Variabels

        private System.ComponentModel.IContainer components;
        private Controls.TpuGrid gridTasks;

        #endregion

        #region TPU Code

        /// <summary>
        /// Builds the grid; RowsHeader is 1, so the first row is treated as the header and task
        /// rows follow it.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridTasks = new TPU.Controls.TpuGrid();
            this.SuspendLayout();
            // 
            // gridTasks
            // 
            this.gridTasks.Background = System.Drawing.Color.White;
            this.gridTasks.Column = 0;
            this.gridTasks.ColumnsHeader = 0;
            this.gridTasks.DoubleBuffered = true;
            this.gridTasks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridTasks.Location = new System.Drawing.Point(0, 0);
            this.gridTasks.Name = "gridTasks";
            this.gridTasks.Row = 0;
            this.gridTasks.RowsHeader = 1;
            this.gridTasks.ScrollBars = TPU.Controls.TpuScrollableControlBase.enumScrollBars.Both;
            this.gridTasks.Size = new System.Drawing.Size(320, 192);
            this.gridTasks.TabIndex = 0;
            this.gridTasks.Text = "";
            this.gridTasks.Transparent = false;
            this.gridTasks.WholeLineSelection = true;
            // 
            // TpuWndSelectTask
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.gridTasks);
            this.Name = "TpuWndSelectTask";
            this.Size = new System.Drawing.Size(320, 192);
            this.ResumeLayout(false);

        }

        #endregion

        #endregion
    }
}
