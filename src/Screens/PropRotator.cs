namespace Screens
{
    using Microsoft.Xna.Framework;
    using PixelAnimator3d;
    using Renderer;
    using Menu;

    /// <summary>
    /// Rotates the prop
    /// </summary>
    public class PropRotator : MenuItem
    {
        private SceneBuildController m_controller;
        private SceneComponents.AnimComponentInstance m_inst;
        private int m_frame;

        /// <summary>
        /// Initializes a new instance of the PropRotator
        /// </summary>
        /// <param name="controller"> SceneBuildController</param>
        /// <param name="inst"> AnimComponentInstance</param>
        /// <param name="frame"> int</param>
        public PropRotator(SceneBuildController controller, SceneComponents.AnimComponentInstance inst, int frame)
        {
            m_size = new Vector2();
            m_frame = frame;
            m_inst = inst;
            m_controller = controller;
        }

        /// <summary>
        /// Draw the propRotator
        /// </summary>
        /// <param name="pos"> Vector2</param>
        /// <param name="gameTime"> TimeTracker</param>
        public override void Draw(Vector2 pos, TimeTracker gameTime)
        {
        }

        /// <summary>
        /// Handle input forthe propRotator
        /// </summary>
        /// <param name="gameTime"> TimeTracker</param>
        public override void HandleInput(TimeTracker gameTime)
        {
            // The three rotation axes come from left stick X, left stick Y and right stick Y.
            Vector3 vel = new Vector3(ControlManager.LeftStick(ControlManager.ActiveMenuIndex), 
                ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y);
            // The combined magnitude must pass 0.3 first. Each axis below 0.3 is then zeroed, so a
            // small drift on one axis does not rotate alongside a large push on another.
            if (vel.Length() > 0.3f)
            {
                if (System.Math.Abs(vel.X) < 0.3f)
                {
                    vel.X = 0;
                }

                if (System.Math.Abs(vel.Y) < 0.3f)
                {
                    vel.Y = 0;
                }

                if (System.Math.Abs(vel.Z) < 0.3f)
                {
                    vel.Z = 0;
                }

                // Unlike the mover, there is no remapping: an axis jumps straight from 0 to at
                // least 0.3 units per second.
                m_inst.SetKeyedRotation(m_controller.CurTime, m_inst.GetRotation() + vel * gameTime.FractionOfSecond);
                m_controller.AlertNewKeyframe();
            }
        }
    }
}
