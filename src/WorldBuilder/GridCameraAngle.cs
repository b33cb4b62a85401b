/*
 * A zero-size menu item that draws nothing and tilts the world-build camera from the right stick
 * on every HandleInput call.
 */
using Renderer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Menu;
using PixelAnimator3d;

namespace WorldBuilder {
    public class GridCameraAngle : MenuItem {
        private WorldBuildController m_controller;

        public GridCameraAngle(WorldBuildController controller) {
            m_size = new Vector2();
            m_controller = controller;
        }

        public override void Draw(Vector2 pos, TimeTracker gameTime) {
        }

        public override void HandleInput(TimeTracker gameTime) {
            // Vertical tilt is negated unless the saved InvertYAxis setting is on.
            var axisSigns = new Vector2(1, SaveManager.InvertYAxis ? 1 : -1);
            // Scaling by frame time keeps the tilt rate per second independent of frame rate.
            m_controller.TiltCamera(axisSigns * ControlManager.RightStick(ControlManager.ActiveMenuIndex) * gameTime.FractionOfSecond);
        }
    }
}
