using System;

namespace Renderer
{
    /// <summary>
    /// The game's shared random number source.
    /// </summary>
    public static class RandomGen
    {
        private static Random m_random = new Random();

        /// <summary>
        /// Starts a new random sequence.
        /// </summary>
        public static void Init()
        {
            m_random = new Random();
        }

        /// <summary>
        /// A float from min up to max.
        /// </summary>
        public static float GetRand(float min, float max)
        {
            return min + (float)m_random.NextDouble() * (max - min);
        }

        /// <summary>
        /// An int from min up to, but not including, max.
        /// </summary>
        public static int GetRandInt(int min, int max)
        {
            return m_random.Next(min, max);
        }
    }
}
