/*
 * Builds a vertical text menu of editor actions with a parallel list of short descriptions. The
 * highlighted entry's description is shown in a strip below, and each chosen entry's delegate is
 * run against the component editor. Which entries exist is fixed at construction: Add Frame needs
 * fewer than 15 frames, Save Model needs a non-empty prop name, and Purchase needs trial mode.
 * While the app options submenu exists, Draw, HandleInput and Update forward entirely to it until
 * its ClearSubMenu callback nulls it. The Frame Speed entry has an empty action; instead, the left
 * stick changes the value in HandleInput whenever that entry is highlighted.
 */
namespace Screens
{
    using System.Collections.Generic;
    using System.Linq;
    using PixelAnimator3d;
    using Renderer;

    /// <summary>
    /// Pause the menu
    /// </summary>
    public class PauseMenu
    {
        /// <summary>
        /// Menu entries in display order. Entry i pairs with m_toolDescriptions[i], so both lists
        /// are added to and removed from together.
        /// </summary>
        private List<BasicTextMenuItem> m_menuItems;
        /// <summary>
        /// Index of the highlighted entry; each change clears IsActivated on the old entry before
        /// setting it on the new one.
        /// </summary>
        private int m_iSelected;
        private ComponentEditor m_screen;
        private SpriteInstance m_bg;
        private int m_folderIndex;
        /// <summary>
        /// Only checked for emptiness, which decides whether Save Model is offered.
        /// </summary>
        private string m_propName;
        /// <summary>
        /// Non-null while the app options submenu is showing, which switches every per-frame method
        /// over to it.
        /// </summary>
        private ControlOptMenu m_appOptMenu;
        private SpriteInstance m_bg2;
        /// <summary>
        /// Description lines for each entry, one or two strings apiece.
        /// </summary>
        private List<List<string>> m_toolDescriptions;
        /// <summary>
        /// Backdrop for the preview loading screen, kept only until the preview starts.
        /// </summary>
        private BackdropCubes m_back;

        /// <summary>
        /// Initializes a new instance of the PauseMenu
        /// </summary>
        /// <param name="screen"> ComponentEditor</param>
        /// <param name="propName"> string</param>
        /// <param name="folderIndex"> int</param>
        public PauseMenu(ComponentEditor screen, string propName, int folderIndex)
        {
            m_back = null;
            m_propName = propName;
            m_appOptMenu = null;
            m_folderIndex = folderIndex;
            // Main panel behind the entries, 440 by 390, shifted up 40.
            m_bg = TextureContainer.GetSprite("images/menuBg", Microsoft.Xna.Framework.Vector2.Zero, 1000f);
            m_bg.SurfaceScale = new Microsoft.Xna.Framework.Vector2(440f, 390f);
            m_bg.FlatColor = true;
            m_bg.Position = new Microsoft.Xna.Framework.Vector2(0f, -40f);
            m_screen = screen;
            m_menuItems = new List<BasicTextMenuItem>();
            m_bg2 = TextureContainer.GetSprite("images/menuBg", Microsoft.Xna.Framework.Vector2.Zero, 1000f);
            m_bg2.SurfaceScale = new Microsoft.Xna.Framework.Vector2(700f, 120f);
            m_bg2.FlatColor = true;
            // Description strip, 700 by 120, placed at y = 660 - 440 = 220, close to the
            // description lines drawn at y 190 and 240.
            m_bg2.Position = new Microsoft.Xna.Framework.Vector2(0f, 660f - 440f);
            m_toolDescriptions = new List<List<string>>();
            // The frame limit is checked once here; the list is not rebuilt when frames are added
            // later.
            if (m_screen.Controller.Frames.Count < 15)
            {
                m_menuItems.Add(new BasicTextMenuItem("Add Frame", m_screen.Controller.AddFrame));
                m_toolDescriptions.Add(new List<string>());
                m_toolDescriptions.Last().Add("Adds to the set of frames");
                m_toolDescriptions.Last().Add("for animating the model");
            }
            m_menuItems.Add(new BasicTextMenuItem("Remove Frame", m_screen.Controller.RemoveFrame));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Removes the current frame");
            m_toolDescriptions.Last().Add("from this model's animation");
            m_menuItems.Add(new BasicTextMenuItem("Preview Model", ShowPreview));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("View your model in real time");
            m_toolDescriptions.Last().Add("with an adjustable camera");
            // The value is truncated to two decimals: 0.456 becomes 45 and then 0.45.
            m_menuItems.Add(new BasicTextMenuItem("Frame Speed: " + ((int)(m_screen.FrameSpeed * 100f)) / 100f, UpFrameSpeed));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("How fast frames switch if");
            m_toolDescriptions.Last().Add("your model has multiple frames");
            m_menuItems.Add(new BasicTextMenuItem("App Options", ShowAppOptions));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Options dealing with controls");
            m_toolDescriptions.Last().Add("and ambient music");

            if (!m_propName.Equals(""))
            {
                m_menuItems.Add(new BasicTextMenuItem("Save Model", SavePropInsta));
                m_toolDescriptions.Add(new List<string>());
                m_toolDescriptions.Last().Add("Save your current progress");
            }

            m_menuItems.Add(new BasicTextMenuItem("Save Model As", SaveProp));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Save your current progress");
            m_toolDescriptions.Last().Add("into a specified file name");
            if (Game1.IsTrial())
            {
                m_menuItems.Add(new BasicTextMenuItem("Purchase", Purchase));
                m_toolDescriptions.Add(new List<string>());
                m_toolDescriptions.Last().Add("Get unlimited usage!");
            }     
            
            m_menuItems.Add(new BasicTextMenuItem("Exit to Menu", Exit));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Exit out to the top level");
            m_toolDescriptions.Last().Add("menu of this app");
            
            m_menuItems.Add(new BasicTextMenuItem("Resume", Unpause));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Continue Building");
            m_iSelected = 0;
            // The first entry starts highlighted.
            m_menuItems[0].IsActivated = true;
        }

