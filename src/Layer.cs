namespace FantasyLand
{
	/// <summary>
	/// Draw layers in ascending numeric order, from background through level to foreground.
	/// </summary>
	public enum Layer : int
	{
		Background3 = 0,
		Background2,
		Background1,
		Background,
		Level,
		Foreground3,
		Foreground2,
		Foreground1,
		Foreground,
		Things,
	};
}
