namespace Renderer
{
    /// <summary>
    /// Particle system hook of the render loop. No screen of the game emits particles, so there is
    /// nothing to draw.
    /// </summary>
    public static class ParticleManager
    {
        public static void Initialize()
        {
        }

        public static void Draw(TimeTracker gameTime)
        {
        }
    }
}
