#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Primitives3D
{
    /// <summary>
    /// Builds a sphere of the given diameter from 24 longitudes and 12 latitude bands,
    /// with a single vertex at each pole.
    /// </summary>
    public class SpherePrimitive : GeometricPrimitive
    {
        /// <summary>
        /// Constructs a new sphere primitive, with the default size of 1
        /// </summary>
        /// <param name="graphicsDevice">The graphics device of the game</param>
        public SpherePrimitive(GraphicsDevice graphicsDevice)
            : this(graphicsDevice, 1)
        {

        }

        /// <summary>
        /// Constructs a new sphere primitive,
        /// with the specified size.
        /// </summary>
        /// <param name="graphicsDevice">The graphics device of the game</param>
        /// <param name="size">The size of the sphere</param>
        public SpherePrimitive(GraphicsDevice graphicsDevice, float size)
        {
           
            
            // There are 24 longitudes, 15 degrees apart (latStep = 2π/24). The same step spaces 11
            // rings from 75° to -75° latitude. Vertex layout: top is 0, ring r (0-based) longitude
            // k is 1 + r*24 + k, bottom is 265, 266 in all.
            int verticalSegments = 24;
            
            Vector3 pos = new Vector3();

            float latStep = MathHelper.TwoPi / verticalSegments;
            float BASE_TEX_COORD = 0.5f;
            float RADIUS = size / 2.0f;
            // Top vertex
            AddVertex(new Vector3(0, RADIUS, 0), Vector3.Up, Vector3.Up, Vector3.Right,
                new Vector2(BASE_TEX_COORD, (RADIUS + BASE_TEX_COORD)));


            // circles
            // latitudes - combination of stacks and latitudes in the tutorial
            for (int lat = 1; lat < (verticalSegments / 2); ++lat)
            {

                float newLat = MathHelper.PiOver2 - lat * latStep;

                float sinLat = (float)Math.Sin(newLat);

                float cosLat = (float)Math.Cos(newLat);


                //longitudes, separated by z2, which is slightly different so as to not be directly accross the x axis from the last circle
                for (int longit = 0; longit < verticalSegments; ++longit)
                {

                    float longitVal = longit * latStep;


                    pos.X = (float)(Math.Cos(longitVal) * cosLat);
                    pos.Y = sinLat;
                    pos.Z = (float)(Math.Sin(longitVal) * cosLat);


                    // calculate tangent, take normal cross y
                    Vector3 tangent = Vector3.Normalize(Vector3.Cross(pos, new Vector3(pos.X, pos.Y, 0)));
                    Vector3 biNormal = Vector3.Normalize(Vector3.Cross(pos, tangent));

                    // Position is the unit direction times RADIUS, and the unit direction doubles
                    // as the normal. The texture is projected flat on X and Y, so front and back
                    // share coordinates. For size 1 the top pole gets (0.5, 1.0).
                    AddVertex(pos * RADIUS, pos, Vector3.Up, Vector3.Right,
                        new Vector2(BASE_TEX_COORD, BASE_TEX_COORD) + new Vector2(pos.X * RADIUS, pos.Y * RADIUS));


                }
            }

            // add bottom vertex
            AddVertex(new Vector3(0, -RADIUS, 0), Vector3.Down, Vector3.Up, Vector3.Right,
                new Vector2(BASE_TEX_COORD, BASE_TEX_COORD) + new Vector2(0, (-RADIUS)));

            // add bottom triangle list
            for (int n = 0; n < verticalSegments; n++)
            {
                // After the bottom vertex, CurrentVertex is 266. So 265 is the bottom pole, and
                // 264 - n walks the last ring backwards. At n = 23 the third index wraps back to
                // 264.
                AddIndex(CurrentVertex - 1);
                AddIndex(CurrentVertex - 2 - n);
                AddIndex(CurrentVertex - 2 - (n + 1) % verticalSegments);


            }
            // add triangle lists
            for (int i = 0; i < verticalSegments / 2 - 2; i++)
            {
                // i runs from 0 to 9, joining each of the 11 rings to the next with two triangles
                // per longitude.
                for (int currentLongit = 0; currentLongit < verticalSegments; currentLongit++)
                {
                    // Wraps so the last longitude joins back to the first.
                    int nextLongit = (currentLongit + 1) % verticalSegments;

                    // first triangle

                    AddIndex(i * verticalSegments + nextLongit + 1);
                    AddIndex(i * verticalSegments + currentLongit + 1);
                    AddIndex((i + 1) * verticalSegments + currentLongit + 1);

                    // second triangle

                    AddIndex((i + 1) * verticalSegments + nextLongit + 1);
                    AddIndex(i * verticalSegments + nextLongit + 1);
                    AddIndex((i + 1) * verticalSegments + currentLongit + 1);
                   

                }


            }

            // add top triangle list
            for (int n = 0; n < verticalSegments; n++)
            {
                // Fans from the top pole over ring 0 (indices 1 to 24). At n = 23 the last index
                // wraps to 1.
                AddIndex(0);
                AddIndex(n + 1);
                AddIndex((n + 1) % verticalSegments + 1);
            }



            InitializePrimitive(graphicsDevice);
        }

        

    }

    /// <summary>
    /// Creates a cylinder with vertical height of 1 * size
    /// First draws triangle lists for the top and bottom
    /// Then draws a square at each of 24 points
    /// </summary>
    public class CylinderPrimitive : GeometricPrimitive
    {

        /// <summary>
        /// constructs a new Cylinder primitive. Takes a 
        /// default size of 1.
        /// </summary>
        /// <param name="graphicsDevice">The graphics device of the game</param>
        public CylinderPrimitive(GraphicsDevice graphicsDevice)
            : this(graphicsDevice, 1)
        {
        }
        /// <summary>
        /// Constructs a new Cylinder primitive. Takes a size with which
        /// to scale the default size of 1
        /// </summary>
        /// <param name="graphicsDevice">The graphics device of the game</param>
        /// <param name="size">The measure by which to scale this primitive</param>
        public CylinderPrimitive(GraphicsDevice graphicsDevice, float size)
        {
            // Four vertices per side: a top-cap vertex (normal up), the wall's top and bottom
            // (normal outward), and a bottom-cap vertex (normal down). Side n owns 4n to 4n+3, 96
            // in all.
            int nSides = 24;

            float halfHeight = size / 2;

            float angStep = MathHelper.TwoPi / nSides;


            float radius = size / 2;

            float BASE_TEX_COORD = 0.5f;

            float xPoint;
            float zPoint;

            for (int n = 0; n < nSides; n++)
            {
                float angle = n * angStep;

                // point
                xPoint = (float)Math.Cos(angle) * radius;
                zPoint = (float)Math.Sin(angle) * radius;
                AddVertex(new Vector3(xPoint, halfHeight, zPoint),
                    Vector3.Up, Vector3.Forward, Vector3.Right, new Vector2(xPoint + BASE_TEX_COORD, zPoint + BASE_TEX_COORD));

                // normal

                AddVertex(new Vector3(xPoint, halfHeight, zPoint), new Vector3(xPoint, 0, zPoint),
                   Vector3.Up, Vector3.Right, new Vector2(xPoint + BASE_TEX_COORD, (halfHeight + BASE_TEX_COORD)));


                // Wall texture v is ±(halfHeight + 0.5): size 1 gives 1 at the top and -1 at the
                // bottom.
                AddVertex(new Vector3(xPoint, -halfHeight, zPoint), new Vector3(xPoint, 0, zPoint),
                   Vector3.Up, Vector3.Right, new Vector2(xPoint + BASE_TEX_COORD, -(halfHeight + BASE_TEX_COORD)));

                AddVertex(new Vector3(xPoint, -halfHeight, zPoint), Vector3.Down, Vector3.Forward,
                    Vector3.Right, new Vector2(xPoint + BASE_TEX_COORD, zPoint + BASE_TEX_COORD));
                

            }
            // 4 faces, 2 that contain 4 normals and 2 optimized


            for (int i = 0; i < CurrentVertex; i += 4)
            {
                // CurrentVertex stays 96 through this loop, since no vertices are added. The top
                // cap is fanned from vertex 0, and the step that would wrap back to 0 is skipped.
                int index = (i + 4) % CurrentVertex;


                if (index != 0)
                {
                    AddIndex(i);
                    AddIndex(index);
                    AddIndex(0);
                }

                // inner face
                index = (i + 5) % CurrentVertex;
                // Wall quad between side n and side n+1. For the last side (i = 92), i+5 and i+6
                // wrap to 1 and 2, closing the tube.
                AddIndex(i + 1);
                AddIndex(i + 2);
                AddIndex(index);

                AddIndex(index);
                AddIndex(i + 2);
                AddIndex((i + 6) % CurrentVertex);

                // Outer face

                index = (i + 7) % CurrentVertex;
                // Bottom cap fan from vertex 3. It is skipped when i+7 wraps back to 3, at i = 92.
                if(index != 3){
                    AddIndex(i + 3);
                    AddIndex(3);
                    AddIndex(index);

                }
            }



            InitializePrimitive(graphicsDevice);
        }
    }

    /// <summary>
    /// Creates a cone from 24 points on a circle of radius half the size, each joined to
    /// the tip; the normal of each side is found by crossing the side vector with up and
    /// then crossing the result with the side vector again.
    /// Starting height of the cone is a quarter of the size below the origin.
    /// </summary>
    public class ConePrimitive : GeometricPrimitive
    {

        /// <summary>
        /// Constructs a new cone primitive, with a default size of 1
        /// </summary>
        /// <param name="graphicsDevice">The graphics device of the game</param>
        public ConePrimitive(GraphicsDevice graphicsDevice)
            : this(graphicsDevice, 1)
        {

        }
        /// <summary>
        /// Constructs a new cone primitive.
        /// This constructor scalees the shape by multiplying it by size.
        /// 
        /// </summary>
        /// <param name="graphicsDevice">The graphics device of the game</param>
        /// <param name="size">A measure by which to scale this primitive. Size = 1 represents a cone of vertical height 1 
        /// and floor diameter 1. </param>
        public ConePrimitive(GraphicsDevice graphicsDevice, float size)
        {
            // Three vertices per side: the tip and the rim point carrying that side's normal, then
            // the rim point again with a downward normal for the base. That makes 72 in all.
            int nSides = 24;
            
            // The tip is at size + baseY, so size 1 gives a base at -0.25 and a tip at 0.75.
            float baseY = -size/4;

            float angStep = MathHelper.TwoPi / nSides;


            float radius = size / 2;

            float BASE_TEX_COORD = 0.5f;

            Vector3 topPoint = new Vector3(0, size + baseY , 0);


            for (int n = 0; n < nSides; n++)
            {
                float angle = n * angStep;

                Vector3 bottomPoint = new Vector3((float)Math.Cos(angle) * radius,
                    baseY, (float)Math.Sin(angle) * radius);


                // calculate positions of vertices needed to calculate normal for each side
                Vector3 vecUp = topPoint - bottomPoint;

                // Crossing twice gives a normal perpendicular to the slope, pointing out and up.
                // For size 1 and n = 0 it is about (0.894, 0.447, 0).
                Vector3 sideNormal = Vector3.Normalize(Vector3.Cross(Vector3.Cross(vecUp, Vector3.Up), vecUp));

                // need tangent for texture
                Vector3 tangent1 = Vector3.Normalize(Vector3.Cross(sideNormal, new Vector3(1, 1, 0)));
                Vector3 biNormal = Vector3.Normalize(Vector3.Cross(sideNormal, tangent1));

                AddVertex(topPoint, sideNormal, Vector3.Forward,
                    Vector3.Right, new Vector2(topPoint.X + BASE_TEX_COORD, topPoint.Z + BASE_TEX_COORD));

                AddVertex(bottomPoint, sideNormal, Vector3.Forward,
                    Vector3.Right,new Vector2(bottomPoint.X + BASE_TEX_COORD, bottomPoint.Z + BASE_TEX_COORD));

                // The base texture mirrors X.
                AddVertex(bottomPoint, Vector3.Down, Vector3.Forward, 
                    Vector3.Right, new Vector2(-bottomPoint.X + BASE_TEX_COORD, bottomPoint.Z + BASE_TEX_COORD));


            }

            // 1 top facing big face
            // 24 side faces
            
            for (int i = 0; i < CurrentVertex; i += 3)
            {
                AddIndex(i);
                AddIndex(i + 1);
                // Side triangle: the tip and rim of side n, then the rim of side n+1. At i = 69,
                // (i+4) % 72 wraps to 1.
                AddIndex((i + 4) % CurrentVertex);
               
                int index = (i + 5) % CurrentVertex;


                // Base fan from vertex 2. It is skipped when (i+5) % 72 wraps back to 2, at i =
                // 69.
                if (index != 2)
                {
                    AddIndex(i + 2);
                    AddIndex(2);
                    AddIndex(index);

                }


            }


            

            InitializePrimitive(graphicsDevice);
        }
    }

    /// <summary>
    /// This function builds the Inverted version of the textured cube (skydome), such that
    /// only the inside faces will render. This allows the image to render at a standard
    /// distance rather than as a quad, and therefore the need for many shapes is eliminated
    /// </summary>
    public class InvertedCube : GeometricPrimitive
        
    {
        /// <summary>
        /// Constructs a Cube with default texture division settings
        /// Texture div is 1
        /// default size of 1
        /// </summary>
        /// <param name="graphicsDevice">The graphics device of the game</param>
        public InvertedCube(GraphicsDevice graphicsDevice)
            :
            this(graphicsDevice, 1, 1)
        {
        }

        /// <summary>
        /// Constructs a new cube primitive, with a specific texture div
        /// and size
        /// </summary>
        /// <param name="graphicsDevice">The graphics device of the game</param>
        /// <param name="size">The measure by which to scale this primitive</param>
        /// <param name="textureDiv">The amount to apply to each side of the cube for texture division purposes</param>
        public InvertedCube(GraphicsDevice graphicsDevice, float size, float textureDiv)
        {
            Vector3[] normals =
            {
                new Vector3(0, 0, 1),
                new Vector3(0, 0, -1),
                new Vector3(1, 0, 0),
                new Vector3(-1, 0, 0),
                new Vector3(0, 1, 0),
                new Vector3(0, -1, 0),
            };

            // Six faces, each with four vertices and six indices: 24 vertices and 12 triangles.
            // Corners land at ±size/2, and texture coordinates run from 0 to textureDiv.
            foreach (Vector3 normal in normals)
            {
                // Get two vectors perpendicular to the face normal and to each other.
                Vector3 side1 = new Vector3(normal.Y, normal.Z, normal.X);
                // Rotating the components gives a perpendicular side1: normal (0,0,1) gives side1
                // (0,1,0) and side2 (-1,0,0). The indices below are added before this face's
                // vertices, so CurrentVertex is the first of its four. Moving them after the
                // AddVertex calls would shift every index by 4.
                Vector3 side2 = Vector3.Cross(normal, side1);

                // Six indices (two triangles) per face, wound inwards.
                AddIndex(CurrentVertex + 2);
                AddIndex(CurrentVertex + 1);
                AddIndex(CurrentVertex + 0);



                AddIndex(CurrentVertex + 3);
                AddIndex(CurrentVertex + 2);
                AddIndex(CurrentVertex + 0);

                // Inverted vertices
                AddVertex((normal - side1 - side2) * size / 2, Vector3.Normalize(normal),
                  side1, side2, new Vector2(0, 0));
                AddVertex((normal - side1 + side2) * size / 2, Vector3.Normalize(normal),
                    side1, side2, new Vector2(0, textureDiv));
                AddVertex((normal + side1 + side2) * size / 2, Vector3.Normalize(normal),
                    side1, side2, new Vector2(textureDiv, textureDiv));
                AddVertex((normal + side1 - side2) * size / 2, Vector3.Normalize(normal),
                   side1, side2, new Vector2(textureDiv, 0));
            }

            InitializePrimitive(graphicsDevice);
        }
    }
}
