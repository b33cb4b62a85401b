#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion



namespace Primitives3D
{
    /// <summary>
    /// Values are stored and sent to the shader as plain ints. Bricks to Wood (0–6) pick the normal
    /// map with the same number. The RenderStyle setter covers the rest.
    /// </summary>
    public enum RenderStyle
    {
        Bricks = 0,
        WalkWay = 1,
        Concrete = 2,
        Pitted = 3,
        Rust = 4,
        TilesDiv = 5,
        Wood = 6,
        Dark = 7,
        Black = 8,
        Checkered =  9,
        RadialBorder = 10,
        RadialBorder2 = 11
    }
    /// <summary>
    /// Base class for simple 3d shapes, defines
    /// array of vertices and indices, after which
    /// the shape is rendered using the encapsulated
    /// code.
    /// </summary>
    public abstract class GeometricPrimitive : IDisposable
    {
        #region Variables
        /// <summary>
        /// Array of vertices to be used in rendering
        /// </summary>
        List<VertexPositionNormalBinormalTangentTexture> vertices = new List<VertexPositionNormalBinormalTangentTexture>();
        /// <summary>
        /// Vertices with a per-vertex colour. A primitive fills either this list or vertices, not
        /// both. InitializePrimitive uploads vertices whenever it has any.
        /// </summary>
        List<VertexPositionNBTTextureColor> coloredVertices = new List<VertexPositionNBTTextureColor>();

        /// <summary>
        /// Array of index values
        /// </summary>
        List<int> indices = new List<int>();

        /// <summary>
        /// VertexBuffer, stores vertices
        /// </summary>
        VertexBuffer vertexBuffer;

        /// <summary>
        /// IndexBuffer, stores indices
        /// </summary>
        IndexBuffer indexBuffer;

        /// <summary>
        /// The effect used for drawing the vertices
        /// </summary>
        static Effect m_myEffect;
        /// <summary>
        /// The parameter containing the light colour in the hardware shader
        /// </summary>
        static EffectParameter m_myLightColor;
        /// <summary>
        /// The current ambient colour
        /// </summary>
        static Color m_ambientColor = Color.Gray;

        /// <summary>
        /// The current light colour
        /// </summary>
        static Color m_LightColor = Color.Gray;

        /// <summary>
        /// The current rendering style
        /// </summary>
        static int m_iRenderStyle = (int)Primitives3D.RenderStyle.Bricks;
        /// <summary>
        /// The current normal map texture
        /// </summary>
        static Texture2D m_normTex;
        /// <summary>
        /// The current texture map
        /// </summary>
        static Texture2D m_tex;

        /// <summary>
        /// The power function of the specular light
        /// </summary>
        static int m_SpecularPow = 15;
        /// <summary>
        /// The intensity multiplier of specular light
        /// </summary>
        static int m_SpecularIntensity=10;
        /// <summary>
        /// The power of diffuse lighting
        /// </summary>
        static int m_DiffusePower = 6;
        /// <summary>
        /// List of all the normal textures
        /// </summary>
        static List<Texture2D> m_normTextures;
        /// <summary>
        /// Stores instance transform matrices for hardware instancing.
        /// </summary>
        DynamicVertexBuffer instanceVertexBuffer;

