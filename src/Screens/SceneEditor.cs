/*
 * Runs a scene editor screen: a timeline of animated props and avatars that the user flies a free
 * camera around, picks by casting a ray along the view, edits through a build controller, and
 * plays back with credits and music. Scenes are read from and written to one binary layout:
 * version, end time, a list of required prop files, the camera block, the instances, then lighting
 * and music. Prop data is cached per folder and file, so instances of the same prop share one
 * AnimComponent until the last one is removed. Input and drawing go to the first active overlay in
 * the order pause menu, help panel, build controller, camera editor, and otherwise to free camera
 * movement and selection. Lighting values are static and shared with every screen that renders
 * through GeometricPrimitive and SceneRenderer.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Networking;
using PixelAnimator3d;
using Renderer;
using Menu;
using Renderer3D;
using Primitives3D;
using SceneComponents;
using MusicPlayer;
using CustomAvatarAnimation;

namespace Screens
{
    /// <summary>
    /// Screen that owns the scene's instances, camera, timeline and overlays, and switches between
    /// edit mode and playback through m_bPlayback.
    /// </summary>
    public class SceneEditor : Screen
    {  // Yeaaah this is gonna be a biggun
        /// <summary>
        /// Instances in load and add order; Save writes them in this order, and picking uses
        /// indices into this list.
        /// </summary>
        List<AnimComponentInstance> m_instances;
        /// <summary>
        /// The same instances re-sorted every Draw by distance from the camera; AddPropInstance and
        /// RemoveInstance update it alongside m_instances so the two lists hold the same items.
        /// </summary>
        List<AnimComponentInstance> m_instancesSorted;
        /// <summary>
        /// Current scene time in milliseconds that instances are posed at; in edit mode Update
        /// copies it from m_vis.CurTime every frame.
        /// </summary>
        int m_iSceneTimer;
        
        CameraController m_cam;
        /// <summary>
        /// Length the look vector is reset to in TiltCamera and after playback; because movement
        /// scales with the look vector's length, this also sets the free camera's speed.
        /// </summary>
        int CAM_DIST = 30;

        Microsoft.Xna.Framework.Graphics.GraphicsDevice m_device;
        GridRenderHandler m_grid;
        /// <summary>
        /// While non-null, this controller receives all input, updates and drawing; ClearController
        /// releases it.
        /// </summary>
        SceneBuildController m_controller;

        /// <summary>
        /// Cursor sprite drawn in edit mode whenever the pause menu is closed.
        /// </summary>
        SpriteInstance m_center;

        /// <summary>
        /// Pause menu, or null when not paused.
        /// </summary>
        SceneBuildPauseMenu m_pause;
        /// <summary>
        /// True while the scene plays; PlayScene sets it, and pressing Start or reaching EndTime
        /// clears it.
        /// </summary>
        bool m_bPlayback;

        /// <summary>
        /// Timeline whose CurTime is the edit time and whose MaxTime backs the EndTime property.
        /// </summary>
        TimeLineVisualizer m_vis;

        /// <summary>
        /// Button hint menu; the order of AddItem in ActivateControls fixes the indices that
        /// UpdateControls enables and disables.
        /// </summary>
        MenuContainer m_controls;

        /// <summary>
        /// Controller for the camera keyframes; it reads and writes its own block of the scene
        /// file.
        /// </summary>
        SceneCameraController m_cameraController;

        /// <summary>
        /// Multiplier applied to stick input for both forward travel and strafing.
        /// </summary>
        float m_camSpeed = 2.5f;

        /// <summary>
        /// Cache keyed by folder tag, then file name; GetAnimComponent and
        /// GetAnimComponentOnlineSet fill it, and RemoveInstance drops entries that no instance
        /// uses any more.
        /// </summary>
        Dictionary<string, Dictionary<string, AnimComponent>> m_propDictionary;
        /// <summary>
        /// Name passed to the pause menu and shown in the credits; it stays empty for scenes read
        /// from a stream supplied by the caller.
        /// </summary>
        string m_sceneName;

        /// <summary>
        /// Comparer used to sort m_instancesSorted; it measures against the static
        /// CamDistanceComparer.CamPos, which Draw sets before sorting.
        /// </summary>
        CamDistanceComparer m_camDistComparer;

        /// <summary>
        /// Index into the MusicSelector lists, or -1 for no music.
        /// </summary>
        public int CurMusic = -1;

        /// <summary>
        /// Builds an empty scene and resets the shared lighting to defaults through
        /// SetDefaultParams.
        /// </summary>
        public SceneEditor(Microsoft.Xna.Framework.Graphics.GraphicsDevice device) : base(NetworkHandler.IsNetworked,false,false)
        {  // If it weren't for the other constructor, this'd be so much shorter
           // But this was in here first!  Nevertheless....
            m_credScreen = null;
            DisplayName = null;
            m_panel = null;
            m_sceneName = "";
            m_propDictionary = new Dictionary<string, Dictionary<string, AnimComponent>>();
            
            m_bPlayback = false;
            m_device = device;
            m_cam = new CameraController();
            // Starting camera position is offset from the CameraController default.
            m_cam.CamPos += new Vector3(-10f, 3f, 0f);
            m_iSceneTimer = 0;

            m_grid = new GridRenderHandler(m_device);

            m_instances = new List<AnimComponentInstance>();

            m_center = TextureContainer.GetSprite("images/cursor", SceneRenderer.GetCameraPosition(), 100f);
            m_center.FlatColor = true;

            m_pause = null;

            m_vis = new TimeLineVisualizer(0, 60000, 0,true);
                        
            m_cameraController = new SceneCameraController(this,m_cam);
            m_instancesSorted = new List<AnimComponentInstance>();

            CurMusic = -1;

            // GraphicsDevice returns m_device, so this line needs m_device to be set first; the
            // cube is used to draw selection outlines and the axis lines.
            m_cubeSel = new CubePrimitive(GraphicsDevice, 1f);
            SetDefaultParams();
            ActivateControls();
        }

        /// <summary>
        /// Writes the shared static render settings, so the defaults take effect on any screen that
        /// renders through these classes, not only this one.
        /// </summary>
        public static void SetDefaultParams()  // Static, cause we want these things to take effect even on the menu screen
        {
            SkyColor = Microsoft.Xna.Framework.Color.SkyBlue;
            AmbientColor = Microsoft.Xna.Framework.Color.Gray;
            LightColor = Microsoft.Xna.Framework.Color.Gray;
            GeometricPrimitive.SpecularIntensity = 3;
            GeometricPrimitive.SpecularPow = 15;
            GeometricPrimitive.DiffusePower = 7;
            GeometricPrimitive.RenderStyle = (int)Primitives3D.RenderStyle.WalkWay;
        }

        /// <summary>
        /// Simple functions to set and get static values.  We need both static versions and non static versions
        /// to allow this given Screen to control whether those things even work
        /// </summary>
        public static Microsoft.Xna.Framework.Color SkyColor { get { return SceneRenderer.ClearColor; } set { SceneRenderer.ClearColor = value; } }
        /// <summary>
        /// Like SkyColor, these forward straight to static fields, so every editor instance reads
        /// and writes the same values.
        /// </summary>
        public static Microsoft.Xna.Framework.Color AmbientColor { get { return GeometricPrimitive.AmbientColor; } set { GeometricPrimitive.AmbientColor = value; } }
        public static Microsoft.Xna.Framework.Color LightColor { get { return GeometricPrimitive.LightColor; } set { GeometricPrimitive.LightColor = value; } }
        /// <summary>
        /// The setter wraps the value modulo 12, for example 13 becomes 1; C# keeps the sign, so -1
        /// stays -1. Loading and Save use GeometricPrimitive.RenderStyle directly and skip this
        /// wrap.
        /// </summary>
        public int RenderStyle { get { return GeometricPrimitive.RenderStyle; } set { GeometricPrimitive.RenderStyle = value % 12; } }
        
        /// <summary>
        /// Should this scene start playing automatically after loading?
        /// </summary>
        public bool IsAutoPlayed { get; set; }

        /// <summary>
        /// Was this scene downloaded from the cloud?
        /// </summary>
        public bool IsDownloaded { get; set; }

        /// <summary>
        /// Reads only the header of a scene stream (version, end time and, from version 3, the list
        /// of required file and folder pairs) and appends to the two lists each pair that names a
        /// known folder but is not a valid local prop. The stream is left just past that list and
        /// is not closed; the version is returned through the ref parameter.
        /// </summary>
        public static void ReadSceneTransferData(BinaryReader reader, List<string> filenames, List<string> foldernames, ref int version)
        {  // Okay so there IS one weird thing in here...
            version = reader.ReadInt32();
            reader.ReadInt32();  // End time, don't care about it here
            if (version >= 3)
            {
                int k = reader.ReadInt32();  // How many that we don't have
                for (int i = 0; i < k; i++)
                {
                    string fname = reader.ReadString();  // For now, we're just cycling through and passing this info back to obtain
                    string foldername = reader.ReadString();
                    // A pair whose folder is not in SaveManager.Folders is skipped, as is one
                    // already valid locally, so only fetchable, missing props are added.
                    if (SaveManager.Folders.Contains(foldername) && !SaveManager.IsValidProp(fname, SaveManager.Folders.IndexOf(foldername)))  // We need this resource
                    {
                        filenames.Add(fname);  // Add this information to their lists
                        foldernames.Add(foldername);
                    }
                }
            }
        }

        /// <summary>
        /// Loads a scene either from a stream the caller supplies, as for a transfer, or from the
        /// named save file. Reads must follow the exact order Save writes, and the reader is closed
        /// at the end even when the caller supplied it.
        /// </summary>
        public SceneEditor(BinaryReader readerOpt, string filename, Microsoft.Xna.Framework.Graphics.GraphicsDevice device, string senderTag, string downloadedSceneName, LiveLobby lobby)
            : base(NetworkHandler.IsNetworked,false,false) // Unfortunately this constructor will be a lot less efficient
        {
            m_credScreen = null;
            DisplayName = null;
            m_panel = null;
            CurMusic = -1;
            
            // A supplied reader leaves the scene name empty; only the file path records the name.
            BinaryReader reader = readerOpt;  // If this is file only, don't bother constructing this from scratch
            if (reader == null)
            {
                m_sceneName = filename;
                reader = SaveManager.GetSceneReader(filename);
            }
            else
            {
                m_sceneName = "";
            }
            m_propDictionary = new Dictionary<string, Dictionary<string, AnimComponent>>();
            // The version decides which blocks follow: above 0 adds lighting, above 1 adds music,
            // and 3 or more adds the required-prop list.
            int version = reader.ReadInt32();
            
            m_device = device;
            m_cam = new CameraController();
            m_cam.CamPos += new Vector3(-10f, 3f, 0f);
            m_iSceneTimer = 0;

            m_grid = new GridRenderHandler(m_device);

            m_instances = new List<AnimComponentInstance>();

            m_center = TextureContainer.GetSprite("images/cursor", SceneRenderer.GetCameraPosition(), 100f);
            m_center.FlatColor = true;

            m_pause = null;
            m_vis = new TimeLineVisualizer(0, 60000, 0, true);

            // End time is read here but assigned only after the camera controller exists, because
            // the EndTime setter also writes to m_cameraController.
            int endTime = reader.ReadInt32();

            // If this file claims to be at least version 3, we're gonna have to skip the list of required props
            if (version >= 3)
            {
                // Skips the required-prop list, two strings per entry, the same layout Save writes
                // and ReadSceneTransferData consumes.
                int k = reader.ReadInt32();
                for (int j = 0; j < k; j++)
                {
                    reader.ReadString();
                    reader.ReadString();
                }
            }
            
            // The camera controller reads its own block here, which must come before the prop
            // count.
            m_cameraController = new SceneCameraController(this,m_cam,reader);
            m_cameraController.UpdateCameraState();
            EndTime = endTime;

            int numProps = reader.ReadInt32();

            for (int i = 0; i < numProps; i++)
            {
                // Each instance is constructed from the stream; a Broken one is dropped right
                // after, so fewer than numProps instances may remain.
                m_instances.Add(new AnimComponentInstance(reader, this, senderTag, downloadedSceneName));
                if (m_instances.Last().Broken)
                {
                    m_instances.Remove(m_instances.Last());
                }
                // This prop loading could take a ridiculously long time, so let's allow it time to get some stuff done
                if (NetworkHandler.IsNetworked)
                {
                    TimeTracker time = new TimeTracker();
                    time.Update(new GameTime());  // Placeholder
                    lobby.Update(time);
                }
            }

            if (version > 0)
            {
                // Each color is three single bytes R, G, B, matching the byte values Save writes.
                SkyColor = new Microsoft.Xna.Framework.Color((int)reader.ReadByte(), (int)reader.ReadByte(), (int)reader.ReadByte());
                AmbientColor = new Microsoft.Xna.Framework.Color((int)reader.ReadByte(), (int)reader.ReadByte(), (int)reader.ReadByte());
                LightColor = new Microsoft.Xna.Framework.Color((int)reader.ReadByte(), (int)reader.ReadByte(), (int)reader.ReadByte());
                GeometricPrimitive.SpecularIntensity = reader.ReadInt32();
                GeometricPrimitive.SpecularPow = reader.ReadInt32();
                GeometricPrimitive.DiffusePower = reader.ReadInt32();
                GeometricPrimitive.RenderStyle = reader.ReadInt32();
                if (version > 1)
                {
                    // Only files above version 1 store music; older ones keep CurMusic at -1.
                    CurMusic = reader.ReadInt32();
                }
            }

            // Closing here also closes any stream the caller handed in.
            reader.Close();
            m_instancesSorted = new List<AnimComponentInstance>();
            // The sorted list starts as a copy in file order; Draw re-sorts it every frame.
            for (int i = 0; i < m_instances.Count; i++)
            {
                m_instancesSorted.Add(m_instances[i]);
            }

            // SetDefaultParams is not called here, so a version 0 file keeps whatever lighting the
            // shared statics already held.
            m_cubeSel = new CubePrimitive(GraphicsDevice, 1f);
            ActivateControls();
        }

        public void HelpMe()
        {
            // While m_panel is set, HandleInput and Draw send everything to it; the panel is given
            // ClearPanel as its action.
            CreatePanel();
            m_panel.Title = "Modify Scene";
            m_panel.AddData(BUTTON_TYPES.LS, "Move View - Adjust the view's current position. This does not\neffect the camera keyframes");
            m_panel.AddData(BUTTON_TYPES.RS, "Rotate View - Adjust the view's current rotation. This does not\neffect the camera keyframes");
            m_panel.AddData(BUTTON_TYPES.A, "Move Model - Adjust the highlighted model properties, defaulting\nfirst to model movement");
            m_panel.AddData(BUTTON_TYPES.X, "Load Model - Loads a new pixel or avatar model into the scene");
            m_panel.AddData(BUTTON_TYPES.B, "Model Properties - Change properties of the highlighted model,\nincluding the ability to remove keyframes");
            m_panel.AddData(BUTTON_TYPES.Y, "Remove Model - Remove the highlighted model from the scene");
            m_panel.AddData(BUTTON_TYPES.LT, "Change Time - Moves through the timeline, adjusting the\nmodels according to the available keyframes");
            // Entries for LB, RB and RT carry empty text.
            m_panel.AddData(BUTTON_TYPES.LB, "");
            m_panel.AddData(BUTTON_TYPES.RB, "");
            m_panel.AddData(BUTTON_TYPES.RT, "");
        }

        /// <summary>
        /// Replaces any existing panel with a fresh one.
        /// </summary>
        public InstructionPanel CreatePanel()
        {
            m_panel = new InstructionPanel(new MenuAction(ClearPanel));
            return m_panel;
        }

        public void ClearPanel()
        {
            m_panel = null;
        }

        public void DoNone() { }

        /// <summary>
        /// Rebuilds the hint menu; every action is DoNone because HandleInput reads the buttons
        /// directly. Item indices are 0 LS, 1 RS, 2 Move, 3 Load, 4 Model Properties, 5 Remove, 6
        /// Help.
        /// </summary>
        public void ActivateControls()
        {
            m_camDistComparer = new CamDistanceComparer();
            m_controls = new MenuContainer("Modify Scene");
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.LeftStick, new Menu.Tools.GenericAcivator.PressActivator(DoNone), "Move View", BUTTON_TYPES.LS));
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.RightStick, new Menu.Tools.GenericAcivator.PressActivator(DoNone), "Rotate View", BUTTON_TYPES.RS));
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.A, new Menu.Tools.GenericAcivator.PressActivator(DoNone), "Move Model", BUTTON_TYPES.A));
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.X, new Menu.Tools.GenericAcivator.PressActivator(DoNone), "Load Model", BUTTON_TYPES.X));
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.B, new Menu.Tools.GenericAcivator.PressActivator(DoNone), "Model Properties", BUTTON_TYPES.B));
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.Y, new Menu.Tools.GenericAcivator.PressActivator(DoNone), "Remove Model", BUTTON_TYPES.Y));
            m_controls.AddItem(new Menu.Tools.GenericAcivator(Buttons.Back, new Menu.Tools.GenericAcivator.PressActivator(DoNone), "Help", BUTTON_TYPES.BACK));
            m_controls.SetRenderScale();
        }

        public void SetSceneName(string name) { m_sceneName = name; }

        // Used for networking, to not share cloud resources
        public void ConvertInstancesToSample(string sceneName)
        {
            // GetPathInFolder throws if sceneName resolves outside the Samples folder.
            StreamWriter swr = new StreamWriter(GetPathInFolder("Samples", sceneName));
            BinaryWriter bwr = new BinaryWriter(swr.BaseStream);
            for (int i = 0; i < m_instances.Count; i++)
            {
                string filename = m_instances[i].AnimFile;  // Get the original filename
                if (!m_instances[i].AnimFolder.Equals("Sample Props"))  // Already in sample folder, no need to copy
                {
                    BinaryReader read = SaveManager.GetPropReader(filename, SaveManager.Folders.IndexOf(m_instances[i].AnimFolder));
                    StreamWriter writer = new StreamWriter(GetPathInFolder("Sample Props", filename));
                    BinaryWriter bw = new BinaryWriter(writer.BaseStream);
                    // The whole file is read in one call, using the stream length cast to int, and
                    // written out unchanged.
                    bw.Write(read.ReadBytes((int)read.BaseStream.Length));  // Should be able to transfer all data in one shot, essentially a copy
                    read.Close();
                    bw.Close();
                }
                // After repointing, Save counts none of these instances as required props, because
                // their folder is now Sample Props.
                m_instances[i].AnimFolder = "Sample Props";  // Adjust folder and keep the file name.  Just that simple
                m_instances[i].AnimFile = filename;
            }
            // Save also closes bwr and its underlying stream.
            Save(bwr);  // Save this thing off
        }

        // Resolves a file name against its folder and makes sure the result stays inside that folder
        private static string GetPathInFolder(string folder, string name)
        {
            string baseDir = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(baseDir, name));
            if (!full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("File name must stay inside the folder " + folder);
            }
            return full;
        }

        /// <summary>
        /// Writes the version 3 layout that the loading constructor reads back, then closes the
        /// writer.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(3);
            writer.Write(EndTime);
            // Counts props that are not avatars and not in Sample Props; the second loop uses the
            // same test, so the count matches the pairs written. A file used by several instances
            // is listed once per instance.
            int k = 0;
            for (int i = 0; i < m_instances.Count; i++)
            {
                if (m_instances[i].Avatar == null && !m_instances[i].AnimFolder.Equals("Sample Props"))
                {
                    k++;
                }
            }
            writer.Write(k);  // Put in the number of these structures that will need to be read
            for (int i = 0; i < m_instances.Count; i++)
            {
                if (m_instances[i].Avatar == null && !m_instances[i].AnimFolder.Equals("Sample Props"))
                {
                    writer.Write(m_instances[i].AnimFile);
                    writer.Write(m_instances[i].AnimFolder);
                }
            }
            // Camera block goes between the required-prop list and the instance count, as the
            // loader expects.
            m_cameraController.Save(writer);
            writer.Write(m_instances.Count);
            for (int i = 0; i < m_instances.Count; i++)
            {
                m_instances[i].Save(writer);
            }
            // Color channels are bytes, so each is written as one byte.
            writer.Write(SkyColor.R);
            writer.Write(SkyColor.G);
            writer.Write(SkyColor.B);
            writer.Write(AmbientColor.R);
            writer.Write(AmbientColor.G);
            writer.Write(AmbientColor.B);
            writer.Write(LightColor.R);
            writer.Write(LightColor.G);
            writer.Write(LightColor.B);
            writer.Write(GeometricPrimitive.SpecularIntensity);
            writer.Write(GeometricPrimitive.SpecularPow);
            writer.Write(GeometricPrimitive.DiffusePower);
            // Written raw from GeometricPrimitive, without the modulo of the RenderStyle property.
            writer.Write(GeometricPrimitive.RenderStyle);
            // Always written, since version 3 is above 1 and the loader reads music for it.
            writer.Write(CurMusic);
            writer.Close();
        }
                
        /// <summary>
        /// Returns the cached component for the folder and file, or loads and caches it. A
        /// folderNum of -999 selects Sample Props, read from the local folder path; any other value
        /// indexes SaveManager.Folders. Invalidated components are cached too, and AddPropInstance
        /// removes them.
        /// </summary>
        public AnimComponent GetAnimComponent(string filename, int folderNum, bool canFail)
        {
            string tag;
            if (folderNum != -999)  // For Sample Props, we have a problem
            {
                tag = SaveManager.Folders[folderNum];
            }
            else
            {
                tag = "Sample Props";
            }
            if (m_propDictionary.ContainsKey(tag))
            {
                if (m_propDictionary[tag].ContainsKey(filename))
                {
                    return m_propDictionary[tag][filename];
                }
            }
            else
            {
                // The inner dictionary for a folder is created on its first miss, so the Add at
                // the end always has a target.
                m_propDictionary.Add(tag, new Dictionary<string, AnimComponent>());
            }
            AnimComponent comp;
            if (folderNum != -999)
            {
                BinaryReader reader = SaveManager.GetPropReader(filename, folderNum);
                comp = new AnimComponent(reader, true, canFail);
                reader.Close();
            }
            else
            {
                // Sample props open through GetPathInFolder, so a file name that escapes the
                // folder throws instead of loading.
                StreamReader sr = new StreamReader(GetPathInFolder("Sample Props", filename));
                BinaryReader read = new BinaryReader(sr.BaseStream);
                comp = new AnimComponent(read,true, canFail);
                read.Close();
            }
            // The lookup above returned early on a hit, so this Add never meets a duplicate key.
            m_propDictionary[tag].Add(filename, comp);
            return m_propDictionary[tag][filename];
        }

        /// <summary>
        /// Uses the same folder mapping as GetAnimComponent, including the -999 case; a missing
        /// entry is ignored.
        /// </summary>
        public void RemoveAnimComponentFromDict(string filename, int folderNum)
        {
            string tag;
            if (folderNum != -999)  // Need to adjust for sample folders
            {
                tag = SaveManager.Folders[folderNum];
            }
            else
            {
                tag = "Sample Props";
            }
            if (m_propDictionary.ContainsKey(tag))
            {
                if (m_propDictionary[tag].ContainsKey(filename))
                {
                    m_propDictionary[tag].Remove(filename);
                }
            }
        }

        /// <summary>
        /// Caches downloaded props under the folder name string itself rather than a folder index,
        /// so they share the dictionary with local props of the same folder and file name. canFail
        /// is always false here.
        /// </summary>
        public AnimComponent GetAnimComponentOnlineSet(string senderTag, string sceneName, string filename, string animFolder)
        {
            string tag = animFolder;
            if (m_propDictionary.ContainsKey(tag))
            {
                if (m_propDictionary[tag].ContainsKey(filename))
                {
                    return m_propDictionary[tag][filename];
                }
            }
            else
            {
                m_propDictionary.Add(tag, new Dictionary<string, AnimComponent>());
            }

            BinaryReader reader = SaveManager.GetDownloadedPropReader(senderTag,sceneName, filename,animFolder);
            AnimComponent comp = new AnimComponent(reader, true, false);
            reader.Close();
            m_propDictionary[tag].Add(filename, comp);
            return m_propDictionary[tag][filename];
        }
        
        /// <summary>
        /// Adds a prop instance; a foldernum at or past the end of SaveManager.Folders means Sample
        /// Props. On an Invalidated component it removes the cache entry, shows an error screen and
        /// adds nothing.
        /// </summary>
        public void AddPropInstance(string fileName, int foldernum, bool canFail)
        {
            if (foldernum >= SaveManager.Folders.Count)
            {
                AnimComponent comp = GetAnimComponent(fileName, -999, canFail);
                if (comp.Invalidated) // Fail case)
                {
                    RemoveAnimComponentFromDict(fileName, -999);  // Because it'll be cached for future reference
                    new GenericErrScreen(ControlManager.ActiveMenuIndex, "Model too complex for scene.\nReduce the number of complex models in this scene");
                    return;
                }
                m_instances.Add(new AnimComponentInstance(fileName, "Sample Props", comp, m_device, false));
            }
            else
            {
                AnimComponent comp = GetAnimComponent(fileName, foldernum, canFail);
                if (comp.Invalidated) // Fail case)
                {
                    RemoveAnimComponentFromDict(fileName, foldernum);  // Because it'll be cached for future reference
                    new GenericErrScreen(ControlManager.ActiveMenuIndex, "Model too complex for scene.\nReduce the number of complex models in this scene");
                    return;
                }
                m_instances.Add(new AnimComponentInstance(fileName, SaveManager.Folders[foldernum], comp, m_device, false));
            }
            // Keys are set at -1000 and 1000000 at the same point 20 units along the view, which
            // keeps the prop still across the whole timeline; for a camera at the origin looking
            // along X, both keys land at (20, 0, 0).
            m_instances.Last().SetKeyedPosition(-1000, m_cam.CamPos + Vector3.Normalize(m_cam.LookVec)*20);
            m_instances.Last().SetKeyedPosition(1000000, m_cam.CamPos + Vector3.Normalize(m_cam.LookVec) * 20);
            m_instancesSorted.Add(m_instances.Last());
            
            // Opens the build controller on the new instance, so the next input goes to placing
            // it.
            m_controller = new SceneBuildController(this, m_instances.Last(), m_iSceneTimer, true, false);
            // When this is the only instance, the camera controller is told where it sits.
            if (m_instances.Count == 1)  // If this is THE first item, and the camera is still at default, adjust it
            {
                m_cameraController.SetFirstObj(m_cam.CamPos + Vector3.Normalize(m_cam.LookVec) * 20);
            }
        }

        /// <summary>
        /// Avatar variant: no cache and no failure check; placement and controller steps match the
        /// prop overload.
        /// </summary>
        public void AddPropInstance(byte[] avatarDescript, AnimationType type)
        {
            m_instances.Add(new AnimComponentInstance(avatarDescript, type));
            m_instances.Last().SetKeyedPosition(-1000, m_cam.CamPos + Vector3.Normalize(m_cam.LookVec) * 20);
            m_instances.Last().SetKeyedPosition(1000000, m_cam.CamPos + Vector3.Normalize(m_cam.LookVec) * 20);
            m_instancesSorted.Add(m_instances.Last());

            m_controller = new SceneBuildController(this, m_instances.Last(), m_iSceneTimer, true, false);
            if (m_instances.Count == 1)  // If this is THE first item, and the camera is still at default, adjust it
            {
                m_cameraController.SetFirstObj(m_cam.CamPos + Vector3.Normalize(m_cam.LookVec) * 20);
            }
        }

        public Microsoft.Xna.Framework.Graphics.GraphicsDevice GraphicsDevice { get { return m_device; } }

        /// <summary>
        /// Poses every instance at m_iSceneTimer, sorts by camera distance and draws the visible
        /// ones; then, in edit mode, it draws the axes and the first active overlay, or the
        /// timeline, the selection and the hints.
        /// </summary>
        public override void Draw(TimeTracker gameTime)
        {
            Vector3 lookPos = m_cam.CamPos + m_cam.LookVec;

            Matrix view = Matrix.CreateLookAt(m_cam.CamPos, lookPos, Vector3.Up);
            // Near plane 1 and far plane 10000; geometry outside this range is clipped.
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, m_device.Viewport.AspectRatio, 1f, 10000f);

            m_device.BlendState = BlendState.Opaque;
            m_device.DepthStencilState = DepthStencilState.Default;

            int i;
            for (i = 0; i < m_instances.Count;i++ )
            {
                m_instances[i].UpdateState(m_iSceneTimer, false, m_grid);
            }
            // The comparer reads this static, so it must be set before Sort.
            CamDistanceComparer.CamPos = m_cam.CamPos;  // This lets us go into the list of instances later and sort in order based on how far away we are from this point
            m_instancesSorted.Sort(m_camDistComparer);
            for (i = 0; i < m_instancesSorted.Count; i++)
            {
                if (m_instancesSorted[i].IsVisible(m_iSceneTimer))
                {
                    // Props draw through OptimizedObj and are skipped when it is null; avatars
                    // draw with their world matrix preceded by a fixed translation and a uniform
                    // scale of 10.
                    if (m_instancesSorted[i].Avatar == null)
                    {
                        if (m_instancesSorted[i].OptimizedObj() != null)
                        {
                            m_instancesSorted[i].OptimizedObj().Draw(m_instancesSorted[i].WorldMatrix, view, projection, RenderStyle, m_cam.CamPos);
                        }
                    }
                    else
                    {
                        m_instancesSorted[i].Avatar.View = view;
                        m_instancesSorted[i].Avatar.Projection = projection;
                        m_instancesSorted[i].Avatar.World = Microsoft.Xna.Framework.Matrix.CreateTranslation(0.25f,-0.05f, 0.3f) * Microsoft.Xna.Framework.Matrix.CreateScale(10f) * m_instancesSorted[i].WorldMatrix;
                        m_instancesSorted[i].Avatar.Draw();
                    }
                }
            }
            // Edit mode: each overlay returns early, so the timeline, selection outline and hints
            // appear only when none is open; an open pause menu also hides the cursor.
            if (!m_bPlayback)
            {
                DrawPrimaryAxis(view, projection, m_cam.CamPos);
                if (m_pause != null)  // Yep.  This was a complete pain in the butt
                {
                    m_pause.Draw(gameTime);
                    return;
                }
                m_center.Draw(gameTime);
                
                if (m_panel != null)
                {
                    m_panel.Draw(gameTime);
                    return;
                }
                
                if (m_controller != null)
                {
                    m_controller.Draw(gameTime, view, projection, m_cam.CamPos);
                    return;
                }
                if (m_cameraController.Editing)
                {
                    m_cameraController.Draw(gameTime);
                    return;
                }
                m_vis.Draw(gameTime);
                // Picking runs inside Draw, so the outline and the enabled buttons follow the view
                // every frame.
                UpdateControls(gameTime, view, projection, m_cam.CamPos);
                m_controls.Draw(gameTime);
            }
            else
            {
                // During playback only the credits overlay draws, and only while it exists.
                if (m_credScreen != null)
                {
                    m_credScreen.Draw(gameTime);
                }
            }
        }

        // Modestly ridiculous, but it needs to return something for both initial
        // loading, and the ability to cycle between the active state of any and 
        // all global effects editing ability
        public void UpdateControls(TimeTracker gameTime, Microsoft.Xna.Framework.Matrix view, Microsoft.Xna.Framework.Matrix proj, Microsoft.Xna.Framework.Vector3 camPos)
        {
            bool somethingsel = false;
            if (m_instances.Count > 0)
            {
                float? dist = null;
                int selIndex = 0;
                Microsoft.Xna.Framework.Ray checkray = new Microsoft.Xna.Framework.Ray(m_cam.CamPos, m_cam.LookVec);
                for (int i = 0; i < m_instances.Count; i++)
                {
                    // Both bounds are inclusive, so an instance is pickable at exactly its start
                    // and end times.
                    if (m_vis.CurTime < m_instances[i].StartTime || m_vis.CurTime > m_instances[i].EndTime)  // These aren't around now, don't bother checking
                    {
                        continue;
                    }
                    float? newdist = m_instances[i].RayCollides(checkray);
                    if (newdist.HasValue)  // It's colliding
                    {
                        if (dist.HasValue)  // We've already got something selected, see if this thing is in front
                        {
                            // The new hit is not nearer, so it replaces the selection only if it
                            // is smaller and its centre lies inside the selected prop's scaled
                            // half-diagonal.
                            if (!(dist > newdist))  // It isn't, so only take it if it's a smaller part of the selected one
                            {
                                if (!(m_instances[selIndex].Volume() > m_instances[i].Volume()))
                                {
                                    continue;
                                }
                                Vector3 diff = m_instances[i].GetPosition() - m_instances[selIndex].GetPosition();
                                if (!(diff.Length() < (m_instances[selIndex].PropDim.Length() / 2) * m_instances[selIndex].GetScale()))
                                {
                                    continue;
                                }
                            }
                        }
                        if(dist.HasValue)
                        {
                            // A larger new hit that encloses the current smaller selection is
                            // skipped, so nested parts keep the selection.
                            if (m_instances[selIndex].Volume() < m_instances[i].Volume())  // The selected one is smaller, so it's probably part of this one
                            {
                                Vector3 diff = m_instances[i].GetPosition() - m_instances[selIndex].GetPosition();
                                if (diff.Length() < (m_instances[i].PropDim.Length() / 2) * m_instances[i].GetScale())
                                {
                                    continue;
                                }
                            }
                        }
                        dist = newdist;  // Otherwise the new thing is selected
                        selIndex = i;
                    }
                }
                if (dist.HasValue)  // If there's something selected, it's valid for editing
                {
                    somethingsel = true;
                }
                if (somethingsel)
                {
                    DrawInstOutline(view, proj, camPos, m_instances[selIndex]);
                }
            }
            if (somethingsel)
            {
                // Indices 2, 4 and 5 are the Move, Model Properties and Remove items added in
                // ActivateControls.
                m_controls.Enable(2);  // Enables move
                m_controls.Enable(4);  // Enables Modify
                m_controls.Enable(5);  // Enables Remove
                m_controls.SetRenderScale();
            }
            else
            {
                m_controls.Disable(2);  // Disables move
                m_controls.Disable(4);  // Disables Modify
                m_controls.Disable(5);  // Disables Remove
                m_controls.SetRenderScale();
            }
        }

        /// <summary>
        /// Shared cube used for selection outlines and for the axis lines.
        /// </summary>
        CubePrimitive m_cubeSel;

        /// <summary>
        /// Builds one matrix: scale to the prop's scaled size plus 0.1 padding, shift by minus half
        /// the scale on each axis, rotate by yaw, pitch and roll from the rotation's X, Y and Z,
        /// then move to the position. The fourth-column entries are overwritten after that, and the
        /// cube is drawn with additive blending, which is reset to Opaque afterwards.
        /// </summary>
        public void DrawInstOutline(Microsoft.Xna.Framework.Matrix view, Microsoft.Xna.Framework.Matrix projection, Microsoft.Xna.Framework.Vector3 camPos, AnimComponentInstance inst)
        {
            Microsoft.Xna.Framework.Matrix[] mats = new Matrix[1];
            Vector3 pos = inst.GetPosition();
            float scale = inst.GetScale();
            Microsoft.Xna.Framework.Vector3 dims = scale * inst.PropDim;
            mats[0] = Matrix.CreateScale(dims + new Vector3(.1f, .1f, .1f));
            mats[0] *= Matrix.CreateTranslation(-scale * .5f, -scale * .5f, -scale * .5f);
            mats[0] *= Matrix.CreateFromYawPitchRoll(inst.GetRotation().X, inst.GetRotation().Y, inst.GetRotation().Z);
            mats[0] *= Matrix.CreateTranslation(pos);
            mats[0].M14 = .3f;
            mats[0].M24 = .3f;
            mats[0].M34 = .3f;
            mats[0].M44 = 50.99f;
            GraphicsDevice.BlendState = BlendState.Additive;
            m_cubeSel.Draw(mats, view, projection, camPos);
            GraphicsDevice.BlendState = BlendState.Opaque;
        }

        /// <summary>
        /// Draws three thin boxes 10000 long, one along each of Z, X and Y, each with a 1 in its
        /// own axis slot of the fourth column (M34, M14 and M24) and 0 in the others.
        /// </summary>
        public void DrawPrimaryAxis(Matrix view,Matrix projection,Vector3 camPos)
        {
            Matrix[] mats = new Matrix[3];  // Could really just do one matrix,but the math for combining its scale and rotation would require more attention
            mats[0] = Matrix.CreateScale(new Vector3(.2f, .2f, 10000));
            mats[0].M14 = 0;
            mats[0].M24 = 0;
            mats[0].M34 = 1;
            mats[0].M44 = 50.99f;
            mats[1] = Matrix.CreateScale(new Vector3(10000, .2f, .2f));
            mats[1].M14 = 1;
            mats[1].M24 = 0;
            mats[1].M34 = 0;
            mats[1].M44 = 50.99f;
            mats[2] = Matrix.CreateScale(new Vector3(.2f, 10000, .2f));
            mats[2].M14 = 0;
            mats[2].M24 = 1;
            mats[2].M34 = 0;
            mats[2].M44 = 50.99f;
            m_cubeSel.Draw(mats, view, projection, camPos);
        }

        public TimeLineVisualizer TimeLine { get { return m_vis; } }

        /// <summary>
        /// Stick values are multiplied by the frame's fraction of a second, so movement and turning
        /// rates are per second.
        /// </summary>
        public void HandleCamMovement(TimeTracker gameTime)
        {
            TravelFreeForward(ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Y * gameTime.FractionOfSecond);
            StrafeCamera(ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X * gameTime.FractionOfSecond);
            TiltCamera(ControlManager.RightStick(ControlManager.ActiveMenuIndex) * gameTime.FractionOfSecond);
        }

        /// <summary>
        /// Closes the pause menu and hands input and drawing to the camera keyframe editor.
        /// </summary>
        public void EditCamera()
        {
            m_cameraController.Editing = true;
            m_pause = null;
        }

        /// <summary>
        /// In playback only Start matters: an auto-played downloaded scene pops this screen, an
        /// auto-played local one opens the sample end screen, and then playback stops. Otherwise
        /// input goes to the first active overlay, or to camera movement, adding, selecting,
        /// scrubbing, help and pause.
        /// </summary>
        public override void HandleInput(TimeTracker gameTime)
        {
            if (m_bPlayback)
            {
                if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex))
                {
                    if (IsAutoPlayed)  // Case for Sample Scenes
                    {
                        if (IsDownloaded)  // We want to pop back to the parent screen
                        {
                            ScreenStorage.PopScreen("");
                            return;
                        }
                        else
                        {
                            new SampleEndScreen(this, new BackdropCubes(m_device));  // Backdrop should REALLY be SceneRenderer, but this is technically what it is
                        }
                    }
                    m_bPlayback = false;
                    // The look vector is reset to CAM_DIST long so that move speed goes back to
                    // the editor default after the playback camera changed it.
                    m_cam.LookVec = Vector3.Normalize(m_cam.LookVec) * CAM_DIST;  // Reset the camera to look the right way
                    // Clears the credits in case Start is pressed before they finish.
                    m_credScreen = null;  // Again, just in case
                    Game1.PlayAmbientTrack();
                }
                return;
            }
            if (m_pause != null)
            {
                m_pause.HandleInput(gameTime);
                return;
            }
            if (m_panel != null)
            {
                m_panel.HandleInput(gameTime);
                return;
            }
            if (m_controller != null)
            {
                m_controller.HandleInput(gameTime);
                return;
            }
            if (m_cameraController.Editing)
            {
                m_cameraController.HandleInput(gameTime);
                return;
            }
            HandleCamMovement(gameTime);
            if(ControlManager.PressedButton(ControlManager.ActiveMenuIndex,Buttons.X))
            {
                // Adding is refused once the scene holds 80 instances.
                if (m_instances.Count < 80)  // Arbitrary limit to try to keep things from breaking immediately
                {
                    // Opens the controller with no instance in load mode, for picking a new model.
                    m_controller = new SceneBuildController(this, null, m_iSceneTimer, false, true);
                }
                else
                {
                    new GenericErrScreen(ControlManager.ActiveMenuIndex, "At maximum allowed models, must remove\nmodels from scene before\nadding mode");
                }
            }
            else if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex) || ControlManager.PressedButton(ControlManager.ActiveMenuIndex,Buttons.B) || ControlManager.PressedButton(ControlManager.ActiveMenuIndex,Buttons.Y))
            {
                // A, B and Y use the same ray picking as UpdateControls; A is passed as the
                // controller's flag, and Y also opens the delete prompt.
                if (m_instances.Count > 0)  // Don't bother looking at any of this if we're dealing with an empty scene
                {
                    float? dist = null;
                    int selIndex = 0;
                    Microsoft.Xna.Framework.Ray checkray = new Microsoft.Xna.Framework.Ray(m_cam.CamPos, m_cam.LookVec);
                    for (int i = 0; i < m_instances.Count; i++)
                    {
                        if (m_vis.CurTime < m_instances[i].StartTime || m_vis.CurTime > m_instances[i].EndTime)
                        {
                            continue;
                        }
                        float? newdist = m_instances[i].RayCollides(checkray);
                        if (newdist.HasValue)
                        {
                            if (dist.HasValue)
                            {
                                if (!(dist > newdist))  // It isn't in front, so only take it if it's a smaller part of the selected one
                                {
                                    if (!(m_instances[selIndex].Volume() > m_instances[i].Volume()))
                                    {
                                        continue;
                                    }
                                    Vector3 diff = m_instances[i].GetPosition() - m_instances[selIndex].GetPosition();
                                    if (!(diff.Length() < (m_instances[selIndex].PropDim.Length() / 2) * m_instances[selIndex].GetScale()))
                                    {
                                        continue;
                                    }
                                }
                            }
                            if (dist.HasValue)
                            {
                                if (m_instances[selIndex].Volume() < m_instances[i].Volume())  // The selected one is smaller, so it's probably part of this one
                                {
                                    Vector3 diff = m_instances[i].GetPosition() - m_instances[selIndex].GetPosition();
                                    if (diff.Length() < (m_instances[i].PropDim.Length() / 2) * m_instances[i].GetScale())
                                    {
                                        continue;
                                    }
                                }
                            }
                            dist = newdist;
                            selIndex = i;
                        }
                    }
                    if (dist.HasValue)
                    {
                        m_controller = new SceneBuildController(this, m_instances[selIndex], m_iSceneTimer, ControlManager.PressedActivate(ControlManager.ActiveMenuIndex), false);
                        if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.Y))
                        {
                            m_controller.OpenDelete();
                        }
                    }
                }
            }
            // Full trigger scrubs 30000 ms per second, scaled by how far it is pressed; half
            // trigger held for 0.5 s moves 0.5 × 30000 × 0.5 = 7500 ms.
            if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.LeftTrigger))
            {
                m_vis.CurTime -= gameTime.FractionOfSecond * 30000 * ControlManager.TriggerVal(ControlManager.ActiveMenuIndex,Buttons.LeftTrigger);
            }
            if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightTrigger))
            {
                m_vis.CurTime += gameTime.FractionOfSecond * 30000 * ControlManager.TriggerVal(ControlManager.ActiveMenuIndex, Buttons.RightTrigger);
            }
            if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightShoulder))  // Because a 30 seconds per check resolution is tough to handle
            {
                // Shoulders step 100 ms per second for fine positioning.
                m_vis.CurTime += gameTime.FractionOfSecond * 100;
            }
            if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.LeftShoulder))
            {
                m_vis.CurTime -= gameTime.FractionOfSecond * 100;
            }
            if (ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
            {
                // m_iSceneTimer is recomputed from m_vis.CurTime at the start of the next
                // edit-mode Update; the same Back press also opens help below.
                m_iSceneTimer = 0;
            }
            if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex))
            {
                // Opens the pause menu, which takes over input, update and drawing on the
                // following frames.
                m_pause = new SceneBuildPauseMenu(this, m_sceneName);
            }
            if (ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
            {
                HelpMe();
            }
        }

        public void Unpause() { m_pause = null; }
        public void ClearController() { m_controller = null; }

        /// <summary>
        /// Sets the timeline and the scene timer together so drawing matches the new time
        /// immediately.
        /// </summary>
        public void ChangeFrame(int i)
        {
            m_vis.CurTime = i;
            m_iSceneTimer = i;
        }

        /// <summary>
        /// Turns the view: input is scaled by sensitivity and the Y-invert option, the look vector
        /// is rebuilt at length CAM_DIST, yawed about world Y, then pitched about a horizontal axis
        /// perpendicular to it. With CAM_DIST 30, pitch is applied only while the vertical part
        /// stays under 29.4 or when the input's sign matches that part's sign, which stops the view
        /// flipping over the vertical.
        /// </summary>
        public void TiltCamera(Vector2 v)
        {
            // We might have an invert axis option
            v *= SaveManager.ModifiedSensitivity;
            v *= new Vector2(1,SaveManager.InvertYAxis ? 1 : -1);
            Vector3 relPos = m_cam.LookVec;
            relPos.Normalize();
            relPos *= CAM_DIST;
            
            Matrix rotY = Matrix.CreateRotationY(-v.X);
            Vector3 axis = new Vector3(relPos.Z, 0, -relPos.X);
            axis.Normalize();
            Matrix rotZ = Matrix.CreateFromAxisAngle(axis, v.Y);
            // We have to apply this matrix here rather than above,
            // because when you tilt up past a certain point, it
            // goes from y negative to y positive (this is not
            // the case for rotZ)

            Vector3.Transform(ref relPos, ref rotY, out relPos);
            if (System.Math.Abs(relPos.Y) < CAM_DIST * .98f || System.Math.Sign(v.Y) == System.Math.Sign(relPos.Y))
            {
                Vector3.Transform(ref relPos, ref rotZ, out relPos);
            }
            m_cam.LookVec = relPos;
        }

        /// <summary>
        /// The step is scaled by the look vector's length; with the default length of 30 and speed
        /// 2.5, full stick for one second moves 75 units.
        /// </summary>
        public void TravelFreeForward(float f)
        {
            m_cam.CamPos += m_cam.LookVec * f * m_camSpeed;
        }

        /// <summary>
        /// Moves sideways in the horizontal plane at the same rate as forward travel; a look vector
        /// of (30, 0, 0) with f = 1 moves the camera by (0, 0, 75).
        /// </summary>
        public void StrafeCamera(float f)
        {
            // Unless there's going to be roll,
            // we should not allow ourselves to strafe vertically
            Vector3 rel = m_cam.LookVec;
            rel.Y = 0;
            rel.Normalize();
            rel *= m_cam.LookVec.Length();
            m_cam.CamPos += new Vector3(-rel.Z, 0, rel.X) * f * m_camSpeed;
        }

        public CameraController CamControl { get { return m_cam; } }

        /// <summary>
        /// Pops this screen and opens the main menu with a cube backdrop.
        /// </summary>
        public void Exit()
        {
            ScreenStorage.PopScreen("");
            new MenuScreen(m_device, new BackdropCubes(m_device));
        }

        /// <summary>
        /// Title used in the credits when the scene has no saved name.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Stores the free camera as the playback default, rewinds to 0, starts playback, pauses
        /// the music and shows credits. The title falls back from the scene name to DisplayName to
        /// "Unnamed Scene", and the music line is added only when CurMusic is 0 or more.
        /// </summary>
        public void PlayScene()
        {
            m_cameraController.SetDefaultCam(m_cam.CamPos, m_cam.LookVec);
            m_vis.CurTime = 0;
            m_bPlayback = true;
            m_pause = null;
            MusicPlayer.Mp3MusicPlayer.Pause();
            string scenename = m_sceneName;
            if (scenename == null || scenename.Length == 0)
            {
                if (DisplayName != null)
                {
                    scenename = DisplayName;
                }
                else
                {
                    scenename = "Unnamed Scene";
                }
            }
            string musInfo = "";
            if (CurMusic >= 0)
            {
                musInfo = "Music: " + MusicSelector.MusicDisplayList[CurMusic] + "\nBy " + MusicSelector.MusicAuthors[CurMusic] + "\nLicensed Under CC Attribution 3.0";
            }
            m_credScreen = new SceneEditorCredits(scenename, "", musInfo);
        }

        /// <summary>
        /// Playback holds time at 0 while the credits run, then starts the chosen music or keeps it
        /// paused, and advances time by elapsed milliseconds until EndTime, when it handles the
        /// sample-scene exit and returns to edit mode. In edit mode it copies the timeline time and
        /// updates only the pause menu or the controller.
        /// </summary>
        public override void Update(TimeTracker gameTime)
        {
            if (m_bPlayback)
            {
                if (m_credScreen != null)
                {
                    m_vis.CurTime = 0;  // Just to be safe
                    // Keeps the scene posed at time 0 until the credits finish.
                    m_iSceneTimer = (int)m_vis.CurTime;
                    m_credScreen.Update(gameTime);
                    if (m_credScreen.Done)
                    {
                        m_credScreen = null;
                        if (CurMusic >= 0)
                        {
                            Mp3MusicPlayer.Initialize(MusicSelector.MusicList[CurMusic], true, true);
                        }
                        else
                        {
                            Mp3MusicPlayer.Pause();
                        }
                    }
                    // Both playback paths update the camera for the current time before returning.
                    m_cameraController.SetCamTime();
                    return;
                }
                m_vis.CurTime += gameTime.ElapsedMilli;
                m_iSceneTimer = (int)m_vis.CurTime;
                // Reaching or passing EndTime ends playback in the same frame.
                if (m_iSceneTimer >= EndTime)
                {
                    if (IsAutoPlayed)  // Case for Sample Scenes, should only happen once
                    {
                        if (IsDownloaded)  // We want to pop back to the parent screen
                        {
                            ScreenStorage.PopScreen("");
                            return;
                        }
                        else
                        {
                            new SampleEndScreen(this, new BackdropCubes(m_device));  // Backdrop should REALLY be SceneRenderer, but this is technically what it is
                        }
                    }
                    m_bPlayback = false;
                    // The look vector is reset to length CAM_DIST so free movement speed returns
                    // to the edit default.
                    m_cam.LookVec = Vector3.Normalize(m_cam.LookVec) * CAM_DIST;
                    Game1.PlayAmbientTrack();
                }
                m_cameraController.SetCamTime();
                return;
            }
            m_iSceneTimer = (int)m_vis.CurTime;
            if (m_pause != null)
            {
                m_pause.Update(gameTime);
                return;
            }
            if (m_controller != null)
            {
                m_controller.Update(gameTime);
                return;
            }
            
            // Wraps the timer past the end; with EndTime 10000 a timer of 10500 becomes 500. Only
            // the timer changes, and it is copied from the timeline again next frame.
            if (m_iSceneTimer > EndTime)
            {
                m_iSceneTimer -= EndTime;
            }
        }

        /// <summary>
        /// Backed by the timeline's MaxTime; the setter also updates the camera controller, so
        /// m_cameraController must exist before it is assigned.
        /// </summary>
        public int EndTime { get { return m_vis.MaxTime; } set { m_vis.MaxTime = value; m_cameraController.EndTime = value;} }  // Want this to work in both ways

        // Removes an instance (For AnimBuild components), but then...  checks if the associated AnimComponent is no longer needed, and removes that as well
        public void RemoveInstance(AnimComponentInstance inst)
        {
            m_instances.Remove(inst);
            m_instancesSorted.Remove(inst);
            if (inst.Avatar == null)
            {
                for (int i = 0; i < m_instances.Count; i++)
                {
                    if (m_instances[i].AnimComp == inst.AnimComp)
                    {
                        return;  // There's more than one that's using this instance in the scene, so there's nothing to do
                    }
                }
                foreach (Dictionary<string, AnimComponent> dict in m_propDictionary.Values)
                {
                    foreach (string k in dict.Keys)
                    {
                        if (dict[k] == inst.AnimComp)
                        {
                            dict.Remove(k);
                            return;
                        }
                    }
                }
            }
        }  // Hopefully that's everything it takes to allow the cleaned up garbage to actually be removed and closed

        /// <summary>
        /// Collects avatar descriptors once each by comparing length and then every byte against
        /// those already kept; the list holds the arrays returned by the Description property.
        /// </summary>
        public List<byte[]> GetUsedAvatars()
        {  // Again, only return non-duplicate descriptors
            List<byte[]> avats = new List<byte[]>();
            for (int i = 0; i < m_instances.Count; i++)
            {
                if (m_instances[i].Avatar != null)
                {
                    byte[] arr = m_instances[i].Avatar.Description.Description;
                    bool found = false;
                    for (int j = 0; j < avats.Count; j++)
                    {
                        if (avats[j].Length == arr.Length)
                        {
                            bool same = true;
                            for (int k = 0; k < arr.Length; k++)
                            {
                                if (arr[k] != avats[j][k])
                                {
                                    same = false;
                                    break;
                                }
                            }
                            if (same)
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                    if (!found)
                    {
                        avats.Add(arr);
                    }
                }
            }
            return avats;
        }

        /// <summary>
        /// Help panel shown by HelpMe; null when closed.
        /// </summary>
        InstructionPanel m_panel;
        /// <summary>
        /// Credits overlay created by PlayScene; Update clears it when Done, and Start during
        /// playback clears it.
        /// </summary>
        SceneEditorCredits m_credScreen;
    }
}
