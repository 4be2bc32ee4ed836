/*
 * Base for the typed RAPID wrappers below; it keeps the RecordVariable that each one reads from
 * and that num writes values back to.
 */
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Math;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.Data.Types
{
	public abstract class RapidType
	{
		private RecordVariable m_RecordVariable;

		internal RapidType( RecordVariable value )
		{
			m_RecordVariable = value;
		}

		internal RecordVariable RecordVariable
		{
			get { return m_RecordVariable; }
		}
	}
}
