/*
 * Wraps a RAPID bool record, caching true only when its text equals "true" in any letter case, and
 * false for any other text.
 */
using System;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.Data.Types
{
	using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;

	internal class @bool : RapidType
	{
		private bool m_Value;

		public @bool( RecordVariable value )
			:
			base( value )
		{
			m_Value = ( value.Value.ToLower().Equals( "true" ) );
		}

		public bool Value
		{
			get { return m_Value; }
		}
	}
}
