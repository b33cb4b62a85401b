using Microsoft.Xna.Framework.Media;
using Renderer;

namespace MusicPlayer
{
    /// <summary>
    /// Plays one music track at a time through the MediaPlayer. While the Guide is open the track
    /// is paused, and it goes on when the Guide closes.
    /// </summary>
    public static class Mp3MusicPlayer
    {
        private static bool m_pausedByGuide;

        /// <summary>
        /// Loads the song asset and, when playNow is set, starts it from the beginning.
        /// </summary>
        public static void Initialize(string songAssetName, bool loop, bool playNow)
        {
            Song song = SceneRenderer.GetContentManager().Load<Song>(songAssetName);
            MediaPlayer.IsRepeating = loop;
            if (playNow)
            {
                MediaPlayer.Play(song);
            }
        }

        public static void Update(TimeTracker gameTime, bool guideIsVisible)
        {
            if (guideIsVisible && MediaPlayer.State == MediaState.Playing)
            {
                MediaPlayer.Pause();
                m_pausedByGuide = true;
            }
            else if (!guideIsVisible && m_pausedByGuide)
            {
                m_pausedByGuide = false;
                MediaPlayer.Resume();
            }
        }

        public static void Pause()
        {
            m_pausedByGuide = false;
            MediaPlayer.Pause();
        }
    }
}
