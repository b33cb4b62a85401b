/*
 * Keeps one 64×64×64 block box for editing and a list of extra boxes. All edit and query calls go
 * to the main box only. Each Draw clears the shared instancer, lets every box add itself, then
 * draws once.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Primitives3D;

namespace Renderer3D
{
    /// <summary>
    /// handles the grid based draw. keeps a list of boxes which are used to draw all.
    /// </summary>
    public class GridRenderHandler
    {
        /// <summary>
        /// Sets the edge length of the single main box made in the constructor.
        /// </summary>
        const int DIM = 64;
        ShapeInstanceHandler m_shapeInstancer;
        List<ShapeHoldingBigBox> m_bigBoxes;
        List<ShapeHoldingBigBox> m_otherBoxes;
        public GridRenderHandler(GraphicsDevice gd)
        {
            m_shapeInstancer = new ShapeInstanceHandler(0,gd);
            m_bigBoxes = new List<ShapeHoldingBigBox>();
            m_otherBoxes = new List<ShapeHoldingBigBox>();
           

            m_bigBoxes.Add(new ShapeHoldingBigBox(DIM,DIM,DIM ));
        }

        public void AddCube(Vector3 pos, byte type,Color c)
        {
            // The float position is cast to int, which truncates toward zero. For example, 2.7
            // becomes 2 and −0.5 becomes 0.
            m_bigBoxes[0].SetBlock((int)pos.X, (int)pos.Y, (int)pos.Z, type,c);
        }

        public void EraseCube(Vector3 pos)
        {
            m_bigBoxes[0].ClearBlock((int)pos.X, (int)pos.Y, (int)pos.Z);
        }

        public byte? GetBlockType(int x, int y, int z)
        {
            return m_bigBoxes[0].GetBlockType(x, y, z);
        }

        public Color? GetBlockColor(int x, int y, int z)
        {
            return m_bigBoxes[0].GetBlockColor(x, y, z);
        }
        public ShapeHoldingBigBox ExtractShape(Vector3 pos, Vector3 size)
        {
            ShapeHoldingBigBox box = m_bigBoxes[0].ExtractShape(pos, size);
            // Boxes returned here or by CreateShapeBox are also drawn on every Draw until they are
            // removed.
            m_otherBoxes.Add(box);
            return box;
        }

        public ShapeHoldingBigBox CreateShapeBox(int x, int y, int z)
        {
            ShapeHoldingBigBox box = new ShapeHoldingBigBox(x,y,z);
            m_otherBoxes.Add(box);
            return box;
        }

        public void RemoveExtraBox(ShapeHoldingBigBox b)
        {
            // List.Remove drops only the first match. A box added twice, such as one extracted and
            // then passed to AddExtraBox, stays listed once.
            m_otherBoxes.Remove(b);
        }
        public void RemoveOtherExtraBoxes()
        {
            m_otherBoxes.Clear();
        }

        public void AddExtraBox(ShapeHoldingBigBox b)
        {
            m_otherBoxes.Add(b);
        }

        public void Draw(Matrix view, Matrix projection,Vector3 camPos)
        {

            // The list must be cleared first, or entries from the previous frame or a DrawJustCube
            // call would be drawn again.
            m_shapeInstancer.ClearList();
            for (int i = 0; i < m_bigBoxes.Count; i++)
            {
                
                m_bigBoxes[i].AddToDraw(m_shapeInstancer, view, projection, camPos);
            }
            for (int i = 0; i < m_otherBoxes.Count; i++)
            {

                m_otherBoxes[i].AddToDraw(m_shapeInstancer, view, projection, camPos);
            }
            m_shapeInstancer.Draw(view,projection,camPos);
        }

        public void DrawJustCube(Matrix view, Matrix projection,ShapeHoldingBigBox box,Vector3 camPos)
        {
            // This draws only the given box. It also leaves the instancer holding just that box
            // until the next clear.
            m_shapeInstancer.ClearList();
            box.AddToDraw(m_shapeInstancer, view, projection,camPos);
            m_shapeInstancer.Draw(view, projection,camPos);
        }



    }

}
