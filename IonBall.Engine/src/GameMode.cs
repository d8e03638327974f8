/*
 * Names the game's modes; None is zero, so default(GameMode) is None.
 */
namespace IonBall.Engine
{
	public enum GameMode
	{
		None,
		LevelStart,
		Playing,
		NextLevel,
		Boss,
		WaitingForStartLevel
	}
}
