using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Renderer;

namespace Screens
{
    /// <summary>
    /// Shows a message over the screen below until the player on controlIndex dismisses it with
    /// A, B or Start.
    /// </summary>
    public class GenericErrScreen : Screen
    {
        // Field initializers run before the base constructor pushes this screen, so this is the
        // screen below.
        private Screen m_below = ScreenStorage.PeekScreen();
        private int m_iControlIndex;
        private string m_message;
        private SpriteInstance m_bg;

        public GenericErrScreen(int controlIndex, string message) : base(false, false, false)
        {
            m_iControlIndex = controlIndex;
            m_message = message;
            m_bg = TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 30000);
            m_bg.SurfaceScale = SceneRenderer.GetStringWidth(fonts.menuFont, message) * 0.6f + new Vector2(80, 80);
            m_bg.FlatColor = true;
        }

        public override void Draw(TimeTracker gameTime)
        {
            if (m_below != null)
            {
                m_below.Draw(gameTime);
            }
            m_bg.Position = SceneRenderer.GetCameraPosition();
            m_bg.Draw(gameTime);
            SceneRenderer.DrawStringCentered(fonts.menuFont, m_message, m_bg.Position, Color.Black, new Vector2(0.6f, 0.6f), 30001);
        }

        public override void Update(TimeTracker gameTime)
        {
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (ControlManager.PressedActivate(m_iControlIndex) || ControlManager.PressedStart(m_iControlIndex) ||
                ControlManager.PressedButton(m_iControlIndex, Buttons.B))
            {
                ScreenStorage.PopScreen("");
            }
        }
    }
}
