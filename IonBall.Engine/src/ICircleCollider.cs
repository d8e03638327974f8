/*
 * Contract for objects that expose a list of collision circles and a position.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
	public interface ICircleCollider
	{
		List<CollisionCircle> CollisionCircles { get; }
		Vector2 Position { get; }
	}
}
