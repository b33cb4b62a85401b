/*
 * Title screen that loads a logo animation from disk and builds a cube mesh from its first frame.
 * It draws the logo over the backdrop cubes, growing in and then pulsing and wobbling. The first
 * input from any controller makes that controller the active menu controller and moves to the menu
 * screen.
 */
using System;
using Primitives3D;
using Renderer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SceneComponents;
using Renderer3D;

namespace Screens {
    public class StartScreen : Screen {
        private GraphicsDevice m_device;
        private BackdropCubes m_back;
        private GridRenderHandler m_grid;

        private AnimComponent m_title;

        private float timer;

        private ProcessedCubeShape m_titleSub;

        public StartScreen(GraphicsDevice device) : base(false, false, false) {
            m_back = new BackdropCubes(device);
            m_device = device;

            // The reader is closed right after the AnimComponent is built, so everything the
            // screen needs must be read in that constructor.
            var stream = new System.IO.StreamReader("Sample Props/pixelAnimatorLogo");
            var reader = new System.IO.BinaryReader(stream.BaseStream);
            m_title = new AnimComponent(reader, false, false);
            reader.Close();

            m_grid = new Renderer3D.GridRenderHandler(m_device);

            timer = 0;

            m_titleSub = new ProcessedCubeShape(m_device, m_title.Frames[0]);
        }

        public override void Draw(TimeTracker gameTime) {
            // The timer advances in Draw, so the animation runs per drawn frame rather than per
            // update.
            timer += gameTime.FractionOfSecond;

            m_back.Draw(gameTime);

            m_grid.RemoveOtherExtraBoxes();

            // For the first 2 seconds the scale grows linearly from 0 to 0.04, reaching 0.02 at
            // t=1. After that it oscillates between 0.03 and 0.04+0.01. At t=2 the sine term is 0,
            // so there is no jump.
            var scale = 0.04f + 0.01f*(float) Math.Sin(2*(timer - 2));
            if (timer < 2) {
                scale = 0.04f*timer/2;
            }
            // Translating by half the scaled dimensions centres the model on the origin before the
            // small Y and Z wobble rotations are applied.
            m_title.Frames[0].SetWorldMatrix(
                Matrix.CreateScale(scale)*
                Matrix.CreateTranslation(
                    -scale*(float) m_title.XDim/2f,
                    -scale*(float) m_title.YDim/2f,
                    scale*(float) m_title.ZDim/2f)*
                Matrix.CreateRotationY(0.1f*(float) Math.Sin(3.5f*timer))*
                Matrix.CreateRotationZ(0.3f*(float) Math.Sin(2.7f*timer)));
            var view = Matrix.CreateLookAt(new Vector3(0, 0, -1), Vector3.Zero, Vector3.Up);

            var projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, m_device.Viewport.AspectRatio, 0.5f, 10000);

            m_titleSub.Draw(m_title.Frames[0].World, view, projection, 1, new Vector3(0, 0, -5));
        }

        public override void HandleInput(TimeTracker gameTime) {
            if (ControlManager.DetectInput() >= 0) {
                // DetectInput is non-negative once some controller has pressed something. That
                // index becomes the controller that later menus read.
                ControlManager.ActiveMenuIndex = ControlManager.DetectInput();
                ScreenStorage.PopScreen("");
                new MenuScreen(m_device, m_back);
            }
        }

        public override void Update(TimeTracker gameTime) {
            m_back.Update(gameTime);
        }
    }
}
