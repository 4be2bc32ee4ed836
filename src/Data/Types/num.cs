/*
 * Wraps a RAPID num record, caching its text as a double and writing changed values back to the
 * record as text.
 */
using System;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.Data.Types
{
	using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;

	internal class num : RapidType
	{
		private double m_Value;

		public num( RecordVariable value )
			:
			base( value )
		{
			m_Value = Convert.Convert.ToDouble( value.Value );
		}

		public double Value
		{
			get { return m_Value; }
		}

		public void SetFrom( double value )
		{
			// An equal value skips the write; the record is updated before the cache, so if that
			// write throws, Value keeps its old number.
			if ( m_Value == value )
				return;

			RecordVariable.Value = Convert.Convert.ToString( value );
			m_Value = value;
		}
	}
}
