namespace Screens
{
    using Microsoft.Xna.Framework;
    using PixelAnimator3d;
    using Renderer;
    using Menu;

    /// <summary>
    /// Scales the prop in the scene
    /// </summary>
    public class PropScaler : MenuItem
    {
        private SceneBuildController m_controller;
        private SceneComponents.AnimComponentInstance m_inst;
        private int m_frame;

        /// <summary>
        /// Initializes a new instance of the PropScaler
        /// </summary>
        /// <param name="controller"> SceneBuildController</param>
        /// <param name="inst"> AnimComponentInstance</param>
        /// <param name="frame"> int</param>
        public PropScaler(SceneBuildController controller, SceneComponents.AnimComponentInstance inst, int frame)
        {
            m_size = new Vector2();
            m_frame = frame;
            m_inst = inst;
            m_controller = controller;
        }

        /// <summary>
        /// Draw the PropScaler
        /// </summary>
        /// <param name="pos"> Vector2</param>
        /// <param name="gameTime"> TimeTracker</param>
        public override void Draw(Vector2 pos, TimeTracker gameTime)
        {
        }

        /// <summary>
        /// Handle the input for the PropScaler
        /// </summary>
        /// <param name="gameTime"> TimeTracker</param>
        public override void HandleInput(TimeTracker gameTime)
        {
            Vector2 vel = ControlManager.LeftStick(ControlManager.ActiveMenuIndex);
            // Only the left stick Y scales, outside a 0.3 dead zone.
            if (System.Math.Abs(vel.Y) > 0.3f)
            {
                // Growth is proportional to the current scale (half of it per second at full
                // deflection), so e.g. scale 2 changes by 1 per second and small props change
                // slowly. Scale never drops below 0.05.
                m_inst.SetKeyedScale(m_controller.CurTime, 
                    System.Math.Max(0.05f, m_inst.GetScale() + (m_inst.GetScale() / 2) * vel.Y * gameTime.FractionOfSecond));
                m_controller.AlertNewKeyframe();
            }
        }
    }
}
