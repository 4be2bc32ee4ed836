/*
 * Wraps a pose record, reading its trans field as a pos and its rot field as an orient, and
 * converts to and from a Transformation.
 */
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Math;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.Data.Types
{
	internal class pose : RapidType
	{
		private pos m_trans;
		private orient m_orient;

		public pose( RecordVariable value )
			:
			base( value )
		{
			m_trans = new pos( value[ "trans" ] );
			m_orient = new orient( value[ "rot" ] );
		}

		public pos trans
		{
			get { return m_trans; }
		}

		public orient orient
		{
			get { return m_orient; }
		}

		public Transformation Transformation
		{
			// A new Transformation is made on each read, from the cached Vector and Rotation.
			get { return new Transformation( this.trans.Vector, this.orient.Rotation ); }
		}

		public void SetFrom( Transformation transformation )
		{
			// Translation is written before rotation, and each side writes only its changed
			// components.
			m_trans.SetFrom( transformation.Translation );
			m_orient.SetFrom( transformation.Rotation );
		}
	}
}