        /// <summary>
        /// Vertex declaration describes the format of our InstancedModelVertex structure.
        /// </summary>
        static VertexDeclaration instanceVertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector4,
                              VertexElementUsage.BlendWeight, 0),
            new VertexElement(16, VertexElementFormat.Vector4,
                              VertexElementUsage.BlendWeight, 1),
            new VertexElement(32, VertexElementFormat.Vector4,
                              VertexElementUsage.BlendWeight, 2),
            new VertexElement(48, VertexElementFormat.Vector4,
                              VertexElementUsage.BlendWeight, 3));
        #endregion

        #region Properties and Encapsulation

        /// <summary>
        /// The current color of ambient lighting in the scene
        /// </summary>
        public static Color AmbientColor
        {
            get { return m_ambientColor; }
            set
            {
                // Only a changed value reaches the shader. InitEffect never sets AmbientLight, so
                // the starting Gray stays unsent until a different colour is assigned. Any change
                // before InitEffect throws, because m_myEffect is null until then.
                if (value != m_ambientColor)
                {
                    m_ambientColor = value;
                    m_myEffect.Parameters["AmbientLight"].SetValue(m_ambientColor.ToVector3());
                }
            }
        }

        /// <summary>
        /// Indicates the current colour of light for the scene
        /// </summary>
        public static Color LightColor
        {
            get { return m_LightColor; }
            set
            {
                if (m_LightColor != value)
                {
                    m_LightColor = value;
                    // m_myLightColor is the light.color member cached by InitEffect.
                    m_myLightColor.SetValue(m_LightColor.ToVector4());
                }
            }
        }
        /// <summary>
        /// The current rendering style of primitives from RenderStyle
        /// </summary>
        public static int RenderStyle
        {
            get
            {
                return m_iRenderStyle;
            }

            set
            {
                int prevStyle = m_iRenderStyle;
                m_iRenderStyle = value;
                // Textures are reloaded only when the style actually changes. InitEffect loads the
                // textures for the starting style but never sets the shader's RenderStyle, so
                // re-assigning the starting value sends nothing.
                if (m_iRenderStyle != prevStyle)
                {
                    // Checkered and both radial borders use normal map 0, and Dark and Black use
                    // map 7. Every other style draws on whitesquare.
                    if (m_iRenderStyle == (int)Primitives3D.RenderStyle.Checkered)
                    {
                        m_tex = Renderer.TextureContainer.GetTexture("images/checkered");
                        m_normTex = m_normTextures[0];
                    }
                    else if (m_iRenderStyle == (int)Primitives3D.RenderStyle.RadialBorder)
                    {
                        m_tex = Renderer.TextureContainer.GetTexture("images/radialborder");
                        m_normTex = m_normTextures[0];
                    }
                    else if (m_iRenderStyle == (int)Primitives3D.RenderStyle.RadialBorder2)
                    {
                        m_tex = Renderer.TextureContainer.GetTexture("images/radialborder2");
                        m_normTex = m_normTextures[0];
                    }
                    else if (m_iRenderStyle == (int)Primitives3D.RenderStyle.Black)
                    {
                        m_tex = Renderer.TextureContainer.GetTexture("images/blackMiddle");
                        m_normTex = m_normTextures[7];
                    }
                    else if (m_iRenderStyle == (int)Primitives3D.RenderStyle.Dark)
                    {
                        m_tex = Renderer.TextureContainer.GetTexture("images/darkMiddle");
                        m_normTex = m_normTextures[7];
                    }
                    else
                    {
                        m_tex = Renderer.TextureContainer.GetTexture("images/whitesquare");
                        // Values wrap over the eight normal maps: 12 picks map 4. A negative style
                        // gives a negative remainder, and the list index throws.
                        m_normTex = m_normTextures[m_iRenderStyle % 8];
                    }
                    m_myEffect.Parameters["Texture"].SetValue(m_tex);
                    m_myEffect.Parameters["NormMapTexture"].SetValue(m_normTex);
                    m_myEffect.Parameters["RenderStyle"].SetValue(RenderStyle);
                }
            }
        }

        // Properties to allow tweaking to the lighting of objects

        /// <summary>
        /// The specular power
        /// </summary>
        public static int SpecularPow
        {
            get
            {
                return m_SpecularPow;
            }

            set
            {
                if (m_SpecularPow != value)
                {
                    m_SpecularPow = value;
                    m_myEffect.Parameters["SpecularPow"].SetValue((float)m_SpecularPow);
                }
            }
        }
        /// <summary>
        /// The specular intensity multiplier
        /// </summary>
        public static int SpecularIntensity
        {
            get
            {
                return m_SpecularIntensity;
            }

            set
            {
                if (m_SpecularIntensity != value)
                {
                    m_SpecularIntensity = value;
                    // Stored in tenths: 10 reaches the shader as 1.0, 15 as 1.5. The starting
                    // value is sent only once it changes.
                    m_myEffect.Parameters["SpecularIntensity"].SetValue(m_SpecularIntensity / 10f);
                }
            }
        }
        /// <summary>
        /// the diffuse light power
        /// </summary>
        public static int DiffusePower
        {
            get
            {
                return m_DiffusePower;
            }

            set
            {
                if (m_DiffusePower != value)
                {
                    m_DiffusePower = value;
                    // Also in tenths: the default 6 becomes 0.6.
                    m_myEffect.Parameters["DiffuseLight"].SetValue(m_DiffusePower / 10f);
                }
            }
        }
        #endregion

        #region Constructors and Initializers

        /// <summary>
        /// Adds a new vertex to the primitive model.
        /// </summary>
        protected void AddVertex(Vector3 position, Vector3 normal, Vector3 biNormal, Vector3 tangent, Vector2 textureCoord)
        {
            vertices.Add(new VertexPositionNormalBinormalTangentTexture(position, normal, biNormal, tangent, textureCoord));
        }

        /// <summary>
        /// Adds a new vertex to the primitive model.
        /// </summary>
        protected void AddVertex(Vector3 position, Vector3 normal, Vector3 biNormal, Vector3 tangent, Vector2 textureCoord, Color c)
        {
            coloredVertices.Add(new VertexPositionNBTTextureColor(position, normal, biNormal, tangent, textureCoord, c));
        }
        /// <summary>
        /// Adds a new index to the primitive model.
        /// </summary>
        protected void AddIndex(int index)
        {
            indices.Add(index);
        }
        /// <summary>
        /// The number of vertices added to the primitive model so far.
        /// </summary>
        protected int CurrentVertex
        {
            get
            {
                // Returns the size of whichever vertex list is being filled. Subclasses use it as
                // the index of the next vertex added.
                if (vertices.Count > coloredVertices.Count)
                    return vertices.Count;
                return coloredVertices.Count;
            }

        }
        /// <summary>
        /// Initializes the effect used for rendering the primitives
        /// </summary>
        /// <param name="e">the Effect to use for rendering</param>
        public static void InitEffect(Effect e)
        {
            // Call once, before any setter or draw, and only after the texture container can
            // supply images/aaa0 to images/aaa7, whitesquare and checkered. The first normal map
            // follows the style current at the time of the call.
            m_normTex = Renderer.TextureContainer.GetTexture("images/aaa" + (m_iRenderStyle % 8).ToString());
            m_tex = Renderer.TextureContainer.GetTexture("images/whitesquare");
            m_myEffect = e;
            m_normTextures = new List<Texture2D>();
            for (int a = 0; a < 8; a++)
                m_normTextures.Add(Renderer.TextureContainer.GetTexture("images/aaa" + a.ToString()));

            m_myEffect.Parameters["Texture"].SetValue(m_tex);
            m_myEffect.Parameters["NormMapTexture"].SetValue(m_normTex);
            // Bound once here, independent of RenderStyle.
            m_myEffect.Parameters["CheckeredTexture"].SetValue(Renderer.TextureContainer.GetTexture("images/checkered"));
            EffectParameter lightParameter = m_myEffect.Parameters["light"];
            lightParameter.StructureMembers["falloff"].SetValue(0.0f);
            lightParameter.StructureMembers["range"].SetValue(3000);
            // Kept so LightColor can write the colour without looking the parameter up again.
            m_myLightColor = lightParameter.StructureMembers["color"];
        }
        /// <summary>
        /// Retrieves the effect passed to InitEffect
        /// </summary>
        /// <returns>The effect used for rendering</returns>
        public static Effect GetEffect()
        {
            return m_myEffect;
        }
        /// <summary>
        /// Uploads geometry data to the graphics device via the CPU.
        /// </summary>
        protected void InitializePrimitive(GraphicsDevice graphicsDevice)
        {
            // Only one list is uploaded: if vertices has any entries, coloredVertices is ignored.
            if (vertices.Count > 0)
            {
                vertexBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionNormalBinormalTangentTexture),
               vertices.Count, BufferUsage.None);

                vertexBuffer.SetData(vertices.ToArray());

            }
            else
            {
                vertexBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionNBTTextureColor),
              coloredVertices.Count, BufferUsage.None);

                vertexBuffer.SetData(coloredVertices.ToArray());

            }
            // These are 32-bit indices, which in XNA 4 need the HiDef profile.
            indexBuffer = new IndexBuffer(graphicsDevice, IndexElementSize.ThirtyTwoBits, indices.Count, BufferUsage.None);

            indexBuffer.SetData(indices.ToArray());


        }
        #endregion

        #region Clean up

        /// <summary>
        /// Destructor.
        /// </summary>
        ~GeometricPrimitive()
        {
            // The finalizer passes false, so no graphics object is touched from the finalizer
            // thread.
            Dispose(false);
        }


        /// <summary>
        /// Used by both the destructor, and implementations of IDisposable.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (vertexBuffer != null)
                    vertexBuffer.Dispose();

                if (indexBuffer != null)
                    indexBuffer.Dispose();

                if (instanceVertexBuffer != null)
                    instanceVertexBuffer.Dispose();
            }

        }

        /// <summary>
        /// Implements IDisposable pattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Draw routines

        /// <summary>
        /// Draws the primitive model, using the specified effect.
        /// </summary>
        public void Draw(Effect effect)
        {
            GraphicsDevice device = effect.GraphicsDevice;

            device.SetVertexBuffer(vertexBuffer);

            device.Indices = indexBuffer;

            // Uses whatever technique is current on the effect. The Draw overloads below set it
            // before calling this.
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                // Three indices per triangle, e.g. 36 indices give 12 triangles.
                int primitiveCount = indices.Count / 3;
                if (vertices.Count > 0)
                {
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                                             vertices.Count, 0, primitiveCount);
                }
                else
                {
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                                             coloredVertices.Count, 0, primitiveCount);
                }
            }
        }
        /// <summary>
        /// Draws the primitive using hardware instancing.
        /// </summary>
        /// <param name="instances">Array of transform matrices to apply to instances. 
        /// Nothing is drawn if the array is empty.</param>
        /// <param name="view">Current view matrix</param>
        /// <param name="projection">Current projection matrix</param>
        /// <param name="camPos">Current camera position, used in lighting</param>
        public void Draw(Matrix[] instances, Matrix view, Matrix projection, 
            Vector3 camPos)
        {
            Effect effect = m_myEffect;
            GraphicsDevice device = effect.GraphicsDevice;




            // XNA 4 refuses SetData on a buffer bound to the device, so all streams are unbound
            // before the instance buffer is written. This happens even for an empty array.
            device.SetVertexBuffers((VertexBufferBinding[])null);

            if (instances.Length == 0)
            {
                return;
            }

            // The buffer only grows. After 10 instances and then 5, it keeps room for 10, and only
            // the first 5 are written.
            if (instanceVertexBuffer == null ||
                instances.Length > instanceVertexBuffer.VertexCount)
            {
                if (instanceVertexBuffer != null)
                    instanceVertexBuffer.Dispose();

                instanceVertexBuffer = new DynamicVertexBuffer(
                    device,
                    instanceVertexDeclaration,
                    instances.Length,
                    BufferUsage.WriteOnly);
            }

            // Each Matrix is 64 bytes and fills the four Vector4 BlendWeight elements of
            // instanceVertexDeclaration, one row each. Discard lets the device keep reading the
            // old contents while new data is written. The second stream bound below has frequency
            // 1, so it advances once per instance rather than once per vertex.
            instanceVertexBuffer.SetData(instances, 0, instances.Length,
                                         SetDataOptions.Discard);

            // Set up the instance rendering stream source.
            device.SetVertexBuffers(new VertexBufferBinding(vertexBuffer, 0, 0),
                                   new VertexBufferBinding(instanceVertexBuffer, 0, 1));

            device.Indices = indexBuffer;

            // Set the instancing shader technique.
            effect.CurrentTechnique = effect.Techniques["HardwareInstancing"];

            // Set shader parameters.
            effect.Parameters["World"].SetValue(Matrix.Identity);
            // World stays identity, because each copy's placement comes from its own matrix in the
            // instance stream.
            effect.Parameters["View"].SetValue(view);
            effect.Parameters["Projection"].SetValue(projection);
            m_myEffect.Parameters["cameraPosition"].SetValue(camPos);
            EffectParameter lightParameter = m_myEffect.Parameters["light"];

            // The light sits at the camera, with w set to 0.
            lightParameter.StructureMembers["position"].SetValue(new
                Vector4(camPos.X, camPos.Y, camPos.Z, 0));
           
            // Draw all the instance copies in a single call.



            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                int primitiveCount = indices.Count / 3;
                // Draws instances.Length copies of the whole index list in one call.
                device.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0,
                    vertices.Count > 0 ? vertices.Count : coloredVertices.Count, 0, primitiveCount, instances.Length);
            }
        }

        /// <summary>
        /// Draws the primitive model, using the default effect. Passes
        /// transform matrices, colour and rendering style to effect
        /// </summary>
        /// <param name="view">Current view matrix</param>
        /// <param name="projection">Current projection matrix</param>
        /// <param name="world">World matrix used in drawing</param>
        /// <param name="color">Color to use with shape</param>
        /// <param name="camPos">Current camera position, used in lighting</param>
        public void Draw(Matrix world, Matrix view, Matrix projection, Color color, int material, Vector3 camPos)
        {
            m_myEffect.CurrentTechnique = m_myEffect.Techniques["NoInstancing"];
            // Matrix is a struct, so these writes change only this copy. The fourth column carries
            // colour and material instead of 0,0,0,1. For example, red 255 gives M14 = 1.0, and
            // material 3 gives M44 = 2.99.
            world.M14 = color.R / 255.0f; //;rgb, stored in (1,4) to (3,4)
            world.M24 = color.G / 255.0f;
            world.M34 = color.B / 255.0f;
            world.M44 = material-0.01f;
           
            m_myEffect.Parameters["World"].SetValue(world);
            m_myEffect.Parameters["View"].SetValue(view);
            m_myEffect.Parameters["Projection"].SetValue(projection);
            m_myEffect.Parameters["cameraPosition"].SetValue(camPos);
            EffectParameter lightParameter = m_myEffect.Parameters["light"];

            lightParameter.StructureMembers["position"].SetValue(new
                Vector4(camPos.X, camPos.Y, camPos.Z, 0));
            GraphicsDevice device = m_myEffect.GraphicsDevice;
            // Depth and blend state are set on every draw, so state left by earlier drawing does
            // not carry over.
            device.DepthStencilState = DepthStencilState.Default;
            // Only alpha chooses the blend state. It is not packed into the matrix.
            if (color.A < 255)
                device.BlendState = BlendState.AlphaBlend;

            else
                device.BlendState = BlendState.Opaque;
            Draw(m_myEffect);
        }
        /// <summary>
        /// Draws the primitive model, using the default effect. Passes
        /// transform matrices and rendering style to effect
        /// </summary>
        /// <param name="view">Current view matrix</param>
        /// <param name="projection">Current projection matrix</param>
        /// <param name="world">World matrix used in drawing</param>
        /// <param name="camPos">Current camera position, used in lighting</param>
        public void Draw(Matrix world, Matrix view, Matrix projection, int material, Vector3 camPos)
        {
            // Same packing as the coloured overload, with colour fixed at white (1,1,1). Blending
            // is always opaque.
            m_myEffect.CurrentTechnique = m_myEffect.Techniques["NoInstancingModels"];
            world.M14 = 1.0f; 
            world.M24 = 1.0f;
            world.M34 = 1.0f;
            world.M44 = material - 0.01f;

            m_myEffect.Parameters["World"].SetValue(world);
            m_myEffect.Parameters["View"].SetValue(view);
            m_myEffect.Parameters["Projection"].SetValue(projection);
            m_myEffect.Parameters["cameraPosition"].SetValue(camPos);
            EffectParameter lightParameter = m_myEffect.Parameters["light"];
            lightParameter.StructureMembers["position"].SetValue(new 
                Vector4(camPos.X, camPos.Y, camPos.Z, 0));
            GraphicsDevice device = m_myEffect.GraphicsDevice;
            device.DepthStencilState = DepthStencilState.Default;
            device.BlendState = BlendState.Opaque;
            Draw(m_myEffect);
        }
        #endregion
    }
}
