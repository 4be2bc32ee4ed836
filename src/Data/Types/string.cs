/*
 * Holds the text of a RAPID string record, read from the record's Value once at construction.
 */
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.Data.Types
{
  class @string : RapidType
  {
    string m_Value;
    public @string(RecordVariable value)
      : base(value)
    {
      m_Value = value.Value;
    }
    public string Value
    {
      get { return m_Value; }
    }
  }
}
