/*
 * Menu items that only handle input for the world builder. Each one has a zero m_size and an empty
 * Draw. In HandleInput it reads ControlManager for the active menu index and calls the
 * WorldBuildController passed to its constructor. The two stick items call the controller on every
 * HandleInput, passing stick values scaled by gameTime.FractionOfSecond. The button items call it
 * only when their button test succeeds. DropBlock, EraseBlock and OpenCopyTool test with
 * HoldingButton, while the selection, look-mode and eye-drop items use PressedButton, so a changed
 * binding should keep its kind of test.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Menu;
using Renderer;
using Renderer3D;
using SceneComponents;

namespace WorldBuilder
{
    public class FreeCameraMove : MenuItem
    {
        private WorldBuildController m_controller;

        public FreeCameraMove(WorldBuildController controller)
        {
            // A zero Vector2 for m_size, the same in every item class here.
            m_size = new Vector2();

            m_controller = controller;
        }

        public override void Draw(Vector2 pos, TimeTracker gameTime)
        {
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // Left stick Y drives forward travel and X drives strafing. With stick Y at 1.0 and
            // FractionOfSecond at 0.016, TravelFreeForward receives 0.016.
            m_controller.TravelFreeForward(ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y * gameTime.FractionOfSecond);
            m_controller.StrafeCamera(ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X * gameTime.FractionOfSecond);
        }
    }

    public class FreeCameraAngle : MenuItem
    {
        private WorldBuildController m_controller;

        public FreeCameraAngle(WorldBuildController controller)
        {
            m_size = new Vector2();

            m_controller = controller;
        }

        public override void Draw(Vector2 pos, TimeTracker gameTime)
        {
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // The whole right stick goes to TiltCamera as one Vector2 scaled by the same time
            // fraction; (0.5, -1) at 0.02 becomes (0.01, -0.02).
            m_controller.TiltCamera(ControlManager.RightStick(ControlManager.ActiveMenuIndex) * gameTime.FractionOfSecond);
        }
    }

    public class DropBlock : MenuItem
    {
        private WorldBuildController m_controller;

        public DropBlock(WorldBuildController controller)
        {
            m_size = new Vector2();

            m_controller = controller;
        }

        public override void Draw(Vector2 pos, TimeTracker gameTime)
        {
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // HoldingButton is used rather than PressedButton, so AddBlock can be called on each
            // HandleInput while the right trigger stays down.
            if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightTrigger))
            {
                m_controller.AddBlock();
            }
        }
    }

    public class EraseBlock : MenuItem
    {
        private WorldBuildController m_controller;

        public EraseBlock(WorldBuildController controller)
        {
            m_size = new Vector2();

            m_controller = controller;
        }

        public override void Draw(Vector2 pos, TimeTracker gameTime)
        {
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // Uses the same hold test as DropBlock, here with the right shoulder and EraseBlock.
            if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightShoulder))
            {
                m_controller.EraseBlock();
            }
        }
    }

    public class OpenCopyTool : MenuItem
    {
        private WorldBuildController m_controller;

        public OpenCopyTool(WorldBuildController controller)
        {
            m_size = new Vector2();

            m_controller = controller;
        }

        public override void Draw(Vector2 pos, TimeTracker gameTime)
        {
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // B is held here to open the copy tool, while SelectionToolCancel uses PressedButton
            // on the same B button to call CancelAction.
            if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.B))
            {
                m_controller.OpenCopyTool();
            }
        }
    }

    public class ChangeBlockType : MenuItem
    {
        private WorldBuildController m_controller;

        public ChangeBlockType(WorldBuildController controller)
        {
            m_size = new Vector2();

            m_controller = controller;
        }

        public override void Draw(Vector2 pos, TimeTracker gameTime)
        {
        }

        public override void HandleInput(TimeTracker gameTime)
        {
        }
    }

    public class SelectionToolCopy : MenuItem
    {
        private WorldBuildController m_controller;

        public SelectionToolCopy(WorldBuildController controller)
        {
            m_size = new Vector2();

            m_controller = controller;
        }

        public override void Draw(Vector2 pos, TimeTracker gameTime)
        {
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // A press calls CopyArea with false; what the flag means is decided inside
            // WorldBuildController.
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.A))
            {
                m_controller.CopyArea(false);
            }
        }
    }

    public class SelectionToolCancel : MenuItem
    {
        private WorldBuildController m_controller;

        public SelectionToolCancel(WorldBuildController controller)
        {
            m_size = new Vector2();

            m_controller = controller;
        }

        public override void Draw(Vector2 pos, TimeTracker gameTime)
        {
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // A press of B, not a hold, calls CancelAction.
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B))
            {
                m_controller.CancelAction();
            }
        }
    }
    
    public class SwitchLookMode : MenuItem
    {
        private WorldBuildController m_controller;

        public SwitchLookMode(WorldBuildController controller)
        {
            m_size = new Vector2();

            m_controller = controller;
        }

        public override void Draw(Vector2 pos, TimeTracker gameTime)
        {
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // A press of the left shoulder calls SwitchLookMode once for that press.
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.LeftShoulder))
            {
                m_controller.SwitchLookMode();
            }
        }
    }

    public class EyeDropTool : MenuItem
    {
        private WorldBuildController m_controller;

        public EyeDropTool(WorldBuildController controller)
        {
            m_size = new Vector2();

            m_controller = controller;
        }

        public override void Draw(Vector2 pos, TimeTracker gameTime)
        {
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // A press of the left trigger calls CopyType on the controller.
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.LeftTrigger))
            {
                m_controller.CopyType();
            }
        }
    }
}
