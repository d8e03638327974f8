/*
 * A pickup falls from a base position at a random speed and shows the texture named after its
 * mutator type. Reset returns it to the base position at 0.8 alpha and draws a new speed only on
 * activation. Update drops it each frame until it passes the bottom of the play area.
 */
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
	public class IBMutator : IBObject
	{
		Vector2 m_BasePosition;
		float m_DropSpeed;
		Mutator m_MutatorType;
		
		
		// Default texture key, when no mutator is set
		public IBMutator() : base("ClearStage")
		{
		}
		
		public Mutator MutatorType
		{
			get { return m_MutatorType; }
			internal set
			{
				m_MutatorType = value;
				switch (m_MutatorType)
				{
					case Mutator.ClearStage:
						TextureKey = "ClearStage";
						break;

					case Mutator.EnergyBar:
						TextureKey = "EnergyBar";
						break;

					case Mutator.ExplosiveBall:
						TextureKey = "ExplosiveBall";
						break;

					case Mutator.ExtraBat:
						TextureKey = "ExtraBat";
						break;

					case Mutator.FastBall:
						TextureKey = "FastBall";
						break;

					case Mutator.LoseLife:
						TextureKey = "LoseLife";
						break;

					case Mutator.MultiBall:
						TextureKey = "MultiBall";
						break;

					case Mutator.SlowBall:
						TextureKey = "SlowBall";
						break;
						
					case Mutator.SmallBatMutator:
						TextureKey = "SmallBatMutator";
						break;
						
					case Mutator.StickyBatMutator:
						TextureKey = "StickyBatMutator";
						break;
				}
			}
		}
		
		/// <summary>
		/// Takes effect at the next Reset, which copies it into the position.
		/// </summary>
		internal void SetBasePosition(Vector2 position)
		{
			m_BasePosition = position;
		}
		
		internal override void Reset (bool activated)
		{
			base.Reset (activated);
			
			Alpha = 0.8f;
			position = m_BasePosition;
			
			// A deactivating reset keeps the previous drop speed.
			if (activated)
				m_DropSpeed = RandomHelper.GetRandomFloat(IBGlobal.MutatorDropSpeedMin, IBGlobal.MutatorDropSpeedMax);
		}
		
		internal override void Update (double elapsed)
		{
			base.Update (elapsed);
			
			if (Active)
			{
				// Do mutator update
				position.Y += m_DropSpeed * (float)elapsed;
				// Once it leaves the play area it is reset with false; otherwise the move is
				// announced.
				if (Position.Y > IBGlobal.PlayArea.Bottom)
				{
					Reset(false);
				}
				else
					EventManager.OnObjectMoved(new EventManager.IBEventArgs(this));
			}
		}
	}
}
