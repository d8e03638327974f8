/*
 * Two platform placements; normal is zero, so an unset value reads normal.
 */
namespace IonBall.Engine
{
	public enum PlatformPosition
	{
		normal,
		elevated
	}
}
