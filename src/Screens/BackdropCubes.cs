/*
 * Animates a 26 by 14 grid of cube instances that bob along Z, drawn through a
 * ShapeInstanceHandler from a fixed camera looking down at the grid. Three parallel arrays,
 * indexed x + y * WIDTH, hold each cube's matrix, phase timer and speed. Update advances the
 * timers, rewrites each matrix's Z translation and re-registers every matrix with the instancer,
 * and Draw renders what was registered. Lighting lives in static GeometricPrimitive properties
 * shared with other drawing code, so the constructor saves them and swaps in backdrop values
 * through SetState, and RestoreState must be called to put the saved values back.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Renderer3D;
using Renderer;
using Primitives3D;

namespace Screens
{
    public class BackdropCubes
    {
        const int WIDTH=26;
        const int HEIGHT = 14;
        /// <summary>
        /// Parallel arrays of length WIDTH * HEIGHT in row-major order: the cube at x = 3, y = 2
        /// sits at 3 + 2 * 26 = 55.
        /// </summary>
        Matrix[] m_blockInsts;
        float[] m_timers;
        float[] m_speeds;
        ShapeInstanceHandler m_shapeInstancer;
        GraphicsDevice m_device;

        /// <summary>
        /// Lighting values captured by SetState for RestoreState to write back; calling SetState
        /// twice would overwrite them with the backdrop values.
        /// </summary>
        Color m_PreservedAmbient;
        int m_PreservedDiffPower;
        int m_PreservedSpecPow;
        int m_PreservedSpecIntensity;
        int m_PreservedRenderStyle;
        Color m_PreservedLightColor;

        public BackdropCubes(GraphicsDevice d)
        {
            m_device = d;
            m_shapeInstancer = new ShapeInstanceHandler(0, d);
            m_blockInsts = new Matrix[WIDTH * HEIGHT];
            m_timers = new float[WIDTH*HEIGHT];
            SetState();
            m_speeds = new float[WIDTH * HEIGHT];
            for (int x = 0; x < WIDTH; x++)
            {
                for (int y = 0; y < HEIGHT; y++)
                {
                    // Each cube gets its own random speed between 1 and 4 and a random starting
                    // phase, so cubes bob at different rates and offsets.
                    m_speeds[x + y * WIDTH] = RandomGen.GetRand(1f, 4f);
                    m_timers[x + y * WIDTH] = RandomGen.GetRand(0f, MathHelper.TwoPi);
                    m_blockInsts[x + y * WIDTH] = Matrix.CreateTranslation((float)x, (float)y, .5f * (float)Math.Sin(m_timers[x + y * WIDTH]));
                    // The fourth column, which CreateTranslation leaves as 0, 0, 0, 1, is
                    // overwritten with fixed values; Update rewrites only M43, so these stay in
                    // every matrix registered later.
                    m_blockInsts[x + y * WIDTH].M14 = .3f;
                    m_blockInsts[x + y * WIDTH].M24 = .6f;
                    m_blockInsts[x + y * WIDTH].M34 = .9f;
                    m_blockInsts[x + y * WIDTH].M44 = 2;

                    m_shapeInstancer.AddRegisteredShape(m_blockInsts[x + y * WIDTH]);
                }
            }
        }
        public void RestoreState()
        {
            GeometricPrimitive.AmbientColor = m_PreservedAmbient;
            GeometricPrimitive.DiffusePower = m_PreservedDiffPower;
            GeometricPrimitive.SpecularPow = m_PreservedSpecPow;
            GeometricPrimitive.SpecularIntensity = m_PreservedSpecIntensity;
            GeometricPrimitive.RenderStyle = m_PreservedRenderStyle;
            GeometricPrimitive.LightColor = m_PreservedLightColor;
        }

        public void SetState()
        {
            m_PreservedAmbient = GeometricPrimitive.AmbientColor;
            m_PreservedDiffPower = GeometricPrimitive.DiffusePower;
            m_PreservedSpecPow = GeometricPrimitive.SpecularPow;
            m_PreservedSpecIntensity = GeometricPrimitive.SpecularIntensity;
            m_PreservedRenderStyle = GeometricPrimitive.RenderStyle;
            m_PreservedLightColor = GeometricPrimitive.LightColor;
            GeometricPrimitive.AmbientColor = Color.DarkBlue;
            GeometricPrimitive.DiffusePower = 10;
            GeometricPrimitive.SpecularPow = 1;
            GeometricPrimitive.SpecularIntensity = 5;
            GeometricPrimitive.RenderStyle = (int)Primitives3D.RenderStyle.WalkWay;
            GeometricPrimitive.LightColor = Color.LightGoldenrodYellow;
        }
        public void Update(TimeTracker gameTime)
        {
            m_shapeInstancer.ClearList();
            for(int i=0;i<m_blockInsts.Length;i++){
                m_timers[i] += m_speeds[i] *gameTime.FractionOfSecond;
                // M43 is the Z translation in XNA's row-vector layout, so Z swings between -0.5
                // and 0.5; at speed 2 one full bob takes 2π / 2 ≈ 3.14 units of accumulated
                // FractionOfSecond.
                m_blockInsts[i].M43 = (.5f) * (float)(Math.Sin(m_timers[i]));
                m_shapeInstancer.AddRegisteredShape(m_blockInsts[i]);
            }
        }
        public void Draw(TimeTracker gameTime)
        {
            // Looks straight down -Z from 6 units above (13, 7), near the grid centre of (12.5,
            // 6.5), with a 90 degree field of view.
            Vector3 camPos = new Vector3(13f,7, 6);
            Matrix viewMat = Matrix.CreateLookAt(camPos, new Vector3(13f, 7, 0), Vector3.Up);

            Matrix projMat = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, m_device.Viewport.AspectRatio, 1, 10000);
            m_device.BlendState = BlendState.Opaque;
            m_device.DepthStencilState = DepthStencilState.Default;
            m_shapeInstancer.Draw(viewMat, projMat,camPos);
        }
    }
}
