/*
 * Identifies projectile kinds; LaserShot is zero and so the default value.
 */
namespace IonBall.Engine
{
	public enum ProjectileType
	{
		LaserShot,
		GreenLaserShot,
		BigLaserShot,
		RedBall,
		GreenBall,
		SpiderWebBullet,
		DeathBlossom
	}
}
