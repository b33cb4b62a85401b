/*
 * Edits a keyframed camera path for a scene and plays it back by scrubbing a timeline. Three
 * parallel lists hold each key's time, position and yaw/pitch/roll, kept in ascending time order
 * with a sentinel at each end. Input from triggers, shoulders and the D-pad moves the timeline
 * time, and each move calls UpdateCameraState. That method interpolates between the two
 * surrounding keys into m_curCamPos and m_curCamYPR, then pushes them to the CameraController.
 * Stick edits change only those current values until SetKeyframe stores them, and Save and the
 * reader constructor use the same record layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PixelAnimator3d;
using Renderer;
using MathTools;
using System.IO;

namespace Screens
{
    public class SceneCameraController
    {
        /// <summary>
        /// Key times, sorted ascending. Index i here matches index i in m_camPositions and
        /// m_YawPitchRollVectors, so every insert or remove must touch all three lists.
        /// </summary>
        private List<int> m_keyFrames;
        private List<Vector3> m_camPositions;
        private List<Vector3> m_YawPitchRollVectors;
        private CameraController m_cam;
        private TimeLineVisualizer m_vis;

        /// <summary>
        /// Working camera state for the current time. UpdateCameraState overwrites it from the
        /// keys, so unsaved stick edits are lost on any time change.
        /// </summary>
        private Vector3 m_curCamPos;
        private Vector3 m_curCamYPR;
        private SceneEditor m_screen;
        private bool m_bEnableEditing;

        /// <summary>
        /// Four black bars forming a frame around the middle 80% of the screen, drawn over the
        /// scene.
        /// </summary>
        private List<SpriteInstance> m_sprCam;

        /// <summary>
        /// Menu shown when the time is not on a key (offers X, nearest key); m_controls2 is the one
        /// shown on a key (offers Y, erase). m_controls points at whichever CheckControls picked.
        /// </summary>
        private Menu.MenuContainer m_controls1;
        private Menu.MenuContainer m_controls2;
        private Menu.MenuContainer m_controls;
        private bool m_bAtKeyframe;

        /// <summary>
        /// Seeds the two sentinel keys at -1000 and 1000000 so every time in range lies between two
        /// keys; UpdateFirstLast later copies the real neighbours' values into them.
        /// </summary>
        public SceneCameraController(SceneEditor screen, CameraController cam)
        {
            Init(screen, cam);
            m_keyFrames.Add(-1000);
            m_keyFrames.Add(1000000);
            m_camPositions.Add(Vector3.Zero);
            m_camPositions.Add(Vector3.Zero);
            m_YawPitchRollVectors.Add(Vector3.Zero);
            m_YawPitchRollVectors.Add(Vector3.Zero);
            for (int i = 0; i < m_keyFrames.Count; i++)
            {
                m_vis.AddKey(m_keyFrames[i], Color.White, 1.0f);
            }
        }

        /// <summary>
        /// Reads the layout Save writes: a count, then per key an int time followed by six floats
        /// (position XYZ, then yaw, pitch, roll). Save writes the sentinels too, so they come back
        /// from the stream and are not added here.
        /// </summary>
        public SceneCameraController(SceneEditor screen, CameraController cam, BinaryReader reader)
        {
            Init(screen, cam);
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                m_keyFrames.Add(reader.ReadInt32());
                m_camPositions.Add(new Vector3(reader.ReadSingle(),
                    reader.ReadSingle(), reader.ReadSingle()));
                m_YawPitchRollVectors.Add(new Vector3(reader.ReadSingle(),
                    reader.ReadSingle(), reader.ReadSingle()));
            }

            for (int i = 0; i < m_keyFrames.Count; i++)
            {
                m_vis.AddKey(m_keyFrames[i], Color.White, 1.0f);
            }

            m_bAtKeyframe = m_vis.ContainsKey((int)m_vis.CurTime);
            this.SetControls();
        }

        public void SetControls()
        {
        }

        /// <summary>
        /// Shared setup for both constructors. It creates empty lists, so the constructors must
        /// fill them afterwards. The visualizer starts at the scene timeline's current time and
        /// calls the screen's ChangeFrame when its time changes. After this runs, m_controls is
        /// left pointing at the second menu until CheckControls reassigns it.
        /// </summary>
        public void Init(SceneEditor screen, CameraController cam)
        {
            m_screen = screen;
            m_vis = new TimeLineVisualizer((int)screen.TimeLine.CurTime,
                screen.TimeLine.MaxTime, 0, true);
            m_vis.Action = new TimeLineVisualizer.ChangeCurTimeAction(
                m_screen.ChangeFrame);
            m_bEnableEditing = false;
            m_cam = cam;
            m_keyFrames = new List<int>();
            m_camPositions = new List<Vector3>();
            m_YawPitchRollVectors = new List<Vector3>();

            m_sprCam = new List<SpriteInstance>();
            for (int i = 0; i < 4; i++)
            {
                m_sprCam.Add(TextureContainer.GetSprite("images/whitesquare", Vector2.Zero, 10f));
                m_sprCam.Last().FlatColor = true;
                m_sprCam.Last().Color = Color.Black;
            }
            // Bars are 10 units thick. Each is centred 5 units beyond 40% of the screen size from
            // the camera position, so its inner edge sits at the 80% boundary. Positions are
            // computed once here and never updated.
            m_sprCam[0].SurfaceScale = new Vector2(SceneRenderer.GetScreenDim().X * 0.8f, 10f);
            m_sprCam[1].SurfaceScale = new Vector2(SceneRenderer.GetScreenDim().X * 0.8f, 10f);
            m_sprCam[2].SurfaceScale = new Vector2(10f, SceneRenderer.GetScreenDim().Y * 0.8f);
            m_sprCam[3].SurfaceScale = new Vector2(10f, SceneRenderer.GetScreenDim().Y * 0.8f);
            m_sprCam[0].Position = SceneRenderer.GetCameraPosition() + new Vector2(0f, 5f + SceneRenderer.GetScreenDim().Y * 0.4f);
            m_sprCam[1].Position = SceneRenderer.GetCameraPosition() + new Vector2(0f, -5f - SceneRenderer.GetScreenDim().Y * 0.4f);
            m_sprCam[2].Position = SceneRenderer.GetCameraPosition() + new Vector2(5f + SceneRenderer.GetScreenDim().X * 0.4f, 0f);
            m_sprCam[3].Position = SceneRenderer.GetCameraPosition() + new Vector2(-5f - SceneRenderer.GetScreenDim().X * 0.4f, 0f);

            //Menu1
            m_controls = new Menu.MenuContainer("Camera Editor");
            // Entries bound to DoNone only label the button in the menu; the actual moves, key
            // sets and closing are handled in HandleInput.
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.LeftStick,
                new Menu.Tools.GenericAcivator.PressActivator(DoNone), "Move Camera", BUTTON_TYPES.LS));
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.RightStick,
                new Menu.Tools.GenericAcivator.PressActivator(DoNone), "Rotate Camera", BUTTON_TYPES.RS));
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.A,
                new Menu.Tools.GenericAcivator.PressActivator(DoNone), "Set Keyframe", BUTTON_TYPES.A));
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.X,
                new Menu.Tools.GenericAcivator.PressActivator(DoNone), "Nearest Keyframe", BUTTON_TYPES.X));
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.B,
                new Menu.Tools.GenericAcivator.PressActivator(DoNone), "Close Camera Editor", BUTTON_TYPES.B));
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.DPadUp,
                new Menu.Tools.GenericAcivator.PressActivator(MoveNextKeyframe), "Prev/Next Keyframe", BUTTON_TYPES.DPAD_UD));
            // The blank label with NIL keeps D-pad down working without a second row, since the
            // DPAD_UD entry above describes both directions.
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.DPadDown,
                new Menu.Tools.GenericAcivator.PressActivator(MovePrevKeyframe), "", BUTTON_TYPES.NIL));
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.Back,
                new Menu.Tools.GenericAcivator.PressActivator(HelpMe), "Help", BUTTON_TYPES.BACK));
            m_controls.SetRenderScale();
            m_controls1 = m_controls;
            //Menu 2
            m_controls = new Menu.MenuContainer("Camera Editor");
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.LeftStick,
                new Menu.Tools.GenericAcivator.PressActivator(DoNone), "Move Camera", BUTTON_TYPES.LS));
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.RightStick,
                new Menu.Tools.GenericAcivator.PressActivator(DoNone), "Rotate Camera", BUTTON_TYPES.RS));
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.A,
                new Menu.Tools.GenericAcivator.PressActivator(DoNone), "Set Keyframe", BUTTON_TYPES.A));
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.Y,
                new Menu.Tools.GenericAcivator.PressActivator(DoNone), "Erase Keyframe", BUTTON_TYPES.Y));
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.B,
                new Menu.Tools.GenericAcivator.PressActivator(DoNone), "Close Camera Editor", BUTTON_TYPES.B));
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.DPadUp,
                new Menu.Tools.GenericAcivator.PressActivator(MoveNextKeyframe), "Prev/Next Keyframe", BUTTON_TYPES.DPAD_UD));
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.DPadDown,
                new Menu.Tools.GenericAcivator.PressActivator(MovePrevKeyframe), "", BUTTON_TYPES.NIL));
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.Back,
                new Menu.Tools.GenericAcivator.PressActivator(HelpMe), "Help", BUTTON_TYPES.BACK));
            m_controls.SetRenderScale();
            m_controls2 = m_controls;
        }

        /// <summary>
        /// Builds a help panel listing each control; the empty strings for LB, RB and RT are still
        /// added as entries.
        /// </summary>
        public void HelpMe()
        {
            var panel = m_screen.CreatePanel();
            panel.Title = "Camera Editor";
            panel.AddData(BUTTON_TYPES.LS, "Move Camera - Adjust the camera's position for the current\nframe. Position is not locked until A is pressed");
            panel.AddData(BUTTON_TYPES.RS, "Rotate Camera - Adjust the camera's rotation for the current\nframe. Rotation is not locked until A is pressed");
            panel.AddData(BUTTON_TYPES.A, "Set Keyframe - Sets a keyframe at the current time for the camera.\nThis saves both the position and rotation of the camera");
            panel.AddData(BUTTON_TYPES.X, "Nearest Keyframe - Skips to the nearest camera keyframe");
            panel.AddData(BUTTON_TYPES.Y, "Erase Keyframe - Erases a keyframe if the current time is a keyframe");
            panel.AddData(BUTTON_TYPES.B, "Close Camera Editor - Return to the normal scene editor for loading\nand modifying models");
            panel.AddData(BUTTON_TYPES.DPAD_UD, "Prev/Next Keyframe - Skip to the next or previous camera\nkeyframe, if a next/previous is available");
            panel.AddData(BUTTON_TYPES.LT, "Change Time - Moves through the timeline, adjusting the camera\nand models according to the available keyframes");
            panel.AddData(BUTTON_TYPES.LB, "");
            panel.AddData(BUTTON_TYPES.RB, "");
            panel.AddData(BUTTON_TYPES.RT, "");
        }

        /// <summary>
        /// Called at the start of every HandleInput, so the menu shown and the X/Y behaviour follow
        /// whether the truncated current time equals a key.
        /// </summary>
        public void CheckControls()
        {
            m_bAtKeyframe = m_vis.ContainsKey((int)m_vis.CurTime);
            m_controls = (m_bAtKeyframe) ? m_controls2 : m_controls1;
        }

        public void DoNone()
        {
        }

        /// <summary>
        /// Timeline length shared with the visualizer; MoveNextKeyframe clamps to it, so the upper
        /// sentinel resolves to EndTime.
        /// </summary>
        public int EndTime
        {
            get
            {
                return m_vis.MaxTime;
            }
            set
            {
                m_vis.MaxTime = value;
            }
        }

        /// <summary>
        /// Writes every entry, sentinels included, in the order the reader constructor expects;
        /// changing either side breaks loading of saved files.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(m_keyFrames.Count);
            for (int i = 0; i < m_keyFrames.Count; i++)
            {
                writer.Write(m_keyFrames[i]);
                writer.Write(m_camPositions[i].X);
                writer.Write(m_camPositions[i].Y);
                writer.Write(m_camPositions[i].Z);
                writer.Write(m_YawPitchRollVectors[i].X);
                writer.Write(m_YawPitchRollVectors[i].Y);
                writer.Write(m_YawPitchRollVectors[i].Z);
            }
        }

        public bool Editing
        {
            get
            {
                return m_bEnableEditing;
            }
            // Turning editing on syncs the camera timeline to the scene timeline and snaps the
            // camera to the interpolated path; turning it off changes nothing else.
            set
            {
                m_bEnableEditing = value;
                if (m_bEnableEditing)
                {
                    m_vis.CurTime = m_screen.TimeLine.CurTime;
                    UpdateCameraState();
                }
            }
        }

        public void Draw(TimeTracker gameTime)
        {
            m_controls.Draw(gameTime);
            m_vis.Draw(gameTime);
            for (int i = 0; i < m_sprCam.Count; i++)
            {
                m_sprCam[i].Draw(gameTime);
            }
        }

        /// <summary>
        /// Triggers scrub at 10000 time units per second at full pull, scaled by how far the
        /// trigger is pressed, while the shoulders step at a fixed 100 per second. For example,
        /// half a trigger for 0.1 s moves 0.1 * 10000 * 0.5 = 500 units. Both trigger and both
        /// shoulders can act in the same frame, and the sticks are applied after the time change,
        /// so a stick edit survives that frame.
        /// </summary>
        public void HandleInput(TimeTracker gameTime)
        {
            CheckControls();
            m_controls.HandleInput(gameTime);
            if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.LeftTrigger))
            {
                m_vis.CurTime -= gameTime.FractionOfSecond * 10000f * ControlManager.TriggerVal(ControlManager.ActiveMenuIndex, Buttons.LeftTrigger);
                UpdateCameraState();
            }
            if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightTrigger))
            {
                m_vis.CurTime += gameTime.FractionOfSecond * 10000f * ControlManager.TriggerVal(ControlManager.ActiveMenuIndex, Buttons.RightTrigger);
                UpdateCameraState();
            }
            if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightShoulder))
            {
                m_vis.CurTime += gameTime.FractionOfSecond * 100f;
                UpdateCameraState();
            }
            if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.LeftShoulder))
            {
                m_vis.CurTime -= gameTime.FractionOfSecond * 100f;
                UpdateCameraState();
            }
            TravelFreeForward(ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y * gameTime.FractionOfSecond);
            StrafeCamera(ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X * gameTime.FractionOfSecond);
            TiltCamera(ControlManager.RightStick(ControlManager.ActiveMenuIndex) * gameTime.FractionOfSecond);
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B) ||
                ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.Start))
            {
                this.Editing = false;
            }
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                SetKeyframe();
            }
            // m_bAtKeyframe was set by CheckControls before this frame's time changes, so X and Y
            // follow the menu that was shown rather than the time just scrubbed to.
            if(!m_bAtKeyframe && ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.X))
            {
                MoveNearestKeyframe();
            }
            else if (m_bAtKeyframe && ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.Y))
            {
                EraseKeyframe();
            }
        }

        /// <summary>
        /// With only the two sentinels there is no real key, so it jumps to 0. Otherwise it finds
        /// the first key later than now and compares it with the key before. For keys -1000, 50,
        /// 200, 1000000 at time 120, the first later key is 200; 50 is 70 away and 200 is 80 away,
        /// so it picks 50. At time 10 the first later key is 50 at index 1, and the earlier
        /// neighbour is the sentinel, so it picks 50. At time 300 it compares 200 with 1000000 and
        /// picks 200.
        /// </summary>
        public void MoveNearestKeyframe()
        {
            float time = m_vis.CurTime;
            if (m_keyFrames.Count == 2)
            {
                time = 0;
            }
            else
            {
                bool bDone = false;
                for (int i = 0; i < m_keyFrames.Count; i++)
                {
                    if (time < m_keyFrames[i])
                    {
                        if (i > 0)
                        {
                            // This picks whichever neighbouring key is closer to the current time,
                            // never the sentinel at index 0. On an exact tie it takes the later key,
                            // because the comparison is strict.
                            time = (i > 1 && System.Math.Abs(m_keyFrames[i - 1] - time) < System.Math.Abs(m_keyFrames[i] - time)) ? m_keyFrames[i - 1] : m_keyFrames[i];
                            bDone = true;
                            break;
                        }
                    }
                }
                // Reached only when no key is later than the current time, which means past the
                // upper sentinel; the time then resets to 0.
                if (!bDone)
                {
                    time = 0f;
                }
            }
            m_vis.CurTime = time;
            UpdateCameraState();
        }

        /// <summary>
        /// Moves to the first key strictly after the current time, clamped to EndTime; when the
        /// next key is the upper sentinel, this lands on EndTime.
        /// </summary>
        public void MoveNextKeyframe()
        {
            float time = m_vis.CurTime;
            for (int i = 0; i < m_keyFrames.Count; i++)
            {
                if (time < m_keyFrames[i])
                {
                    time = System.Math.Min((float)EndTime, m_keyFrames[i]);
                    break;
                }
            }
            time = System.Math.Min(EndTime, time);
            m_vis.CurTime = time;
            UpdateCameraState();
        }

        /// <summary>
        /// Mirror of MoveNextKeyframe: it takes the last key strictly before now, clamped to 0, so
        /// the -1000 sentinel resolves to time 0.
        /// </summary>
        public void MovePrevKeyframe()
        {
            float time = m_vis.CurTime;
            for (int i = m_keyFrames.Count - 1; i >= 0; i--)
            {
                if (time > m_keyFrames[i])
                {
                    time = (float)System.Math.Max(0, m_keyFrames[i]);
                    break;
                }
            }
            time = System.Math.Max(0f, time);
            m_vis.CurTime = time;
            UpdateCameraState();
        }

        /// <summary>
        /// Applies right-stick input to yaw (X) and pitch (Y) only; roll is never changed here.
        /// With InvertYAxis off, the Y input is negated before being subtracted.
        /// </summary>
        public void TiltCamera(Vector2 v)
        {
            v *= SaveManager.ModifiedSensitivity;
            v *= new Vector2(1, SaveManager.InvertYAxis ? 1 : -1);
            m_curCamYPR.X -= v.X;
            m_curCamYPR.Y -= v.Y;
            // Pitch is clamped just inside ±π/2 so the forward vector never becomes vertical,
            // which keeps the strafe direction and the yaw well defined.
            if (m_curCamYPR.Y > MathHelper.PiOver2 || m_curCamYPR.Y < -MathHelper.PiOver2)
            {
                m_curCamYPR.Y = System.Math.Sign(m_curCamYPR.Y) * ((MathHelper.PiOver2 - 0.0001f));
            }
            Matrix mat = Matrix.CreateFromYawPitchRoll(m_curCamYPR.X, m_curCamYPR.Y, m_curCamYPR.Z);
            m_cam.LookVec = mat.Forward;
        }

        /// <summary>
        /// Position moves along the look vector at 30 units per second at full stick; the input
        /// already carries the frame fraction.
        /// </summary>
        public void TravelFreeForward(float f)
        {
            m_cam.CamPos += m_cam.LookVec * f * 30f;
            m_curCamPos = m_cam.CamPos;
        }

        /// <summary>
        /// Takes the look direction in the horizontal plane, rescales it to the look vector's
        /// length, and turns it 90° about Y as (-z, 0, x). This gives a sideways move that never
        /// changes height.
        /// </summary>
        public void StrafeCamera(float f)
        {
            Vector3 strafe = m_cam.LookVec;
            strafe.Y = 0f;
            strafe.Normalize();
            strafe *= m_cam.LookVec.Length();
            m_cam.CamPos += new Vector3(-strafe.Z, 0, strafe.X) * f * 30f;
            m_curCamPos = m_cam.CamPos;
        }

        public void SetCamTime()
        {
            m_vis.CurTime = m_screen.TimeLine.CurTime;
            UpdateCameraState();
        }

        /// <summary>
        /// Recomputes the working state for the current truncated time, then writes both position
        /// and orientation to the camera, overwriting any unsaved stick adjustment.
        /// </summary>
        public void UpdateCameraState()
        {
            GetCameraMatrixForTime((int)m_vis.CurTime);
            m_cam.CamPos = m_curCamPos;
            Matrix mat = Matrix.CreateFromYawPitchRoll(m_curCamYPR.X, m_curCamYPR.Y, m_curCamYPR.Z);
            m_cam.LookVec = mat.Forward;
        }

        /// <summary>
        /// Times are truncated to int. An existing key at this time is overwritten in place;
        /// otherwise the new key is inserted before the first larger key, keeping the lists sorted.
        /// At or past the upper sentinel no larger key exists, so nothing is inserted.
        /// UpdateFirstLast then refreshes both sentinels.
        /// </summary>
        public void SetKeyframe()
        {
            if (m_keyFrames.Contains((int)m_vis.CurTime))
            {
                int index = m_keyFrames.IndexOf((int)m_vis.CurTime);
                m_camPositions[index] = m_curCamPos;
                m_YawPitchRollVectors[index] = m_curCamYPR;
                m_vis.AddKey((int)m_vis.CurTime, Color.White, 1f);
            }
            else
            {
                for (int i = 0; i < m_keyFrames.Count; i++)
                {
                    if (m_vis.CurTime < m_keyFrames[i])
                    {
                        m_keyFrames.Insert(i, (int)m_vis.CurTime);
                        m_camPositions.Insert(i, m_curCamPos);
                        m_YawPitchRollVectors.Insert(i, m_curCamYPR);
                        m_vis.AddKey((int)m_vis.CurTime, Color.White, 1f);
                        break;
                    }
                }
            }
            UpdateFirstLast();
        }

        /// <summary>
        /// Does nothing unless the truncated time is exactly a key. After removal the sentinels are
        /// refreshed and the camera snaps to the path without that key.
        /// </summary>
        public void EraseKeyframe()
        {
            if (m_keyFrames.Contains((int)m_vis.CurTime))
            {
                int index = m_keyFrames.IndexOf((int)m_vis.CurTime);
                m_keyFrames.RemoveAt(index);
                m_camPositions.RemoveAt(index);
                m_YawPitchRollVectors.RemoveAt(index);
                m_vis.RemoveKey((int)m_vis.CurTime);
                UpdateFirstLast();
                UpdateCameraState();
            }
        }

        /// <summary>
        /// Applies only while no real keys exist. It places the camera 20 units toward -X and 3
        /// units above the object, with yaw -π/2 so the XNA forward vector points along +X, back at
        /// it. Both sentinels get the same pose, so the whole timeline holds it.
        /// </summary>
        public void SetFirstObj(Vector3 objPos)
        {
            if (m_camPositions.Count == 2)
            {
                m_camPositions[0] = objPos + new Vector3(-20f, 3f, 0f);
                m_YawPitchRollVectors[0] = new Vector3(-MathHelper.PiOver2, 0f, 0f);
                m_camPositions[1] = m_camPositions[0];
                m_YawPitchRollVectors[1] = m_YawPitchRollVectors[0];
            }
        }

        /// <summary>
        /// Like SetFirstObj, this acts only while just the sentinels exist and gives both the same
        /// pose. Yaw comes from the direction's Z/X components plus π, and pitch from its
        /// horizontal length against Y.
        /// </summary>
        public void SetDefaultCam(Vector3 camPos, Vector3 camDir)
        {
            if (m_camPositions.Count == 2)
            {
                m_camPositions[0] = camPos;
                float xzrot = VectorTools.GetAngleFromVector(new Vector2(camDir.Z, camDir.X));
                float yrot = VectorTools.GetAngleFromVector(
                    new Vector2((float)System.Math.Sqrt(camDir.X * camDir.X + camDir.Z * camDir.Z), camDir.Y));
                m_YawPitchRollVectors[0] = new Vector3(xzrot + MathHelper.Pi, yrot, 0f);
                m_camPositions[1] = m_camPositions[0];
                m_YawPitchRollVectors[1] = m_YawPitchRollVectors[0];
            }
        }

        /// <summary>
        /// Copies the first and last real keys into the sentinels so times before the first key or
        /// after the last hold those poses. With only the sentinels, index 1 is copied into 0 and
        /// then back, leaving both equal.
        /// </summary>
        public void UpdateFirstLast()
        {
            m_camPositions[0] = m_camPositions[1];
            m_YawPitchRollVectors[0] = m_YawPitchRollVectors[1];
            m_camPositions[m_camPositions.Count - 1] = m_camPositions[m_camPositions.Count - 2];
            m_YawPitchRollVectors[m_YawPitchRollVectors.Count - 1] = m_YawPitchRollVectors[m_YawPitchRollVectors.Count - 2];
        }

        /// <summary>
        /// Writes its result into m_curCamPos and m_curCamYPR instead of returning a matrix. Times
        /// outside the visualizer's range leave both unchanged.
        /// </summary>
        public void GetCameraMatrixForTime(int sceneTimer)
        {
            if (sceneTimer >= m_vis.MinTime && sceneTimer <= m_vis.MaxTime)
            {
                if (sceneTimer >= m_keyFrames.Last())
                {
                    sceneTimer = m_keyFrames.Last();
                }
                else if (sceneTimer < m_keyFrames.First())
                {
                    sceneTimer = m_keyFrames.First();
                }
                // Linear scan for the last key at or before the time. With keys -1000, 100, 300,
                // 1000000 at time 200, the scan stops at index 2 and steps back to 1, giving
                // interpol = (200 - 100) / (300 - 100) = 0.5, the midpoint.
                int i = 0;
                for (; i < m_keyFrames.Count && m_keyFrames[i] <= sceneTimer; i++)
                {
                }
                i--;
                // When the time equals the last key, i ends at the last index and no pair exists,
                // so the current values are left as they were.
                if (i >= 0 && i < m_keyFrames.Count - 1)
                {
                    float interpol = (float)(sceneTimer - m_keyFrames[i]) / (float)(m_keyFrames[i + 1] - m_keyFrames[i]);
                    m_curCamPos = m_camPositions[i] * (1 - interpol) + m_camPositions[i + 1] * interpol;
                    // Yaw, pitch and roll are blended component by component, the same way as the
                    // position.
                    m_curCamYPR = m_YawPitchRollVectors[i] * (1 - interpol) + m_YawPitchRollVectors[i + 1] * interpol;
                }
            }
        }
    }
}
