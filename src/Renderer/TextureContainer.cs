using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Renderer
{
    /// <summary>
    /// Loads textures from the content once and hands out sprites of them.
    /// </summary>
    public static class TextureContainer
    {
        private static ContentManager m_content;
        private static Dictionary<string, SpritePage> m_pages = new Dictionary<string, SpritePage>();

        public static void Initialize(GraphicsDevice device, ContentManager content)
        {
            m_content = content;
        }

        public static Texture2D GetTexture(string name)
        {
            if (!m_pages.ContainsKey(name))
            {
                m_pages[name] = new SpritePage(m_content.Load<Texture2D>(name));
            }
            return m_pages[name].DiffuseTex;
        }

        public static SpriteInstance GetSprite(string name)
        {
            return GetSprite(name, Vector2.Zero, 1000);
        }

        /// <summary>
        /// A sprite of the whole texture.
        /// </summary>
        public static SpriteInstance GetSprite(string name, Vector2 position, float depth)
        {
            return GetSprite(name, GetTexture(name).Bounds, position, depth);
        }

        /// <summary>
        /// A sprite of the sourceRect part of the texture.
        /// </summary>
        public static SpriteInstance GetSprite(string name, Rectangle sourceRect, Vector2 position, float depth)
        {
            GetTexture(name);
            return new SpriteInstance(new SpriteImage(m_pages[name], sourceRect), position, depth);
        }
    }
}
