/*
 * Shows a save failure message on a menu background panel, with the shared backdrop cubes drawn
 * over it and still animating. The screen stays up until the active menu controller presses
 * activate, which pops it from ScreenStorage.
 */
using Renderer;
using Microsoft.Xna.Framework;

namespace Screens
{
    public class SaveErrorScreen : Screen
    {
        string m_failMsg;
        SpriteInstance m_bg;
        BackdropCubes m_cubes;


        public SaveErrorScreen(string failMsg, BackdropCubes cubes) : base(false, false, false)
        {
            m_failMsg = failMsg;
            m_bg = TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 1000);
            m_bg.SurfaceScale = new Vector2(650, 300);
            m_bg.FlatColor = true;
            m_bg.Position = Vector2.Zero;
            m_cubes = cubes;
      
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);
            m_cubes.Draw(gameTime);
            // The message is centered on the current camera position, while the panel was placed
            // at the origin.
            SceneRenderer.DrawStringCentered(fonts.menuFont, m_failMsg, SceneRenderer.GetCameraPosition(), Color.Black,1000);
        }

        public override void Update(TimeTracker gameTime)
        {
            // Only the cubes are updated here; the message and background have no state that
            // changes from frame to frame.
            m_cubes.Update(gameTime);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                ScreenStorage.PopScreen("");
            }
        }
    }
}
