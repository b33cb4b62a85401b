/*
 * Shows a full-screen black card with a title, author and music credit, holds it for 3.5 seconds,
 * then fades card and text out together and sets Done once the fade ends; the owner calls Update
 * and Draw each frame and polls Done.
 */
using Renderer;
using Microsoft.Xna.Framework.Input;

namespace Screens
{
    public class SceneEditorCredits
    {
        SpriteInstance m_bg;
        string m_title;
        string m_author;
        string m_musicAuthor;
        int m_iTimer;


        public SceneEditorCredits(string title, string author, string music)
        {
            // Milliseconds before the fade begins.
            m_iTimer = 3500;
            m_bg = TextureContainer.GetSprite("images/whitesquare", new Microsoft.Xna.Framework.Vector2(), 10000);
            m_bg.Color = Microsoft.Xna.Framework.Color.Black;
            m_bg.FlatColor = true;
            m_bg.SurfaceScale = SceneRenderer.GetScreenDim();

            m_title = title;
            m_author = author;
            m_musicAuthor = music;

        }

        public bool Done
        {
            get;
            set;
        }

        public void Draw(Renderer.TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);
            Microsoft.Xna.Framework.Color drawColor = Microsoft.Xna.Framework.Color.White;
            // Text alpha follows the card's: at Alpha 0.5 the text gets 127, so both vanish
            // together.
            drawColor.A = (byte)((float)255*m_bg.Alpha);
            SceneRenderer.DrawStringCentered(fonts.PericlesMedium14, m_title,
                new Microsoft.Xna.Framework.Vector2(0, -200), drawColor, 11000);
            SceneRenderer.DrawStringCentered(fonts.PericlesMedium14, m_author,
                new Microsoft.Xna.Framework.Vector2(0, -150), drawColor, 11000);
            SceneRenderer.DrawString(fonts.PericlesSmall14, m_musicAuthor,
                new Microsoft.Xna.Framework.Vector2(-300, 100), drawColor, 11000);
        }

        public void Update(Renderer.TimeTracker gameTime)
        {

            m_iTimer -=gameTime.ElapsedMilli;
            if (m_iTimer < 0)
            {
                // Alpha drops by 5 per second of elapsed time, so a card starting at 1 fades in
                // about 0.2 s.
                m_bg.Alpha -= gameTime.FractionOfSecond*5;
                if (m_bg.Alpha <= 0)
                {
                    Done = true;
                }
            }
             

        }
    }
}
