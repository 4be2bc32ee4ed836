/*
 * Wraps a RAPID robot target record: the constructor reads its trans, rot, robconf and extax
 * fields into typed wrappers and builds one Transformation from the position vector and rotation.
 * SetFrom writes a new pose into that cached Transformation and into the trans and rot wrappers,
 * keeping the three in step.
 */
using System;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.Data.Types
{
  class robtarget : RapidType
  {
    pos m_trans;
    orient m_rot;
    confdata m_robconf;
    extjoint m_extax;
    DRAVEVIO.Robotics.Paint.Math.Transformation m_Transformation;

    public robtarget(RecordVariable value)
      : base(value)
    {
      m_trans = new pos(value["trans"]);
      m_rot = new orient(value["rot"]);
      m_robconf = new confdata(value["robconf"]);
      m_extax = new extjoint(value["extax"]);

      // Built once here; later changes go through SetFrom, which updates this same object in
      // place.
      m_Transformation = new DRAVEVIO.Robotics.Paint.Math.Transformation(m_trans.Vector, m_rot.Rotation, 1);
    }

    public pos trans
    {
      get { return m_trans; }
    }

    public orient rot
    {
      get { return m_rot; }
    }

    public confdata robconf
    {
      get { return m_robconf; }
    }

    public extjoint extax
    {
      get { return m_extax; }
    }

    public DRAVEVIO.Robotics.Paint.Math.Transformation Transformation
    {
      get { return m_Transformation; }
    }

    public void SetFrom(DRAVEVIO.Robotics.Paint.Math.Transformation transformation)
    {
      // robconf and extax keep the values read at construction.
      m_Transformation.SetFrom(transformation);
      m_trans.SetFrom(transformation.Translation);
      m_rot.SetFrom(transformation.Rotation);
    }
  }
}
