/*
 * An invisible zero-size menu item that steps the grid target by one unit in X or Y for each
 * directional press. Up maps to +Y and down to -Y.
 */
using Microsoft.Xna.Framework;
using Renderer;
using Microsoft.Xna.Framework.Input;
using Menu;

namespace WorldBuilder {
    public class GridMove : MenuItem {
        private WorldBuildController m_controller;

        public GridMove(WorldBuildController controller) {
            m_size = new Vector2();
            m_controller = controller;
        }

        public override void Draw(Vector2 pos, TimeTracker gameTime) {
        }

        public override void HandleInput(TimeTracker gameTime) {
            // A press that is also a D-pad press is excluded. Only the other inputs that
            // PressedLeft reports move the grid.
            if (ControlManager.PressedLeft(ControlManager.ActiveMenuIndex)
                && !ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.DPadLeft)) {
                m_controller.MoveGridTarget(-1, 0, 0);
            }
            if (ControlManager.PressedRight(ControlManager.ActiveMenuIndex)
                && !ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.DPadRight)) {
                m_controller.MoveGridTarget(1, 0, 0);
            }
            // The four directions are checked independently, so diagonal presses in one frame
            // produce two moves.
            if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex)
                && !ControlManager.PressedButton(ControlManager.ActiveMenuIndex,Buttons.DPadUp)) {
                m_controller.MoveGridTarget(0, 1, 0);
            }
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex)
                && !ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.DPadDown)) {
                m_controller.MoveGridTarget(0, -1, 0);
            }
        }
    }
}
