/*
 * Lets a player preview an avatar and hand it to the scene editor. The player can switch between
 * their own avatar, a load made with a null gamer (labelled Random Avatar) and earlier used avatar
 * descriptions, and can cycle through a fixed list of animations. The constructor loads the
 * player's avatar and builds the button tooltips. Update advances the animation and refreshes the
 * cached description bytes, and Draw renders tooltips, backdrop and avatar. HandleInput swaps
 * avatars or animations; on confirm or cancel it pops this screen and restores the backdrop state.
 */
namespace Screens
{
    using System;
    using System.Collections.Generic;
    using CustomAvatarAnimation;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using PixelAnimator3d;
    using Menu.Tools;
    using Renderer;

    public class AvatarSelector : Screen
    {
        /// <summary>
        /// Editor that receives the chosen avatar through AddPropInstance when the player confirms.
        /// </summary>
        private SceneEditor m_screen;
        /// <summary>
        /// Backdrop passed in by the caller; it is drawn and updated here and has RestoreState
        /// called whenever this screen pops.
        /// </summary>
        private BackdropCubes m_cubes;
        /// <summary>
        /// Description bytes of the avatar currently shown. Update refreshes them whenever the
        /// handler exposes a description, so they follow each LoadAvatar once the new description
        /// is present, and they stay null until one is seen.
        /// </summary>
        private byte[] avatarDescript;
        /// <summary>
        /// Earlier avatar descriptions cycled with the D-pad; when the list is empty, the D-pad
        /// hint and D-pad handling are both skipped.
        /// </summary>
        private List<byte[]> m_usedAvatars;
        /// <summary>
        /// Position in m_usedAvatars. It starts at 0, so the first DPadRight shows index 1, or
        /// index 0 again when the list holds one entry.
        /// </summary>
        private int m_iUsedIndex;
        private AnimatedAvatarHandler m_ava;
        /// <summary>
        /// Reusable buffer that Draw refills each frame with a copy of the handler's pose.
        /// </summary>
        private List<Matrix> m_pose;
        private AnimationType m_animType;
        private int m_iAnimIndex;
        /// <summary>
        /// Animations cycled with the shoulder buttons; entry 0 is the one played first.
        /// </summary>
        private List<AnimationType> m_animOrder;
        private Menu.MenuContainer m_toolTips;
        public AvatarSelector(Microsoft.Xna.Framework.Graphics.GraphicsDevice gd, SceneEditor screen, BackdropCubes cubes, List<byte[]> usedAvatars) : base(false, false, false)
        {
            m_animOrder = new List<AnimationType>();
            m_animOrder.Add(AnimationType.SwingTennisForehand);
            m_animOrder.Add(AnimationType.Base_StandingIdle1_0);
            m_animOrder.Add(AnimationType.Dance_Sway);
            m_animOrder.Add(AnimationType.GestureTipHat);
            m_animOrder.Add(AnimationType.JumpAngled2);
            m_animOrder.Add(AnimationType.JumpRope);
            m_animOrder.Add(AnimationType.JumpStand);
            m_animOrder.Add(AnimationType.Lying_OnBackIdle);
            m_animOrder.Add(AnimationType.Sitting_OnFloorIdle);
            m_animOrder.Add(AnimationType.Sitting_OnChairIdle);
            m_animOrder.Add(AnimationType.Sitting_OnGroundIdle);
            m_animOrder.Add(AnimationType.SwingGolfDriveLoop);
            m_animOrder.Add(AnimationType.SwingBaseballLoop);
            m_animOrder.Add(AnimationType.SwingTennisBackhandLoop);
            m_animOrder.Add(AnimationType.SwingTennisVolleyBackhandLoop);
            m_animOrder.Add(AnimationType.SwingTennisVolleyForehandLoop);
            m_animOrder.Add(AnimationType.SwingTennisForehandLoop);
            m_animOrder.Add(AnimationType.WalkingForwardAngled);
            m_animOrder.Add(AnimationType.WalkingBackwardAngled);
            m_animOrder.Add(AnimationType.WalkingStrafeLeft);
            m_animOrder.Add(AnimationType.WalkingStrafeRight);
            m_animOrder.Add(AnimationType.UpperBody_Chopping01_0);
            m_animOrder.Add(AnimationType.UpperBody_WavingLow_0);
            m_animOrder.Add(AnimationType.UpperBody_WavingHigh_1);
            m_animOrder.Add(AnimationType.UpperBody_RaisingArms_2);
            m_animOrder.Add(AnimationType.UpperBody_ThrowingLow_0);
            m_animOrder.Add(AnimationType.BeatBoxLoop);
            m_animOrder.Add(AnimationType.UpperBody_ThrowingHigh_1);
            
            m_screen = screen;
            m_cubes = cubes;
            m_ava = new AnimatedAvatarHandler();
            m_ava.LoadContent(SceneRenderer.GetContentManager());
            // The gamer is looked up through the player index mapped from the active menu index,
            // the same lookup the X button repeats in HandleInput.
            m_ava.LoadAvatar(Gamer.SignedInGamers[ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex)]);
            m_iAnimIndex = 0;
            m_animType = m_animOrder[m_iAnimIndex];
            m_ava.PlayAnimation(m_animType);

            // Description can be null right after loading, so the bytes are copied only when
            // present; Update keeps checking each frame.
            if (m_ava.Description != null)
            {
                avatarDescript = m_ava.Description.Description;
            }
            m_pose = new List<Matrix>();
            m_iUsedIndex = 0;
            m_usedAvatars = usedAvatars;

