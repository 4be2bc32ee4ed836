/*
 * Command that deletes a RAPID program and reports success by comparing the returned code with the
 * Ok return code; the raw code stays in Result for callers to inspect.
 */
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Editor;

using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.Data;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint;


namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
  public class Delete : CommandBase
  {
    private const uint RobReturnSuccess = (uint)RobReturnCodes.Ok;

    public Delete(RapidProgram rapidProgram)
    {
      RapidProgram = rapidProgram;
      // Name becomes the full type name of the runtime class.
      Name = this.GetType().ToString();
    }

    public RapidProgram RapidProgram
    {
      get;
      private set;
    }

    public override bool Execute()
    {
      Result = RapidProgram.Delete();
      return Result == RobReturnSuccess;
    }

    /// <summary>
    /// Same as Execute, but passes the caller's query mode on to the delete.
    /// </summary>
    public bool Execute(RobQueryMode robQueryMode)
    {
      Result = RapidProgram.Delete(robQueryMode);
      return Result == RobReturnSuccess;
    }
  }
}
