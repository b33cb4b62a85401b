/*
 * Runs the scene editor's pause menu: a vertical list of text items, plus a box showing the
 * selected item's description lines. Two sub-menus, scene options and app options, take over
 * drawing, input and updating while either is set. m_menuItems and m_toolDescriptions are parallel
 * lists indexed by m_iSelected, so items are added and removed in pairs. Actions call back into
 * the SceneEditor or SaveManager, and Unpause and Exit save settings before handing control back
 * to the editor. ClearSubMenu is given to the app options menu as its action and returns input to
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Renderer;
using PixelAnimator3d;

namespace Screens
{
    public class SceneBuildPauseMenu
    {
        private List<BasicTextMenuItem> m_menuItems;
        private int m_iSelected;
        private SceneEditor m_screen;
        private SpriteInstance m_bg;
        private string m_sceneName;
        private SceneOptionsMenu m_optMenu;
        private ControlOptMenu m_appOptMenu;
        private SpriteInstance m_bg2;
        /// <summary>
        /// One list of description lines per menu item, in the same order as m_menuItems.
        /// </summary>
        private List<List<string>> m_toolDescriptions;

        /// <summary>
        /// Shows scene build pause menu
        /// </summary>
        /// <param name="editor"></param>
        public SceneBuildPauseMenu(SceneEditor editor, string sceneName)
        {
            m_optMenu = null;
            m_appOptMenu = null;
            m_sceneName = sceneName;
            m_screen = editor;
            // The first background sits behind the item list and the second behind the description
            // lines near the bottom.
            m_bg = TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 1000.0f);
            m_bg.SurfaceScale = new Vector2(300.0f, 350.0f);
            m_bg.FlatColor = true;
            m_bg.Position = new Vector2(0.0f, -60.0f);
            m_bg2 = TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 1000.0f);
            m_bg2.SurfaceScale = new Vector2(700.0f, 120.0f);
            m_bg2.FlatColor = true;
            m_bg2.Position = new Vector2(0.0f, 220.0f);
            m_menuItems = new List<BasicTextMenuItem>();
            m_toolDescriptions = new List<List<string>>();
            // List of menu items in this pause menu
            m_menuItems.Add(new BasicTextMenuItem("Play Scene", new MenuAction(m_screen.PlayScene)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Play back the scene in");
            m_toolDescriptions.Last().Add("real time without menus");
            m_menuItems.Add(new BasicTextMenuItem("Modify Cameras",
                new MenuAction(m_screen.EditCamera)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Change the cameras used");
            m_toolDescriptions.Last().Add("when playing back the scene");
            m_menuItems.Add(new BasicTextMenuItem("Scene Options", new MenuAction(ShowOptions)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Change options dealing with");
            m_toolDescriptions.Last().Add("this specific scene.");
            m_menuItems.Add(new BasicTextMenuItem("App Options", new MenuAction(ShowAppOptions)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Options dealing with controls");
            m_toolDescriptions.Last().Add("and ambient music");
            // Quick save is offered only for a scene that already has a name; Save Scene As is
            // always added.
            if (!m_sceneName.Equals(""))
            {
                m_menuItems.Add(new BasicTextMenuItem("Save Scene",
                    new MenuAction(SaveInsta)));
                m_toolDescriptions.Add(new List<string>());
                m_toolDescriptions.Last().Add("Save your current progress");
            }
            m_menuItems.Add(new BasicTextMenuItem("Save Scene As",
                new MenuAction(Save)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Save your current progress");
            m_toolDescriptions.Last().Add("into a specified file name");
            // Only make a purchase option available if we're in a trial app
            if (Game1.IsTrial())
            {
                m_menuItems.Add(new BasicTextMenuItem("Purchase", new MenuAction(Purchase)));
                m_toolDescriptions.Add(new List<string>());
                m_toolDescriptions.Last().Add("Get unlimited usage!");
            }
            m_menuItems.Add(new BasicTextMenuItem("Exit to Menu",
                new MenuAction(Exit)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Exit out to the top level");
            m_toolDescriptions.Last().Add("menu of this app");
            m_menuItems.Add(new BasicTextMenuItem("Resume",
                new MenuAction(Unpause)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Continue Building");
            m_iSelected = 0;
            // Starts with the first item, Play Scene, highlighted.
            m_menuItems[0].IsActivated = true;
        }

        /// <summary>
        /// Switch to purchase screen
        /// </summary>
        public void Purchase()
        {
            Game1.ShowPurchaseScreen(ControlManager.ActiveMenuIndex);
        }

        /// <summary>
        /// Show pause build options menu
        /// </summary>
        public void ShowOptions()
        {
            m_optMenu = new SceneOptionsMenu(m_screen, this);
        }

        /// <summary>
        /// Show general app options menu
        /// </summary>
        public void ShowAppOptions()
        {
            // ClearSubMenu is passed in so that the options menu can clear itself, which brings
            // back the item list.
            m_appOptMenu = new ControlOptMenu(new MenuAction(ClearSubMenu));
        }

        /// <summary>
        /// Save instantly to pre-specified file
        /// </summary>
        public void SaveInsta()
        {
            System.IO.BinaryWriter writer = SaveManager.GetSceneWriter(m_sceneName);
            m_screen.Save(writer);
            // Keeps the scene's shared flag by looking it up at the scene name's position in
            // SaveManager.SceneNames, so the name must already be registered there.
            SaveManager.UpdateScene(m_sceneName, m_screen.EndTime, SaveManager.SceneShared[SaveManager.SceneNames.IndexOf(m_sceneName)]);
            Unpause();
        }

        /// <summary>
        /// Convert instances to sample file
        /// </summary>
        public void SaveSample()
        {
            m_screen.ConvertInstancesToSample(m_sceneName);
            Unpause();
        }

        /// <summary>
        /// Show menu to save scene to specific file
        /// </summary>
        public void Save()
        {
            // Builds the save-as menu with a fresh cube backdrop on the editor's graphics device.
            new SaveMenu(false, null, m_screen, 0, new BackdropCubes(m_screen.GraphicsDevice));
        }

        /// <summary>
        /// Invert the Y axis
        /// </summary>
        public void InvertY()
        {
            SaveManager.InvertYAxis = !SaveManager.InvertYAxis;
            // Relabels whichever item is selected, so it assumes the toggle was triggered from
            // that item.
            m_menuItems[m_iSelected].Text = "Invert Y: " + (SaveManager.InvertYAxis ? "Yes" : "No");
        }

        /// <summary>
        /// Increase camera sensitivity for controller
        /// </summary>
        public void UpSensitivity()
        {
        }

        /// <summary>
        /// Resume building
        /// </summary>
        public void Unpause()
        {
            // Settings are persisted before control returns to the editor.
            SaveManager.SaveSetting();
            m_screen.Unpause();
        }

        /// <summary>
        /// Exit to main menu
        /// </summary>
        public void Exit()
        {
            SaveManager.SaveSetting();
            m_screen.Exit();
        }

        /// <summary>
        /// Draw scene pause menu
        /// </summary>
        /// <param name="gameTime"></param>
        public void Draw(TimeTracker gameTime)
        {
            // Draw priority is the item list, then the app options, then the scene options; while
            // either sub-menu is set, the list isn't drawn.
            if (m_optMenu == null && m_appOptMenu == null)
            {
                m_bg.Draw(gameTime);
                // Items stack downward from 200 units above the camera, and each is offset by the
                // height of the one before it.
                Vector2 position = SceneRenderer.GetCameraPosition() -
                    new Vector2(0.0f, 200.0f);
                for (int i = 0; i < m_menuItems.Count; i++)
                {
                    m_menuItems[i].Draw(gameTime, position);
                    position += new Vector2(0.0f, m_menuItems[i].Size.Y);
                }
                m_bg2.Draw(gameTime);
                // The selected item's description lines are drawn at y 190, then 240.
                for (int j = 0; j < m_toolDescriptions[m_iSelected].Count; j++)
                {
                    SceneRenderer.DrawStringCentered(fonts.SmallText, m_toolDescriptions[m_iSelected][j],
                        new Vector2(0.0f, 190 + j * 50), Color.Black, 1000.0f);
                }
            }
            else if (m_appOptMenu != null)
            {
                m_appOptMenu.Draw(gameTime);
            }
            else
            {
                m_optMenu.Draw(gameTime);
            }
        }

        /// <summary>
        /// Handle input for scene pause menu
        /// </summary>
        /// <param name="gameTime"></param>
        public void HandleInput(TimeTracker gameTime)
        {
            if (m_optMenu == null && m_appOptMenu == null)
            {
                // Start, B or Back all resume building.
                if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex) ||
                    ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.B) ||
                    ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
                {
                    Unpause();
                }
                else if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
                {
                    m_menuItems[m_iSelected].IsActivated = false;
                    // Selection wraps around; with 8 items, pressing down on the last item moves
                    // to item 0.
                    m_iSelected += 1;
                    if (m_iSelected >= m_menuItems.Count)
                    {
                        m_iSelected = 0;
                    }
                    m_menuItems[m_iSelected].IsActivated = true;
                }
                else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
                {
                    m_menuItems[m_iSelected].IsActivated = false;
                    m_iSelected -= 1;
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
                // Delegate equality compares target and method, so this matches an item built with
                // this instance's UpSensitivity. The left stick's X value, scaled by the frame
                // fraction and halved, nudges the sensitivity, which is clamped to 0 to 1. The
                // label truncates it to two decimals, so 0.4567 shows as 0.45.
                if (m_menuItems[m_iSelected].ActivationAction == new MenuAction(UpSensitivity))
                {
                    SaveManager.CamSensitivity += gameTime.FractionOfSecond *
                        ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X / 2.0f;
                    if (SaveManager.CamSensitivity > 1.0f)
                    {
                        SaveManager.CamSensitivity = 1.0f;
                    }
                    if (SaveManager.CamSensitivity < 0.0f)
                    {
                        SaveManager.CamSensitivity = 0.0f;
                    }
                    m_menuItems[m_iSelected].Text = "Sensitivity: " +
                        ((int)(SaveManager.CamSensitivity * 100) / 100.0f);
                }
            }
            else if (m_appOptMenu != null)
            {
                m_appOptMenu.HandleInput(gameTime);
            }
            else
            {
                m_optMenu.HandleInput(gameTime);
            }
        }

        /// <summary>
        /// Update the scene pause menu
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(TimeTracker gameTime)
        {
            if (m_optMenu == null && m_appOptMenu == null)
            {
                for (int i = 0; i < m_menuItems.Count; i++)
                {
                    m_menuItems[i].Update(gameTime);
                    // Don't display a purchase option in a full app
                    if (m_menuItems[i].ActivationAction == new MenuAction(Purchase) &&
                        !Game1.IsTrial())
                    {
                        // If the trial ended while the menu was open, the Purchase item is
                        // removed. Selection resets to 0 first so that m_iSelected can't point
                        // past the shortened lists, and the early return stops the loop from
                        // running over shifted indexes.
                        m_menuItems[m_iSelected].IsActivated = false;
                        m_iSelected = 0;
                        m_menuItems[m_iSelected].IsActivated = true;
                        m_toolDescriptions.RemoveAt(i);
                        m_menuItems.RemoveAt(i);
                        return;
                    }
                }
            }
            else if (m_appOptMenu != null)
            {
                m_appOptMenu.Update(gameTime);
            }
            else
            {
                m_optMenu.Update(gameTime);
            }
        }

        /// <summary>
        /// Clear active submenu
        /// </summary>
        public void ClearSubMenu()
        {
            // Clearing both sub-menus returns drawing and input to the item list.
            m_optMenu = null;
            m_appOptMenu = null;
        }
    }
}
