/*
 * Builds a capsule mesh from two hemispheres of radius size/2, the upper one raised and the lower
 * one lowered by size/2, so the shape spans y from -size to size. Vertices are added in a fixed
 * order: the top pole, 12 rings of 24, then the bottom pole. The index loops depend on that order
 * to find ring vertices by arithmetic.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Primitives3D
{
    public class PillPrimitive : GeometricPrimitive
    {
        /// <summary>
        /// Constructs a new pill primitive, using default settings.
        /// </summary>
        public PillPrimitive(GraphicsDevice graphicsDevice)
            : this(graphicsDevice, 1)
        {
        }
        
        
        /// <summary>
        /// Constructs a new pill primitive,
        /// with the specified size.
        /// </summary>
        public PillPrimitive(GraphicsDevice graphicsDevice, float size)
        {
            // Create a sphere from top down
            // create the vertices in local sphere space
            int tess = 24;
            Vector3 rad = new Vector3();
            Vector3 cen = new Vector3(0,size/2,0);
            // With tess 24, each step is 15 degrees, both around a ring and down from the pole.
            float angle = MathHelper.TwoPi / tess;
            float radius = size / 2;

            // The top vertex of the sphere
            AddVertex(new Vector3(0, radius + size / 2, 0), Vector3.Up, Vector3.Up, Vector3.Right, new Vector2(0.5f, 0.5f + radius + size / 2));
            // Rings of vertices from top to bottom
            for (int i = 1; i <= tess / 4; i++)
            {
                // Rings i = 1..6 run from 75 degrees down to the equator at 0. For size 1, ring 1
                // sits at y ≈ 0.5·0.966 + 0.5 ≈ 0.98, with horizontal radius ≈ 0.13. Ring i takes
                // indices (i−1)·24+1 to i·24.
                float altitude = MathHelper.PiOver2 - i * angle;
                float ringHeight = (float)Math.Sin(altitude);
                float ringScale = (float)Math.Cos(altitude);

                for (int j = 0; j < tess; j++)
                {
					float heading = j * angle;
					rad.X = (float)Math.Cos(heading) * ringScale;
					rad.Y = ringHeight;
					rad.Z = (float)Math.Sin(heading) * ringScale;

                    // The texture coordinate is the vertex's X and Y position plus 0.5, a flat
                    // projection onto the XY plane, so values run past 0..1.
                    Vector2 textureCoordinate = new Vector2( (rad* radius + cen).X , (rad * radius + cen).Y) + new Vector2(0.5f, 0.5f);
                    Vector3 radTan = Vector3.Normalize(Vector3.Cross(rad, new Vector3(1f, 1f, 0f)));
                    Vector3 radBitan = Vector3.Normalize(Vector3.Cross(rad, radTan));
                    AddVertex(rad * radius + cen, rad, Vector3.Up, Vector3.Right, textureCoordinate);
                }

            }
            // Lower rings of vertices
            for (int i = tess / 4; i < tess / 2; i++)
            {
                // This loop starts again at i = 6, so the equator is emitted twice: once raised
                // and once lowered. The strip joining the two copies is the straight middle band.
                // These rings take indices 145..288.
                float altitude = MathHelper.PiOver2 - i * angle;
                float ringHeight = (float)Math.Sin(altitude);
                float ringScale = (float)Math.Cos(altitude);

                for (int j = 0; j < tess; j++)
                {
                    float heading = j * angle;
                    rad.X = (float)Math.Cos(heading) * ringScale;
                    rad.Y = ringHeight;
                    rad.Z = (float)Math.Sin(heading) * ringScale;

                    Vector3 radTan = Vector3.Normalize(Vector3.Cross(rad, new Vector3(1f, 1f, 0f)));
                    Vector3 radBitan = Vector3.Normalize(Vector3.Cross(rad, radTan));
                    AddVertex(rad * radius - cen, rad, Vector3.Up, Vector3.Right, new Vector2(0.5f, 0.5f) + new Vector2((rad * radius - cen).X, (rad * radius - cen).Y));
                }
            }
			
            // The bottom vertex of the sphere
		    AddVertex(new Vector3(0, - radius - size / 2, 0), Vector3.Down, Vector3.Up, Vector3.Right, new Vector2(0.5f, 0.5f) + new Vector2(0, -radius - size / 2));
        
            // Create indices for the triangles that make up the surface
           
            // Bottom cap
            
            for (int i = 0; i < tess; i++)
            {
                // As in the cube face code, CurrentVertex is the next free index, here 290. So 289
                // is the bottom pole and the last ring, 265..288, is walked backwards. For
                // example, i = 23 pairs 265 with 288.
                AddIndex(CurrentVertex - 1);
                AddIndex(CurrentVertex - 2 - i);
			    AddIndex(CurrentVertex - 2 - (i + 1) % tess);
            }
            
            // Rings, from top to bottom
            for (int i = 0; i < tess / 2 - 1; i++)
            {
                // Ring r (0-based) starts at r·24+1. Eleven strips join the 12 rings with two
                // triangles per quad, and next wraps j = 23 back to 0.
                for (int j = 0; j < tess; j++)
                {
                    int next = (j + 1) % tess;
                    
                    AddIndex(i * tess + next + 1);
                    AddIndex(i * tess + j + 1);
                    AddIndex((i + 1) * tess + j + 1);

                    AddIndex((i + 1) * tess + next + 1);
                    AddIndex(i * tess + next + 1);
                    AddIndex((i + 1) * tess + j + 1);
                    
                   
                }

            }
            
            // Top cap
		    for (int i = 0; i < tess; i++)
            {
			    // Fans from the top pole at index 0 over ring indices 1..24, wrapping 24 back to
			    // 1.
			    AddIndex(0);
			    AddIndex(i + 1);
			    AddIndex((i + 1) % tess + 1);
            }

            InitializePrimitive(graphicsDevice);

        }
    }
}
