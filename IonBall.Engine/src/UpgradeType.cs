/*
 * Identifies upgrade kinds; Grow is zero and so the default value.
 */
namespace IonBall.Engine
{
	public enum UpgradeType
	{
		Grow, 
		ShieldEnhancer,
		ForceProjection, 
		Power, 
		IonBall,
		ChainReaction,
		XPMultiplier,
		SecondChance,
		MutatorEnhancer
	}
}
