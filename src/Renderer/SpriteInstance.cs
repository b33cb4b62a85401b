using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Renderer
{
    /// <summary>
    /// Something that queues itself for drawing in the current frame.
    /// </summary>
    public abstract class DrawableComponent
    {
        public abstract void Draw(TimeTracker gameTime);
    }

    /// <summary>
    /// A texture page that sprite images cut their pixels from.
    /// </summary>
    public class SpritePage
    {
        public SpritePage(Texture2D diffuseTex)
        {
            DiffuseTex = diffuseTex;
        }

        public Texture2D DiffuseTex { get; private set; }
    }

    /// <summary>
    /// A rectangle of a sprite page; Width and Height are its size in pixels.
    /// </summary>
    public class SpriteImage
    {
        private SpritePage m_page;

        public SpriteImage(SpritePage page, Rectangle sourceRect)
        {
            m_page = page;
            SourceRect = sourceRect;
        }

        public Rectangle SourceRect { get; private set; }

        public float Width
        {
            get { return SourceRect.Width; }
        }

        public float Height
        {
            get { return SourceRect.Height; }
        }

        public SpritePage GetSpritePage()
        {
            return m_page;
        }
    }

    /// <summary>
    /// One placement of a sprite image in the 2D layer: Position is its centre, SurfaceScale its
    /// drawn size (the image size to start with), and a higher Depth draws it in front.
    /// </summary>
    public class SpriteInstance : DrawableComponent, ICloneable
    {
        private SpriteImage m_image;

        public SpriteInstance(SpriteImage image, Vector2 position, float depth)
        {
            m_image = image;
            Position = position;
            Depth = depth;
            SurfaceScale = new Vector2(image.Width, image.Height);
            Color = Color.White;
            Alpha = 1;
        }

        public Vector2 Position { get; set; }
        public Vector2 SurfaceScale { get; set; }
        public Color Color { get; set; }
        public float Alpha { get; set; }
        public float Depth { get; set; }

        /// <summary>
        /// Set on sprites that are drawn in their plain colour; no sprite here is lit, so every
        /// sprite is drawn that way.
        /// </summary>
        public bool FlatColor { get; set; }

        /// <summary>
        /// The drawn width, the X of SurfaceScale.
        /// </summary>
        public float WidthScale
        {
            get { return SurfaceScale.X; }
            set { SurfaceScale = new Vector2(value, SurfaceScale.Y); }
        }

        public SpriteImage GetSpriteImage()
        {
            return m_image;
        }

        /// <summary>
        /// Queues the sprite for this frame's 2D layer.
        /// </summary>
        public override void Draw(TimeTracker gameTime)
        {
            Vector2 size = new Vector2(m_image.Width, m_image.Height);
            SceneRenderer.Queue(Depth, batch => batch.Draw(m_image.GetSpritePage().DiffuseTex, Position, m_image.SourceRect,
                Color * Alpha, 0, size / 2, SurfaceScale / size, SpriteEffects.None, 0));
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
