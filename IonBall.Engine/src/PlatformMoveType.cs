/*
 * Names the platform movement schemes; Touch is zero and so the default.
 */
namespace IonBall.Engine
{
	public enum PlatformMoveType
	{
		Touch,
		Slide, 
		Accelerometer
	}
}
