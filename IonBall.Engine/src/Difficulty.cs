/*
 * Difficulty settings; values follow declaration order, so experienced is 0 and beginner is 2.
 */
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace IonBall.Engine
{
	public enum Difficulty
	{
		experienced, 
		veteran,
		beginner
	}
}
