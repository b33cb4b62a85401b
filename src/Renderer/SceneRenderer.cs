using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Renderer
{
    /// <summary>
    /// The 2D layer drawn over the 3D view. Sprites and strings queued during a frame are drawn in
    /// RenderScene in order of depth (a higher depth is in front; equal depths keep their order),
    /// through a 2D camera whose centre is the camera position.
    /// </summary>
    public static class SceneRenderer
    {
        private static GraphicsDevice m_device;
        private static ContentManager m_content;
        private static SpriteBatch m_batch;
        private static Dictionary<fonts, SpriteFont> m_fonts = new Dictionary<fonts, SpriteFont>();
        private static List<KeyValuePair<float, Action<SpriteBatch>>> m_queue = new List<KeyValuePair<float, Action<SpriteBatch>>>();
        private static Vector2 m_cameraPos;
        private static float m_cameraRotation;
        private static float m_cameraZoom = 1;
        private static int m_iEffectMode;

        /// <summary>
        /// The colour the 3D view is cleared to before the screens draw.
        /// </summary>
        public static Color ClearColor { get; set; } = Color.White;

        public static void Initialize(GraphicsDevice device, ContentManager content)
        {
            m_device = device;
            m_content = content;
            m_batch = new SpriteBatch(device);
        }

        public static void Update(TimeTracker gameTime)
        {
        }

        public static GraphicsDevice GetGraphicsDevice()
        {
            return m_device;
        }

        public static ContentManager GetContentManager()
        {
            return m_content;
        }

        public static int GetEffectMode()
        {
            return m_iEffectMode;
        }

        public static void SetEffect(int effectMode)
        {
            m_iEffectMode = effectMode;
        }

        /// <summary>
        /// Places the 2D camera: its centre, its rotation in radians and its zoom.
        /// </summary>
        public static void MoveCamera(Vector2 position, float rotation, float zoom)
        {
            m_cameraPos = position;
            m_cameraRotation = rotation;
            m_cameraZoom = zoom;
        }

        public static Vector2 GetCameraPosition()
        {
            return m_cameraPos;
        }

        /// <summary>
        /// The back buffer size in pixels.
        /// </summary>
        public static Vector2 GetScreenDim()
        {
            return new Vector2(m_device.PresentationParameters.BackBufferWidth, m_device.PresentationParameters.BackBufferHeight);
        }

        /// <summary>
        /// Adds a drawing call to this frame's 2D layer at the given depth.
        /// </summary>
        public static void Queue(float depth, Action<SpriteBatch> draw)
        {
            m_queue.Add(new KeyValuePair<float, Action<SpriteBatch>>(depth, draw));
        }

        private static SpriteFont GetFont(fonts font)
        {
            if (!m_fonts.ContainsKey(font))
            {
                m_fonts[font] = m_content.Load<SpriteFont>("fonts/" + font);
            }
            return m_fonts[font];
        }

        public static Vector2 GetStringWidth(fonts font, string text)
        {
            return GetFont(font).MeasureString(text);
        }

        public static void DrawString(fonts font, string text, Vector2 position)
        {
            DrawString(font, text, position, Color.Black, 1000);
        }

        public static void DrawString(fonts font, string text, Vector2 position, Color color, float depth)
        {
            DrawString(font, text, position, color, Vector2.One, depth);
        }

        /// <summary>
        /// Draws the text with its top left corner at position.
        /// </summary>
        public static void DrawString(fonts font, string text, Vector2 position, Color color, Vector2 scale, float depth)
        {
            SpriteFont spriteFont = GetFont(font);
            Queue(depth, batch => batch.DrawString(spriteFont, text, position, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0));
        }

        public static void DrawStringCentered(fonts font, string text, Vector2 position)
        {
            DrawStringCentered(font, text, position, Color.Black, 1000);
        }

        public static void DrawStringCentered(fonts font, string text, Vector2 position, Color color, float depth)
        {
            DrawStringCentered(font, text, position, color, Vector2.One, depth);
        }

        /// <summary>
        /// Draws the text centred on position.
        /// </summary>
        public static void DrawStringCentered(fonts font, string text, Vector2 position, Color color, Vector2 scale, float depth)
        {
            SpriteFont spriteFont = GetFont(font);
            Vector2 origin = spriteFont.MeasureString(text) / 2;
            Queue(depth, batch => batch.DrawString(spriteFont, text, position, color, 0, origin, scale, SpriteEffects.None, 0));
        }

        /// <summary>
        /// Draws the queued 2D layer over what the screens drew in 3D.
        /// </summary>
        public static void RenderScene()
        {
            Matrix camera = Matrix.CreateTranslation(-m_cameraPos.X, -m_cameraPos.Y, 0) *
                Matrix.CreateRotationZ(m_cameraRotation) * Matrix.CreateScale(m_cameraZoom) *
                Matrix.CreateTranslation(GetScreenDim().X / 2, GetScreenDim().Y / 2, 0);
            m_batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
                DepthStencilState.None, RasterizerState.CullNone, null, camera);
            foreach (KeyValuePair<float, Action<SpriteBatch>> item in m_queue.OrderBy(i => i.Key))
            {
                item.Value(m_batch);
            }
            m_batch.End();
        }

        /// <summary>
        /// Ends the frame: the 2D layer is emptied for the next one.
        /// </summary>
        public static void EndRendering()
        {
            m_queue.Clear();
        }
    }
}
