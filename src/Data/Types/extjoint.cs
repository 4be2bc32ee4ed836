/*
 * Wraps an extjoint record as six num wrappers, eax_a through eax_f, each built from the record
 * field of the same name.
 */
namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor.Data.Types
{
	using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
	internal class extjoint : RapidType
	{
		private num m_eax_a;
		private num m_eax_b;
		private num m_eax_c;
		private num m_eax_d;
		private num m_eax_e;
		private num m_eax_f;

		/// <summary>
		/// All six fields are read here, before the object is usable; a later SetFrom on any
		/// returned num writes straight back to its field of the record passed in.
		/// </summary>
		public extjoint( RecordVariable value )
			:
			base( value )
		{
			this.m_eax_a = new num( value[ "eax_a" ] );
			this.m_eax_b = new num( value[ "eax_b" ] );
			this.m_eax_c = new num( value[ "eax_c" ] );
			this.m_eax_d = new num( value[ "eax_d" ] );
			this.m_eax_e = new num( value[ "eax_e" ] );
			this.m_eax_f = new num( value[ "eax_f" ] );
		}

		public num eax_a
		{
			get { return this.m_eax_a; }
		}
		public num eax_b
		{
			get { return this.m_eax_b; }
		}
		public num eax_c
		{
			get { return this.m_eax_c; }
		}
		public num eax_d
		{
			get { return this.m_eax_d; }
		}
		public num eax_e
		{
			get { return this.m_eax_e; }
		}
		public num eax_f
		{
			get { return this.m_eax_f; }
		}
	}
}
