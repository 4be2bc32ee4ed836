using System;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    /// <summary>
    /// Parameterless callback for work to run on the GUI thread.
    /// </summary>
    public delegate void GuiDelegate();

    /// <summary>
    /// Contract between the program editor and a view of a module's lines.
    /// </summary>
    public interface IRapidProgramView
    {
        /// <summary>
        /// Returns the complete set of lines that we're showing.
        /// </summary>
        /// <returns></returns>
        String[] GetLines();

        /// <summary>
        /// Notifies Editor that the model has been updated.
        /// </summary>
        event System.EventHandler ModelUpdated;

        /// <summary>
        /// Returns the module associated with these lines.
        /// </summary>
        Module Module { get; }

        /// <summary>
        /// Returns the task that this module resides in.
        /// </summary>
        Task Task { get; }

        /// <summary>
        /// Returns the location on the screen where the cursor is shown.
        /// </summary>
        TextRange Selection { get; }

        /// <summary>
        /// Tells the editor how many lines it can show.
        /// </summary>
        void SetVisibleLines(int numberOfLines);

        /// <summary>
        /// Returns the line number of the selected (cursor) line.
        /// </summary>
        int SelectedLine { get; }

        /// <summary>
        /// Returns the line number of the top line. (In a 5-line window showing from line 5-10, it would return 5)
        /// </summary>
        int TopLine { get; }

        /// <summary>
        /// Returns the number of lines that we can show for this file.
        /// </summary>
        int VisibleLines { get; }
    }
}
