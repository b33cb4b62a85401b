using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace Renderer
{
    /// <summary>
    /// Loads sound effects by asset name and plays the sounds queued during a frame.
    /// </summary>
    public static class SoundManager
    {
        private struct QueuedSound
        {
            public SoundEffect Effect;
            public float Volume, Pitch, Pan;
        }

        private static ContentManager m_content;
        private static Dictionary<string, SoundEffect> m_effects = new Dictionary<string, SoundEffect>();
        private static List<QueuedSound> m_toPlay = new List<QueuedSound>();

        public static void Initialize(ContentManager content)
        {
            m_content = content;
        }

        /// <summary>
        /// Loads the effect once and hands out the same instance afterwards.
        /// </summary>
        public static SoundEffect GetSoundEffect(string name)
        {
            if (!m_effects.ContainsKey(name))
            {
                m_effects[name] = m_content.Load<SoundEffect>(name);
            }
            return m_effects[name];
        }

        /// <summary>
        /// Queues the effect; it is played by the next Update.
        /// </summary>
        public static void AddSoundToPlay(SoundEffect effect, float volume, float pitch, float pan)
        {
            m_toPlay.Add(new QueuedSound { Effect = effect, Volume = volume, Pitch = pitch, Pan = pan });
        }

        public static void Update(TimeTracker gameTime)
        {
            foreach (QueuedSound sound in m_toPlay)
            {
                sound.Effect.Play(sound.Volume, sound.Pitch, sound.Pan);
            }
            m_toPlay.Clear();
        }
    }
}
