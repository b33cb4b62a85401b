using Microsoft.Xna.Framework;

namespace Renderer
{
    /// <summary>
    /// Wraps the GameTime of one Update or Draw call and gives the frame's elapsed time in the
    /// forms the screens use.
    /// </summary>
    public class TimeTracker
    {
        private GameTime m_gameTime = new GameTime();

        /// <summary>
        /// Takes the timing of the current frame.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            m_gameTime = gameTime;
        }

        /// <summary>
        /// The wrapped GameTime of the last Update call.
        /// </summary>
        public GameTime GameTime
        {
            get { return m_gameTime; }
        }

        /// <summary>
        /// The frame's elapsed time in seconds.
        /// </summary>
        public float FractionOfSecond
        {
            get { return (float)m_gameTime.ElapsedGameTime.TotalSeconds; }
        }

        /// <summary>
        /// The frame's elapsed time in whole milliseconds.
        /// </summary>
        public int ElapsedMilli
        {
            get { return (int)m_gameTime.ElapsedGameTime.TotalMilliseconds; }
        }
    }
}
