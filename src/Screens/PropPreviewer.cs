/*
 * Screen that plays back an animation assembled from a list of shapes and lets the player orbit
 * and zoom a camera around it, leaving on Start, Back or B. The camera is held as a position plus
 * a LookVec, so CamPos + LookVec is the point being looked at; input rotates or shortens LookVec
 * and then recomputes CamPos to keep that point fixed. Animation time is advanced in Draw by
 * adding elapsed milliseconds to m_iTimer, and Update does nothing.
 */
using System;
using System.Collections.Generic;
using Renderer;
using Renderer3D;
using Primitives3D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SceneComponents;
using Menu;
using PixelAnimator3d;

namespace Screens
{
    public class PropPreviewer : Screen
    {
        AnimComponentInstance m_anim;
        GridRenderHandler m_gridHandler;
        int m_iTimer;
        GraphicsDevice device;

        CameraController m_camControl;

        public PropPreviewer(GraphicsDevice gd, List<ShapeHoldingBigBox> shapes, float speed)
            : base(false, false, false)
        {
            // Starts at (-54, -10, 0) aimed at the target (0, -20, 0).
            m_camControl = new CameraController();
            m_camControl.CamPos = new Vector3(-54, -10, 0);
            m_camControl.LookVec = (new Vector3(0, -20, 0)) - m_camControl.CamPos;

            device = gd;
            m_iTimer = 0;
            this.m_gridHandler = new Renderer3D.GridRenderHandler(gd);
            m_anim =  new AnimComponentInstance("", "", new AnimComponent(shapes, speed, true), gd, true);
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_gridHandler.RemoveOtherExtraBoxes();
            // The timer accumulates across frames and UpdateState receives the running total, not
            // the per-frame delta.
            m_iTimer += gameTime.ElapsedMilli;
            m_anim.UpdateState(m_iTimer, false, m_gridHandler);


            Matrix viewMat = Matrix.CreateLookAt(m_camControl.CamPos, m_camControl.CamPos + m_camControl.LookVec, Vector3.Up);
            
            Matrix projMat = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, device.Viewport.AspectRatio, 1, 10000);
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            // When the optimized object is null nothing is drawn this frame.
            if (m_anim.OptimizedObj() != null)
            {
                m_anim.OptimizedObj().Draw(m_anim.WorldMatrix, viewMat, projMat, 1, m_camControl.CamPos);
            }
            
        }
        public override void HandleInput(TimeTracker gameTime)
        {
            // The inversion factor is applied to both stick axes: unless InvertYAxis is set,
            // left-stick X and Y are both negated.
            int invert = 1;
            if (!SaveManager.InvertYAxis)
            {
                invert = -1;
            }
            // Stick deflection of 0.3 or less is ignored as a dead zone.
            if (ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Length() > .3f)
            {
                Vector3 trueCenter = m_camControl.CamPos + m_camControl.LookVec;//they move the same
                // Yaw about world Y, then pitch about a horizontal axis across the view, then put
                // CamPos back so trueCenter stays in place: the camera orbits the target instead
                // of turning on the spot.
                Matrix rotY = Matrix.CreateRotationY(
                    invert * ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X *
                    PixelAnimator3d.SaveManager.ModifiedSensitivity * gameTime.FractionOfSecond * 3);
                m_camControl.LookVec = Vector3.Transform(m_camControl.LookVec, rotY);


                // (Z, 0, -X) has a zero dot product with LookVec, so this axis is horizontal and
                // perpendicular to the view direction.
                Vector3 pitchAxis = new Vector3(
                    m_camControl.LookVec.Z, //will be at either 90 deg to or -90 deg to LookVec
                    0,
                    -m_camControl.LookVec.X);
                pitchAxis.Normalize();//give it len of one

                Matrix rotVecAxis = Matrix.CreateFromAxisAngle(
                    pitchAxis, //axis of rotation intersects tar vector(to keep it in a 2d plane and act near neutral inputs)
                    invert * ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y *
                    PixelAnimator3d.SaveManager.ModifiedSensitivity * gameTime.FractionOfSecond * 3);
                m_camControl.LookVec = Vector3.Transform(m_camControl.LookVec, rotVecAxis);
                m_camControl.CamPos = trueCenter - m_camControl.LookVec;
            }
            if (Math.Abs(ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y) > .3f)
            {
                // Dollying moves CamPos along the view direction and shortens LookVec by the same
                // amount, so the target does not move; at full stick and a FractionOfSecond of
                // 0.016 the step is 0.32 units.
                m_camControl.CamPos = m_camControl.CamPos
                    + Vector3.Normalize(m_camControl.LookVec) * ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y *
                     gameTime.FractionOfSecond * 20;
                m_camControl.LookVec = m_camControl.LookVec
                    - Vector3.Normalize(m_camControl.LookVec) * ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y *
                    gameTime.FractionOfSecond * 20;
                // If the step would bring the camera within 2 units of the target, the same step
                // is reversed.
                if (m_camControl.LookVec.Length() < 2)
                {
                    m_camControl.CamPos = m_camControl.CamPos
                    - Vector3.Normalize(m_camControl.LookVec) * ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y *
                     gameTime.FractionOfSecond * 20;
                    m_camControl.LookVec = m_camControl.LookVec
                        + Vector3.Normalize(m_camControl.LookVec) * ControlManager.RightStick(ControlManager.ActiveMenuIndex).Y *
                        gameTime.FractionOfSecond * 20;
                }
            }
            if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex) ||
              ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex) ||
              ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B))
            {
                ScreenStorage.PopScreen("");
            }
            
        }

        public override void Update(TimeTracker gameTime)
        {
            
        }
    }
}
