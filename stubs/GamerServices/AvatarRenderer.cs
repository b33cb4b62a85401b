// Stands in for the avatar renderer of XNA 4.0's avatar system (Xbox avatars), which MonoGame
// lacks. It draws a plain box figure of a person's size, coloured from the description bytes.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Draws one avatar as boxes, feet at the origin, about 1.8 units tall, facing -Z.
    /// Box i is moved by bone i of the pose given to Draw.
    /// </summary>
    public class AvatarRenderer : IDisposable
    {
        // Boxes: centre x, y, z, size x, y, z, colour (0 skin, 1 hair, 2 shirt, 3 trousers, 4 eyes)
        private static readonly float[,] Boxes =
        {
            { 0f, 1.16f, 0f, 0.42f, 0.62f, 0.22f, 2 },
            { 0f, 1.60f, 0f, 0.24f, 0.26f, 0.26f, 0 },
            { 0f, 1.76f, 0f, 0.26f, 0.08f, 0.28f, 1 },
            { -0.06f, 1.63f, -0.13f, 0.04f, 0.04f, 0.02f, 4 },
            { 0.06f, 1.63f, -0.13f, 0.04f, 0.04f, 0.02f, 4 },
            { -0.28f, 1.12f, 0f, 0.12f, 0.60f, 0.14f, 0 },
            { 0.28f, 1.12f, 0f, 0.12f, 0.60f, 0.14f, 0 },
            { -0.1f, 0.425f, 0f, 0.15f, 0.85f, 0.17f, 3 },
            { 0.1f, 0.425f, 0f, 0.15f, 0.85f, 0.17f, 3 },
        };
        private GraphicsDevice m_device;
        private BasicEffect m_effect;
        private VertexBuffer m_vertices;
        private IndexBuffer m_indices;
        private Vector3[] m_colors;

        /// <summary>
        /// Renderer for the given avatar
        /// </summary>
        /// <param name="description"></param>
        /// <param name="device"></param>
        public AvatarRenderer(AvatarDescription description, GraphicsDevice device)
        {
            m_device = device;
            byte[] bytes = description.Description;
            Func<int, float> byteFraction = i => i < bytes.Length ? bytes[i] / 255f : 0.5f;
            m_colors = new Vector3[]
            {
                Vector3.Lerp(new Vector3(1f, 0.84f, 0.7f), new Vector3(0.4f, 0.26f, 0.16f), byteFraction(0)),
                new Vector3(byteFraction(1), byteFraction(2), byteFraction(3)) * 0.6f,
                new Vector3(byteFraction(4), byteFraction(5), byteFraction(6)),
                new Vector3(byteFraction(7), byteFraction(8), byteFraction(9)) * 0.7f,
                new Vector3(0.05f),
            };
            m_effect = new BasicEffect(device);
            m_effect.EnableDefaultLighting();
            // A unit cube: four corners per face so each face has its own normal.
            List<VertexPositionNormalTexture> verts = new List<VertexPositionNormalTexture>();
            List<short> indices = new List<short>();
            foreach (Vector3 n in new[] { Vector3.Right, Vector3.Left, Vector3.Up, Vector3.Down, Vector3.Backward, Vector3.Forward })
            {
                Vector3 s1 = new Vector3(n.Y, n.Z, n.X);
                Vector3 s2 = Vector3.Cross(n, s1);
                short first = (short)verts.Count;
                indices.AddRange(new short[] { first, (short)(first + 1), (short)(first + 2), first, (short)(first + 2), (short)(first + 3) });
                verts.Add(new VertexPositionNormalTexture((n - s1 - s2) / 2, n, Vector2.Zero));
                verts.Add(new VertexPositionNormalTexture((n - s1 + s2) / 2, n, Vector2.Zero));
                verts.Add(new VertexPositionNormalTexture((n + s1 + s2) / 2, n, Vector2.Zero));
                verts.Add(new VertexPositionNormalTexture((n + s1 - s2) / 2, n, Vector2.Zero));
            }
            m_vertices = new VertexBuffer(device, typeof(VertexPositionNormalTexture), verts.Count, BufferUsage.WriteOnly);
            m_vertices.SetData(verts.ToArray());
            m_indices = new IndexBuffer(device, IndexElementSize.SixteenBits, indices.Count, BufferUsage.WriteOnly);
            m_indices.SetData(indices.ToArray());
        }

        /// <summary>
        /// Where the avatar stands
        /// </summary>
        public Matrix World { get; set; }

        /// <summary>
        /// Camera view
        /// </summary>
        public Matrix View { get; set; }

        /// <summary>
        /// Camera projection
        /// </summary>
        public Matrix Projection { get; set; }

        /// <summary>
        /// Draw the avatar in the given pose (identity bones are the bind pose)
        /// </summary>
        /// <param name="bones"></param>
        public void Draw(IList<Matrix> bones)
        {
            m_device.BlendState = BlendState.Opaque;
            m_device.DepthStencilState = DepthStencilState.Default;
            m_device.SetVertexBuffer(m_vertices);
            m_device.Indices = m_indices;
            m_effect.View = View;
            m_effect.Projection = Projection;
            for (int i = 0; i < Boxes.GetLength(0); i++)
            {
                m_effect.World = Matrix.CreateScale(Boxes[i, 3], Boxes[i, 4], Boxes[i, 5]) *
                    Matrix.CreateTranslation(Boxes[i, 0], Boxes[i, 1], Boxes[i, 2]) * bones[i] * World;
                m_effect.DiffuseColor = m_colors[(int)Boxes[i, 6]];
                m_effect.CurrentTechnique.Passes[0].Apply();
                m_device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 12);
            }
        }

        /// <summary>
        /// Free the graphics resources
        /// </summary>
        public void Dispose()
        {
            m_effect.Dispose();
            m_vertices.Dispose();
            m_indices.Dispose();
        }
    }
}
