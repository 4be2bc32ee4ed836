using System;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.Data.Types;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.Data.Types
{
  /// <summary>
  /// Tool record split into its robhold, tframe and tload parts.
  /// </summary>
  class Tooldata : RapidType
  {
    #region data members
    @bool m_robhold;
    pose m_tframe;
    loaddata m_tload;
    #endregion

    #region properties
    /// <summary>
    /// Gets a value of robhold
    /// </summary>
    public @bool robhold
    {
      get { return m_robhold; }
    }
    /// <summary>
    /// Gets a value of tframe
    /// </summary>
    public pose tframe
    {
      get { return m_tframe; }
    }
    /// <summary>
    /// Gets a value of tload
    /// </summary>
    public loaddata tload
    {
      get { return m_tload; }
    }

    /// <summary>
    /// Gets the transformation of the tool
    /// </summary>
    public DRAVEVIO.Robotics.Paint.Math.Transformation Transformation
    {
      // Delegates to the tframe wrapper, so it follows that pose object and is not a copy taken at
      // construction.
      get
      {
        return m_tframe.Transformation;
      }
    }
    #endregion

    #region constructors
    /// <summary>
    /// Creates a new instance
    /// </summary>
    public Tooldata(RecordVariable value)
      : base(value)
    {
      // Each part wraps the field of the same name from the record passed in.
      m_robhold = new @bool(value["robhold"]);
      m_tframe = new pose(value["tframe"]);
      m_tload = new loaddata(value["tload"]);
    }
    #endregion

  }
}
