/*
 * Runs the in-scene editing session for one animated model instance. It can show a vertical text
 * menu of timeline actions, a button-driven edit menu (move, rotate or scale), a start/end time
 * picker, or a delete confirmation. Four nullable fields choose the mode, in this order:
 * m_DeleteConfirm, m_timeSetter, m_activeMenu, then the list. Draw, HandleInput and Update all
 * check that chain in the same order, so setting one field is enough to switch modes. Frame
 * changes are pushed to the owning SceneEditor and to the TimeLineVisualizer together so the
 * scene, timeline and menus agree on the current frame.
 */
namespace Screens
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Menu;
    using Menu.Tools;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using PixelAnimator3d;
    using Primitives3D;
    using Renderer;
    using SceneComponents;

    public class SceneBuildController
    {    
        /// <summary>
        /// List-mode entries. Init rebuilds this list and always ends it with "Return", so it is
        /// never empty and index 0 is always valid.
        /// </summary>
        private List<BasicTextMenuItem> m_menuItems;
        /// <summary>
        /// Index of the highlighted entry in m_menuItems; the code keeps exactly that one entry's
        /// IsActivated flag set.
        /// </summary>
        private int m_iSelected;
        private SceneEditor m_screen;

        /// <summary>
        /// Background panel drawn behind the list menu; Init resizes and repositions it when the
        /// load-model list is shown.
        /// </summary>
        private SpriteInstance m_bg;
        private AnimComponentInstance m_inst;
        /// <summary>
        /// The three edit menus are kept in their own fields so HandleInput can compare
        /// m_activeMenu against them by reference to decide whether camera input is allowed.
        /// </summary>
        private MenuContainer m_MoveMenu;
        private MenuContainer m_RotateMenu;
        private MenuContainer m_ScaleMenu;
        /// <summary>
        /// Null means list mode; otherwise the button menu it holds receives input and is drawn.
        /// </summary>
        private MenuContainer m_activeMenu;
        /// <summary>
        /// Frame the controller edits at; it is mirrored into the screen's timeline and into m_vis
        /// whenever it changes.
        /// </summary>
        private int m_curFrame;
        private TimeSetter m_timeSetter;
        /// <summary>
        /// Unit-size cube reused each frame to draw the highlight box around the instance.
        /// </summary>
        private CubePrimitive m_cubeSel;

        private TimeLineVisualizer m_vis;

        private DeleteFromSceneConf m_DeleteConfirm;

        #region controller init

        /// <summary>
        /// Init runs first and resets m_activeMenu to null, so the optional MoveProp call must come
        /// after it to open the move menu directly.
        /// </summary>
        public SceneBuildController(SceneEditor screen, AnimComponentInstance inst, int frame, bool changeProperties, bool loadModel)
        {
            this.m_inst = inst;
            this.m_curFrame = frame;
            this.m_bg = TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 1000f);
            this.m_bg.FlatColor = true;
            this.m_bg.SurfaceScale = new Vector2(460.0f, 280.0f);
            // Offsets the panel from the camera position by 40% of the screen size, then adds half
            // the panel size so the panel's edge, not its middle, sits at that point.
            this.m_bg.Position = SceneRenderer.GetCameraPosition() - SceneRenderer.GetScreenDim() * 0.4f + this.m_bg.SurfaceScale / 2f;

            this.m_screen = screen;

            this.m_cubeSel = new CubePrimitive(m_screen.GraphicsDevice, 1f);
            this.m_DeleteConfirm = null;

            this.Init(loadModel);
            if (changeProperties)
            {
                MoveProp();
            }
        }

        /// <summary>
        /// Rebuilds the list menu for the current mode and frame, and clears any time setter and
        /// edit menu so the controller returns to list mode.
        /// </summary>
        public void Init(bool loadModel)
        {
            this.m_menuItems = new List<BasicTextMenuItem>();
            if (loadModel)
            {
                // The load list has only three entries, so the panel is made shorter (170 instead
                // of 280) and repositioned with the same formula as the constructor.
                this.m_bg.SurfaceScale = new Vector2(460.0f, 170.0f);
                this.m_bg.Position = SceneRenderer.GetCameraPosition() - SceneRenderer.GetScreenDim() * 0.4f + this.m_bg.SurfaceScale / 2f;
                this.m_menuItems.Add(new BasicTextMenuItem("Load Pixel Model", new MenuAction(LoadNew)));
                this.m_menuItems.Add(new BasicTextMenuItem("Load Avatar Model", new MenuAction(LoadAvatar)));
            }
            else
            {
                if (m_inst != null)
                {
                    // Exactly one of erase or go-to-nearest is offered, depending on whether the
                    // current frame holds a keyframe; UpdateTimedMenu later swaps this entry in
                    // place as the frame changes.
                    if (m_inst.IsOnKeyframe(m_curFrame))
                    {
                        this.m_menuItems.Add(new BasicTextMenuItem("Erase Model Keyframe", new MenuAction(EraseKeyframe)));
                    }
                    else
                    {
                        this.m_menuItems.Add(new BasicTextMenuItem("Go To Nearest Keyframe", new MenuAction(MoveToKeyframe)));
                    }
                }

                if (m_inst != null)
                {
                    this.m_menuItems.Add(new BasicTextMenuItem("Go To Next Keyframe", new MenuAction(MoveToNextKeyframe)));
                    this.m_menuItems.Add(new BasicTextMenuItem("Go To Previous Keyframe", new MenuAction(MoveToPrevKeyframe)));
                    // The speed is truncated to two decimals for display; for example 1.237
                    // becomes (int)123.7 = 123, then 123 / 100f = 1.23.
                    this.m_menuItems.Add(new BasicTextMenuItem("Animation Speed: " + ((int)(this.m_inst.PlaySpeed * 100) / 100f), new MenuAction(ResetSpeed)));
                    this.m_menuItems.Add(new BasicTextMenuItem("Set Model Appear Time", new MenuAction(SetStartTime)));
                    this.m_menuItems.Add(new BasicTextMenuItem("Set Model Vanish Time", new MenuAction(SetEndTime)));
                }
            }

            this.m_menuItems.Add(new BasicTextMenuItem("Return", new MenuAction(Unpause)));

            this.m_iSelected = 0;
            // Selection resets to the first entry on every rebuild.
            this.m_menuItems[0].IsActivated = true;

            this.m_timeSetter = null;

            this.m_activeMenu = null;

            // Rebuilt here so the timeline markers match the instance after keyframe or time
            // changes.
            this.InstVis();
        }


        /// <summary>
        /// Activated from the speed entry; sets the speed back to 1 and refreshes that entry's
        /// label using the same two-decimal truncation as Init.
        /// </summary>
        public void ResetSpeed()
        {
            this.m_inst.PlaySpeed = 1.0f;
            this.m_menuItems[m_iSelected].Text = "Animation Speed: " + (int)(this.m_inst.PlaySpeed * 100) / 100f;
        }

        /// <summary>
        /// While the confirmation exists it takes over Draw, HandleInput and Update.
        /// </summary>
        public void OpenDelete()
        {
            m_DeleteConfirm = new DeleteFromSceneConf(this);
        }

        /// <summary>
        /// Dismisses the confirmation and then closes the controller entirely, not just the dialog.
        /// </summary>
        public void CancelDelete()
        {
            m_DeleteConfirm = null;
            Unpause();
        }

        /// <summary>
        /// Removes the edited instance from the screen and then hands control back to the screen.
        /// </summary>
        public void RemoveInstance()
        {
            // remove it from its scene

            m_screen.RemoveInstance(m_inst);
            Unpause();
            Unpause();
        }

        public void LoadNew()
        {
            // The loader is constructed and not stored; this controller keeps no reference to it.
            new LoadSceneProp(true, 0, m_screen, new BackdropCubes(m_screen.GraphicsDevice));
        }

        public void LoadAvatar()
        {
            // Passes the avatar ids already in use in the scene on to the selector.
            List<byte[]> avatarIds = m_screen.GetUsedAvatars();
            new AvatarSelector(SceneRenderer.GetGraphicsDevice(), m_screen, 
                new BackdropCubes(SceneRenderer.GetGraphicsDevice()), avatarIds);
        }
        
        /// <summary>
        /// Leaves any edit menu and returns to list mode. Only the timeline visualizer is rebuilt;
        /// the list entries are left as they were.
        /// </summary>
        public void BackAction()
        {
            m_activeMenu = null;
            InstVis();
        }

        public void BackAction2()
        {
            KeyTool();
        }

        #endregion

        #region timelineVis

        /// <summary>
        /// Creates a new time line visualizer for this controller
        /// </summary>
        public void InstVis()
        {
            if (m_inst != null)
            {
                m_vis = new TimeLineVisualizer(m_curFrame, m_screen.TimeLine.MaxTime, m_screen.TimeLine.MinTime, true);

                for (int i = 0; i < m_inst.KeyframeTimes.Count; i++)
                {
                    m_vis.AddKey(m_inst.KeyframeTimes[i], Color.White, 1f);
                }

                if (m_inst.StartTime > 0)
                {
                    m_vis.AddKey(m_inst.StartTime, Color.Lime, 2f);
                }
                if (m_inst.EndTime < m_vis.MaxTime)
                {
                    m_vis.AddKey(m_inst.EndTime, Color.Red, 2f);
                }
            }
            else
            {
                m_vis = null;
            }
        }

        public CameraController CamControl
        {
            get
            {
                return m_screen.CamControl;
            }
        }
        #endregion
        #region model Props

        /// <summary>
        /// Placeholder callback for stick entries that exist only to show a label; the stick
        /// movement itself is read elsewhere.
        /// </summary>
        public void DoNone() { }

        /// <summary>
        /// Fills a help panel supplied by the screen. Buttons given an empty string are listed with
        /// no description.
        /// </summary>
        public void HelpMe()
        {
            InstructionPanel panel = m_screen.CreatePanel();
            panel.Title = "Model Adjustments";
            panel.AddData(BUTTON_TYPES.LS, "Adjust Model - Adjusts the position, rotation, or scale of the\nselected model depending on the active mode");
            panel.AddData(BUTTON_TYPES.RS, "");
            panel.AddData(BUTTON_TYPES.A, "Move Model - Sets the mode to moving the model");
            panel.AddData(BUTTON_TYPES.X, "Rotate Model - Sets the mode to rotating of the model");
            panel.AddData(BUTTON_TYPES.Y, "Scale Model - Sets the mode to scaling of the model");
            panel.AddData(BUTTON_TYPES.B, "Stop Editing - Return to Scene Modification mode");
            panel.AddData(BUTTON_TYPES.DPAD_UD, "Prev/Next Keyframe - Skip to the next or previous\nkeyframe, if a next/previous is available");
            panel.AddData(BUTTON_TYPES.LT, "Change Time - Moves through the timeline, adjusting the\nmodels according to the available keyframes");
            panel.AddData(BUTTON_TYPES.LB, "");
            panel.AddData(BUTTON_TYPES.RB, "");
            panel.AddData(BUTTON_TYPES.RT, "");
        }       

        /// <summary>
        /// Requires a non-null instance, since it writes a keyed position before building the menu.
        /// Its Return button goes back to list mode via BackAction, while the edit menus' B button
        /// closes the controller.
        /// </summary>
        public void KeyTool()
        {
            this.m_activeMenu = new MenuContainer("Change Model" );
            
            // needed so that the keyframe won't default back to
            // the keyframe's time when we access the value initially
            m_inst.SetKeyedPosition(m_curFrame, m_inst.GetPosition());
            this.m_activeMenu.AddItem(new GenericAcivator(Buttons.LeftStick, new GenericAcivator.PressActivator(DoNone), "Move View", BUTTON_TYPES.LS));
            this.m_activeMenu.AddItem(new GenericAcivator(Buttons.RightStick, new GenericAcivator.PressActivator(DoNone), "Rotate View", BUTTON_TYPES.RS));
            this.m_activeMenu.AddItem(new GenericAcivator(Buttons.A, new GenericAcivator.PressActivator(MoveProp), "Move Model", BUTTON_TYPES.A));
            this.m_activeMenu.AddItem(new GenericAcivator(Buttons.X, new GenericAcivator.PressActivator(RotateProp), "Rotate Model", BUTTON_TYPES.X));
            this.m_activeMenu.AddItem(new GenericAcivator(Buttons.Y, new GenericAcivator.PressActivator(ScaleProp), "Scale Model", BUTTON_TYPES.Y));
            this.m_activeMenu.AddItem(new GenericAcivator(Buttons.B, new GenericAcivator.PressActivator(BackAction), "Return", BUTTON_TYPES.B));
            this.m_activeMenu.AddItem(new GenericAcivator(Buttons.Back, new GenericAcivator.PressActivator(HelpMe), "Help", BUTTON_TYPES.BACK));
            this.m_activeMenu.SetRenderScale();
        }

        /// <summary>
        /// Adds a white marker at the visualizer's current time, truncated to a whole frame; m_vis
        /// must exist.
        /// </summary>
        public void AlertNewKeyframe()
        {
            m_vis.AddKey((int)m_vis.CurTime, Color.White, 1.0f);
        }

        /// <summary>
        /// Visualizer time truncated to an int, for example 412.8 becomes 412; throws if m_vis is
        /// null.
        /// </summary>
        public int CurTime
        {
            get
            {
                return (int)m_vis.CurTime;
            }
        }

        /// <summary>
        /// Builds a fresh move menu each time. Its editing item is bound to the frame current at
        /// this moment, and the menu becomes active at once.
        /// </summary>
        public void MoveProp()
        {
            m_MoveMenu = new MenuContainer("Move Model");
            m_MoveMenu.AddItem(new PropMover(this, m_inst, m_curFrame));
            m_MoveMenu.AddItem(new GenericHeldAcivator(Buttons.LeftStick, new GenericHeldAcivator.PressActivator(DoNone), "Move Horizontally", BUTTON_TYPES.LS));
            m_MoveMenu.AddItem(new GenericHeldAcivator(Buttons.RightStick, new GenericHeldAcivator.PressActivator(DoNone), "Move Vertically", BUTTON_TYPES.RS));
            m_MoveMenu.AddItem(new GenericAcivator(Buttons.X, new GenericAcivator.PressActivator(RotateProp), "Rotate Model", BUTTON_TYPES.X));
            m_MoveMenu.AddItem(new GenericAcivator(Buttons.Y, new GenericAcivator.PressActivator(ScaleProp), "Scale Model", BUTTON_TYPES.Y));
            m_MoveMenu.AddItem(new GenericAcivator(Buttons.B, new GenericAcivator.PressActivator(Unpause), "Stop Editing", BUTTON_TYPES.B));
            // Up and down share one help label; the down entry uses NIL so only one row is shown
            // for the pair.
            m_MoveMenu.AddItem(new GenericAcivator(Buttons.DPadUp, new GenericAcivator.PressActivator(MoveToNextKeyframe), "Prev/Next Keyframe", BUTTON_TYPES.DPAD_UD));
            m_MoveMenu.AddItem(new GenericAcivator(Buttons.DPadDown, new GenericAcivator.PressActivator(MoveToPrevKeyframe), "", BUTTON_TYPES.NIL));
            // Start closes the controller like B, but has no visible label.
            m_MoveMenu.AddItem(new GenericAcivator(Buttons.Start, new GenericAcivator.PressActivator(Unpause), "", BUTTON_TYPES.NIL));
            m_MoveMenu.AddItem(new GenericAcivator(Buttons.Back, new GenericAcivator.PressActivator(HelpMe), "Help", BUTTON_TYPES.BACK));
            m_MoveMenu.SetRenderScale();
            m_activeMenu = m_MoveMenu;
            
        }

        /// <summary>
        /// Same layout as the move menu with a rotation item, and the left and right sticks
        /// labelled rotate and lean; A and Y switch to the sibling menus.
        /// </summary>
        public void RotateProp()
        {
            m_RotateMenu = new MenuContainer("Rotate Model");
            m_RotateMenu.AddItem(new PropRotator(this, m_inst, m_curFrame));
            m_RotateMenu.AddItem(new GenericHeldAcivator(Buttons.LeftStick, new GenericHeldAcivator.PressActivator(DoNone), "Rotate", BUTTON_TYPES.LS));
            m_RotateMenu.AddItem(new GenericHeldAcivator(Buttons.RightStick, new GenericHeldAcivator.PressActivator(DoNone), "Lean", BUTTON_TYPES.RS));
            m_RotateMenu.AddItem(new GenericAcivator(Buttons.A, new GenericAcivator.PressActivator(MoveProp), "Move Model", BUTTON_TYPES.A));
            m_RotateMenu.AddItem(new GenericAcivator(Buttons.Y, new GenericAcivator.PressActivator(ScaleProp), "Scale Model", BUTTON_TYPES.Y));
            m_RotateMenu.AddItem(new GenericAcivator(Buttons.B, new GenericAcivator.PressActivator(Unpause), "Stop Editing", BUTTON_TYPES.B));
            m_RotateMenu.AddItem(new GenericAcivator(Buttons.DPadUp, new GenericAcivator.PressActivator(MoveToNextKeyframe), "Prev/Next Keyframe", BUTTON_TYPES.DPAD_UD));
            m_RotateMenu.AddItem(new GenericAcivator(Buttons.DPadDown, new GenericAcivator.PressActivator(MoveToPrevKeyframe), "", BUTTON_TYPES.NIL));
            m_RotateMenu.AddItem(new GenericAcivator(Buttons.Start, new GenericAcivator.PressActivator(Unpause), "", BUTTON_TYPES.NIL));
            m_RotateMenu.AddItem(new GenericAcivator(Buttons.Back, new GenericAcivator.PressActivator(HelpMe), "Help", BUTTON_TYPES.BACK));
            m_RotateMenu.SetRenderScale();
            m_activeMenu = m_RotateMenu;

        }

        /// <summary>
        /// Scale uses only the left stick, so this menu has no right-stick entry.
        /// </summary>
        public void ScaleProp()
        {
            m_ScaleMenu = new MenuContainer("Scale Model");
            m_ScaleMenu.AddItem(new PropScaler(this, m_inst, m_curFrame));
            m_ScaleMenu.AddItem(new GenericHeldAcivator(Buttons.LeftStick, new GenericHeldAcivator.PressActivator(DoNone), "Scale", BUTTON_TYPES.LS));
            m_ScaleMenu.AddItem(new GenericAcivator(Buttons.A, new GenericAcivator.PressActivator(MoveProp), "Move Model", BUTTON_TYPES.A));
            m_ScaleMenu.AddItem(new GenericAcivator(Buttons.X, new GenericAcivator.PressActivator(RotateProp), "Rotate Model", BUTTON_TYPES.X));
            m_ScaleMenu.AddItem(new GenericAcivator(Buttons.B, new GenericAcivator.PressActivator(Unpause), "Stop Editing", BUTTON_TYPES.B));
            m_ScaleMenu.AddItem(new GenericAcivator(Buttons.DPadUp, new GenericAcivator.PressActivator(MoveToNextKeyframe), "Prev/Next Keyframe", BUTTON_TYPES.DPAD_UD));
            m_ScaleMenu.AddItem(new GenericAcivator(Buttons.DPadDown, new GenericAcivator.PressActivator(MoveToPrevKeyframe), "", BUTTON_TYPES.NIL));
            m_ScaleMenu.AddItem(new GenericAcivator(Buttons.Start, new GenericAcivator.PressActivator(Unpause), "", BUTTON_TYPES.NIL));
            m_ScaleMenu.AddItem(new GenericAcivator(Buttons.Back, new GenericAcivator.PressActivator(HelpMe), "Help", BUTTON_TYPES.BACK));
            m_ScaleMenu.SetRenderScale();
            m_activeMenu = m_ScaleMenu;
        }
        
