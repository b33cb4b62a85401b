/*
 * Checks the 3D primitives. Disposing one cube must not stop another cube on the same graphics
 * device from drawing, in both its single-matrix and instanced forms. A grid box placed in the
 * world must hand the instance handler a single transform, the translation to its position.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Primitives3D;
using Renderer3D;
using Xunit;

namespace PixelAnimator3d.Tests
{
    /// <summary>
    /// The shapes every model and scene is drawn with.
    /// </summary>
    public class PrimitiveTests
    {
        [Fact]
        public void DisposingOnePrimitiveLeavesTheOthersDrawable()
        {
            Game1 game = TestGame.Start();
            CubePrimitive gone = new CubePrimitive(game.GraphicsDevice, 1);
            CubePrimitive kept = new CubePrimitive(game.GraphicsDevice, 1);
            Matrix view = Matrix.CreateLookAt(new Vector3(0, 0, 5), Vector3.Zero, Vector3.Up);
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(1, 1, 0.1f, 100);
            // The doomed cube draws once before it is disposed, so it is in use first.
            gone.Draw(new[] { Matrix.Identity }, view, projection, new Vector3(0, 0, 5));

            gone.Dispose();

            // Both Draw overloads on the kept cube must run without throwing, and nothing else is
            // asserted.
            kept.Draw(Matrix.Identity, view, projection, Color.Red, 1, new Vector3(0, 0, 5));
            kept.Draw(new[] { Matrix.Identity }, view, projection, new Vector3(0, 0, 5));
        }

        [Fact]
        public void GridIsDrawnWhereItWasPlaced()
        {
            Game1 game = TestGame.Start();
            ShapeHoldingBigBox box = new ShapeHoldingBigBox(2, 2, 2);
            Vector3 place = new Vector3(3, 4, 5);
            // A 2×2×2 box is placed at (3, 4, 5).
            box.SetWorldPosition(ref place);
            ShapeInstanceHandler handler = new ShapeInstanceHandler(0, game.GraphicsDevice);

            // Identity view and projection and a camera at the origin leave the placement as the
            // only transform.
            box.AddToDraw(handler, Matrix.Identity, Matrix.Identity, Vector3.Zero);

            // The handler's private list holds exactly one matrix, the translation by (3, 4, 5).
            Assert.Equal(Matrix.CreateTranslation(place), Assert.Single(TestGame.Field<List<Matrix>>(handler, "m_transforms")));
        }
    }
}