        /// <summary>
        /// Sets state to app options menu
        /// </summary>
        public void ShowAppOptions()
        {
            // Passing ClearSubMenu lets the submenu close itself by nulling this field, which
            // hands Draw, HandleInput and Update back to the main list.
            m_appOptMenu = new ControlOptMenu(ClearSubMenu);
        }

        /// <summary>
        /// Set the app options submenu to null
        /// </summary>
        public void ClearSubMenu()
        {
            m_appOptMenu = null;
        }

        /// <summary>
        /// Make the adding frame speed function when activated
        /// </summary>
        public void UpFrameSpeed()
        {
        }

        /// <summary>
        /// Show the preview model
        /// </summary>
        public void ShowPreview()
        {
            // The backdrop is kept in a field so that ShowPreviewReal, run by the loading screen,
            // can restore and release it.
            m_back = new BackdropCubes(SceneRenderer.GetGraphicsDevice());
            new LoadingTextScreen(m_back, ShowPreviewReal, "Loading");
        }

        /// <summary>
        /// Loads the preview model scene
        /// </summary>
        public void ShowPreviewReal()
        {
            m_back.RestoreState();
            m_back = null;
            // Unpause runs before SpawnPreview, so settings are saved and the editor leaves the
            // paused state before the preview scene is spawned.
            Unpause();
            m_screen.SpawnPreview();
        }

        /// <summary>
        /// Exit back to the creation menu
        /// </summary>
        public void Unpause()
        {
            // Settings are saved on every resume, including the one triggered by Start, B or Back.
            SaveManager.SaveSetting();
            m_screen.Unpause();
        }

        public void Purchase()
        {
            PixelAnimator3d.Game1.ShowPurchaseScreen(ControlManager.ActiveMenuIndex);
        }

        /// <summary>
        /// Save the prop in instance
        /// </summary>
        public void SavePropInsta()
        {
            // Writes the prop under its existing name and folder, updates the save manager's
            // record, then resumes.
            m_screen.Save(SaveManager.GetPropWriter(m_screen.PropName, m_screen.FolderIndex));
            SaveManager.UpdateProp(m_screen.PropName, m_screen.FolderIndex);
            Unpause();
        }

        /// <summary>
        /// Save the file into a new file name
        /// </summary>
        public void SaveProp()
        {
            new SaveMenu(true, m_screen, null, 0, new BackdropCubes(m_screen.GraphicsDevice));
        }

        public void Exit()
        {
            SaveManager.SaveSetting();
            m_screen.Exit();
        }

