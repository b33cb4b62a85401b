using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Renderer3D;

namespace Primitives3D
{
    /// <summary>
    /// Geometric primitve class for drawing cubes.
    /// </summary>
    public class CubePrimitive : GeometricPrimitive
    {
        /// <summary>
        /// Constructs a new cube primitive, using default settings.
        /// </summary>
        public CubePrimitive(GraphicsDevice graphicsDevice)
            : this(graphicsDevice, 1)
        {
        }


        /// <summary>
        /// Constructs a new cube primitive,
        /// with the specified size.
        /// </summary>
        public CubePrimitive(GraphicsDevice graphicsDevice, float size)
        {
            // A cube has six faces, each one pointing in a different direction.
            Vector3[] normals =
            {
                new Vector3(0, 0, 1),
                new Vector3(0, 0, -1),
                new Vector3(1, 0, 0),
                new Vector3(-1, 0, 0),
                new Vector3(0, 1, 0),
                new Vector3(0, -1, 0),
            };

            // Create each face in turn.
            foreach (Vector3 normal in normals)
            {
                // Get two vectors perpendicular to the face normal and to each other.
                Vector3 side1 = new Vector3(normal.Y, normal.Z, normal.X);
                // For the +Z normal, side1 = (0,1,0) and side2 = (-1,0,0). For every normal in the
                // list the two sides are perpendicular to it and to each other.
                Vector3 side2 = Vector3.Cross(normal, side1);

                // Six indices (two triangles) per face.
                AddIndex(CurrentVertex + 0);
                // CurrentVertex is still the index the first of this face's four vertices will
                // get, which is why the indices come before AddVertex. Adding the vertices first
                // would shift every index by four.
                AddIndex(CurrentVertex + 1);
                AddIndex(CurrentVertex + 2);

                AddIndex(CurrentVertex + 0);
                AddIndex(CurrentVertex + 2);
                AddIndex(CurrentVertex + 3);

                // Four vertices per face.
                AddVertex((normal - side1 - side2) * size / 2, Vector3.Normalize(normal), side1, side2, new Vector2(0, 0));
                // Corners are (normal ± side1 ± side2) * size / 2, so the cube spans -size/2 to
                // size/2 on each axis. The triangles 0-1-2 and 0-2-3 split the quad along the 0-2
                // diagonal.
                AddVertex((normal - side1 + side2) * size / 2, Vector3.Normalize(normal), side1, side2, new Vector2(0, 1));
                AddVertex((normal + side1 + side2) * size / 2, Vector3.Normalize(normal), side1, side2, new Vector2(1, 1));
                AddVertex((normal + side1 - side2) * size / 2, Vector3.Normalize(normal), side1, side2, new Vector2(1, 0));
            }

            InitializePrimitive(graphicsDevice);
        }
    }
}
