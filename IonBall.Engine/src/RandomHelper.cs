using System;

namespace IonBall
{
    /// <summary>
    /// One shared random source for the engine and the game.
    /// </summary>
    public static class RandomHelper
    {
        private static readonly Random m_Random = new Random();

        /// <summary>
        /// Returns a value from 0 to max - 1.
        /// </summary>
        public static int GetRandomInt(int max)
        {
            return m_Random.Next(max);
        }

        /// <summary>
        /// Returns a value from min up to max.
        /// </summary>
        public static float GetRandomFloat(float min, float max)
        {
            return (float)GetRandomDouble(min, max);
        }

        /// <summary>
        /// Returns a value from min up to max.
        /// </summary>
        public static double GetRandomDouble(double min, double max)
        {
            return min + m_Random.NextDouble() * (max - min);
        }
    }
}
