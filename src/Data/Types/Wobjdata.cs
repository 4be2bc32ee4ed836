using System;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.Data.Types;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.Data.Types
{
  /// <summary>
  /// Work object record split into its frames, flags and ufmec string.
  /// </summary>
  class Wobjdata : RapidType
  {
    #region data members
    pose m_uframe;
    pose m_oframe;
    @bool m_ufprog;
    @bool m_robhold;
    @string m_ufmec;
    #endregion

    #region properties
    /// <summary>
    /// Gets a value of uframe
    /// </summary>
    public pose uframe
    {
      get { return m_uframe; }
    }
    /// <summary>
    /// Gets a value of oframe
    /// </summary>
    public pose oframe
    {
      get { return m_oframe; }
    }
    /// <summary>
    /// Gets a value of ufprog
    /// </summary>
    public @bool ufprog
    {
      get { return m_ufprog; }
    }
    /// <summary>
    /// Gets a value of robhold
    /// </summary>
    public @bool robhold
    {
      get { return m_robhold; }
    }
    /// <summary>
    /// Gets a value of ufmec
    /// </summary>
    public @string ufmec
    {
      get { return m_ufmec; }
    }

    /// <summary>
    /// Gets the stored user frame as a transformation
    /// </summary>
    public DRAVEVIO.Robotics.Paint.Math.Transformation Transformation
    {
      get
      {
        return m_uframe.Transformation;
      }
    }
    #endregion

    #region constructors
    /// <summary>
    /// Creates a new instance
    /// </summary>
    public Wobjdata(RecordVariable value)
      : base(value)
    {
      // Each part wraps the field of the same name from the record passed in.
      m_uframe = new pose(value["uframe"]);
      m_oframe = new pose(value["oframe"]);
      m_ufprog = new @bool(value["ufprog"]);
      m_robhold = new @bool(value["robhold"]);
      m_ufmec = new @string(value["ufmec"]);
    }
    #endregion
  }
}
