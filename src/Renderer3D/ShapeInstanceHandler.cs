using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Primitives3D;
using Renderer;

namespace Renderer3D
{
    /// <summary>
    /// Collects world matrices for one type id and draws them all in one instanced call. The shape
    /// is always a CubePrimitive of size 1, whatever the type id.
    /// </summary>
    public class ShapeInstanceHandler
    {
        private GeometricPrimitive m_drawShape;
        private byte m_typeId;
        private List<Matrix> m_transforms;
        private Color m_color;
        
        public ShapeInstanceHandler(byte typeId, GraphicsDevice d)
        {
            m_typeId = typeId;
            m_drawShape = new CubePrimitive(d, 1);
            m_color = new Color(RandomGen.GetRandInt(0, 256), RandomGen.GetRandInt(0, 256), RandomGen.GetRandInt(0, 256));
            m_transforms = new List<Matrix>();
        }
        /// <summary>
        /// Draws all registered transforms with shape
        /// </summary>
        /// <param name="view">Current view matrix</param>
        /// <param name="projection">Current projection matrix</param>
        /// <param name="camPos">Camera position, used for lighting</param>
        public void Draw(Matrix view, Matrix projection, Vector3 camPos)
        {
            // The list is copied to a new array on every call. An empty list draws nothing.
            m_drawShape.Draw(m_transforms.ToArray(), view, projection, camPos);
        }
        /// <summary>
        /// Returns the object's TypeID, used in drawing the shape
        /// </summary>
        public int TypeID
        {
            get
            {
                return m_typeId;
            }
        }
        /// <summary>
        /// Registered transforms stay until this is called. It must run once per frame before
        /// re-registering, or copies pile up.
        /// </summary>
        public void ClearList()
        {
            m_transforms.Clear();
        }
        /// <summary>
        /// Registers a shape to be drawn during the Render Loop
        /// </summary>
        /// <param name="m">Transform matrix of shape, to be drawn in the render loop</param>
        public void AddRegisteredShape(Matrix m)
        {
                m_transforms.Add(m);
        }
        /// <summary>
        /// Returns the number of shapes registered for rendering
        /// </summary>
        public int NumRegistered
        {
            get
            {
                return m_transforms.Count;
            }
        }
    }
}