        /// <summary>
        /// Draw the PauseMenu to the screen
        /// </summary>
        /// <param name="gameTime"> TimeTracker</param>
        public void Draw(TimeTracker gameTime)
        {
            if (m_appOptMenu == null)
            {
                m_bg.Draw(gameTime);
                // Entries stack downward from 200 units above the camera position, each one offset
                // by the previous entry's height.
                Microsoft.Xna.Framework.Vector2 itemPos = SceneRenderer.GetCameraPosition() - new Microsoft.Xna.Framework.Vector2(0f, 200);
                for (int i = 0; i < m_menuItems.Count; i++)
                {
                    m_menuItems[i].Draw(gameTime, itemPos);
                    itemPos += new Microsoft.Xna.Framework.Vector2(0f, m_menuItems[i].Size.Y);
                }

                m_bg2.Draw(gameTime);
                for (int i = 0; i < m_toolDescriptions[m_iSelected].Count; ++i)
                {
                    SceneRenderer.DrawStringCentered(fonts.segoe, m_toolDescriptions[m_iSelected][i], new Microsoft.Xna.Framework.Vector2(0f, 190 + i * 50), Microsoft.Xna.Framework.Color.Black, 1000f);
                }
            }
            else
            {
                m_appOptMenu.Draw(gameTime);
            }
        }

        /// <summary>
        /// Handle input for the menu
        /// </summary>
        /// <param name="gameTime"> TimeTracker</param>
        public void HandleInput(TimeTracker gameTime)
        {
            if (m_appOptMenu == null)
            {
                // Start, B and Back all resume. The else-if chain lets at most one of resume, move
                // or activate happen per frame.
                if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex) || 
                    ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.B) || 
                    ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
                {
                    Unpause();
                }

                else if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
                {
                    m_menuItems[m_iSelected].IsActivated = false;
                    ++m_iSelected;
                    // Wraps to the top: with 8 entries, moving down from index 7 goes to 0.
                    if (m_iSelected >= m_menuItems.Count)
                    {
                        m_iSelected = 0;
                    }

                    m_menuItems[m_iSelected].IsActivated = true;
                }
                else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
                {
                    m_menuItems[m_iSelected].IsActivated = false;
                    --m_iSelected;
                    // Wraps to the bottom: moving up from index 0 selects the last entry.
                    if (m_iSelected < 0)
                    {
                        m_iSelected = m_menuItems.Count - 1;
                    }

                    m_menuItems[m_iSelected].IsActivated = true;
                }
                else if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
                {
                    m_menuItems[m_iSelected].ActivationAction();
                }

                // Delegates compare equal when they share target and method, so this holds only
                // while Frame Speed is highlighted. Full stick deflection held for one second
                // changes the speed by 0.25.
                if (m_menuItems[m_iSelected].ActivationAction == new MenuAction(UpFrameSpeed))
                {
                    m_screen.FrameSpeed += gameTime.FractionOfSecond * ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X / 4f;
                    // Clamping to the range 0.03 to 2, the frame data refresh and the label update
                    // run only while the stick is off center.
                    if (System.Math.Abs(ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X / 4f) > 0f)
                    {
                        if (m_screen.FrameSpeed > 2f)
                        {
                            m_screen.FrameSpeed = 2f;
                        }

                        if (m_screen.FrameSpeed < 0.03f)
                        {
                            m_screen.FrameSpeed = 0.03f;
                        }

                        m_screen.Controller.UpdateFrameData();
                        m_menuItems[m_iSelected].Text = "Frame Speed: " + (((int)(m_screen.FrameSpeed * 100f)) / 100f);
                    }
                }
            }
            else
            {
                m_appOptMenu.HandleInput(gameTime);
            }
        }

        /// <summary>
        /// Update the PauseMenu
        /// </summary>
        /// <param name="gameTime"> TimeTracker</param>
        public void Update(TimeTracker gameTime)
        {
            if (m_appOptMenu == null)
            {
                for (int i = 0; i < m_menuItems.Count; ++i)
                {
                    m_menuItems[i].Update(gameTime);
                    // When trial mode ends, the Purchase entry and its description are removed.
                    // The highlight is first moved to entry 0 so the index stays inside the
                    // shortened list, and the loop stops because later indices have shifted.
                    if (m_menuItems[i].ActivationAction == new MenuAction(Purchase) && !Game1.IsTrial())
                    {
                        m_menuItems[m_iSelected].IsActivated = false;
                        m_iSelected = 0;
                        m_menuItems[m_iSelected].IsActivated = true;

                        m_toolDescriptions.RemoveAt(i);
                        m_menuItems.RemoveAt(i);
                        break;
                    }
                }
            }
            else
            {
                m_appOptMenu.Update(gameTime);
            }
        }
    }
}
