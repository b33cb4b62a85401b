/*
 * Holds one loaded effect after Init and queues effects by index with a given volume and pitch.
 */
namespace SoundManagement
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework.Audio;
    using Renderer;

    public static class SoundPlayer
    {
        public const int MAX_SOUND = 10;
        private static List<SoundEffect> m_effects;

        public static void Init()
        {
            m_effects = new List<SoundEffect>();
            m_effects.Add(SoundManager.GetSoundEffect("sounds/bing"));
        }

        public static void PlaySound(int i, float vol, float pitch)
        {
            // Init must run first; index 0 is the only loaded effect.
            SoundManager.AddSoundToPlay(m_effects[i], vol, pitch, 0);
        }
    }
}
