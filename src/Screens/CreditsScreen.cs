/*
 * Shows a credits list that scrolls over the shared backdrop and a flat background sprite, and
 * closes on Back or B. The list is built once in the constructor, and Draw moves it upward and
 * wraps it around every frame.
 */
using System.Collections.Generic;
using Renderer;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace Screens
{
    public class CreditsScreen : Screen
    {
        BackdropCubes m_back;
        SpriteInstance m_bg;
        List<string> m_text;
        /// <summary>
        /// Vertical scroll offset; it starts 400 units down, so the list first appears low on the
        /// screen.
        /// </summary>
        Vector2 offset = new Vector2(0, 400);

        public CreditsScreen(BackdropCubes back)
             : base(false, false, false)
        {
            m_back = back;

            m_bg = TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 1000f);
            m_bg.SurfaceScale = new Vector2(1000, 720);
            m_bg.FlatColor = true;
            m_bg.Position = Vector2.Zero;

            m_text = new List<string>();
            m_text.Add("Design and Development by");
            m_text.Add("Alex Sample");
            m_text.Add("www.studio-one.example");
            m_text.Add("");

            m_text.Add("Music by");
            m_text.Add("Chris Composer");
            m_text.Add("www.composer-one.example");
            m_text.Add("Licensed under Creative Commons \"Attribution 3.0\"");
            m_text.Add("creativecommons.org/licenses/by/3.0/");
            m_text.Add("");

            m_text.Add("and");
            m_text.Add("");

            m_text.Add("Robin Musician");
            m_text.Add("www.composer-two.example");
            m_text.Add("Licensed under Creative Commons \"Attribution 3.0\"");
            m_text.Add("creativecommons.org/licenses/by/3.0/");
            m_text.Add("");
            m_text.Add("XNA Button Pack 3 by");
            m_text.Add("Sam Artist");
            m_text.Add("www.artist-three.example/");
            m_text.Add("Licensed under Creative Commons \"Attribution 3.0\"");
            m_text.Add("creativecommons.org/licenses/by/3.0/");

        }


        public override void Draw(TimeTracker gameTime)
        {
            m_back.Draw(gameTime);
            m_bg.Draw(gameTime);

            // Moves the list up by 100 times FractionOfSecond on each draw, so scrolling is driven
            // by Draw rather than Update.
            offset -= new Vector2(0, gameTime.FractionOfSecond * 100);
            // Wraps by 1600: once the offset passes -800 it jumps back down, for example from -801
            // to 799, and the list enters from below again.
            if (offset.Y < -800)
            {
                offset.Y += 1600;
            }

            for (int i = 0; i < m_text.Count; i++)
            {
                // Each of the 22 lines sits 30 units below the one before, from -240 to 390,
                // measured from the scroll offset plus the camera position.
                SceneRenderer.DrawStringCentered(fonts.Large, m_text[i], offset + SceneRenderer.GetCameraPosition() + new Vector2(0, -240 + i * 30), Color.Black, new Vector2(.8f, .8f), 1000f);
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            m_back.Update(gameTime);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex) || ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B))
            {
                // Back or B leaves by popping this screen.
                ScreenStorage.PopScreen("");
            }
        }
    }
}
