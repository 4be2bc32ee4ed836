/*
 * Wraps a confdata record by reading its cf1, cf4, cf6 and cfx fields into num wrappers once, at
 * construction; each getter returns that same wrapper, so a write through it reaches the record.
 */
namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.Data.Types
{
	using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
	internal class confdata : RapidType
	{
		private num m_cf1;
		private num m_cf4;
		private num m_cf6;
		private num m_cfx;

		public confdata( RecordVariable value )
			:
			base( value )
		{
			this.m_cf1 = new num( value[ "cf1" ] );
			this.m_cf4 = new num( value[ "cf4" ] );
			this.m_cf6 = new num( value[ "cf6" ] );
			this.m_cfx = new num( value[ "cfx" ] );
		}

		public num cf1
		{
			get { return this.m_cf1; }
		}
		public num cf4
		{
			get { return this.m_cf4; }
		}
		public num cf6
		{
			get { return this.m_cf6; }
		}
		public num cfx
		{
			get { return this.m_cfx; }
		}
	}
}
