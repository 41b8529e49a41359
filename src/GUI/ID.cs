/*
 * Pairs an owner number with an index as a value key that is compared, hashed and printed by both
 * fields.
 */
namespace thaums.GUI {

	internal struct ID {

		public int Owner;
		public int Index;

		public ID(int owner, int index) {
			Owner = owner;
			Index = index;
		}

		public static bool operator ==(ID left, ID right) { return left.Owner == right.Owner && left.Index == right.Index; }
		public static bool operator !=(ID left, ID right) { return !(left == right); }
		public override bool Equals(object that) { return Owner == ((ID) that).Owner && Index == ((ID) that).Index; }
		/// <summary>
		/// XOR makes swapped pairs collide: 1:2 and 2:1 both hash to 3.
		/// </summary>
		public override int GetHashCode() { return Owner ^ Index; }
		public override string ToString() { return string.Format("{0}:{1}", Owner, Index); } 
	}
}
