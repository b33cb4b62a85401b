using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using CustomAvatarAnimation;
using Networking;
using Renderer;
using Screens;

namespace PixelAnimator3d
{
    /// <summary>
    /// This is the main type for our game
    /// </summary>
    public class Game1 : Game
    {
		/// <summary>
		/// Set by the constructor so static helpers such as ExitGame can reach the single running
		/// instance; it stays null until a Game1 has been constructed.
		/// </summary>
		private static Game1 game;


        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        TimeTracker m_updateTime;
        TimeTracker m_drawTime;

        public Game1()
        {
			game = this;

            graphics = new GraphicsDeviceManager(this);
            this.Content.RootDirectory = "Content";

            Components.Add(new GamerServicesComponent(this));
            // Vsync is a request the device may not grant. Multisampling stays off: where it cannot be
            // granted (Xvfb), MonoGame fails to create the device instead of falling back as XNA did.
            graphics.PreferMultiSampling = false;
            graphics.SynchronizeWithVerticalRetrace = true;
            // XNA took the HiDef profile (32-bit indices, instancing) from the project; MonoGame needs it set here.
            graphics.GraphicsProfile = GraphicsProfile.HiDef;
            // Variable time step: Update runs once per frame, so timers below must scale by
            // elapsed time rather than count frames.
            this.IsFixedTimeStep = false;

            
            
            
			// Widescreen adapters get 1280x720 (16:9); others get 1024x768 (4:3).
			if (GraphicsAdapter.DefaultAdapter.IsWideScreen)
            {
                graphics.PreferredBackBufferHeight = 720;
                graphics.PreferredBackBufferWidth = 1280;
            }
            else
            {
                graphics.PreferredBackBufferHeight = 768;
                graphics.PreferredBackBufferWidth = 1024;
            }
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Components added in the constructor, including the gamer services component, are
            // initialized here.
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {

            m_updateTime = new TimeTracker();
            m_drawTime = new TimeTracker();

		    Effect instancedEffect = Content.Load<Effect>("InstancedModel");

            // Textures and the shared effect are set up before anything that may request sprites,
            // such as the start screen created below.
            TextureContainer.Initialize(GraphicsDevice,Content);
            Primitives3D.GeometricPrimitive.InitEffect(instancedEffect);



            IsMouseVisible = true;
            RandomGen.Init();
            ControlManager.Initialize();
            SceneRenderer.Initialize(this.GraphicsDevice,this.Content);
            SoundManager.Initialize(this.Content);
            ScreenStorage.Initialize(this);
            NetworkHandler.Init();

            RandomGen.Init();
			
            ParticleManager.Initialize();
            SaveManager.InitLoad();
            new StartScreen(this.GraphicsDevice);
            // Runs after SaveManager.InitLoad, because it reads the saved BuildMusic setting.
            PlayAmbientTrack();

            CustomAvatarAnimation.AnimatedAvatarHandler handler = new CustomAvatarAnimation.AnimatedAvatarHandler();
            handler.LoadContent(Content);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            
        }

		
		
        public static bool CanStartSession()
        {
			
			// True when at least one local profile is signed in.
			return Gamer.SignedInGamers.Count>0;
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            m_updateTime.Update(gameTime);



			// Always runs, even while the Guide overlay is shown, and receives the Guide state.
			MusicPlayer.Mp3MusicPlayer. Update(m_updateTime, Guide.IsVisible);
            
            
            


            // Input and scene updates are skipped while the Guide overlay is open.
            if (!Guide.IsVisible)
            {
                SceneRenderer.Update(m_updateTime);
                ControlManager.UpdateInput(gameTime);
                ScreenStorage.HandleInput(m_updateTime);
            }
            // A networked session keeps updating screens and sound under the Guide so it stays in
            // step with other players.
            if (!Guide.IsVisible || NetworkHandler.IsNetworked)
            {
                ScreenStorage.Update(m_updateTime);
                SoundManager.Update(m_updateTime);
            }

            base.Update(gameTime);
        }

        public void DrawComponentsStart(TimeTracker gameTime)
        {
            ScreenStorage.Draw(gameTime);
        }

        public void DrawComponentsEnd(TimeTracker gameTime)
        {
        
        
        
            SceneRenderer.SetEffect(SceneRenderer.GetEffectMode());

            // The scene is rendered after its effect mode is applied, and particles are drawn
            // before EndRendering so they join the same pass.
            SceneRenderer.RenderScene();

            //Draw particles
        
             ParticleManager.Draw( gameTime);
            SceneRenderer.EndRendering();

            
            SceneRenderer.MoveCamera(SceneRenderer.GetCameraPosition(), 0, 1);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {     m_drawTime.Update(gameTime);

            GraphicsDevice.Clear(Color.White);
            DrawComponentsStart(m_drawTime);
			DrawComponentsEnd(m_drawTime);
            base.Draw(gameTime);
        }

        public static void ExitGame()
        {
            game.Exit();
        }

        /// <summary>
        /// Opens the marketplace only for a controller whose profile is signed in to Live and may
        /// purchase content; otherwise an error screen is shown.
        /// </summary>
        public static void ShowPurchaseScreen(int controlIndex)
        {
            PlayerIndex id = ControlManager.GetPlayerIndex(controlIndex);

            SignedInGamer player = null;

            // When no signed-in gamer uses this controller, player stays null and the error path
            // below runs.
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == id)
                {
                    player = gamer;
                }
            }

            if (player == null || !player.IsSignedInToLive ||
                !player.Privileges.AllowPurchaseContent)
            {
                new GenericErrScreen(controlIndex,"The controller you are trying\nto use is not using an account\nthat can purchase XBox Indie Games.\nPlease use an XBox Live account\ncapable of purchasing content.");
                return;
            }

            Guide.ShowMarketplace(id);
        }

        public static void PlayAmbientTrack()
        {
            // Starts the ambient track when the saved setting allows music; otherwise any playing
            // track is paused.
            if (SaveManager.BuildMusic)
            {
                
                
                    MusicPlayer.Mp3MusicPlayer.Initialize(
						    "music/incompetech/At Rest", true, true);
                
                    

                   
            }
            else
            {
               
                   MusicPlayer.Mp3MusicPlayer.Pause();
            }
        }

        public static bool IsTrial()
        {
            return Guide.IsTrialMode;
        }

        private static bool isTrial = true;
    }
}
