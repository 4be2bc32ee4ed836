/*
 * Wraps a position record as x, y and z num wrappers plus a Vector made from their values, both
 * updated together through SetFrom.
 */
namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.Data.Types
{
	using DRAVEVIO.Robotics.Paint.Math;
	using DRAVEVIO.Robotics.Paint.Convert;
	using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;

	internal class pos : RapidType
	{
		private num m_x;
		private num m_y;
		private num m_z;
		private Vector m_Vector;

		public pos( RecordVariable value )
			:
			base( value )
		{
			this.m_x = new num( value[ "x" ] );
			this.m_y = new num( value[ "y" ] );
			this.m_z = new num( value[ "z" ] );
			// The Vector is built once here; a direct write through x, y or z leaves it as it was.
			this.m_Vector = new Vector( this.x.Value, this.y.Value, this.z.Value );
		}

		public Vector Vector
		{
			get { return this.m_Vector; }
		}

		public num x
		{
			get { return this.m_x; }
		}
		public num y
		{
			get { return this.m_y; }
		}
		public num z
		{
			get { return this.m_z; }
		}

		public void SetFrom( Vector vector )
		{
			m_Vector.SetFrom( vector );

			// Only changed coordinates reach the record, since num.SetFrom skips equal values.
			m_x.SetFrom( vector.X );
			m_y.SetFrom( vector.Y );
			m_z.SetFrom( vector.Z );
		}
	}
}
