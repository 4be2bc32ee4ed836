using System;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    /// <summary>
    /// Represents a function call issued on a Rapid Program to replace a line using text
    /// </summary>
    public class Replace : CommandBase
    {
        /// <summary>
        /// Status code returned by RapidProgram.Replace when the content was changed; any other
        /// result counts as failure.
        /// </summary>
        private const uint ContentModified = (uint)RobReturnCodes.Ok;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the replace command
        /// </summary>
        /// <param name="rapidProgram"></param>
        /// <param name="text"></param>
        public Replace(RapidProgram rapidProgram, string text)
        {
            this.RapidProgram = rapidProgram;
            this.Text = text;
            this.Name = this.GetType().ToString();
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets program associated with replace command
        /// </summary>
        public RapidProgram RapidProgram { get; private set; }
        /// <summary>
        /// Gets text associated with replace command
        /// </summary>
        public string Text { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Replaces the text in the program
        /// </summary>
        /// <returns></returns>
        public override bool Execute()
        {
            this.Result = this.RapidProgram.Replace(this.Text);
            // Result keeps the raw status so callers can inspect why a replace did not succeed.
            return (this.Result == ContentModified);
        }

        /// <summary>
        /// The query mode argument is not used; this behaves like Execute().
        /// </summary>
        public bool Execute(RobQueryMode robQueryMode)
        {
            this.Result = this.RapidProgram.Replace(this.Text);
            return (this.Result == ContentModified);
        }

        #endregion Methods
    }
}
