/*
 * Tags game objects by kind; Ball is zero and so the default.
 */
namespace IonBall.Engine
{
	public enum GameObjectType
	{
		Ball,
		Platform,
		Brick,
		Hazard,
		Boss,
		Mutator,
		Projectile
	}
}
