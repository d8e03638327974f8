/*
 * Small geometry helpers: a point on a cubic Bezier curve, a shortest-arc angle blend and a point
 * rotation.
 */
using System;
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
	public static class MathsHelper
	{
		public static Vector2 GetBezier(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
		{
			// The polynomial form of the cubic Bezier: t=0 gives p0, and at t=1 the coefficients
			// sum to p3.
			float cX = 3f * (p1.X - p0.X);
			float bX = 3f * (p2.X - p1.X) - cX;
			float aX = p3.X - p0.X - cX - bX;

			float cY = 3f * (p1.Y - p0.Y);
			float bY = 3f * (p2.Y - p1.Y) - cY;
			float aY = p3.Y - p0.Y - cY - bY;

			float tCubed = t * t * t;
			float tSquared = t * t;

			float x = ((aX * tCubed) + (bX * tSquared) + (cX * t) + p0.X);
			float y = ((aY * tCubed) + (bY * tSquared) + (cY * t) + p0.Y);
			
			return new Vector2(x, y);
		}
		
		public static float ArcLerp(float angle, float target, float amount)
		{
			// Shifts target by whole turns until it lies within π of angle, so the blend takes the
			// shorter way; for example, angle 3 with target -3 becomes target 3.28.
			if (target > angle)
			{
				for (; target-angle > Math.PI; target-=(float)(2*Math.PI))
					;
			}
			else
				for (; target-angle < -Math.PI; target+=(float)(2*Math.PI))
					;
			
			return MathHelper.Lerp(angle, target, amount);
		}
		
		public static Vector2 RotatePoint(Vector2 point, Vector2 origin, float rotation)
		{
			Vector2 sub = point - origin;
			Vector2 outPoint = new Vector2();
	
			// Standard 2D rotation of the offset from origin.
			outPoint.X = (float)(sub.X * Math.Cos(rotation) - sub.Y * Math.Sin(rotation));
			outPoint.Y = (float)(sub.X * Math.Sin(rotation) + sub.Y * Math.Cos(rotation));

			return origin + outPoint;
		}
	}
}
