/*
 * An invisible zero-size menu item. Each shoulder-button press moves the grid target one step
 * along the third axis: right goes +1 and left goes -1.
 */
using Renderer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Menu;

namespace WorldBuilder {
    public class GridCameraZoom : MenuItem {
        private WorldBuildController m_controller;

        public GridCameraZoom(WorldBuildController controller) {
            m_size = new Vector2();
            m_controller = controller;
        }

        public override void Draw(Vector2 pos, TimeTracker gameTime) {
        }

        public override void HandleInput(TimeTracker gameTime) {
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.RightShoulder)) {
                m_controller.MoveGridTarget(0, 0, 1);
            }
            // The two checks are independent, so pressing both shoulders in one frame makes both
            // calls.
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex,Buttons.LeftShoulder)) {
                m_controller.MoveGridTarget(0, 0, -1);
            }
        }
    }
}
