using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Primitives3D
{
    /// <summary>
    /// Vertex with position, normal, binormal, tangent and texture coordinate, as
    /// GeometricPrimitive uploads it.
    /// </summary>
    public struct VertexPositionNormalBinormalTangentTexture : IVertexType
    {
        /// <summary>
        /// Position in model space
        /// </summary>
        public Vector3 Position;
        /// <summary>
        /// Surface normal
        /// </summary>
        public Vector3 Normal;
        /// <summary>
        /// Binormal of the surface
        /// </summary>
        public Vector3 Binormal;
        /// <summary>
        /// Tangent of the surface
        /// </summary>
        public Vector3 Tangent;
        /// <summary>
        /// Texture coordinate
        /// </summary>
        public Vector2 TextureCoordinate;

        /// <summary>
        /// Layout of the fields above, 56 bytes a vertex.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(24, VertexElementFormat.Vector3, VertexElementUsage.Binormal, 0),
            new VertexElement(36, VertexElementFormat.Vector3, VertexElementUsage.Tangent, 0),
            new VertexElement(48, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0));

        /// <summary>
        /// Creates a vertex from its parts.
        /// </summary>
        public VertexPositionNormalBinormalTangentTexture(Vector3 position, Vector3 normal, Vector3 binormal, Vector3 tangent, Vector2 textureCoordinate)
        {
            Position = position;
            Normal = normal;
            Binormal = binormal;
            Tangent = tangent;
            TextureCoordinate = textureCoordinate;
        }

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
    }

    /// <summary>
    /// VertexPositionNormalBinormalTangentTexture with a per-vertex colour, used by
    /// ProcessedCubeShape.
    /// </summary>
    public struct VertexPositionNBTTextureColor : IVertexType
    {
        /// <summary>
        /// Position in model space
        /// </summary>
        public Vector3 Position;
        /// <summary>
        /// Surface normal
        /// </summary>
        public Vector3 Normal;
        /// <summary>
        /// Binormal of the surface
        /// </summary>
        public Vector3 Binormal;
        /// <summary>
        /// Tangent of the surface
        /// </summary>
        public Vector3 Tangent;
        /// <summary>
        /// Texture coordinate
        /// </summary>
        public Vector2 TextureCoordinate;
        /// <summary>
        /// Colour of the vertex
        /// </summary>
        public Color Color;

        /// <summary>
        /// Layout of the fields above, 60 bytes a vertex.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(24, VertexElementFormat.Vector3, VertexElementUsage.Binormal, 0),
            new VertexElement(36, VertexElementFormat.Vector3, VertexElementUsage.Tangent, 0),
            new VertexElement(48, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(56, VertexElementFormat.Color, VertexElementUsage.Color, 0));

        /// <summary>
        /// Creates a vertex from its parts.
        /// </summary>
        public VertexPositionNBTTextureColor(Vector3 position, Vector3 normal, Vector3 binormal, Vector3 tangent, Vector2 textureCoordinate, Color color)
        {
            Position = position;
            Normal = normal;
            Binormal = binormal;
            Tangent = tangent;
            TextureCoordinate = textureCoordinate;
            Color = color;
        }

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
    }
}
