/*
 * Moves a scene prop relative to the camera and keys the new position at the controller's current
 * time. The left stick moves it across the ground plane following the camera's horizontal facing,
 * and the right stick moves it up and down. Each move that changes the position notifies the
 * controller of a new keyframe.
 */
namespace Screens
{
    using System;
    using Microsoft.Xna.Framework;
    using PixelAnimator3d;
    using Renderer;
    using Menu;

    /// <summary>
    /// Move the prop in the scene
    /// </summary>
    public class PropMover : MenuItem
    {
        private SceneBuildController m_controller;
        private SceneComponents.AnimComponentInstance m_inst;
        private int m_frame;

        /// <summary>
        /// Initializes a new instance of the PropMover
        /// </summary>
        /// <param name="controller"> SceneBuildController</param>
        /// <param name="inst"> AnimComponentInstance</param>
        /// <param name="frame"> int</param>
        public PropMover(SceneBuildController controller, SceneComponents.AnimComponentInstance inst, int frame)
        {
            // The mover draws nothing, so its size is zero.
            m_size = new Vector2();
            m_frame = frame;
            m_inst = inst;
            m_controller = controller;
        }

        /// <summary>
        /// Draw the PropMover
        /// </summary>
        /// <param name="pos"> Vector2</param>
        /// <param name="gameTime"> TimeTracker</param>
        public override void Draw(Vector2 pos, TimeTracker gameTime)
        {
        }

        /// <summary>
        /// Handle input for the PropMover
        /// </summary>
        /// <param name="gameTime"> TimeTracker</param>
        public override void HandleInput(TimeTracker gameTime)
        {
            Vector2 vel = ControlManager.LeftStick(ControlManager.ActiveMenuIndex);
            Vector3 dir = m_controller.CamControl.LookVec;
            dir.Y = 0f;
            // Dropping Y keeps movement level, and normalizing restores unit length after the
            // flattening.
            dir.Normalize();

            // Perpendicular to dir in the horizontal plane; used for sideways movement.
            Vector3 right = new Vector3(-dir.Z, 0f, dir.X);
            Vector3 mov = new Vector3();
            if (System.Math.Abs(vel.X) >= 0.3f)
            {
                // Input below 0.3 is ignored; above it, the range is remapped to 0 to 1 and scaled
                // to 40 units per second. A stick value of 0.65 gives 0.35 / 0.7 = 0.5, or 20
                // units per second.
                mov += right * 40 * System.Math.Sign(vel.X) * ((System.Math.Abs(vel.X) - 0.3f) / 0.7f) * gameTime.FractionOfSecond;
            }

            if (System.Math.Abs(vel.Y) >= 0.3f)
            {
                mov += dir * 40 * System.Math.Sign(vel.Y) * ((System.Math.Abs(vel.Y) - 0.3f) / 0.7f) * gameTime.FractionOfSecond;
            }

            vel = ControlManager.RightStick(ControlManager.ActiveMenuIndex);
            if (System.Math.Abs(vel.Y) >= 0.3f)
            {
                mov.Y += 40 * System.Math.Sign(vel.Y) * ((System.Math.Abs(vel.Y) - 0.3f) / 0.7f) * gameTime.FractionOfSecond;
            }

            // A keyframe is written only when some movement occurred.
            if (mov.LengthSquared() > 0)
            {
                m_inst.SetKeyedPosition(m_controller.CurTime, m_inst.GetPosition() + mov);
                m_controller.AlertNewKeyframe();
            }
        }
    }
}
