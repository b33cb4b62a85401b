/*
 * Stores a solid shape as a grid of cells in a flat array: a cell is filled when its colour slot
 * holds a value, and its type is kept both in a parallel byte array and in the colour's alpha.
 * Writes go through SetBlock and ClearBlock, or the bulk FillArea, ClearArea and Clear, which keep
 * the colour array and the list of filled coordinates in step. Empty, ReplaceColor and
 * GetFilledRect walk that list instead of scanning the whole grid. Extracting, rotating and
 * flipping build a new box and copy cells into it one at a time, while CopyIntoCentered writes
 * another box into the middle of this one. One world matrix places the shape, and AddToDraw passes
 * it to a ShapeInstanceHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Renderer3D
{
    public class ShapeHoldingBigBox
    {
        /// <summary>
        /// Dimensions are bytes, so each axis holds at most 255 cells, and every stored coordinate
        /// fits the byte3 entries of m_registeredBlocks.
        /// </summary>
        protected byte m_xDim;
        protected byte m_yDim;
        protected byte m_zDim;
        /// <summary>
        /// A null entry marks an empty cell. A non-null entry is a filled cell whose alpha channel
        /// carries the block type. Cells are indexed as x + y*XDim + z*YDim*XDim; with XDim 4 and
        /// YDim 3, cell (1,2,1) sits at 1 + 8 + 12 = 21.
        /// </summary>
        Color?[] m_boxColors;
        /// <summary>
        /// Parallel to m_boxColors. Entries are not reset when a cell is cleared, so a cell's
        /// colour slot, not this array, decides whether the cell is filled.
        /// </summary>
        byte[] m_boxTypes;
        Matrix m_worldTransform = Matrix.Identity;
        /// <summary>
        /// Holds one entry per filled cell. SetBlock adds a coordinate only when the cell was
        /// empty, so the list never holds duplicates. ReplaceColor and ClearArea rely on every
        /// listed cell having a non-null colour.
        /// </summary>
        List<byte3> m_registeredBlocks = new List<byte3>();

        /// <summary>
        /// Dimensions are cast to byte, but the arrays are sized from the int product of the
        /// arguments.
        /// </summary>
        public ShapeHoldingBigBox(int x, int y, int z)
        {
            m_xDim = (byte)x;
            m_yDim = (byte)y;
            m_zDim = (byte)z;
            m_boxColors = new Color?[x * y * z];
            m_boxTypes = new byte[x * y * z];
        }

        public bool Empty
        {
            get { return m_registeredBlocks.Count == 0; }
        }

        public byte XDim
        {
            get { return m_xDim; }
        }

        public byte YDim
        {
            get { return m_yDim; }
        }

        public byte ZDim
        {
            get { return m_zDim; }
        }


        public void AddToDraw(ShapeInstanceHandler h, Matrix view,
            Matrix projection, Vector3 camPos)
        {
            // Only the world transform reaches the handler; the view, projection and camera
            // position are not read here.
            h.AddRegisteredShape(m_worldTransform);
        }

        public bool IsSurrounded(byte x, byte y, byte z)
        {
            // A cell on any face of the box has a missing neighbour, so it counts as exposed.
            if (x == 0 || x == m_xDim - 1 || y == 0 || y == m_yDim - 1 || z == 0 || z == m_zDim - 1)
            {
                return false;
            }

            // Checks the six face neighbours by stepping the flat index by ±1 along x, ±XDim along
            // y and ±XDim*YDim along z.
            if (m_boxColors[x - 1 + y * m_xDim + z * m_yDim * m_xDim] != null && m_boxColors[x + 1 + y * m_xDim + z * m_yDim * m_xDim] != null &&
                m_boxColors[x + (y - 1) * m_xDim + z * m_yDim * m_xDim] != null && m_boxColors[x + (y + 1) * m_xDim + z * m_yDim * m_xDim] != null &&
                m_boxColors[x + y * m_xDim + (z - 1) * m_yDim * m_xDim] != null && m_boxColors[x + y * m_xDim + (z + 1) * m_yDim * m_xDim] != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool SetBlock(int x, int y, int z, byte type, Color color)
        {
            // Out-of-range coordinates are rejected, so FillArea and the transform methods can
            // pass any cell without a separate check.
            if (x < 0 || y < 0 || z < 0 || x >= m_xDim || y >= m_yDim || z >= m_zDim)
            {
                return false;
            }

            if (m_boxColors[x + y * m_xDim + z * m_yDim * m_xDim].HasValue)
            {
                Color oldColor = m_boxColors[x + y * m_xDim + z * m_yDim * m_xDim].Value;
                // An occupied cell is rewritten only when its RGB differs, and alpha is ignored.
                // Setting the same RGB with a different type returns false and keeps the old type.
                if (color.R != oldColor.R ||
                    color.G != oldColor.G || color.B != oldColor.B)
                {
                    m_boxTypes[x + y * m_xDim + z * m_yDim * m_xDim] = type;
                    // Alpha carries the type, so the stored colour's own alpha is always replaced.
                    color.A = type;
                    m_boxColors[x + y * m_xDim + z * m_yDim * m_xDim] = color;
                    return true;
                }
                return false;
            }
            else
            {
                m_boxTypes[x + y * m_xDim + z * m_yDim * m_xDim] = type;
                color.A = type;
                m_boxColors[x + y * m_xDim + z * m_yDim * m_xDim] = color;
                // Only a newly filled cell is registered, which keeps m_registeredBlocks free of
                // duplicates.
                m_registeredBlocks.Add(new byte3((byte)x, (byte)y, (byte)z));
                return true;
            }

        }

        public void FillArea(int startIndex, int len, byte type, Color c)
        {

            // Each linear index is turned back into coordinates by the inverse of the flat-index
            // formula. With dimensions 4×3×2, i = 21 gives x = 1, y = 5 % 3 = 2 and z = 1. Because
            // z is taken modulo ZDim, indices past the end wrap back to the start of the grid.
            for (int i = startIndex; i < startIndex + len; i++)
            {
                int x = i % m_xDim;
                int y = (i / m_xDim) % m_yDim;
                int z = (i / m_xDim / m_yDim) % m_zDim;

                SetBlock(x, y, z, type, c);
            }
        }

        public byte? GetBlockType(int x, int y, int z)
        {
            // A cell's type is returned only when its colour slot is filled, so stale type bytes
            // left behind by clearing are never reported.
            if (m_boxColors[x + y * m_xDim + z * m_yDim * m_xDim].HasValue)
            {
                return m_boxTypes[x + y * m_xDim + z * m_yDim * m_xDim];
            }
            return null;
        }

        public Color? GetBlockColor(int x, int y, int z)
        {
            int index = x + y * m_xDim + z * m_yDim * m_xDim;
            if (m_boxColors[index].HasValue)
            {
                return m_boxColors[index].Value;
            }
            return null;
        }

        /// <summary>
        /// Blocks are matched and recoloured by RGB alone; each keeps its type in alpha.
        /// </summary>
        public void ReplaceColor(Color colorToReplace, Color replacement)
        {
            // Both colours are reduced to RGB vectors, so the alpha, which holds the type, takes
            // no part in the match.
            Vector3 searchColor = colorToReplace.ToVector3();
            Vector3 replacementColor = replacement.ToVector3();

            for (int i = 0; i < m_registeredBlocks.Count; i++)
            {
                int x = m_registeredBlocks[i].X;
                int y = m_registeredBlocks[i].Y;
                int z = m_registeredBlocks[i].Z;

                int index = x + y * m_xDim + z * m_yDim * m_xDim;

                // Registered cells always have a colour, so .Value is taken without a check.
                Color currentColor = m_boxColors[index].Value;
                if (currentColor.ToVector3() == searchColor)
                {
                    // The replacement takes its RGB from the new colour and keeps the old alpha,
                    // so each block keeps its type.
                    currentColor = new Color(replacementColor) { A = currentColor.A };
                    m_boxColors[index] = currentColor;
                }
            }
        }

        public void ClearArea(int minX, int maxX, int minY, int maxY, int minZ, int maxZ)
        {
            // The first pass nulls every listed cell inside the inclusive bounds and records one
            // flag per list entry. The second pass compacts the list.
            List<bool> isRemoved = new List<bool>(this.m_registeredBlocks.Count);
            int deleteCounter = 0;

            for (int i = 0; i < this.m_registeredBlocks.Count; i++)
            {
                byte x = m_registeredBlocks[i].X;
                byte y = m_registeredBlocks[i].Y;
                byte z = m_registeredBlocks[i].Z;

                if (x >= minX && x <= maxX &&
                    y >= minY && y <= maxY &&
                    z >= minZ && z <= maxZ)
                {
                    m_boxColors[x + y * m_xDim + z * m_yDim * m_xDim] = null;
                    isRemoved.Add(true);
                    deleteCounter++;
                }
                else
                {
                    isRemoved.Add(false);
                }
            }

            int l = 0;
            int g = m_registeredBlocks.Count - 1;

            // Removed entries near the front are swapped with kept entries from the back until the
            // two cursors meet, so the first Count − deleteCounter entries end up being the kept
            // ones; their order is not preserved. For example, flags [T,F,T,F] copy entry 3 into
            // slot 0, then l reaches g, and trimming 2 entries leaves [e3, e1].
            while (l < g)
            {
                if (!isRemoved[l])
                {
                    l++;
                    continue;
                }
                else if (isRemoved[g])
                {
                    g--;
                    continue;
                }
                else
                {
                    isRemoved[l] = false;
                    isRemoved[g] = true;
                    m_registeredBlocks[l] = m_registeredBlocks[g];
                    l++;
                    g--;
                }
            }
            // Trimming the tail drops the removed entries, and any stale copies left there by the
            // swaps, in a single call.
            m_registeredBlocks.RemoveRange(this.m_registeredBlocks.Count - deleteCounter, deleteCounter);
        }

        public bool ClearBlock(int x, int y, int z)
        {
            byte type = m_boxTypes[x + y * m_xDim + z * m_yDim * m_xDim];
            if (m_boxColors[x + y * m_xDim + z * m_yDim * m_xDim].HasValue)
            {
                // List.Remove finds the entry by value, which makes this a linear search through
                // every filled cell.
                m_registeredBlocks.Remove(new byte3((byte)x, (byte)y, (byte)z));
                m_boxColors[x + y * m_xDim + z * m_yDim * m_xDim] = null;
                return true;
            }
            return false;
        }

        public void SetWorldMatrix(Matrix m)
        {
            m_worldTransform = m;
        }

        public Matrix World
        {
            get { return m_worldTransform; }
        }

        public void SetWorldPosition(ref Vector3 v)
        {
            // The whole matrix is replaced by a pure translation, so any rotation or scale set
            // through SetWorldMatrix is lost.
            Matrix.CreateTranslation(ref v, out m_worldTransform);
        }

        public void CopyIntoCentered(ShapeHoldingBigBox box2)
        {
            // Offsets centre the other box by half-size difference. A 10-wide target and a 4-wide
            // source give 5 − 2 = 3, filling x = 3..6.
            byte xOffset = (byte)(this.m_xDim / 2 - box2.m_xDim / 2);
            byte yOffset = (byte)(this.m_yDim / 2 - box2.m_yDim / 2);
            byte zOffset = (byte)(this.m_zDim / 2 - box2.m_zDim / 2);

            for (int x = 0; x < this.m_xDim; x++)
            {
                for (int y = 0; y < this.m_yDim; y++)
                {
                    for (int z = 0; z < this.m_zDim; z++)
                    {
                        if (x >= xOffset && x < xOffset + box2.m_xDim &&
                            y >= yOffset && y < yOffset + box2.m_yDim &&
                            z >= zOffset && z < zOffset + box2.m_zDim)
                        {
                            byte? nextType = box2.GetBlockType(x - xOffset, y - yOffset, z - zOffset);

                            if (nextType != null)
                            {
                                this.SetBlock(x, y, z, nextType.Value, box2.GetBlockColor
                                    (x - xOffset, y - yOffset, z - zOffset).Value);
                            }
                            else
                            {
                                this.ClearBlock(x, y, z);
                            }
                        }
                        else
                        {
                            // Cells outside the copied region are cleared, so after the call this
                            // box holds only the copied shape.
                            this.ClearBlock(x, y, z);
                        }
                    }
                }
            }
        }

        public ShapeHoldingBigBox ExtractShape(BoundingBox b)
        {
            // The bounds are inclusive cell coordinates, such as those from GetFilledRect, so one
            // is added to each axis. Min (2,0,1) and Max (4,3,1) give a size of (3,4,1).
            return this.ExtractShape(b.Min, b.Max - b.Min + 
                Vector3.One);
        }

        /// <summary>
        /// Extracts the shape in a box with a size and position.
        /// </summary>
        public ShapeHoldingBigBox ExtractShape(Vector3 pos, Vector3 size)
        {
            // The new box takes its size from the rounded size, and each source cell lands at its
            // offset from pos, truncated to an int.
            ShapeHoldingBigBox b = new ShapeHoldingBigBox((int)
                Math.Round(size.X), (int)Math.Round(size.Y), (int)Math.Round(size.Z));
            for (int x = (int)pos.X; x < pos.X+size.X; x++)
            {
                for (int y = (int)pos.Y; y < pos.Y+size.Y; y++)
                {
                    for (int z = (int)pos.Z; z < pos.Z+size.Z; z++)
                    {
                        byte? type = this.GetBlockType(x, y, z);
                        if (type != null)
                        {
                            b.SetBlock((int)(x - pos.X), 
                                (int)(y - pos.Y), (int)(z - pos.Z), type.Value,
                                
                                this.GetBlockColor
                                (x, y, z).Value);
                        }
                        else
                        {
                            // Empty source cells are cleared in the target as well, so every
                            // covered cell is written.
                            b.ClearBlock((int)(x - pos.X),
                                (int)(y - pos.Y), (int)(z - pos.Z));
                        }
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// Turns the shape left or upwards (when arg is true) 90°
        /// </summary>
        public ShapeHoldingBigBox RotateShape(bool isUpRot)
        {
            ShapeHoldingBigBox b;
            if (isUpRot)
            {
                // An up-rotation swaps the x and y extents. Any other rotation swaps the x and z
                // extents.
                b = new ShapeHoldingBigBox(this.m_yDim, m_xDim, m_zDim);
            }
            else
            {
                b = new ShapeHoldingBigBox(this.m_zDim, this.m_yDim, this.m_xDim);
            }
            for (int x = 0; x < this.m_xDim; x++)
            {
                for (int y = 0; y < this.m_yDim; y++)
                {
                    for (int z = 0; z < this.m_zDim; z++)
                    {
                        byte? type = this.GetBlockType(x, y, z);
                        if (type != null)
                        {
                            if (isUpRot)
                            {
                                // An up-rotation maps (x,y,z) to (YDim−1−y, x, z); with YDim 3,
                                // cell (0,0,0) moves to (2,0,0). This mapping is one-to-one, so
                                // each cell of the new box is written once.
                                b.SetBlock(this.m_yDim - 1 - y, x, z, type.Value,
                                this.GetBlockColor(x, y, z).Value);
                            }
                            else
                            {
                                // Any other rotation maps (x,y,z) to (ZDim−1−z, y, x). This turns
                                // the shape about the y axis and keeps its heights.
                                b.SetBlock((this.m_zDim - 1) - z, y, x, type.Value,
                                this.GetBlockColor(x, y, z).Value);
                            }
                        }
                        else
                        {
                            if (isUpRot)
                            {
                                b.ClearBlock(this.m_yDim - 1 - y, x, z);
                            }
                            else
                            {
                                b.ClearBlock((this.m_zDim - 1) - z, y, x);
                            }
                        }
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// The result is a mirror image, not a rotation. True reverses the y axis, false reverses
        /// the x axis, and the dimensions stay the same.
        /// </summary>
        public ShapeHoldingBigBox FlipShape(bool isUpRot)
        {
            ShapeHoldingBigBox b = new ShapeHoldingBigBox(this.m_xDim, this.m_yDim, this.m_zDim);

            for (byte x = 0; x < this.m_xDim; x++)
            {
                for (byte y = 0; y < this.m_yDim; y++)
                {
                    for (byte z = 0; z < this.m_zDim; z++)
                    {
                        byte? type = this.GetBlockType(x, y, z);
                        if (type != null)
                        {
                            if (isUpRot)
                            {
                                b.SetBlock(x, this.m_yDim - 1 - y, z, type.Value,
                                this.GetBlockColor(x, y, z).Value);
                            }
                            else
                            {
                                b.SetBlock((this.m_xDim - 1) - x, y, z, type.Value,
                                this.GetBlockColor(x, y, z).Value);
                            }
                        }
                        else
                        {
                            if (isUpRot)
                            {
                                b.ClearBlock(x, this.m_yDim - 1 - y, z);
                            }
                            else
                            {
                                b.ClearBlock((this.m_xDim - 1) - x, y, z);
                            }
                        }
                    }
                }
            }
            return b;
        }

        public void Clear()
        {
            // The bounds cover the whole grid, so every registered cell is cleared and the list
            // ends up empty.
            ClearArea(0, m_xDim - 1, 0, m_yDim - 1, 0, m_zDim - 1);
        }

        public BoundingBox GetFilledRect()
        {
            // Minimums start at the dimension and maximums at zero, so the first filled cell
            // replaces them. If no cells are filled, the result has its minimum corner above its
            // maximum corner.
            float minx = this.m_xDim;
            float maxx = 0;
            float miny = this.m_yDim;
            float maxy = 0;
            float minz = this.m_zDim;
            float maxz = 0;
            for (int i = 0; i < m_registeredBlocks.Count; i++)
            {
                byte3 vect = m_registeredBlocks[i];
                if (vect.X < minx)
                {
                    minx = vect.X;
                }
                if (vect.X > maxx)
                {
                    maxx = vect.X;
                }
                if (vect.Y < miny)
                {
                    miny = vect.Y;
                }
                if (vect.Y > maxy)
                {
                    maxy = vect.Y;
                }
                if (vect.Z < minz)
                {
                    minz = vect.Z;
                }
                if (vect.Z > maxz)
                {
                    maxz = vect.Z;
                }
            }
            // The corners are inclusive cell coordinates; ExtractShape(BoundingBox) adds one per
            // axis to turn them into a size.
            return new BoundingBox(new Vector3(minx, miny,
                minz), new Vector3(maxx, maxy, maxz));
        }
    }
}
