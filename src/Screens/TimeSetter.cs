/*
 * Lets the player pick a start or end time for a SceneBuildController on a TimeLineVisualizer.
 * Every input that moves the timeline's float CurTime pushes its integer value to the controller
 * through ChangeSceneTime, so the scene previews the time being chosen. Activation confirms the
 * value as start or end time and then resets the scene to the frame it had before editing. It has
 * no cancel path of its own.
 */
using System;
using Microsoft.Xna.Framework;
using Renderer;

namespace Screens
{
    public class TimeSetter
    {
        SceneBuildController m_controller;
        bool m_bIsStartTime;
        /// <summary>
        /// Scene time at the moment editing began. It is restored after either kind of
        /// confirmation.
        /// </summary>
        int m_backupFrame;
        TimeLineVisualizer m_vis;
        public TimeSetter(SceneBuildController controller, int frame, int frameDef, bool isStartTime, int minTime = 0, int maxTime = 10000)
        {
            m_backupFrame = frame;
            m_vis = new TimeLineVisualizer(frameDef, maxTime, minTime, true);
            m_controller = controller;
            m_bIsStartTime = isStartTime;
            // The scene jumps to the timeline's initial time right away, before any input.
            m_controller.ChangeSceneTime((int)m_vis.CurTime);
        }
        public TimeLineVisualizer GetTimeline()
        {
            return m_vis;
        }
        public void HandleInput(TimeTracker gameTime)
        {
            // A stick deflection of 0.3 or less is ignored as a dead zone.
            if (Math.Abs(ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X) > 0.3f)
            {
                float timeDiff = m_vis.MaxTime - m_vis.MinTime;
                // Full deflection covers the whole min-to-max range in three seconds. For a range
                // of 0 to 10000 and a frame fraction of 0.016, one frame moves 10000 × 0.016 / 3 ≈
                // 53.3.
                float frameAmt = ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X * timeDiff * gameTime.FractionOfSecond / 3.0f;
                // CurTime stays a float, so small steps add up across frames even though the scene
                // gets a truncated int.
                m_vis.CurTime += frameAmt;
                m_controller.ChangeSceneTime((int)m_vis.CurTime);
            }
            if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.LeftTrigger))
            {
                // Triggers scrub at up to 30000 per second, scaled by how far the trigger is
                // pressed. Each input is checked on its own, so stick, triggers and shoulders can
                // add together in one call.
                m_vis.CurTime -= (gameTime.FractionOfSecond * 30000.0f) * ControlManager.TriggerVal(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.LeftTrigger);
                m_controller.ChangeSceneTime((int)m_vis.CurTime);
            }
            if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.RightTrigger))
            {
                m_vis.CurTime += (gameTime.FractionOfSecond * 30000.0f) * ControlManager.TriggerVal(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.RightTrigger);
                m_controller.ChangeSceneTime((int)m_vis.CurTime);
            }

            if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.RightShoulder))
            {
                // Shoulders step at a fixed 100 per second, for fine adjustment.
                m_vis.CurTime += (gameTime.FractionOfSecond * 100.0f);
                m_controller.ChangeSceneTime((int)m_vis.CurTime);
            }
            if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.LeftShoulder))
            {
                m_vis.CurTime -= (gameTime.FractionOfSecond * 100.0f);
                m_controller.ChangeSceneTime((int)m_vis.CurTime);
            }

            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                if (m_bIsStartTime)
                {
                    m_controller.ConfirmStartTime((int)m_vis.CurTime);
                    // After confirming, the preview is undone by returning the scene to the frame
                    // saved at construction.
                    m_controller.ChangeSceneTime(m_backupFrame);
                }
                else
                {
                    m_controller.ConfirmEndTime((int)m_vis.CurTime);
                    m_controller.ChangeSceneTime(m_backupFrame);
                }
            }
        }
        public void Draw(TimeTracker gameTime)
        {
            m_vis.Draw(gameTime);
        }
    }
}
