/*
 * Runs the prop editor screen: the constructor fills a WorldBuildController with the frames of a
 * saved or sample prop, or with a default frame. Each tick, input and drawing go to whichever
 * layer is on top. An open pause menu takes all input. Otherwise an open instruction panel
 * replaces the controller for both input and drawing. AddShape, UpdateShape and EraseShape set the
 * two meshes drawn here, one for the whole model and one for the selection. Saving has two steps:
 * Save stores the writer and opens a loading screen, which is handed RealSave as its action.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Renderer;
using SceneComponents;
using WorldBuilder;
using Renderer3D;
using Primitives3D;
using Microsoft.Xna.Framework.Input;
using PixelAnimator3d;
using System.IO;

namespace Screens
{
    public class ComponentEditor : Screen
    {
        GridRenderHandler m_gridRenderer;
        CameraController m_camControl;
        GraphicsDevice device;
        WorldBuilder.WorldBuildController m_BuildController;
        InvertedCube m_area;
        PauseMenu m_pause;

        /// <summary>
        /// m_folderName stays null when the prop came from the sample folder or from no file, so
        /// FolderIndex then finds no match and returns -1.
        /// </summary>
        string m_propName;
        int m_iFolderIndex;
        string m_folderName;

        /// <summary>
        /// Mesh for the whole model, drawn at identity; null means Draw skips it.
        /// </summary>
        ProcessedCubeShape m_drawShape;
        /// <summary>
        /// Mesh for the current selection, placed by the controller's SelectedWorldMatrix; null
        /// means Draw skips it.
        /// </summary>
        ProcessedCubeShape m_selectedDrawShape;
        /// <summary>
        /// While non-null, the panel takes over drawing and input from the build controller.
        /// </summary>
        InstructionPanel m_panel;

        BackdropCubes m_back = null;
        /// <summary>
        /// Writer held between Save and RealSave; null at any other time.
        /// </summary>
        BinaryWriter m_writer;

        public ComponentEditor(GraphicsDevice gd, string filename, int folder)
            : base(false, false, false)
        {
            m_panel = null;

            device = gd;
            m_drawShape = null;
            m_selectedDrawShape = null;
            m_camControl = new CameraController();
            // Subtracting LookVec makes the first look-at target, CamPos plus LookVec in Draw,
            // land exactly on (32, 10, 32).
            m_camControl.CamPos = new Vector3(32, 10, 32) - m_camControl.LookVec;
            m_gridRenderer = new GridRenderHandler(device);
            m_BuildController = new WorldBuilder.WorldBuildController(m_camControl, this, m_gridRenderer);

            m_propName = filename;
            m_iFolderIndex = folder;

            // An empty filename starts a new prop from the controller's default frame instead of
            // reading anything.
            if (filename.Length > 0)
            {
                BinaryReader reader;
                // A folder index inside SaveManager.Folders reads from the save area; any higher
                // index reads from the Sample Props directory, which is what LoadPropScreen passes
                // for its sample entry.
                if (SaveManager.Folders.Count > folder)
                {
                    reader = SaveManager.GetPropReader(filename, folder);
                    m_folderName = SaveManager.Folders[folder];
                }
                else
                {
                    var streamReader = new StreamReader("Sample Props/"+ filename);
                    reader = new BinaryReader(streamReader.BaseStream);
                    // Clearing the name means a pause menu opened later gets an empty name rather
                    // than the sample's file name.
                    m_propName = "";
                }
                
                AnimComponent comp = new AnimComponent(reader, false, false);
                // The reader is closed right after construction, so AnimComponent has to take
                // everything it needs from the stream in its constructor.
                reader.Close();

                for (int i = 0; i < comp.Frames.Count; i++)
                {
                    m_BuildController.AddFrame(comp.Frames[i]);
                }
                m_BuildController.RemoveFrame();
                m_BuildController.FrameSpeed = comp.FrameWaitTime;
            }
            else
            {
                m_BuildController.LoadDefaultFrame();
            }
            m_area = new InvertedCube(gd, 1, 32);
            m_pause = null;
            // LoadDefaultVis runs last so the shared lighting settings are in place before the
            // first draw.
            LoadDefaultVis();
        }

        public InstructionPanel CreatePanel()
        {
            // The panel's escape action is ClearPanel, so dismissing it nulls m_panel and hands
            // input and drawing back to the controller.
            m_panel = new InstructionPanel(new MenuAction(ClearPanel));
            return m_panel;
        }

        public void ClearPanel()
        {
            m_panel = null;
        }

        /// <summary>
        /// Writes static settings on SceneRenderer and GeometricPrimitive, so they stay in force
        /// for everything drawn afterward until something else changes them.
        /// </summary>
        public void LoadDefaultVis()
        {
            Renderer.SceneRenderer.ClearColor = Color.LightGray;
            GeometricPrimitive.AmbientColor = Color.Gray;
            GeometricPrimitive.DiffusePower = 7;
            GeometricPrimitive.SpecularPow = 30;
            GeometricPrimitive.SpecularIntensity = 2;
            GeometricPrimitive.RenderStyle = (int)Primitives3D.RenderStyle.WalkWay;
            // Averages the two colour vectors: Gray is about 0.5 per channel and White is 1,
            // giving a light colour near 0.75 per channel.
            GeometricPrimitive.LightColor = new Color((Color.Gray.ToVector3() + Color.White.ToVector3()) / 2);
        }

        public override void Draw(TimeTracker gameTime)
        {
            // Draw the actual game entities
            Vector3 target = m_camControl.CamPos + m_camControl.LookVec;
            Matrix view = Matrix.CreateLookAt(m_camControl.CamPos, target, Vector3.Up);
            Matrix camProj = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), device.Viewport.AspectRatio, 1, 10000f);

            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;

            if (m_drawShape != null)
            {
                m_drawShape.Draw(Matrix.Identity, view, camProj, 1, m_camControl.CamPos);
            }

            if (m_selectedDrawShape != null)
            {
                // The selection mesh is enlarged by 0.2% and then placed by the controller's
                // selection matrix, while the model mesh uses identity.
                m_selectedDrawShape.Draw(Matrix.CreateScale(1.002f) * m_BuildController.SelectedWorldMatrix, view, camProj, 1, m_camControl.CamPos);
            }

            m_area.Draw(Matrix.CreateScale(64f)  * Matrix.CreateTranslation(31.5f, 31.5f, 31.5f), view, camProj, Color.LightGray, 50, m_camControl.CamPos);

            // Panel and controller are never drawn together; the pause menu is drawn last so it
            // lies on top of either.
            if (m_panel == null)
            {
                m_BuildController.Draw(gameTime, view, camProj);
            }
            else
            {
                m_panel.Draw(gameTime);
            }

            if (m_pause != null)
            {
                m_pause.Draw(gameTime);
            }
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // An open pause menu swallows all input for the frame, so neither the panel nor the
            // controller sees a press.
            if (m_pause != null)
            {
                m_pause.HandleInput(gameTime);
                return;
            }
            if (m_panel == null)
            {
                m_BuildController.HandleInput(gameTime);
                // Start opens the pause menu only when no panel is open, and only after the
                // controller has already handled this frame's input.
                if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex))
                {
                    m_pause = new PauseMenu(this, m_propName, m_iFolderIndex);
                }
            }
            else
            {
                m_panel.HandleInput(gameTime);
            }
        }

        public void SetPropName(string name, int folder)
        {
            m_propName = name;
            m_iFolderIndex = folder;
            // Caches the name that FolderIndex searches for; an index outside SaveManager.Folders
            // throws ArgumentOutOfRangeException here.
            m_folderName = SaveManager.Folders[folder];
        }

        /// <summary>
        /// The name the model was last saved or loaded under.
        /// </summary>
        public string PropName
        {
            get
            {
                return m_propName;
            }
        }

        /// <summary>
        /// Where the model's folder is now in SaveManager.Folders. The folder is held by name,
        /// because a new folder moves every other one along.
        /// </summary>
        public int FolderIndex
        {
            get
            {
                return SaveManager.Folders.IndexOf(m_folderName);
            }
        }

        /// <summary>
        /// Only stores the writer and shows a loading screen; the actual writing happens in
        /// RealSave, the action handed to that screen.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            m_back = new BackdropCubes(SceneRenderer.GetGraphicsDevice());
            m_writer = writer;
            new LoadingTextScreen(m_back, new MenuAction(RealSave), "Saving");
        }

        public void RealSave()
        {

            // Needs a prior Save, since m_writer is null otherwise; the writer is closed and
            // cleared here, so each Save pairs with one RealSave.
            m_BuildController.Save(m_writer);
            m_writer.Close();
            m_writer = null;
            // Restores the backdrop created in Save.
            m_back.RestoreState();
        }

        public void Exit()
        {
            // Pops this screen before creating a menu screen with its own new backdrop.
            ScreenStorage.PopScreen("");
            new MenuScreen(device, new BackdropCubes(device));
        }

        public override void Update(TimeTracker gameTime)
        {
            if(m_pause != null)
            {
                m_pause.Update(gameTime);
            }

            // The controller keeps updating while the pause menu is open; only input is blocked.
            m_BuildController.Update(gameTime);
        }

        public void Unpause()
        {
            m_pause = null;
        }

        public void SpawnPreview()
        {
            // Hands the controller's current frame list and frame speed to a separate previewer.
            new PropPreviewer(device, m_BuildController.Frames, m_BuildController.FrameSpeed);
        }

        public override void OnRegainFocus(string applicatorInfo)
        {

            
        }

        /// <summary>
        /// EraseShape, AddShape and UpdateShape share the selectedShape flag: true targets the
        /// selection mesh and false targets the model mesh.
        /// </summary>
        public void EraseShape(ShapeHoldingBigBox s, bool selectedShape)
        {
            m_gridRenderer.RemoveExtraBox(s);
            if (selectedShape)
            {
                m_selectedDrawShape = null;
            }
            else
            {
                m_drawShape = null;
            }
        }

        public void AddShape(ShapeHoldingBigBox s, bool selectedShape)
        {
            // Registers the box with the grid renderer before building its mesh.
            m_gridRenderer.AddExtraBox(s);

            UpdateShape(s, selectedShape);
        }

        public void UpdateShape(ShapeHoldingBigBox s, bool selectedShape)
        {
            ProcessedCubeShape mesh;
            // Only a non-null, non-empty shape gets a mesh; otherwise the chosen slot is set to
            // null and Draw skips it.
            if (s != null && !s.Empty)
            {
                mesh = new ProcessedCubeShape(device, s);
            }
            else
            {
                mesh = null;
            }

            if (selectedShape)
            {
                m_selectedDrawShape = mesh;
            }
            else
            {
                m_drawShape = mesh;
            }
        }

        public GraphicsDevice GraphicsDevice
        {
            get
            {
                return device;
            }
        }

        public float FrameSpeed
        {
            get
            {
                return m_BuildController.FrameSpeed;
            }
            set
            {
                m_BuildController.FrameSpeed = value;
            }
        }
        public WorldBuilder.WorldBuildController Controller
        {
            get
            {
                return m_BuildController;
            }
        }

        public bool IsPaused
        {
            get
            {
                return m_pause != null;
            }
        }
    }
}
