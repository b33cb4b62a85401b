/*
 * Places one animated prop on a scene timeline. The prop is either a cube-frame animation resolved
 * through an AnimComponent or an animated avatar built from a description byte array. Position,
 * rotation and scale are stored as keyframes in four parallel lists, and the first and last
 * entries of those lists are sentinel keys kept equal to their inner neighbours. For the current
 * scene time, UpdateState interpolates between the two surrounding keys to build WorldMatrix and
 * pick AnimFrame, which OptimizedObj then uses to return a shape. The editor edits keys with the
 * SetKeyed and Erase methods, steps through them with the Next, Prev and Nearest queries, and
 * picks props with RayCollides. Save writes the binary layout that the BinaryReader constructor
 * reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renderer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Screens;
using Renderer3D;
using PixelAnimator3d;
using CustomAvatarAnimation;

namespace SceneComponents
{
    public class AnimComponentInstance
    {
        /// <summary>
        /// Supplies the cube-shape frames, frame timing and dimensions; it is left null for avatar
        /// instances and for instances loaded as broken.
        /// </summary>
        private AnimComponent m_animManagement;
        /// <summary>
        /// Holds pose matrices copied out of the avatar and handed back with SetPose; it is null
        /// for cube-shape props.
        /// </summary>
        private List<Matrix> m_pose = new List<Matrix>();
        /// <summary>
        /// Holds one optimized shape per animation frame, indexed by AnimFrame in OptimizedObj.
        /// </summary>
        private List<Primitives3D.ProcessedCubeShape> m_shapeSub;
        private string m_animFile;
        private bool m_reversed;
        private bool m_speedBasedOnMotion;
        private bool m_bMirrored;
        private bool m_bFlipped;
        private float m_speedScaler;
        /// <summary>
        /// Keyframe times in ascending order; index i here matches index i in m_positions,
        /// m_rotations and m_scales, so every insert or removal touches all four lists.
        /// </summary>
        private List<int> m_times;
        private List<Vector3> m_positions;
        private List<Vector3> m_rotations;
        private List<float> m_scales;
        /// <summary>
        /// Inclusive scene-time window in which the prop is visible and updated.
        /// </summary>
        private int m_startTime;
        private int m_endTime;
        /// <summary>
        /// Last interpolated transform; these values also fill the untouched channels when a new
        /// key is inserted for a single channel.
        /// </summary>
        private Vector3 m_curPos;
        private Vector3 m_curRot;
        private float m_curScale;
        private string m_animFolder;
        /// <summary>
        /// False when the prop's source could not be resolved on load; Broken reports the inverse.
        /// </summary>
        private bool m_bIsValid;
        private AnimatedAvatarHandler m_avatar;
        /// <summary>
        /// Built by UpdateState and set to identity by ResetState.
        /// </summary>
        public Matrix WorldMatrix;
        /// <summary>
        /// Shape frame to draw; it stays 0 for avatar instances.
        /// </summary>
        public int AnimFrame;

        /// <summary>
        /// Animation component in some scene
        /// </summary>
        /// <param name="animFile"></param>
        public AnimComponentInstance(string animFile, string folder, AnimComponent component,
            GraphicsDevice gd, bool maintainOriginal)
        {
            m_avatar = null;
            m_pose = null;
            // InitDefault must run before ProcessOptimizedShapes, because it sets m_bIsValid,
            // which the Broken check there reads.
            InitDefault();
            m_animFile = animFile;
            m_animFolder = folder;
            m_animManagement = component;
            ProcessOptimizedShapes(gd, maintainOriginal);
        }

        /// <summary>
        /// Saved animated avatar instance (no AnimComponent necessary)
        /// </summary>
        /// <param name="avatarDescript"></param>
        public AnimComponentInstance(byte[] avatarDescript, AnimationType animType)
        {
            m_avatar = new AnimatedAvatarHandler();
            m_avatar.LoadContent(SceneRenderer.GetContentManager());
            m_avatar.LoadAvatar(avatarDescript);
            m_avatar.PlayAnimation(animType);
            // The avatar's pose is copied into a list this instance owns and handed back with
            // SetPose, so UpdateState can refill the same list on each update.
            m_pose = new List<Matrix>();
            for (int i = 0; i < m_avatar.Pose.Count; i++)
            {
                m_pose.Add(m_avatar.Pose[i]);
            }
            m_avatar.SetPose(m_pose);
            // InitDefault leaves m_avatar and m_pose alone, so calling it after the avatar setup
            // keeps them intact.
            InitDefault();
            m_animFile = null;
            m_animFolder = null;
            m_animManagement = null;
        }

        /// <summary>
        /// Init variables to default
        /// </summary>
        public void InitDefault()
        {
            m_curPos = new Vector3();
            m_curRot = new Vector3();
            m_curScale = 1.0f;
            m_reversed = false;
            m_speedBasedOnMotion = false;
            m_bMirrored = false;
            m_bFlipped = false;
            m_speedScaler = 1.0f;
            m_times = new List<int>();
            m_positions = new List<Vector3>();
            m_rotations = new List<Vector3>();
            m_scales = new List<float>();
            // Two sentinel keys at -1000 and 1000000 bracket any real key, so a key added by a
            // SetKeyed method is inserted between them and a scene time inside that range has a
            // pair of keys to interpolate between.
            m_times.Add(-1000);
            m_times.Add(1000000);
            m_positions.Add(new Vector3());
            m_positions.Add(new Vector3());
            m_rotations.Add(new Vector3());
            m_rotations.Add(new Vector3());
            m_startTime = 0;
            // The end time starts at the last sentinel, so a new prop stays visible across the
            // whole scene.
            m_endTime = m_times.Last();
            m_scales.Add(1.0f);
            m_scales.Add(1.0f);
            m_bIsValid = true;
        }

        /// <summary>
        /// Load a saved instance of an animation component from file
        /// </summary>
        /// <param name="reader"></param>
        public AnimComponentInstance(System.IO.BinaryReader reader, SceneEditor screen,
            string senderTag, string downloadedSceneName)
        {
            m_pose = new List<Matrix>();
            m_avatar = null;
            m_curPos = new Vector3();
            m_curRot = new Vector3();
            m_curScale = 1.0f;
            // Keyframe times
            m_times = new List<int>();
            // Keyframe positions
            m_positions = new List<Vector3>();
            // Keyframe rotations
            m_rotations = new List<Vector3>();
            // Keyframe scales
            m_scales = new List<float>();
            #region READ IN DATA
            // Version 0 data has no avatar flag and is read as a cube-shape prop; Save writes
            // version 1.
            int saveVersion = reader.ReadInt32();
            m_bIsValid = true;
            bool isAvatarProp = false;
            if (saveVersion >= 1)
            {
                isAvatarProp = reader.ReadBoolean();
            }
            if (isAvatarProp)
            {
                byte animType = reader.ReadByte();
                int lenDescript = reader.ReadInt32();
                // Rejects a negative length before ReadBytes allocates the buffer; on seekable
                // streams it also rejects a length longer than the bytes that remain.
                if (lenDescript < 0 || (reader.BaseStream.CanSeek &&
                    lenDescript > reader.BaseStream.Length - reader.BaseStream.Position))
                {
                    throw new System.IO.EndOfStreamException();
                }
                byte[] descript = reader.ReadBytes(lenDescript);
                m_avatar = new AnimatedAvatarHandler();
                m_avatar.LoadContent(SceneRenderer.GetContentManager());
                m_avatar.LoadAvatar(descript);
                m_avatar.PlayAnimation((AnimationType)animType);
                m_pose = new List<Matrix>();
                for (int i = 0; i < m_avatar.Pose.Count; i++)
                {
                    m_pose.Add(m_avatar.Pose[i]);
                }
                m_avatar.SetPose(m_pose);
                m_animFile = null;
                m_animFolder = null;
                m_animManagement = null;
            }
            else
            {
                // Animation file name
                m_animFile = reader.ReadString();
                m_animFolder = reader.ReadString();
                m_avatar = null;
                m_pose = null;
                // May be online prop
                if (senderTag != null &&
                    !m_animFolder.Equals("Sample Props"))
                {
                    if (!SaveManager.IsValidDownloadedProp(senderTag, downloadedSceneName, m_animFile, m_animFolder))
                    {
                        m_animManagement = screen.GetAnimComponentOnlineSet(senderTag, downloadedSceneName,
                            m_animFile, m_animFolder);
                    }
                    else
                    {
                        m_bIsValid = false;
                    }
                }
                else if (m_animFolder.Equals("Sample Props") ||
                    SaveManager.Folders.Contains(m_animFolder) &&
                    !SaveManager.IsValidProp(m_animFile,
                    SaveManager.Folders.IndexOf(m_animFolder)))
                {
                    // Sample prop needs to pull from different folders
                    if (m_animFolder.Equals("Sample Props"))
                    {
                        m_animManagement = screen.GetAnimComponent(m_animFile, -999, false);
                    }
                    else
                    {
                        m_animManagement = screen.GetAnimComponent(m_animFile, SaveManager.Folders.IndexOf(m_animFolder), false);
                    }
                }
                else
                {
                    // Neither lookup applied, so the instance is kept but flagged broken; the
                    // remaining fields are still read so the stream stays positioned for the data
                    // that follows.
                    m_bIsValid = false;
                }
            }
            // Prop reversed
            m_reversed = reader.ReadBoolean();
            // Should movements be based on prop speed?
            m_speedBasedOnMotion = reader.ReadBoolean();
            // Prop mirrored
            m_bMirrored = reader.ReadBoolean();
            // Prop flipped
            m_bFlipped = reader.ReadBoolean();
            // Prop playback speed
            m_speedScaler = reader.ReadSingle();
            // Visibility window, written by Save right after the playback speed.
            m_startTime = reader.ReadInt32();
            m_endTime = reader.ReadInt32();
            // Read in keyframe data
            int numEntries = reader.ReadInt32();
            // Each keyframe entry is one int and seven floats
            if (numEntries < 0 || (reader.BaseStream.CanSeek &&
                (long)numEntries * 32 > reader.BaseStream.Length - reader.BaseStream.Position))
            {
                throw new System.IO.EndOfStreamException();
            }
            for (int i = 0; i < numEntries; i++)
            {
                // Keys come straight from the file, sentinels included, because this constructor
                // never calls InitDefault.
                m_times.Add(reader.ReadInt32());
                m_positions.Add(new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
                m_rotations.Add(new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
                m_scales.Add(reader.ReadSingle());
            }
            #endregion
            // Avatar props have no cube frames; broken props are filtered out inside
            // ProcessOptimizedShapes.
            if (m_avatar == null)
            {
                ProcessOptimizedShapes(screen.GraphicsDevice, false);
            }
        }

        /// <summary>
        /// Get optimized shapes
        /// </summary>
        public void ProcessOptimizedShapes(GraphicsDevice gd, bool maintainOriginal)
        {
            // A broken instance has no AnimComponent, so no shapes are prepared and m_shapeSub
            // stays unset.
            if (!Broken)
            {
                m_shapeSub = new List<Primitives3D.ProcessedCubeShape>();
                m_animManagement.OptimizeFrames(maintainOriginal);
                // Copies one optimized shape per frame, so m_shapeSub lines up with the frame
                // indexes that UpdateState computes.
                for (int i = 0; i < m_animManagement.Frames.Count; i++)
                {
                    m_shapeSub.Add(m_animManagement.OptimizedFrames[i]);
                }
            }
        }

        /// <summary>
        /// Is instance broken?
        /// </summary>
        public bool Broken
        {
            get
            {
                return !m_bIsValid;
            }
        }

        /// <summary>
        /// Get anim comp
        /// </summary>
        public AnimComponent AnimComp
        {
            get
            {
                return m_animManagement;
            }
        }

        /// <summary>
        /// Playback speed
        /// </summary>
        public float PlaySpeed
        {
            get
            {
                return m_speedScaler;
            }
            set
            {
                m_speedScaler = value;
            }
        }

        /// <summary>
        /// Animation file path
        /// </summary>
        public string AnimFile
        {
            get
            {
                return m_animFile;
            }
            set
            {
                m_animFile = value;
            }
        }

        /// <summary>
        /// Animation folder
        /// </summary>
        public string AnimFolder
        {
            get
            {
                return m_animFolder;
            }
            set
            {
                m_animFolder = value;
            }
        }

        /// <summary>
        /// Save this instance in its given state to file
        /// </summary>
        /// <param name="writer"></param>
        public void Save(System.IO.BinaryWriter writer)
        {
            #region SAVE DATA
            // Save version
            writer.Write(1);
            // The layout mirrors the reader: the avatar flag, then either the animation type byte,
            // the description length and its bytes, or the file name and folder strings.
            if (m_avatar != null)
            {
                writer.Write(true);
                writer.Write((byte)m_avatar.AnimType);
                writer.Write(m_avatar.Description.Description.Length);
                writer.Write(m_avatar.Description.Description);
            }
            else
            {
                writer.Write(false);
                // Animation file name
                writer.Write(m_animFile);
                writer.Write(m_animFolder);
            }
            // Prop reversed
            writer.Write(m_reversed);
            // Should movements be based on prop speed?
            writer.Write(m_speedBasedOnMotion);
            // Prop mirrored
            writer.Write(m_bMirrored);
            // Prop flipped
            writer.Write(m_bFlipped);
            // Prop playback speed
            writer.Write(m_speedScaler);
            writer.Write(m_startTime);
            writer.Write(m_endTime);
            // Write keyframe data
            writer.Write(m_times.Count);
            // Each key is written as one int and seven floats, 32 bytes in all, which matches the
            // size check in the reader.
            for (int i = 0; i < m_times.Count; i++)
            {
                writer.Write(m_times[i]);
                writer.Write(m_positions[i].X);
                writer.Write(m_positions[i].Y);
                writer.Write(m_positions[i].Z);
                writer.Write(m_rotations[i].X);
                writer.Write(m_rotations[i].Y);
                writer.Write(m_rotations[i].Z);
                writer.Write(m_scales[i]);
            }
            #endregion
        }

        /// <summary>
        /// Keyframe times for transformations
        /// </summary>
        public List<int> KeyframeTimes
        {
            get
            {
                return m_times;
            }
        }

        /// <summary>
        /// Animation ending time
        /// </summary>
        public int EndTime
        {
            get
            {
                return m_endTime;
            }
            set
            {
                m_endTime = value;
            }
        }

        /// <summary>
        /// Animation starting time
        /// </summary>
        public int StartTime
        {
            get
            {
                return m_startTime;
            }
            set
            {
                m_startTime = value;
            }
        }

        /// <summary>
        /// Check for position/rotation keyframe
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        public bool IsOnKeyframe(int frame)
        {
            return m_times.Contains(frame);
        }

        /// <summary>
        /// Sets keyed position
        /// </summary>
        /// <param name="frame"></param>
        public void SetKeyedPosition(int frame, Vector3 pos)
        {
            // An existing key gets only its position replaced. A new key is inserted before the
            // first later time and takes the current rotation and scale, so those channels don't
            // jump.
            if (m_times.Contains(frame))
            {
                int index = m_times.IndexOf(frame);
                m_positions[index] = pos;
            }
            else
            {
                for (int i = 0; i < m_times.Count; i++)
                {
                    if (frame < m_times[i])
                    {
                        m_times.Insert(i, frame);
                        m_scales.Insert(i, m_curScale);
                        m_rotations.Insert(i, m_curRot);
                        m_positions.Insert(i, pos);
                        break;
                    }
                }
            }
            // Re-syncs the sentinels in case the edited key is now the first or last real key.
            UpdateFirstLast();
        }

        /// <summary>
        /// Sets keyed rotation
        /// </summary>
        /// <param name="frame"></param>
        public void SetKeyedRotation(int frame, Vector3 rot)
        {
            // Same pattern as SetKeyedPosition, but for rotation; a new key takes the current
            // position and scale.
            if (m_times.Contains(frame))
            {
                int index = m_times.IndexOf(frame);
                m_rotations[index] = rot;
            }
            else
            {
                for (int i = 0; i < m_times.Count; i++)
                {
                    if (frame < m_times[i])
                    {
                        m_times.Insert(i, frame);
                        m_scales.Insert(i, m_curScale);
                        m_rotations.Insert(i, rot);
                        m_positions.Insert(i, m_curPos);
                        break;
                    }
                }
            }
            UpdateFirstLast();
        }

        /// <summary>
        /// Update first and last entries to be exact copies
        /// </summary>
        public void UpdateFirstLast()
        {
            // The sentinels copy their inner neighbours so the transform holds steady before the
            // first real key and after the last one. For example, keys at -1000, 0, 100 and
            // 1000000 with positions A at 0 and B at 100 end up with A at -1000 and B at 1000000.
            m_scales[0] = m_scales[1];
            m_positions[0] = m_positions[1];
            m_rotations[0] = m_rotations[1];
            m_scales[m_scales.Count - 1] = m_scales[m_scales.Count - 2];
            m_positions[m_positions.Count - 1] = m_positions[m_positions.Count - 2];
            m_rotations[m_rotations.Count - 1] = m_rotations[m_rotations.Count - 2];
        }

        /// <summary>
        /// Erase keyframe
        /// </summary>
        /// <param name="frame"></param>
        public void EraseKeyframe(int frame)
        {
            // A frame with no key is ignored; removing the entry from all four lists keeps their
            // indexes aligned.
            int index = m_times.IndexOf(frame);
            if (index >= 0)
            {
                m_times.RemoveAt(index);
                m_positions.RemoveAt(index);
                m_rotations.RemoveAt(index);
                m_scales.RemoveAt(index);
                UpdateFirstLast();
            }
        }

        /// <summary>
        /// Get keyframe nearest to current frame
        /// </summary>
        /// <param name="curframe"></param>
        /// <returns></returns>
        public int NearestKeyFrame(int curframe, int sceneEnd)
        {
            // Only the two sentinels are present, so there is no real key to snap to.
            if (m_times.Count == 2)
            {
                return 0;
            }
            for (int i = 0; i < m_times.Count; i++)
            {
                if (curframe < m_times[i] && i > 0)
                {
                    // Chooses the closer of the keys on either side of curframe, and a tie goes to
                    // the later key. With keys 0 and 100 and curframe 60, the distances are 60 and
                    // 40, so 100 is chosen.
                    int ret = Math.Abs(m_times[i - 1] - curframe) < Math.Abs(m_times[i] - curframe) ? m_times[i - 1] : m_times[i];
                    // The result is clamped into the visible window and the scene length.
                    if (ret > EndTime || ret > sceneEnd)
                    {
                        return Math.Min(sceneEnd, EndTime);
                    }
                    if (ret < StartTime)
                    {
                        return StartTime;
                    }
                    return ret;
                }
            }
            // Reached when curframe is at or past every key time.
            return 0;
        }

        /// <summary>
        /// Get next keyframe after current frame
        /// </summary>
        /// <param name="curFrame"></param>
        /// <returns></returns>
        public int NextKeyFrame(int curFrame, int sceneEnd)
        {
            // Returns the first key strictly after curFrame, capped at the earlier of EndTime and
            // sceneEnd. With keys 0 and 100, curFrame 50 and an end of 80, the result is 80.
            for (int i = 0; i < m_times.Count; i++)
            {
                if (curFrame < m_times[i])
                {
                    return Math.Min(Math.Min(EndTime, sceneEnd), m_times[i]);
                }
            }
            return Math.Min(EndTime, sceneEnd);
        }

        /// <summary>
        /// Get previous keyframe before current frame
        /// </summary>
        /// <param name="curFrame"></param>
        /// <returns></returns>
        public int PrevKeyFrame(int curFrame)
        {
            // Scans backwards for the last key strictly before curFrame and never returns less
            // than StartTime or 0. The -1000 sentinel is therefore floored to at least 0.
            for (int i = m_times.Count - 1; i >= 0; i--)
            {
                if (curFrame > m_times[i])
                {
                    return Math.Max(Math.Max(StartTime, 0), m_times[i]);
                }
            }
            return Math.Max(StartTime, 0);
        }

        /// <summary>
        /// Sets keyed scale
        /// </summary>
        /// <param name="frame"></param>
        public void SetKeyedScale(int frame, float scale)
        {
            // Same pattern as the other SetKeyed methods; a new key takes the current position and
            // rotation.
            if (m_times.Contains(frame))
            {
                int index = m_times.IndexOf(frame);
                m_scales[index] = scale;
            }
            else
            {
                for (int i = 0; i < m_times.Count; i++)
                {
                    if (frame < m_times[i])
                    {
                        m_times.Insert(i, frame);
                        m_scales.Insert(i, scale);
                        m_rotations.Insert(i, m_curRot);
                        m_positions.Insert(i, m_curPos);
                        break;
                    }
                }
            }
            UpdateFirstLast();
        }

        /// <summary>
        /// De-optimized position
        /// </summary>
        /// <returns></returns>
        public Vector3 GetPosition()
        {
            return m_curPos;
        }

        /// <summary>
        /// De-optimized rotation
        /// </summary>
        /// <returns></returns>
        public Vector3 GetRotation()
        {
            return m_curRot;
        }

        /// <summary>
        /// De-optimized scale
        /// </summary>
        /// <returns></returns>
        public float GetScale()
        {
            return m_curScale;
        }

        /// <summary>
        /// Prop dimensions
        /// </summary>
        public Vector3 PropDim
        {
            get
            {
                // Avatar props use a fixed box size instead of frame dimensions.
                if (m_avatar == null)
                {
                    return new Vector3(m_animManagement.XDim, m_animManagement.YDim, m_animManagement.ZDim);
                }
                else
                {
                    return new Vector3(7.0f, 16.0f, 7.0f);
                }
            }
        }

        /// <summary>
        /// Volume of prop
        /// </summary>
        /// <returns></returns>
        public float Volume()
        {
            // For example, dimensions 2 by 3 by 4 at scale 2 become 4 by 6 by 8, giving a volume
            // of 192.
            Vector3 scaledDim = PropDim;
            scaledDim *= m_curScale;
            return scaledDim.X * scaledDim.Y * scaledDim.Z;
        }

        /// <summary>
        /// Check ray collision with bounding box
        /// </summary>
        public float? RayCollides(Ray r)
        {
            // Instead of rotating the box, the ray is moved into the prop's local frame: the
            // position is subtracted and the rotation undone, and the test uses an origin-centred
            // box of the scaled size. Because the inverse matrix is a pure rotation, the returned
            // distance is also valid along the original ray.
            Vector3 scaledDim = m_curScale * PropDim;
            Matrix m = Matrix.Invert(Matrix.CreateFromYawPitchRoll(m_curRot.X, m_curRot.Y, m_curRot.Z));
            BoundingBox boundingBox = new BoundingBox();
            boundingBox.Min = -scaledDim / 2.0f;
            boundingBox.Max = scaledDim / 2.0f;
            r.Position = r.Position - m_curPos;
            r.Position = Vector3.Transform(r.Position, m);
            r.Direction = Vector3.Transform(r.Direction, m);
            return boundingBox.Intersects(r);
        }

        /// <summary>
        /// Update state of this animation component instance
        /// </summary>
        /// <param name="sceneTimer"></param>
        public void UpdateState(int sceneTimer, bool isGridUpdate, GridRenderHandler grid)
        {
            // Outside the window nothing changes, and WorldMatrix keeps its last value.
            if (sceneTimer >= m_startTime && sceneTimer <= m_endTime)
            {
                // Elapsed time is measured from the later of StartTime and the first key.
                int totalTime = sceneTimer - Math.Max(m_startTime, m_times[0]);
                Vector3 propDim = PropDim;
                if (m_avatar == null)
                {
                    // Converts milliseconds to seconds and divides by the frame wait adjusted for
                    // speed. For example, 1500 ms with a wait of 0.25 and speed 2 gives 1.5 /
                    // 0.125 = 12, which is frame 4 of 8. Reversed, that frame becomes 8 - 1 - 4 =
                    // 3.
                    AnimFrame = (int)((totalTime / 1000.0f) / (m_animManagement.FrameWaitTime / m_speedScaler)) %
            m_animManagement.Frames.Count;
                    if (m_reversed)
                    {
                        AnimFrame = m_animManagement.Frames.Count - 1 - AnimFrame;
                    }
                }
                else
                {
                    AnimFrame = 0;
                }
                // Clamps the time into the key range so that the lookup below finds a key at or
                // before it.
                if (sceneTimer >= m_times.Last())
                {
                    sceneTimer = m_times.Last();
                }
                else if (sceneTimer < m_times.First())
                {
                    sceneTimer = m_times.First();
                }
                // The loop stops at the first key later than the time, and stepping back one gives
                // the key at or before it.
                int index = 0;
                while (index < m_times.Count && m_times[index] <= sceneTimer)
                {
                    index++;
                }
                index--;
                // At exactly the last key, index points at the final entry, so no interpolation
                // runs and the previous transform stays.
                if (index >= 0 && index < m_times.Count - 1)
                {
                    // With keys at 0 and 100 and a time of 50, the index lands on 0 and delta is
                    // 0.5, so each channel sits halfway between the two keys.
                    float delta = (float)(sceneTimer - m_times[index]) / (float)(m_times[index + 1] - m_times[index]);
                    Vector3 pos = m_positions[index] * (1 - delta) + m_positions[index + 1] * delta;
                    Vector3 rot = m_rotations[index] * (1 - delta) + m_rotations[index + 1] * delta;
                    float scale = m_scales[index] * (1 - delta) + m_scales[index + 1] * delta;
                    // Shifting by half the dimensions makes scaling and rotation act about the
                    // prop's centre. XNA multiplies row vectors, so the matrices apply from left
                    // to right.
                    Matrix toPropCenter = Matrix.CreateTranslation(-propDim.X / 2.0f, -propDim.Y / 2.0f, -propDim.Z / 2.0f);
                    Matrix transform = toPropCenter * Matrix.CreateScale(scale) * Matrix.CreateFromYawPitchRoll(rot.X, rot.Y, rot.Z) * Matrix.CreateTranslation(pos);
                    WorldMatrix = transform;
                    m_curRot = rot;
                    m_curPos = pos;
                    m_curScale = scale;
                }
                if (m_avatar != null)
                {
                    // The avatar animation advances by elapsed time scaled by playback speed, and
                    // the refreshed pose is recopied into the shared list.
                    m_avatar.Update((int)(totalTime * m_speedScaler));
                    m_pose.Clear();
                    for (int i = 0; i < m_avatar.Pose.Count; i++)
                    {
                        m_pose.Add(m_avatar.Pose[i]);
                    }
                    m_avatar.SetPose(m_pose);
                }
            }
        }

        /// <summary>
        /// Reset prop's matrix to IDENTITY
        /// </summary>
        public void ResetState()
        {
            WorldMatrix = Matrix.Identity;
        }

        /// <summary>
        /// Optimized cube shape
        /// </summary>
        /// <returns></returns>
        public Primitives3D.ProcessedCubeShape OptimizedObj()
        {
            // Only valid when m_shapeSub was built, which means a cube-shape instance that isn't
            // broken.
            return m_shapeSub[AnimFrame];
        }

        /// <summary>
        /// Animated avatar, if this instance is one
        /// </summary>
        public AnimatedAvatarHandler Avatar
        {
            get
            {
                return m_avatar;
            }
        }

        /// <summary>
        /// Check if visible at given scene time
        /// </summary>
        /// <returns></returns>
        public bool IsVisible(int sceneTimer)
        {
            // Uses the same inclusive window that UpdateState checks.
            return sceneTimer >= m_startTime && sceneTimer <= m_endTime;
        }
    }
}
