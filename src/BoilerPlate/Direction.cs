namespace FantasyLand.BoilerPlate
{
	/// <summary>Enum for representing directions</summary>
	/// <remarks>Layout modeled after digital pad, expecially numpad</remarks>
	public enum Direction : byte
	{
		/// <summary>
		/// Each value is its numpad digit, so None is the centre key 5.
		/// </summary>
		Up = 8,
		Down = 2,
		Left = 4,
		None = 5,
		Right = 6,
		NW = 7,
		NE = 9,
		SW = 1,
		SE = 3,
		/// <summary>
		/// Two steps right and left.
		/// </summary>
		Right2 = 66,
		Left2 = 44,
	}
}
