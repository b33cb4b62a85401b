/*
 * Shows "<text>, Please Wait" over the backdrop cubes, then runs the given action once the message
 * has been drawn.
 */
using Renderer;
using Microsoft.Xna.Framework;

namespace Screens {
    public class LoadingTextScreen : Screen {
        private string m_Text;
        private SpriteInstance m_Bg;
        /// <summary>
        /// Set by Draw. Update waits on it so the action never runs before the message has appeared
        /// at least once.
        /// </summary>
        private bool m_bDrewOnce;

        private BackdropCubes m_back;

        private MenuAction m_action;

        public LoadingTextScreen(BackdropCubes cubes, MenuAction action, string textStart) : base(false, false, false) {
            m_Text = textStart + ", Please Wait";
            m_Bg = TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 1000);
            m_Bg.SurfaceScale = new Vector2(400, 100);
            m_Bg.FlatColor = true;
            m_bDrewOnce = false;

            m_action = action;

            m_back = cubes;
        }

        public override void Draw(TimeTracker gameTime) {
            m_back.Draw(gameTime);
            m_Bg.Draw(gameTime);
            SceneRenderer.DrawStringCentered(fonts.Bold, m_Text, Vector2.Zero, Color.Black, 1000);
            m_bDrewOnce = true;
        }

        public override void Update(TimeTracker gameTime) {
            if (m_bDrewOnce) {
                // Pops the screen before invoking the action, so the action runs with this screen
                // already removed.
                ScreenStorage.PopScreen("DoingRealLoad");
                m_action.Invoke();
            }
        }

        public override void HandleInput(TimeTracker gameTime) {
        }
    }
}