#endregion
        #region menuActions

        /// <summary>
        /// Erases the key at the current frame and rebuilds the list so the erase entry becomes
        /// go-to-nearest.
        /// </summary>
        public void EraseKeyframe()
        {
            m_inst.EraseKeyframe(m_curFrame);
            this.Init(false);
        }

        /// <summary>
        /// Only reachable from the list. The new frame is pushed to the visualizer, the screen
        /// timeline and the scene before Init rebuilds the list with the keyframe entry for that
        /// frame.
        /// </summary>
        public void MoveToKeyframe()
        {
            m_curFrame = m_inst.NearestKeyFrame(m_curFrame, m_screen.EndTime);
            m_vis.CurTime = m_curFrame;
            this.m_screen.TimeLine.CurTime = m_curFrame;
            this.m_screen.ChangeFrame(m_curFrame);
            Init(false);
        }

        public void MoveToNextKeyframe()
        {
            // The scene end time is passed as a bound to the instance's search for the next key.
            m_curFrame = m_inst.NextKeyFrame(m_curFrame, m_screen.EndTime);
            m_vis.CurTime = m_curFrame;
            this.m_screen.TimeLine.CurTime = m_curFrame;
            this.m_screen.ChangeFrame(m_curFrame);
            // In an edit menu the list is not rebuilt, so the active edit menu stays open after
            // jumping; in list mode Init refreshes the keyframe-dependent entry.
            if (this.m_activeMenu == null)
            {
                Init(false);
            }
        }

        public void MoveToPrevKeyframe()
        {
            m_curFrame = m_inst.PrevKeyFrame(m_curFrame);
            m_vis.CurTime = m_curFrame;
            this.m_screen.TimeLine.CurTime = m_curFrame;
            this.m_screen.ChangeFrame(m_curFrame);

            if (this.m_activeMenu == null)
            {
                Init(false);
            }
        }

        public void SetStartTime()
        {
            List<int> keys = m_inst.KeyframeTimes;

            // The start picker begins at the current start (raised to 0 if negative) and allows
            // values from 0 up to the earlier of the scene end and the instance end, so start
            // cannot pass end.
            m_timeSetter = new TimeSetter(this, m_curFrame, Math.Max(0,m_inst.StartTime), true, 0, Math.Min(m_screen.EndTime, m_inst.EndTime));

            for (int i = 0; i < keys.Count; i++)
            {
                // Existing keyframes are shown on the picker's own timeline at weight 2 for
                // reference.
                m_timeSetter.GetTimeline().AddKey(keys[i], Color.White, 2.0f);
            }
        }

        public void SetEndTime()
        {
            List<int> keys = m_inst.KeyframeTimes;

            // The end picker begins at the earlier of scene end and instance end, and allows
            // values from the current start (at least 0) up to the scene end.
            m_timeSetter = new TimeSetter(this, m_curFrame, Math.Min(m_screen.EndTime, m_inst.EndTime), false, Math.Max(0, m_inst.StartTime), m_screen.EndTime);

            for (int i = 0; i < keys.Count; i++)
            {
                m_timeSetter.GetTimeline().AddKey(keys[i], Color.White, 2.0f);
            }
        }

        /// <summary>
        /// Keeps the scene frame and this controller's frame in step.
        /// </summary>
        public void ChangeSceneTime(int frame)
        {
            m_screen.ChangeFrame(frame);
            m_curFrame = frame;
        }

        /// <summary>
        /// Clearing m_timeSetter returns to whichever mode lies below it in the chain; InstVis
        /// redraws the lime start marker at its new place.
        /// </summary>
        public void ConfirmStartTime(int frame)
        {
            m_inst.StartTime = frame;
            m_timeSetter = null;
            InstVis();
        }

        public void ConfirmEndTime(int frame)
        {
            // Choosing the scene end or later sets the end to the last keyframe time instead,
            // which requires the instance to have at least one keyframe, since Last() throws on an
            // empty list.
            if (frame >= m_screen.EndTime)
            {
                m_inst.EndTime = m_inst.KeyframeTimes.Last();
            }
            else 
            {
                m_inst.EndTime = frame;
            }
            m_timeSetter = null;
            InstVis();
        }

        #endregion

        public void Unpause()
        {
            // Asks the screen to clear its controller, which ends this editing session.
            m_screen.ClearController();
        }

        /// <summary>
        /// Only the top mode in the chain is drawn. The timeline is drawn under both the edit menu
        /// and the list, and the instance outline is drawn in every mode.
        /// </summary>
        public void Draw(TimeTracker gameTime, Matrix view, Matrix projection, Vector3 camPos)
        {
            if (m_DeleteConfirm != null)
            {
                m_DeleteConfirm.Draw(gameTime);
            }
            else if (m_timeSetter != null)
            {
                m_timeSetter.Draw(gameTime);
            }
            else if (m_activeMenu != null)
            {
                if (m_vis != null)
                {
                    m_vis.Draw(gameTime);
                }
                m_activeMenu.Draw(gameTime);
            }           
            else
            {
                if (m_vis != null)
                {
                    m_vis.Draw(gameTime);
                }
                m_bg.Draw(gameTime);

                // Entries start 40 units below the panel's top edge, using Position as the panel
                // centre, and stack downward by each entry's height.
                Vector2 start = m_bg.Position - new Vector2(0, this.m_bg.SurfaceScale.Y / 2 - 40);

                for (int i = 0; i < m_menuItems.Count; i++)
                {
                    m_menuItems[i].Draw(gameTime, start);
                    start += new Vector2(0, m_menuItems[i].Size.Y);
                }
            }
            if (m_inst != null)
            {
                DrawInstOutline(view, projection, camPos);
            }
        }

        /// <summary>
        /// XNA matrices compose left to right for row vectors, so the box is scaled, shifted by
        /// half the scale on each axis, rotated by the instance's yaw, pitch and roll, then moved
        /// to the instance position. For scale 2 and PropDim (1,1,1) the cube becomes 2.1 on each
        /// side and is shifted by -1 before rotation.
        /// </summary>
        public void DrawInstOutline(Matrix view, Matrix projection, Vector3 camPos)
        {
            Matrix[] mats = new Matrix[1];
            Vector3 pos = m_inst.GetPosition();
            float scale = m_inst.GetScale();
            Vector3 dims = scale * m_inst.PropDim;
            mats[0] = Matrix.CreateScale(dims + new Vector3(.1f, .1f, .1f));
            mats[0] *= Matrix.CreateTranslation(-scale * .5f, -scale * .5f, -scale * .5f);
            mats[0] *= Matrix.CreateFromYawPitchRoll(
                m_inst.GetRotation().X, m_inst.GetRotation().Y, m_inst.GetRotation().Z);
            mats[0] *= Matrix.CreateTranslation(pos);
            mats[0].M14 = .6f;
            mats[0].M24 = .6f;
            mats[0].M34 = .6f;
            mats[0].M44 = 50.99f;
            // Additive blending lets the scene show through the highlight box; restoring Opaque
            // afterwards keeps later draws unaffected.
            this.m_screen.GraphicsDevice.BlendState = BlendState.Additive;
            m_cubeSel.Draw(mats, view, projection, camPos);
            this.m_screen.GraphicsDevice.BlendState = BlendState.Opaque;
        }

        /// <summary>
        /// Scrubs the timeline while triggers or shoulder buttons are held and reports whether any
        /// of them moved it. The checks are independent, so opposing inputs in one frame partly
        /// cancel.
        /// </summary>
        public bool VisInput(TimeTracker gameTime)
        {
            bool success = false;
            if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.LeftTrigger) && m_vis != null)
            {
                // Trigger scrubbing scales with pressure; for example FractionOfSecond 0.016 at
                // full trigger moves 0.016 × 30000 × 1.0 = 480 units in one call.
                m_vis.CurTime -= gameTime.FractionOfSecond * 30000 * ControlManager.TriggerVal(
                    ControlManager.ActiveMenuIndex,
                    Buttons.LeftTrigger);

                this.m_screen.TimeLine.CurTime = m_vis.CurTime;
                // The frame is truncated from the visualizer time and then used to refresh
                // keyframe-dependent list entries.
                this.m_curFrame = (int)m_vis.CurTime;
                UpdateTimedMenu();
                success = true;
            }
            if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightTrigger) && m_vis != null)
            {
                m_vis.CurTime += gameTime.FractionOfSecond * 30000 * ControlManager.TriggerVal(
                    ControlManager.ActiveMenuIndex,
                    Buttons.RightTrigger);

                this.m_screen.TimeLine.CurTime = m_vis.CurTime;
                this.m_curFrame = (int)m_vis.CurTime;
                UpdateTimedMenu();
                success = true;
            }
            if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightShoulder) && m_vis != null)
            {
                // Shoulder buttons give fine stepping: 0.016 × 100 = 1.6 units per call at the
                // same frame time.
                m_vis.CurTime += gameTime.FractionOfSecond * 100;

                this.m_screen.TimeLine.CurTime = m_vis.CurTime;
                this.m_curFrame = (int)m_vis.CurTime;
                UpdateTimedMenu();
                success = true;
            }
            if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.LeftShoulder) && m_vis != null)
            {
                m_vis.CurTime -= gameTime.FractionOfSecond * 100;

                this.m_screen.TimeLine.CurTime = m_vis.CurTime;
                this.m_curFrame = (int)m_vis.CurTime;
                UpdateTimedMenu();
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Input goes only to the top mode; the delete confirmation returns early so nothing below
        /// it reacts.
        /// </summary>
        public void HandleInput(TimeTracker gameTime)
        {
            if (m_DeleteConfirm != null)
            {
                m_DeleteConfirm.HandleInput(gameTime);
                return;
            }
            if (m_timeSetter != null)
            {
                m_timeSetter.HandleInput(gameTime);
            }
            else if (m_activeMenu != null)
            {
                // In an edit menu, a frame spent scrubbing the timeline skips the menu's own
                // input.
                if (!VisInput(gameTime))
                {
                    m_activeMenu.HandleInput(gameTime);
                    if (m_activeMenu != m_MoveMenu && m_activeMenu != m_RotateMenu && m_activeMenu != m_ScaleMenu)
                    {
                        // player can move/rotate the camera even ignoring the active gamenu
                        // but only if not in the adjustment submenus
                        m_screen.HandleCamMovement(gameTime);
                    }
                }
            }
            else
            {
                if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
                {
                    m_menuItems[m_iSelected].IsActivated = false;
                    // Down wraps from the last entry to the first, and up wraps from the first to
                    // the last.
                    m_iSelected++; if (m_iSelected >= m_menuItems.Count) { m_iSelected = 0; }
                    m_menuItems[m_iSelected].IsActivated = true;
                }
                else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
                {
                    m_menuItems[m_iSelected].IsActivated = false;
                    m_iSelected--; if (m_iSelected < 0) { m_iSelected = m_menuItems.Count - 1; }
                    m_menuItems[m_iSelected].IsActivated = true;
                }
                else if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
                {
                    // Up, down and activate are exclusive per call, so at most one of them applies
                    // each frame.
                    m_menuItems[m_iSelected].ActivationAction();
                }

                // Delegate equality compares the target and method, so this identifies the speed
                // entry by its callback rather than its label.
                if (m_menuItems[m_iSelected].ActivationAction == new MenuAction(ResetSpeed))
                {
                    // Stick deflection below 0.3 is ignored. Above that, speed changes by frame
                    // time times deflection and is clamped between 0.1 and 10.
                    if (ControlManager.HoldingLeft(ControlManager.ActiveMenuIndex) > 0.3f)
                    {
                        m_inst.PlaySpeed -= (gameTime.FractionOfSecond * ControlManager.HoldingLeft(ControlManager.ActiveMenuIndex));
                        if (m_inst.PlaySpeed < .1f)
                        {
                            m_inst.PlaySpeed = .1f;
                        }
                        m_menuItems[m_iSelected].Text = "Animation Speed: " + (int)(this.m_inst.PlaySpeed * 100) / 100f;
                    }
                    else if (ControlManager.HoldingRight(ControlManager.ActiveMenuIndex) > 0.3f)
                    {
                        m_inst.PlaySpeed += (gameTime.FractionOfSecond * ControlManager.HoldingRight(ControlManager.ActiveMenuIndex));
                        if (m_inst.PlaySpeed > 10f)
                        {
                            m_inst.PlaySpeed = 10f;
                        }
                        m_menuItems[m_iSelected].Text = "Animation Speed: " + (int)(this.m_inst.PlaySpeed * 100) / 100f;
                    }   
                }

                // Scrubbing also works in list mode; its result is ignored here because the list
                // has no competing use for those buttons.
                VisInput(gameTime);

                // Start, B or Back each close the controller from list mode.
                if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex) || ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B) || ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
                {
                    Unpause();
                }
            }
        }

        /// <summary>
        /// Updates the list entries for a changed frame without rebuilding, so the current
        /// selection is kept. Entries are matched by their callback delegate.
        /// </summary>
        public void UpdateTimedMenu()
        {
            if (this.m_inst != null)
            {
                bool onKeyframe = m_inst.IsOnKeyframe(m_curFrame);

                for (int x = 0; x < m_menuItems.Count; x++)
                {
                    if (!onKeyframe)
                    {
                        // The first letter acts as a state check: an entry already reading "Add…"
                        // is not relabelled again, and one reading "Modify…" is only changed back
                        // once the frame is on a keyframe.
                        if (m_menuItems[x].ActivationAction == new MenuAction(KeyTool) && m_menuItems[x].Text[0] == 'M')
                        {
                            m_menuItems[x].Text = "Add Keyframe";
                        }
                    }
                    else
                    {
                        if (m_menuItems[x].ActivationAction == new MenuAction(KeyTool) && m_menuItems[x].Text[0] == 'A')
                        {
                            m_menuItems[x].Text = "Modify Keyframe";
                        }
                    }

                    if (!onKeyframe)
                    {
                        // Swaps both the callback and the label, so activating the entry
                        // afterwards does what its new text says.
                        if (m_menuItems[x].ActivationAction == new MenuAction(EraseKeyframe))
                        {
                            m_menuItems[x].ActivationAction = new MenuAction(MoveToKeyframe);
                            m_menuItems[x].Text = "Go To Nearest Keyframe";
                        }
                    }
                    else
                    {
                        if (m_menuItems[x].ActivationAction == new MenuAction(MoveToKeyframe))
                        {
                            m_menuItems[x].ActivationAction = new MenuAction(EraseKeyframe);
                            m_menuItems[x].Text = "Erase Prop Keyframe";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only list entries and the delete confirmation are updated. The time setter and edit
        /// menus get no Update call from here.
        /// </summary>
        public void Update(TimeTracker gameTime)
        {
            if (m_DeleteConfirm != null)
            {
                m_DeleteConfirm.Update(gameTime);
                return;
            }
            if (m_timeSetter != null)
            {
                // don't update the updateables.
                return;
            }
            else if (m_activeMenu != null)
            {
                return;
            }
            else
            {
                for (int i = 0; i < m_menuItems.Count; i++)
                {
                    this.m_menuItems[i].Update(gameTime);
                }
            }
        }
    }
}
