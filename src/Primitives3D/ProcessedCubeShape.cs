/*
 * Turns the filled cells of a block box into one mesh of unit cubes centred on integer
 * coordinates. Each cube gets a face only toward an empty neighbour or the box edge, so faces
 * between touching blocks are never built. Each face adds four vertices and six indices in the
 * same layout as the plain cube primitive, tinted with the block's colour, and the finished mesh
 * goes to InitializePrimitive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Renderer3D;

namespace Primitives3D
{
    /// <summary>
    /// Geometric primitve class for drawing Processed cubes.
    /// </summary>
    public class ProcessedCubeShape : GeometricPrimitive
    {
        /// <summary>
        /// Constructs a new primitive from the filled blocks of the given box.
        /// </summary>
        public ProcessedCubeShape(GraphicsDevice graphicsDevice, ShapeHoldingBigBox box)
        {
            // The loops treat the filled rectangle's Max as the last filled cell, inclusive, and
            // clamp it to the box dimensions. For example, Max.X = 63 in a 64-wide box stops at x
            // = 63.
            BoundingBox b = box.GetFilledRect();
            float size = 1f;
            for (int x = (int)Math.Floor(b.Min.X); x < Math.Min(box.XDim, b.Max.X+1); x++)
            {
                for (int y = (int)Math.Floor(b.Min.Y); y < Math.Min(box.YDim, b.Max.Y + 1); y++)
                {
                    for (int z = (int)Math.Floor(b.Min.Z); z < Math.Min(box.ZDim, b.Max.Z + 1); z++)
                    {
                        // Cells whose block type is null count as empty and produce no geometry.
                        if (box.GetBlockType(x,y,z).HasValue)
                        {
                            Color col = (Color)box.GetBlockColor(x, y, z);
                            List<Vector3> normals = new List<Vector3>();

                            // The edge test comes first so that the || short-circuits and no cell
                            // outside the box is queried. An edge cell always gets its outward
                            // face.
                            if (x == 0 || !box.GetBlockType(x - 1, y, z).HasValue) { normals.Add(new Vector3(-1, 0, 0)); }

                            if (x == box.XDim - 1 || !box.GetBlockType(x + 1, y, z).HasValue) { normals.Add(new Vector3(1, 0, 0)); }

                            if (y == 0 || !box.GetBlockType(x, y - 1, z).HasValue) { normals.Add(new Vector3(0, -1, 0)); }

                            if (y == box.YDim - 1 || !box.GetBlockType(x, y + 1, z).HasValue) { normals.Add(new Vector3(0, 1, 0)); }

                            if (z == 0 || !box.GetBlockType(x, y, z - 1).HasValue) { normals.Add(new Vector3(0, 0, -1)); }

                            if (z == box.ZDim - 1 || !box.GetBlockType(x, y, z + 1).HasValue) { normals.Add(new Vector3(0, 0, 1)); }

                            Vector3 pos = new Vector3(x, y, z);
                            foreach (Vector3 normal in normals)
                            {
                                // For normal (1,0,0), side1 is (0,0,1) and side2 is (0,−1,0). The
                                // first corner is then pos + (0.5, 0.5, −0.5).
                                Vector3 side1 = new Vector3(normal.Y, normal.Z, normal.X);
                                Vector3 side2 = Vector3.Cross(normal, side1);

                                // Six indices (two triangles) per face.
                                AddIndex(CurrentVertex + 0);
                                AddIndex(CurrentVertex + 1);
                                AddIndex(CurrentVertex + 2);

                                AddIndex(CurrentVertex + 0);
                                AddIndex(CurrentVertex + 2);
                                AddIndex(CurrentVertex + 3);

                                // Four vertices per face.
                                AddVertex(pos + (normal - side1 - side2) * size / 2, Vector3.Normalize(normal), side1, side2, new Vector2(0, 0),col);
                                AddVertex(pos + (normal - side1 + side2) * size / 2, Vector3.Normalize(normal), side1, side2, new Vector2(0, 1),col);
                                AddVertex(pos + (normal + side1 + side2) * size / 2, Vector3.Normalize(normal), side1, side2, new Vector2(1, 1),col);
                                AddVertex(pos + (normal + side1 - side2) * size / 2, Vector3.Normalize(normal), side1, side2, new Vector2(1, 0),col);
                            }

                        }
                    }
                }
            }


            // The vertex and index lists must be complete before this call. If no cell is filled,
            // the mesh is empty.
            InitializePrimitive(graphicsDevice);
        }
    }
}
