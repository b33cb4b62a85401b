/*
 * Runs the main menu. It keeps two parallel lists: the menu items, and the description lines shown
 * under the selected item. Input moves a single highlighted index with wraparound and calls the
 * chosen item's action. Most actions pop this screen and push the next one, handing on the shared
 * graphics device and backdrop cubes; the editors restore the backdrop state first. Each frame,
 * Update animates the backdrop and items and drops the "Purchase" entry once the trial ends. Draw
 * layers the first panel, the cubes, the item list, the second panel and the description text.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelAnimator3d;
using Renderer;

namespace Screens
{
	/// <summary>
	/// Main menu options screen
	/// </summary>
    public class MenuScreen : Screen
    {
        /// <summary>
        /// List order sets both the drawing order and the index that m_iSelected uses; exactly one
        /// item is kept IsActivated at a time.
        /// </summary>
        private List<BasicTextMenuItem> m_menuItems;
        /// <summary>
        /// Stays within 0..Count-1 and also indexes m_toolDescriptions in Draw, so it must be valid
        /// for both lists.
        /// </summary>
        private int m_iSelected; //What direct inner element are we selecting?
        private GraphicsDevice m_device;
        /// <summary>
        /// The shared backdrop is passed to every screen opened from here, so the same cubes carry
        /// over between menus.
        /// </summary>
        private BackdropCubes m_back;

        /// <summary>
        /// Panel drawn first, behind the cubes and the item list.
        /// </summary>
        private Renderer.SpriteInstance m_bg;
        /// <summary>
        /// Second panel, drawn after the items and before the description text.
        /// </summary>
        private Renderer.SpriteInstance m_bg2;
        private List<List<string>> m_toolDescriptions;

        /// <summary>
        /// Main menu. m_toolDescriptions holds one list of text lines per menu item, at the same
        /// index, so both lists must always be added to and removed from together.
        /// </summary>
        public MenuScreen(GraphicsDevice device, BackdropCubes cubes) : base (false, false, false)
        {
            m_bg = Renderer.TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 1000);
            m_bg.SurfaceScale = new Vector2(400, 300);
            m_bg.FlatColor = true;
            m_bg.Position = new Vector2(0, -80);

            m_bg2 = Renderer.TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 1000);
            m_bg2.SurfaceScale = new Vector2(700, 120);
            m_bg2.FlatColor = true;
            m_bg2.Position = new Vector2(0, 130);

            m_back = cubes;
            m_device = device;
            m_menuItems = new List<BasicTextMenuItem>();
            m_toolDescriptions = new List<List<string>>();
            // Each item is followed at once by a fresh description list, and Last() fills that new
            // list, which keeps the two lists index-aligned.
            m_menuItems.Add(new BasicTextMenuItem("Sample Scenes", new MenuAction(SampleSceneLoad)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Watch some sample videos, or");
            m_toolDescriptions.Last().Add("modify them for your own scenes");
            m_menuItems.Add(new BasicTextMenuItem("New Model", new MenuAction(CharEditor)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Create a new pixel model that");
            m_toolDescriptions.Last().Add("can be used in scenes.");
            m_menuItems.Add(new BasicTextMenuItem("Load Model", new MenuAction(CharEditorLoad)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Load a model you've been working on,");
            m_toolDescriptions.Last().Add("or mod one of the built-in samples.");
            m_menuItems.Add(new BasicTextMenuItem("New Scene", new MenuAction(SceneEdit)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Start working on a new scene,");
            m_toolDescriptions.Last().Add("with no pre-loaded models");
            m_menuItems.Add(new BasicTextMenuItem("Load Scene", new MenuAction(SceneEditLoad)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Continue work on a scene you");
            m_toolDescriptions.Last().Add("made previously.");
            m_menuItems.Add(new BasicTextMenuItem("Credits", new MenuAction(Credits)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Find out who made this incredible");
            m_toolDescriptions.Last().Add("tool");
            m_menuItems.Add(new BasicTextMenuItem("Online", new MenuAction(GoOnline)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Share and download videos");
            m_toolDescriptions.Last().Add("from other players online");
            // "Purchase" is added only in trial mode and is always the last item. Update removes
            // it once the game is bought.
            if (Game1.IsTrial())
            {
                m_menuItems.Add(new BasicTextMenuItem("Purchase", new MenuAction(PurchaseGame)));
                m_toolDescriptions.Add(new List<string>());
                m_toolDescriptions.Last().Add("Get unlimited usage!");
            }
            // Selection starts on "Sample Scenes", which is always index 0.
            m_iSelected = 0;
            m_menuItems[0].IsActivated = true;

        }

        public void MusicEdit()
        {
            // Pops the menu and restores the backdrop before the music editor opens, the same
            // order the editors below use.
            ScreenStorage.PopScreen("");
            m_back.RestoreState();
            new MusicEditor();
        }
        /// <summary>
        /// Trial users are sent to the purchase screen instead. Going online also needs
        /// CanPlayOnline; otherwise an error screen opens above this menu, which stays in place.
        /// </summary>
        public void GoOnline()
        {
            if (Game1.IsTrial())
            {
                Game1.ShowPurchaseScreen(ControlManager.ActiveMenuIndex);
            }
            else if (Networking.NetworkHandler.CanPlayOnline())
            {
                // OnlineMenu gets only the backdrop; its "Return to Main Menu" builds a new
                // MenuScreen, so this instance is not reused.
                ScreenStorage.PopScreen("");
                new OnlineMenu(m_back);
            }
            else
            {
                // Pushed without popping, so this menu is still underneath when the error screen
                // closes.
                new GenericErrScreen(ControlManager.ActiveMenuIndex, "You require an XBox Live Gold account\nto play online.");
            }
        }
        public void Exit()
        {
            Game1.ExitGame();
        }

        public void CharEditor()
        {
            // The backdrop is restored before the editor is built, as in SceneEdit and MusicEdit.
            ScreenStorage.PopScreen("");
            m_back.RestoreState();
            new ComponentEditor(m_device, "", 0);
        }
        public void CharEditorLoad()
        {
            // No RestoreState here, because the load screen keeps showing the backdrop.
            // CharEditorLoad and SceneEditLoad differ only in the two bool arguments.
            ScreenStorage.PopScreen("");
            new LoadPropScreen(m_device, true, true, 0, m_back);
        }
        /// <summary>
        /// Credits and errors are pushed without popping, so this menu comes back when they close.
        /// </summary>
        public void Credits()
        {
            new CreditsScreen(m_back);
        }
        public void SceneEditLoad()
        {
            ScreenStorage.PopScreen("");
            new LoadPropScreen(m_device, false, false, 0, m_back);
        }
        public void SampleSceneLoad()
        {
            ScreenStorage.PopScreen("");
            // The sample list gets back here by building a new MenuScreen with the same device and
            // cubes.
            new LoadSampleScreen(m_device, m_back);
        }
        public void SceneEdit()
        {
            ScreenStorage.PopScreen("");
            m_back.RestoreState();
            new SceneEditor(m_device);
        }
        public override void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);
            m_back.Draw(gameTime);
            // Items are stacked downward from 200 units above the camera, each moving the offset
            // by its own height.
            Vector2 offset = Renderer.SceneRenderer.GetCameraPosition() - new Vector2(0f, 200f);
            for (int a = 0; a < m_menuItems.Count; a++)
            {
                m_menuItems[a].Draw(gameTime, offset);
                offset += new Vector2(0, m_menuItems[a].Size.Y);
            }

            // The description panel is drawn after the items so it sits above them in draw order.
            m_bg2.Draw(gameTime);
            // Shows the description lines for the selected item, 50 units apart, starting at y
            // 100.
            for (int a = 0; a < m_toolDescriptions[m_iSelected].Count; a++)
            {
                Renderer.SceneRenderer.DrawStringCentered(Renderer.fonts.SegoeMedium, m_toolDescriptions[m_iSelected][a],
                                                new Vector2(0, 100 + a * 50), Color.Black, 1000);
            }
        }
        public override void HandleInput(TimeTracker gameTime)
        {
            // Moving wraps around. With seven items (no trial), Down from index 6 goes to 0 and Up
            // from 0 goes to 6; in trial mode the last index is 7.
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].IsActivated = false;
                m_iSelected++;
                if (m_iSelected >= m_menuItems.Count)
                    m_iSelected = 0;
                m_menuItems[m_iSelected].IsActivated = true;
            }
            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].IsActivated = false;
                m_iSelected--;
                if (m_iSelected < 0)
                    m_iSelected = m_menuItems.Count - 1;
                m_menuItems[m_iSelected].IsActivated = true;
            }
            else if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].ActivationAction();
            }
        }
        public void PurchaseGame()
        {
            // Opens the same purchase screen as the trial branch of GoOnline. The menu stays, and
            // Update removes this item once the trial ends.
            Game1.ShowPurchaseScreen(ControlManager.ActiveMenuIndex);
        }
        public override void Update(TimeTracker gameTime)
        {
            // The backdrop animates every frame, even during the frame in which the purchase item
            // is removed.
            m_back.Update(gameTime);
            for (int a = 0; a < m_menuItems.Count; a++)
            {
                // Once the trial ends, the purchase item and its description are removed together.
                // The selection goes back to 0 first so it can't point past the shortened list.
                // Returning right away avoids iterating a list that has just changed.
                if (m_menuItems[a].ActivationAction == PurchaseGame && !Game1.IsTrial())
                {
                    // Clears the highlight on the current item before the index changes, so no
                    // removed or stale item stays highlighted.
                    m_menuItems[m_iSelected].IsActivated = false;
                    m_iSelected = 0;
                    m_menuItems[m_iSelected].IsActivated = true;
                    // Both lists are shortened at the same index, which keeps item a and its
                    // description lines aligned.
                    m_menuItems.RemoveAt(a);
                    m_toolDescriptions.RemoveAt(a);
                    return;
                }
                m_menuItems[a].Update(gameTime);
            }
        }
    }
}
