/*
 * Lists the coordinate spaces something can be rendered in.
 */
namespace FantasyLand.BoilerPlate
{
	public enum RenderSpace
	{
		CameraBackground,
		CameraLevel,
		CameraForeground,
		Screen,
	}
}
