using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// Animations an avatar can play. Scene files store the number, so the order is fixed and new
    /// values may only be added at the end.
    /// </summary>
    public enum AnimationType : byte
    {
        Wait,
        SwingTennisForehand,
        Base_StandingIdle1_0,
        Dance_Sway,
        GestureTipHat,
        JumpAngled2,
        JumpRope,
        JumpStand,
        Lying_OnBackIdle,
        Sitting_OnFloorIdle,
        Sitting_OnChairIdle,
        Sitting_OnGroundIdle,
        SwingGolfDriveLoop,
        SwingBaseballLoop,
        SwingTennisBackhandLoop,
        SwingTennisVolleyBackhandLoop,
        SwingTennisVolleyForehandLoop,
        SwingTennisForehandLoop,
        WalkingForwardAngled,
        WalkingBackwardAngled,
        WalkingStrafeLeft,
        WalkingStrafeRight,
        UpperBody_Chopping01_0,
        UpperBody_WavingLow_0,
        UpperBody_WavingHigh_1,
        UpperBody_RaisingArms_2,
        UpperBody_ThrowingLow_0,
        BeatBoxLoop,
        UpperBody_ThrowingHigh_1,
    }

    /// <summary>
    /// One avatar with its look, renderer and a looping animation. The animation clips are missing
    /// art, so every clip is the skeleton's bind pose; the animation clock still runs and loops.
    /// </summary>
    public class AnimatedAvatarHandler
    {
        // Bones in the avatar skeleton
        private const int BoneCount = 71;
        // Length of one loop of a clip
        private const double ClipLengthMs = 4000.0;
        private GraphicsDevice m_device;
        private AvatarDescription m_description;
        private AvatarRenderer m_renderer;
        private AnimationType m_animType;
        private double m_animTimeMs;
        private List<Matrix> m_clipPose;
        private IList<Matrix> m_drawPose;

        /// <summary>
        /// Avatar handler with no avatar loaded yet
        /// </summary>
        public AnimatedAvatarHandler()
        {
            // Identity bone transforms are the bind pose.
            m_clipPose = new List<Matrix>();
            for (int i = 0; i < BoneCount; i++)
            {
                m_clipPose.Add(Matrix.Identity);
            }
            m_drawPose = m_clipPose;
        }

        /// <summary>
        /// Take the graphics device the renderer draws with
        /// </summary>
        /// <param name="content"></param>
        public void LoadContent(ContentManager content)
        {
            m_device = ((IGraphicsDeviceService)content.ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
        }

        /// <summary>
        /// Load the avatar of a profile, or a new random avatar for null
        /// </summary>
        /// <param name="gamer"></param>
        public void LoadAvatar(SignedInGamer gamer)
        {
            SetDescription(gamer == null ? AvatarDescription.CreateRandom() : AvatarDescription.FromGamer(gamer));
        }

        /// <summary>
        /// Load an avatar from saved description bytes
        /// </summary>
        /// <param name="avatarDescription"></param>
        public void LoadAvatar(byte[] avatarDescription)
        {
            SetDescription(new AvatarDescription(avatarDescription));
        }

        /// <summary>
        /// Use a description and make its renderer
        /// </summary>
        private void SetDescription(AvatarDescription description)
        {
            if (m_renderer != null)
            {
                m_renderer.Dispose();
            }
            m_description = description;
            m_renderer = new AvatarRenderer(description, m_device);
        }

        /// <summary>
        /// Start an animation from its beginning
        /// </summary>
        /// <param name="type"></param>
        public void PlayAnimation(AnimationType type)
        {
            m_animType = type;
            m_animTimeMs = 0.0;
        }

        /// <summary>
        /// Animation playing
        /// </summary>
        public AnimationType AnimType
        {
            get
            {
                return m_animType;
            }
        }

        /// <summary>
        /// Look of the loaded avatar (null before one is loaded)
        /// </summary>
        public AvatarDescription Description
        {
            get
            {
                return m_description;
            }
        }

        /// <summary>
        /// Renderer of the loaded avatar (null before one is loaded)
        /// </summary>
        public AvatarRenderer Renderer
        {
            get
            {
                return m_renderer;
            }
        }

        /// <summary>
        /// Bone transforms of the animation at its current time
        /// </summary>
        public IList<Matrix> Pose
        {
            get
            {
                return m_clipPose;
            }
        }

        /// <summary>
        /// Bone transforms to draw with
        /// </summary>
        /// <param name="pose"></param>
        public void SetPose(IList<Matrix> pose)
        {
            m_drawPose = pose;
        }

        /// <summary>
        /// Where the avatar stands
        /// </summary>
        public Matrix World { get; set; }

        /// <summary>
        /// Camera view
        /// </summary>
        public Matrix View { get; set; }

        /// <summary>
        /// Camera projection
        /// </summary>
        public Matrix Projection { get; set; }

        /// <summary>
        /// Advance the animation by elapsed time, looping at the clip end
        /// </summary>
        /// <param name="elapsed"></param>
        public void Update(TimeSpan elapsed)
        {
            m_animTimeMs = (m_animTimeMs + elapsed.TotalMilliseconds) % ClipLengthMs;
        }

        /// <summary>
        /// Set the animation to a time since it started, looping at the clip end
        /// </summary>
        /// <param name="animationTimeMs"></param>
        public void Update(int animationTimeMs)
        {
            m_animTimeMs = (animationTimeMs % ClipLengthMs + ClipLengthMs) % ClipLengthMs;
        }

        /// <summary>
        /// Draw the avatar in the pose last set
        /// </summary>
        public void Draw()
        {
            if (m_renderer != null)
            {
                m_renderer.World = World;
                m_renderer.View = View;
                m_renderer.Projection = Projection;
                m_renderer.Draw(m_drawPose);
            }
        }
    }
}
