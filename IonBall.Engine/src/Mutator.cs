/*
 * Lists mutator effects; None is zero, so it is the default value.
 */
namespace IonBall.Engine
{
	public enum Mutator
	{
		None,
		ClearStage, 
		EnergyBar, 
		ExplosiveBall, 
		ExtraBat, 
		FastBall,
		LoseLife,
		MultiBall, 
		SlowBall,
		SmallBatMutator,
		StickyBatMutator
	}
}
