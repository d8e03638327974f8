/*
 * A ball rides the platform while Stuck and starts moving once ReleaseBall launches it upward.
 * Update advances X and then Y, raising a moved event after each axis. DoCollision bounces the
 * ball on the reported axis and counts wall and platform bounces in GameInfo. A speed change
 * rescales the current velocity by the ratio of the speed caps, and state and speed together pick
 * the texture and trail keys, while the tail rotation eases toward the direction of travel.
 */
using System;
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
	public class IBBall : IBObject
	{
		/// <summary>
		/// Starts Stuck, so a new ball waits on the platform until it is released.
		/// </summary>
		BallState m_State = BallState.Stuck;
		BallSpeed m_Speed = BallSpeed.Normal;
		/// <summary>
		/// An extra offset added to the next move only; Update clears it afterwards.
		/// </summary>
		Vector2 m_AdditionalVector;
		Vector2 m_Velocity;
		float m_TargetTailRotation;
		float m_TailRotation;
		Vector2 m_LastVelocity;
		float m_VelocityUnit;
		IBPlatform m_Platform;
		
		
		internal IBBall(IBPlatform platform) : base("BallNormal")
		{
			m_Platform = platform;
		}
		
		
		public BallState State
		{
			get { return m_State; }
			internal set
			{
				// State is stored before Speed is set, so the Speed setter sees Exploder and
				// leaves the explosive texture in place.
				m_State = value;
				
				if (m_State == BallState.Exploder)
				{
					TextureKey = "BallExplosive";
					Speed = BallSpeed.Normal;
				}
				else
					TextureKey = "BallNormal";
			}
		}
		
		internal BallSpeed Speed
		{
			get { return m_Speed; }
			set
			{
				if (value == BallSpeed.Fast)
					TextureKey = "BallFast";
				else if (value == BallSpeed.Slow)
					TextureKey = "BallSlow";
				else if (m_State != BallState.Exploder)
					TextureKey = "BallNormal";
				
				// Rescales the velocity from the old cap to the new one, e.g. Normal to Fast
				// multiplies each component by BallSpeedFast / BallSpeedNormal.
				m_Velocity = GetNewVelocity(m_Speed, value);
				
				m_Speed = value;
			}
		}
		
		internal Vector2 Velocity
		{
			get { return m_Velocity; }
			set { m_Velocity = value; }
		}
		
		public float TailRotation
		{
			get { return m_TailRotation; }
		}
		
		internal Vector2 LastVelocity
		{
			get { return m_LastVelocity; }
		}
		
		public float VelocityUnit
		{
			get { return m_VelocityUnit; }
		}
        
		private Vector2 MaxVelocity
		{
			get
			{
				switch (m_Speed)
				{
					case BallSpeed.Fast:
						return IBGlobal.BallSpeedFast;
						
					case BallSpeed.Normal:
						return IBGlobal.BallSpeedNormal;
						
					case BallSpeed.Slow:
						return IBGlobal.BallSpeedSlow;
						
					default:
						return Vector2.Zero;
				}
			}
		}
		
		/// <summary>
		/// True only with a nonzero velocity, a state other than Stuck, and Enabled set.
		/// </summary>
		public bool IsMoving
		{
			get
			{
				if (m_Velocity.X != 0 || m_Velocity.Y != 0)
				{
					if (m_State != BallState.Stuck)
						return Enabled;
				}
				
				return false;
			}
		}
		
		public String CometTrailTextureKey
		{
			get
			{
                String textureKey = String.Empty;

				if (m_State == BallState.Exploder)
					textureKey = "BallTrail_Explosive";
				else
				{
					switch (m_Speed)
					{
						case BallSpeed.Fast:
							textureKey = "BallTrail_Fast";
							break;
							
						case BallSpeed.Normal:
							textureKey = "BallTrail_Normal";
							break;
							
						case BallSpeed.Slow:
							textureKey = "BallTrail_Slow";
							break;
					}
				}
				
				return textureKey;
			}
		}
		
		
		/// <summary>
		/// Reads MaxVelocity for each speed by briefly assigning m_Speed, which is left at
		/// currentSpeed. It then scales the velocity component by component by the ratio of the two
		/// caps.
		/// </summary>
		Vector2 GetNewVelocity(BallSpeed previousSpeed, BallSpeed currentSpeed)
		{
			m_Speed = previousSpeed;
			Vector2 oldMax = MaxVelocity;
			
			m_Speed = currentSpeed;
			Vector2 currentMax = MaxVelocity;

			Vector2 relativeMax = currentMax / oldMax;
			return m_Velocity * relativeMax;
		}
		
		void SetStuckY(IBPlatform platform)
		{
			// Sits the ball on top of the platform: the platform centre minus half of each height.
			position.Y = (platform.Position.Y - (float)(platform.ObjectInfo.CellHeight / 2 + (this.ObjectInfo.CellHeight / 2)));
		}
		
		internal void SetAdditionalVectorX(float x)
		{
			m_AdditionalVector.X = x;
		}
		
		
		internal void ReleaseBall(EventManager.ReleaseBallsEventArgs e)
		{
			if (m_State == BallState.Stuck)
			{
				m_Velocity.X = e.XNormal * MaxVelocity.X;
				m_Velocity.Y = -MaxVelocity.Y; // Always release ball in the up direction
				
				// The tail angle is the heading measured from straight up, minus 90°, so a
				// straight-up launch (0, -v) gives -π/2.
				m_TailRotation = (float)Math.Atan2(m_Velocity.X, -m_Velocity.Y) - MathHelper.ToRadians(90f);
				
				m_State = BallState.Normal;
			}
		}
		
		internal void DoCollision(EventManager.BallCollisionEventArgs e)
		{
			m_LastVelocity = m_Velocity;
			float ballBottom = Position.Y + (this.ObjectInfo.CellHeight / 2);
			
			if (e.XCollision)
			{
				bool validCollision = false;
				
				// Platform hits are never valid on the X axis
				validCollision = !(e.CollidedWith is IBPlatform);
				
				// An explosive ball passes sideways through non-eternal bricks; only eternal
				// bricks bounce it.
				if (e.CollidedWith is IBBrick && m_State == BallState.Exploder)
				{
					IBBrick brick = e.CollidedWith as IBBrick;
					if (brick.BrickType != BrickType.Eternal)
						validCollision = false;
				}
				
				if (validCollision)
				{
					// The previous X is restored before the direction is reversed, so the ball
					// leaves the overlap it moved into.
					position.X = LastPosition.X;
					m_Velocity.X = -(m_Velocity.X);

					// A null CollidedWith means a wall.
					if (e.CollidedWith == null)
						GameInfo.WallBounces++;
				}
			}
			else
			{
				bool validCollision = true;
				
				if (e.CollidedWith is IBPlatform)
				{
					// Need to check collision on bottom of platform
					float collidedTop = (e.CollidedWith.Position.Y - (float)(e.CollidedWith.ObjectInfo.CellHeight / 2));
					// Only bounces when the ball bottom is above the platform centre line, so a ball
					// already past the paddle is not thrown back up.
					validCollision = (ballBottom < collidedTop + (float)(e.CollidedWith.ObjectInfo.CellHeight / 2));
				}
				else if (e.CollidedWith is IBBrick)
				{
					IBBrick brick = e.CollidedWith as IBBrick;
					if (m_State == BallState.Exploder && brick.BrickType != BrickType.Eternal)
						validCollision = false;
				}
					
				if (validCollision)
				{
					position.Y = LastPosition.Y;
					
					if (e.CollidedWith is IBPlatform)
					{
						GameInfo.PlatformBounces++;
						
						IBPlatform platform = e.CollidedWith as IBPlatform;
						// The bounce angle depends on where the ball hits: normal is 0 at the
						// platform centre and 1 at its edge. That gives an X speed of 0.125 to
						// 1.25 times the X cap, in the direction of the offset.
						float xHit = (Position.X - platform.Position.X);
						float normal = Math.Abs(xHit) / (platform.ObjectInfo.CellWidth / 2);
	
						// Transform the angle reflection to angle formula
						m_Velocity.X = (0.125f + (1.125f * normal)) * MaxVelocity.X * Math.Sign(xHit);
						// A dead-centre hit yields 0 because Math.Sign(0) is 0, so small X speeds
						// are replaced with a random value in [-0.2, 0.2].
						if (Math.Abs(m_Velocity.X) < 0.2f)
							m_Velocity.X = RandomHelper.GetRandomFloat(-0.2f, 0.2f);

						platform.RunAnimation(true);
	
						// A sticky platform catches the ball, and Stuck stops its movement in
						// Update until the next release.
						if (platform.CurrentMutator == Mutator.StickyBatMutator)
							m_State = BallState.Stuck;
					}
					else if (e.CollidedWith == null && e.WallHit == 3)
					{
						// Clamp to a pixel above the top of the energy bar
						position.Y = Math.Min(CollisionManager.EnergyBarPosition-1, Position.Y);
						
						GameInfo.PlatformBounces++;
					}
					else if (e.CollidedWith == null)
					{
						GameInfo.WallBounces++;
					}
					
					// After a bounce, Y is always set to the full Y cap with its sign reversed.
					m_Velocity.Y = -(MaxVelocity.Y * Math.Sign(m_Velocity.Y));
				}
			}
		}
		
		internal void SetStuckPositionOnPlatform(IBPlatform platform)
		{
			SetStuckPositionOnPlatform(platform, platform.Position.X);
		}
		
		internal void SetStuckPositionOnPlatform(IBPlatform platform, float xPos)
		{
			position.X = xPos;
			SetStuckY(platform);
		}
		
		internal override void Reset (bool activated)
		{
			base.Reset (activated);
			
			// Only activation puts the ball back on the platform; deactivation keeps its current
			// state.
			if (activated)
				m_State = BallState.Stuck;
		}
		
		internal override void Update (double elapsed)
		{
			base.Update (elapsed);
			
			if (!Active)
				return;
			
			// Only do movement and processing when the ball is not stuck on the platform
			if (m_State != BallState.Stuck)
			{
				// Assist and boost scaling apply to this frame's copy only; m_Velocity itself is
				// left unchanged.
				Vector2 newVelocity = m_Velocity;
				
				// Slow the velocity if it's directed downwards in the lower third of the play area, depending on auto assist difficulty
				if (IBGlobal.GameAutoAssist != AutoAssistLevel.none && 
					Position.Y >= (IBGlobal.PlayArea.Bottom - (IBGlobal.PlayArea.Height / 3)) &&
					m_Velocity.Y > 0)
				{
					if (IBGlobal.GameAutoAssist == AutoAssistLevel.high)
					 	newVelocity *= 0.75f;
					else
						newVelocity *= 0.9f;
				}
				
				// A ball in the upper half of the play area moves at 1.5 times speed for this
				// frame.
				if (Position.Y <= IBGlobal.PlayArea.Top + (IBGlobal.PlayArea.Height / 2))
					newVelocity *= 1.5f;
				
				float maxLengthPerSecond = MaxVelocity.Length();
				// The fraction of the cap reached this frame, clamped to 1, so the 1.5 boost still
				// gives 1.
				m_VelocityUnit = Math.Min(1, newVelocity.Length() / maxLengthPerSecond);
				
				// Do X
				position.X += (newVelocity.X * (float)elapsed + m_AdditionalVector.X);
				// X is moved and announced before Y is moved, matching DoCollision's per-axis
				// handling.
				EventManager.OnBallMoved(new EventManager.BallEventArgs(this, true, false));
				
				// Do Y
				position.Y += (newVelocity.Y * (float)elapsed + m_AdditionalVector.Y);
				EventManager.OnBallMoved(new EventManager.BallEventArgs(this, false, true));
				
				// Always set the new target rotation
				m_TargetTailRotation = (float)Math.Atan2(newVelocity.X, -newVelocity.Y) - MathHelper.ToRadians(90f);

				if (m_TailRotation != m_TargetTailRotation)
					m_TailRotation = MathsHelper.ArcLerp(m_TailRotation, m_TargetTailRotation, 0.325f);
				
				m_AdditionalVector = Vector2.Zero;
			}
		}
	}
}
