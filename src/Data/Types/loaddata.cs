/*
 * Wraps a loaddata record: mass and the three inertia values become num wrappers, the centre point
 * a pos and the orientation an orient, all read once in the constructor.
 */
namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.Data.Types
{
	using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
	internal class loaddata : RapidType
	{
		private num m_mass;
		private pos m_cog;
		private orient m_aom;
		private num m_ix;
		private num m_iy;
		private num m_iz;

		public loaddata( RecordVariable value )
			:
			base( value )
		{
			// mass
			this.m_mass = new num( value[ "mass" ] );

			// cog
			this.m_cog = new pos( value[ "cog" ] );

			// aom
			this.m_aom = new orient( value[ "aom" ] );

			// ix
			this.m_ix = new num( value[ "ix" ] );
			// iy and iz follow the same pattern as ix, each reading the field with the matching
			// name.
			this.m_iy = new num( value[ "iy" ] );
			this.m_iz = new num( value[ "iz" ] );
		}

		public num mass
		{
			get { return this.m_mass; }
		}
		public pos cog
		{
			get { return this.m_cog; }
		}
		public orient aom
		{
			get { return this.m_aom; }
		}
		public num ix
		{
			get { return this.m_ix; }
		}
		public num iy
		{
			get { return this.m_iy; }
		}
		public num iz
		{
			get { return this.m_iz; }
		}
	}
}