            m_toolTips = new Menu.MenuContainer("Select Avatar");
            // These tooltips use DoNone as their action, so they only show button hints; the real
            // button handling lives in HandleInput.
            m_toolTips.AddItem(new Menu.Tools.GenericAcivator(Microsoft.Xna.Framework.Input.Buttons.A, DoNone, "Use Avatar", PixelAnimator3d.BUTTON_TYPES.A));
            m_toolTips.AddItem(new Menu.Tools.GenericAcivator(Microsoft.Xna.Framework.Input.Buttons.X, DoNone, "Player Avatar", PixelAnimator3d.BUTTON_TYPES.X));
            m_toolTips.AddItem(new Menu.Tools.GenericAcivator(Microsoft.Xna.Framework.Input.Buttons.Y, DoNone, "Random Avatar", PixelAnimator3d.BUTTON_TYPES.Y));
            // The D-pad hint appears only when used avatars exist, matching the guard around D-pad
            // handling in HandleInput.
            if (m_usedAvatars.Count > 0)
            {
                m_toolTips.AddItem(new Menu.Tools.GenericAcivator(Microsoft.Xna.Framework.Input.Buttons.DPadLeft, DoNone, "Prev Used Avatars", PixelAnimator3d.BUTTON_TYPES.DPAD_LR));
            }

            // One tooltip shows both shoulder buttons under the single "Change animation" label.
            GenericAcivator ga = new GenericAcivator(Microsoft.Xna.Framework.Input.Buttons.LeftShoulder, DoNone, "Change animation", PixelAnimator3d.BUTTON_TYPES.LB);
            ga.AddButton(Microsoft.Xna.Framework.Input.Buttons.RightShoulder, DoNone, PixelAnimator3d.BUTTON_TYPES.RB);

            m_toolTips.AddItem(ga);
            m_toolTips.AddItem(new Menu.Tools.GenericAcivator(Microsoft.Xna.Framework.Input.Buttons.B, DoNone, "Cancel", PixelAnimator3d.BUTTON_TYPES.B));
            m_toolTips.SetRenderScale();
        }
        
        public void DoNone()
        {
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_toolTips.Draw(gameTime); 
            m_cubes.Draw(gameTime);

            // The handler's current pose is copied into the buffer and fed back through SetPose
            // before drawing.
            m_pose.Clear();
            for (int i = 0; i < m_ava.Pose.Count; ++i)
            {
                m_pose.Add(m_ava.Pose[i]);
            }

            m_ava.SetPose(m_pose);
            if (m_ava.Renderer != null)
            {
                // The translation is applied before the scale, so the avatar's origin lands at (0,
                // -0.3, 0.06) and the model is drawn at 30% size.
                m_ava.World = Matrix.CreateTranslation(0f, -1f, 0.2f) * Matrix.CreateScale(0.3f);
                // The camera sits one unit back on negative Z and looks at the origin; the
                // projection uses a 45 degree field of view with a near plane of 0.5.
                m_ava.View = Matrix.CreateLookAt(new Vector3(0, 0, -1f), Vector3.Zero, Vector3.Up);
                m_ava.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, SceneRenderer.GetGraphicsDevice().Viewport.AspectRatio, 0.5f, 10000);
            }
            m_ava.Draw();
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // Confirm pops this screen, restores the backdrop, then adds a prop built from the
            // cached description bytes and the animation the handler reports as playing.
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                ScreenStorage.PopScreen("");
                m_cubes.RestoreState();
                m_screen.AddPropInstance(avatarDescript, m_ava.AnimType);
            }

            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.X))
            {
                m_ava.LoadAvatar(Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex)]);
            }

            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.Y))
            {
                m_ava.LoadAvatar((SignedInGamer)null);
            }

            if (m_usedAvatars.Count > 0)
            {
                if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.DPadRight))
                {
                    // Wraps forward: with three used avatars, index 2 moves to 3, which resets to
                    // 0.
                    ++m_iUsedIndex;
                    if (m_iUsedIndex >= m_usedAvatars.Count)
                    {
                        m_iUsedIndex = 0;
                    }

                    m_ava.LoadAvatar(m_usedAvatars[m_iUsedIndex]);
                }

                if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.DPadLeft))
                {
                    // Wraps backward: from index 0 with three entries, -1 becomes 2.
                    --m_iUsedIndex;
                    if (m_iUsedIndex < 0)
                    {
                        m_iUsedIndex = m_usedAvatars.Count - 1;
                    }

                    m_ava.LoadAvatar(m_usedAvatars[m_iUsedIndex]);
                }
            }

            // Because of the else-if, LB wins when both shoulders are pressed in the same frame.
            // From index 0, LB wraps to the last of the 28 entries, index 27.
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.LeftShoulder))
            {
                --m_iAnimIndex;
                if (m_iAnimIndex < 0)
                {
                    m_iAnimIndex = m_animOrder.Count - 1;
                }

                m_animType = m_animOrder[m_iAnimIndex];
                m_ava.PlayAnimation(m_animType);
            }
            else if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.RightShoulder))
            {
                ++m_iAnimIndex;
                if (m_iAnimIndex >= m_animOrder.Count)
                {
                    m_iAnimIndex = 0;
                }

                m_animType = m_animOrder[m_iAnimIndex];
                m_ava.PlayAnimation(m_animType);
            }

            // Cancel leaves without adding anything to the editor.
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.B) || ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
            {
                ScreenStorage.PopScreen("");
                m_cubes.RestoreState();
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            m_cubes.Update(gameTime);
            m_ava.Update(gameTime.GameTime.ElapsedGameTime);
            if (m_ava.Description != null)
            {
                avatarDescript = m_ava.Description.Description;
            }
        }
    }
}
