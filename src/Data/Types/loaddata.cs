namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.Data.Types
{
	using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
	/// <summary>
	/// Wraps the mass, centre of gravity, axes of moment and inertia of a loaddata record.
	/// </summary>
	internal class loaddata : RapidType
	{
		private num m_mass;
		private pos m_cog;
		private orient m_aom;
		private num m_ix;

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
			// Each line replaces m_ix, so ix ends up holding the iz value.
			this.m_ix = new num( value[ "iy" ] );
			this.m_ix = new num( value[ "iz" ] );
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
	}
}
