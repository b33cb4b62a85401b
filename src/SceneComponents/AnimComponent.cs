/*
 * Loads, builds and saves multi-frame block animations in a run-length binary format, where each
 * frame is a ShapeHoldingBigBox of fixed dimensions. The stream constructor reads the header and
 * decodes each frame's runs, and can turn each frame into a ProcessedCubeShape as soon as it is
 * read. The list constructor wraps frames already in memory. SaveDefinition writes the same
 * format: it crops all frames to the union of their filled bounds from GetCommonRect, then
 * SaveFrame encodes each one. OptimizeFrame and OptimizeFrames fill m_framesOpt, a list parallel
 * to m_frames that needs a slot for an index before OptimizeFrame writes to it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Renderer;
using Menu;
using Primitives3D;
using Renderer3D;

namespace SceneComponents
{
    public class AnimComponent
    {
        /// <summary>
        /// Per-block cost in the units of MAX_MEM_USABLE; the loader multiplies it by
        /// width*height*depth*frameCount and adds the result to the managed heap size in millions
        /// of bytes.
        /// </summary>
        public const float BLOCK_MEM_SIZE = 3.4332275e-05f;
        /// <summary>
        /// Limit, in millions of bytes, above which a loader that is allowed to invalidate skips
        /// building frames.
        /// </summary>
        public const float MAX_MEM_USABLE = 220;

        /// <summary>
        /// Editable frames; an entry becomes null once OptimizeFrame runs on it with
        /// maintainOriginal false.
        /// </summary>
        private List<ShapeHoldingBigBox> m_frames;
        /// <summary>
        /// Null until optimization starts, then parallel to m_frames, with a null entry for each
        /// empty frame.
        /// </summary>
        private List<ProcessedCubeShape> m_framesOpt;

        public int XDim;
        public int YDim;
        public int ZDim;

        public bool Repeats
        {
            get;
            set;
        }

        public float FrameWaitTime
        {
            get;
            set;
        }

        public bool Invalidated
        {
            get;
            set;
        }

        /// <summary>
        /// Header order is an int that is read but not used, frame count, repeat flag, wait time,
        /// then width, height and depth, followed by each frame's runs. unModifiableOptimized
        /// converts each frame and drops it right after decoding; canInvalidate enables the memory
        /// check.
        /// </summary>
        public AnimComponent(BinaryReader reader, bool unModifiableOptimized, bool canInvalidate)
        {
            int type = reader.ReadInt32();

            int frameCount = reader.ReadInt32();
            Repeats = reader.ReadBoolean();
            FrameWaitTime = reader.ReadSingle();
            int frameWidth = reader.ReadInt32();
            int frameHeight = reader.ReadInt32();
            int frameDepth = reader.ReadInt32();

            // The product is checked as a long because the per-frame block count below is computed
            // as an int; 2000*2000*1000 would overflow it.
            if (frameCount < 0 || frameWidth < 0 || frameHeight < 0 || frameDepth < 0 ||
                (long)frameWidth * frameHeight * frameDepth > int.MaxValue)
            {
                throw new IOException("Invalid animation dimensions");
            }

            m_frames = new List<ShapeHoldingBigBox>();
            m_framesOpt = null;

            // Float arithmetic keeps this estimate from overflowing; 10 frames of 16x16x16 give
            // 40960 blocks times BLOCK_MEM_SIZE.
            float memAdded = (float)frameWidth * frameHeight * frameDepth * frameCount * BLOCK_MEM_SIZE;
            // Passing true makes the call collect garbage first; dividing twice by 1000 turns
            // bytes into millions of bytes.
            float memCurr = GC.GetTotalMemory(true) / 1000f / 1000f;

            if (canInvalidate && memCurr + memAdded > MAX_MEM_USABLE)
            {
                // No frames are built and the frame bytes stay unread; the dimensions below are
                // still set from the header.
                Invalidated = true;
            }
            else
            {
                for (int frameIndex = 0; frameIndex < frameCount; frameIndex++)
                {
                    m_frames.Add(new ShapeHoldingBigBox(frameWidth, frameHeight, frameDepth));
                    int remaining = frameWidth * frameHeight * frameDepth;
                    int pos = 0;
                    // A run is a size, a shape byte (0 for empty, otherwise type plus one) and,
                    // only for non-empty runs, three colour bytes. The sizes must add up exactly
                    // to the block count: a 2x2x2 frame accepts runs of 3 and 5 but rejects a size
                    // of 9.
                    while (remaining > 0)
                    {
                        int size = reader.ReadInt32();
                        if (size <= 0 || size > remaining)
                        {
                            throw new IOException("Invalid animation data");
                        }
                        byte shapeId = reader.ReadByte();
                        if (shapeId > 0)
                        {
                            Color col = new Color((int)reader.ReadByte(), (int)reader.ReadByte(), (int)reader.ReadByte());
                            m_frames.Last().FillArea(pos, size, (byte)(shapeId - 1), col);
                        }
                        remaining -= size;
                        pos += size;
                    }

                    if (unModifiableOptimized)
                    {
                        if (m_framesOpt == null)
                        {
                            m_framesOpt = new List<ProcessedCubeShape>();
                        }

                        // OptimizeFrame assigns by index, so the slot for frameIndex has to exist
                        // first.
                        m_framesOpt.Add(null);
                        OptimizeFrame(frameIndex, false);
                    }
                }
            }

            XDim = frameWidth;
            YDim = frameHeight;
            ZDim = frameDepth;
        }

        /// <summary>
        /// Stores the given list itself, takes the dimensions from the first frame, so the list
        /// must not be empty, and leaves Invalidated at false.
        /// </summary>
        public AnimComponent(List<ShapeHoldingBigBox> boxes, float frameWaitTime, bool repeats)
        {
            FrameWaitTime = frameWaitTime;
            Repeats = repeats;

            m_frames = boxes;
            m_framesOpt = null;

            XDim = m_frames[0].XDim;
            YDim = m_frames[0].YDim;
            ZDim = m_frames[0].ZDim;
        }

        /// <summary>
        /// m_framesOpt must already hold index i. An empty frame gets null instead of a
        /// ProcessedCubeShape built on the scene renderer's graphics device.
        /// </summary>
        public void OptimizeFrame(int i, bool maintainOriginal)
        {
            if (m_frames[i].Empty)
            {
                m_framesOpt[i] = null;
            }
            else
            {
                m_framesOpt[i] = new ProcessedCubeShape(Renderer.SceneRenderer.GetGraphicsDevice(), m_frames[i]);
            }

            if (!maintainOriginal)
            {
                m_frames[i] = null;
            }
        }

        /// <summary>
        /// Runs only while m_framesOpt is null, so it does nothing on a second call or after a load
        /// that already optimized.
        /// </summary>
        public void OptimizeFrames(bool maintainOriginal)
        {
            if (m_framesOpt == null)
            {
                m_framesOpt = new List<ProcessedCubeShape>();

                for (int i = 0; i < m_frames.Count; i++)
                {
                    m_framesOpt.Add(null);
                    OptimizeFrame(i, maintainOriginal);
                }
            }
        }

        public List<ShapeHoldingBigBox> Frames
        {
            get
            {
                return m_frames;
            }
        }

        public List<ProcessedCubeShape> OptimizedFrames
        {
            get
            {
                return m_framesOpt;
            }
        }

        /// <summary>
        /// Needs at least one frame. Every frame is cropped to the same box, so the first cropped
        /// frame's dimensions hold for all of them.
        /// </summary>
        public static void SaveDefinition(BinaryWriter writer, List<ShapeHoldingBigBox> frames, bool repeats, float frameTime)
        {
            BoundingBox commonRect = GetCommonRect(frames);
            writer.Write(0);        // first bit of where the type would be in each block!

            writer.Write(frames.Count);
            writer.Write(repeats);
            writer.Write(frameTime);

            List<ShapeHoldingBigBox> boxes = new List<ShapeHoldingBigBox>();
            for (int i = 0; i < frames.Count; i++)
            {
                boxes.Add(frames[i].ExtractShape(commonRect));
            }

            writer.Write((int)boxes[0].XDim);
            writer.Write((int)boxes[0].YDim);
            writer.Write((int)boxes[0].ZDim);

            for (int i = 0; i < frames.Count; i++)
            {
                SaveFrame(writer, boxes[i]);
            }
        }

        /// <summary>
        /// Visits blocks with x innermost, then y, then z, and merges neighbours with equal shape
        /// byte and colour into runs. For example, empty, empty, type 2 red, type 2 red, type 2
        /// blue becomes (2, 0), (2, 3, red), (1, 3, blue).
        /// </summary>
        public static void SaveFrame(BinaryWriter writer, ShapeHoldingBigBox frame)
        {
            List<byte> types = new List<byte>();
            List<Color> cols = new List<Color>();
            List<int> sizes = new List<int>();

            int count = 0;
            byte shapeId = 0;
            Color? color = null;

            for (int z = 0; z < frame.ZDim; z++)
            {
                for (int y = 0; y < frame.YDim; y++)
                {
                    for (int x = 0; x < frame.XDim; x++)
                    {
                        byte? currShapeId = frame.GetBlockType(x, y, z);
                        byte newShapeId = 0;
                        Color col = default(Color);
                        if (currShapeId != null)
                        {
                            newShapeId = (byte)(currShapeId.Value + 1);
                            col = frame.GetBlockColor(x, y, z).Value;
                        }

                        // An empty block continues a run only when the run is empty (color null).
                        // Because count starts at 0 with shapeId 0, a leading empty block simply
                        // begins the first run.
                        if (newShapeId == shapeId && ((color == null && newShapeId == 0) || (color != null && color.Value == col)))
                        {
                            count++;
                        }
                        else
                        {
                            if (count > 0)
                            {
                                // save it
                                sizes.Add(count);
                                types.Add(shapeId);
                                if (shapeId > 0)
                                {
                                    cols.Add(color.Value);
                                }
                            }

                            shapeId = newShapeId;
                            if (newShapeId == 0)
                            {
                                color = null;
                            }
                            else
                            {
                                color = col;
                            }
                            count = 1;
                        }
                    }
                }
            }

            // The loop saves a run only when a different block follows, so the last run is written
            // here.
            if (count > 0)
            {
                // save it
                sizes.Add(count);
                types.Add(shapeId);
                if (shapeId > 0)
                {
                    cols.Add(color.Value);
                }
            }

            // cols only has entries for non-empty runs, so pos advances apart from i.
            int pos = 0;
            for (int i = 0; i < types.Count; i++)
            {
                writer.Write(sizes[i]);
                writer.Write(types[i]);
                if (types[i] > 0)
                {
                    writer.Write(cols[pos].R);
                    writer.Write(cols[pos].G);
                    writer.Write(cols[pos].B);
                    pos++;
                }
            }
        }

        // the rectangle that must be encapsulated to save space
        public static BoundingBox GetCommonRect(List<ShapeHoldingBigBox> frames)
        {
            // Builds the union of all frames' filled bounds; X ranges 2..4 and 0..3 give 0..4.
            BoundingBox ret = frames[0].GetFilledRect();
            for (int i = 1; i < frames.Count; i++)
            {
                BoundingBox curr = frames[i].GetFilledRect();
                if (curr.Min.X < ret.Min.X)
                {
                    ret.Min.X = curr.Min.X;
                }
                if (curr.Min.Y < ret.Min.Y)
                {
                    ret.Min.Y = curr.Min.Y;
                }
                if (curr.Min.Z < ret.Min.Z)
                {
                    ret.Min.Z = curr.Min.Z;
                }
                if (curr.Max.X > ret.Max.X)
                {
                    ret.Max.X = curr.Max.X;
                }
                if (curr.Max.Y > ret.Max.Y)
                {
                    ret.Max.Y = curr.Max.Y;
                }
                if (curr.Max.Z > ret.Max.Z)
                {
                    ret.Max.Z = curr.Max.Z;
                }
            }

            // if nothing filled -- can't happen, but avoid a possible exploit
            if (ret.Min.X > ret.Max.X)
            {
                // Only X is tested; if Min.X is above Max.X, the whole box shrinks to the single
                // point (1,1,1).
                ret.Max.X = 1;
                ret.Min.X = 1;
                ret.Max.Y = 1;
                ret.Min.Y = 1;
                ret.Max.Z = 1;
                ret.Min.Z = 1;
            }

            return ret;
        }
    }
}
