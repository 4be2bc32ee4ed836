/*
 * Wraps a quaternion record as four num wrappers plus a Rotation built from their values; SetFrom
 * is the path that keeps the Rotation and the record fields in step.
 */
namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.Data.Types
{
	using DRAVEVIO.Robotics.Paint.Math;
	using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;

	internal class orient : RapidType
	{
		private num m_q1;
		private num m_q2;
		private num m_q3;
		private num m_q4;
		private Rotation m_Rotation;

		public orient( RecordVariable value )
			:
			base( value )
		{
			this.m_q1 = new num( value[ "q1" ] );
			this.m_q2 = new num( value[ "q2" ] );
			this.m_q3 = new num( value[ "q3" ] );
			this.m_q4 = new num( value[ "q4" ] );

			// The Rotation is built only once, here; a write made directly through q1 to q4 does
			// not change it.
			this.m_Rotation = new Rotation( this.m_q1.Value, this.m_q2.Value, this.m_q3.Value, this.m_q4.Value );
		}

		public Rotation Rotation
		{
			get { return m_Rotation; }
		}

		public num q1
		{
			get { return m_q1; }
		}

		public num q2
		{
			get { return m_q2; }
		}

		public num q3
		{
			get { return m_q3; }
		}

		public num q4
		{
			get { return m_q4; }
		}

		public void SetFrom( Rotation rotation )
		{
			m_Rotation.SetFrom( rotation );

			double q1;
			double q2;
			double q3;
			double q4;

			// Each component then goes through num.SetFrom, so only components whose value changed
			// are written to the record.
			rotation.Get( out q1, out q2, out q3, out q4 );

			m_q1.SetFrom( q1 );
			m_q2.SetFrom( q2 );
			m_q3.SetFrom( q3 );
			m_q4.SetFrom( q4 );
		}
	}
}
