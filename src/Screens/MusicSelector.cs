/*
 * Lets the user pick a scene's background music from a fixed built-in list, with an option for no
 * music. The constructor builds the menu from MusicDisplayList, with "No Music" first and Cancel
 * last, and pauses the player. HandleInput moves a wrapping selection, runs the selected item's
 * action on activate, and previews the selected track on Y. LoadMusic restores the backdrop, pops
 * this screen, reports the chosen track index and display name to the SceneOptionsMenu through
 * SetMusic, and restarts the ambient track. Cancel does the same except that it does not call
 * SetMusic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Renderer;
using PixelAnimator3d;

namespace Screens
{
    public class MusicSelector : Screen
    {
        /// <summary>
        /// MusicList, MusicDisplayList and MusicAuthors are parallel arrays, so index i must
        /// describe the same track in all three. Adding a track means adding it to each array.
        /// </summary>
        static public string[] MusicList = new string[]{
            "music/mcfarland/chrushedout", "music/mcfarland/Driven", "music/mcfarland/hardnoise",
            "music/incompetech/At Rest", "music/incompetech/One-eyed Maestro", "music/incompetech/Movement Proposition",
            "music/incompetech/Ibn Al-Noor", "music/incompetech/Mistake the Getaway", "music/incompetech/Private Eye",
            "music/incompetech/The Cannery", "music/incompetech/The Pyre", "music/incompetech/Unnatural Situation",
            "music/incompetech/Airport Lounge", "music/incompetech/Failing Defense", "music/incompetech/Motivator", "music/incompetech/Neo Western", "music/incompetech/Darkest Child",
            "music/incompetech/Unanswered Questions", "music/incompetech/Pop Goes the Weasel" };
        /// <summary>
        /// Gives the menu labels and the name passed to SetMusic. Its length, 19, matches
        /// MusicList.
        /// </summary>
        static public string[] MusicDisplayList = new string[]{
            "Chrushed Out","Driven","Hard Noise","At Rest","One-eyed Maestro","Movement Proposition","Ibn Al-Noor","Mistake the Getaway",
            "Private Eye","The Cannery","The Pyre","Unnatural Situation",
            "Airport Lounge","Failing Defense","Motivator","Neo Western", "Darkest Child", "Unanswered Questions", "Pop Goes the Weasel"};
        static public string[] MusicAuthors = new string[]{
            "Matt McFarland", "Matt McFarland", "Matt McFarland",
            "Kevin MacLeod", "Kevin MacLeod", "Kevin MacLeod", "Kevin MacLeod", "Kevin MacLeod", "Kevin MacLeod", "Kevin MacLeod", "Kevin MacLeod", "Kevin MacLeod", "Kevin MacLeod",
            "Kevin MacLeod", "Kevin MacLeod", "Kevin MacLeod", "Kevin MacLeod", "Kevin MacLeod", "Kevin MacLeod"};

        BackdropCubes m_cubes;
        SpriteInstance m_bg;
        /// <summary>
        /// Holds MusicList.Length + 2 items: "No Music", one per track, then Cancel. With 19 tracks
        /// that makes 21 items, and Cancel sits at index 20.
        /// </summary>
        List<BasicTextMenuItem> m_menuItems;
        /// <summary>
        /// Never assigned in the constructor, so it starts at the int default of 0, which matches
        /// item 0 being activated there.
        /// </summary>
        int m_iSelected;
        /// <summary>
        /// Receives the choice through SetMusic in LoadMusic.
        /// </summary>
        SceneOptionsMenu m_pauseMenu;
        SpriteInstance m_previewButton;
        SpriteInstance m_selectButton;
        string m_previewText;
        string m_selectText;

        public MusicSelector(BackdropCubes cubes, SceneOptionsMenu pauseMenu)
            : base(false, false, false)
        {
            m_pauseMenu = pauseMenu;
            m_cubes = cubes;
            m_bg = TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 1000);
            m_bg.SurfaceScale = new Vector2(600.0f, 800.0f);
            m_bg.FlatColor = true;
            m_bg.Position = Vector2.Zero;
            m_menuItems = new List<BasicTextMenuItem>();

            // Menu item 0 is "No Music", so menu item k maps to track k - 1. The last item is
            // Cancel.
            m_menuItems.Add(new BasicTextMenuItem("No Music", new MenuAction(LoadMusic)));
            for (int i = 0; i < MusicList.Length; i++)
            {
                m_menuItems.Add(new BasicTextMenuItem(MusicDisplayList[i], new MenuAction(LoadMusic)));
            }
            
            m_menuItems.Add(new BasicTextMenuItem("Cancel", new MenuAction(Cancel)));
            m_menuItems[0].IsActivated = true;
            m_previewButton = ButtonManager.GetButton(BUTTON_TYPES.Y);
            m_selectButton = ButtonManager.GetButton(BUTTON_TYPES.A);
            // Both button icons get the same +1000 depth offset, so their order relative to each
            // other stays the same.
            m_selectButton.Depth += 1000;
            m_previewButton.Depth += 1000;
            m_previewText = "Preview Song";
            m_selectText = "Select Song";

            // Current music is paused while this screen is open. LoadMusic and Cancel both restart
            // the ambient track on exit.
            MusicPlayer.Mp3MusicPlayer.Pause();
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);
            m_cubes.Draw(gameTime);
            // The list starts 250 above the camera centre.
            Vector2 itemPos = SceneRenderer.GetCameraPosition() - new Vector2(0.0f, 250.0f);
            // Drawing starts five items above the selection so the selected item stays visible. It
            // stops once the next draw position reaches Y 200.
            for (int i = Math.Max(m_iSelected, 5) - 5; i < m_menuItems.Count; i++)
            {
                if (itemPos.Y < 200.0f)
                {
                    // For example, with m_iSelected at 12 the loop starts at item 7, so the
                    // selection is the sixth row drawn. The Y check compares an absolute
                    // coordinate rather than one relative to the camera. Once it fails, the loop
                    // still walks the remaining items but draws none of them.
                    m_menuItems[i].Draw(gameTime, itemPos);
                    itemPos += new Vector2(0.0f, m_menuItems[i].Size.Y);
                }
            }
            // Both prompts are placed 200 left of the camera, at 200 and 240 below it. Each label
            // is drawn 20 right and 20 above its icon, before the icon itself.
            m_previewButton.Position = SceneRenderer.GetCameraPosition() + new Vector2(-200.0f, 200.0f);
            m_selectButton.Position = SceneRenderer.GetCameraPosition() + new Vector2(-200.0f, 240.0f);
            SceneRenderer.DrawString(fonts.SmallFont, m_previewText, m_previewButton.Position + new Vector2(20.0f, -20.0f));
            SceneRenderer.DrawString(fonts.SmallFont, m_selectText, m_selectButton.Position + new Vector2(20.0f, -20.0f));
            m_previewButton.Draw(gameTime);
            m_selectButton.Draw(gameTime);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // The selection wraps at both ends. For example, Down from Cancel (20) goes to "No
            // Music" (0).
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].IsActivated = false;
                m_iSelected++;
                if (m_iSelected >= m_menuItems.Count)
                {
                    m_iSelected = 0;
                }
                m_menuItems[m_iSelected].IsActivated = true;
            }
            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].IsActivated = false;
                m_iSelected--;
                if (m_iSelected < 0)
                {
                    m_iSelected = m_menuItems.Count - 1;
                }
                m_menuItems[m_iSelected].IsActivated = true;
            }
            else if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                // Runs LoadMusic for "No Music" and for every track, and Cancel for the last item.
                // Because this is an else-if chain, Y is ignored in any frame where a move or
                // activate was also pressed.
                m_menuItems[m_iSelected].ActivationAction.Invoke();
            }

            else if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.Y))
            {
                // Only real tracks can be previewed. Pressing Y on "No Music" or Cancel just
                // pauses playback.
                if (m_iSelected > 0 && m_iSelected < m_menuItems.Count - 1)
                {
                    // Menu item k plays MusicList[k - 1]. For example, item 4 previews
                    // "music/incompetech/At Rest".
                    MusicPlayer.Mp3MusicPlayer.Initialize(MusicList[m_iSelected - 1], true, true);
                }
                else
                {
                    MusicPlayer.Mp3MusicPlayer.Pause();
                }
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            m_cubes.Update(gameTime);
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].Update(gameTime);
            }
        }

        public void LoadMusic()
        {
            // The backdrop is restored and this screen popped before the choice is reported to the
            // pause menu.
            m_cubes.RestoreState();
            ScreenStorage.PopScreen("");
            string name = "None";
            // Selecting "No Music" (item 0) passes -1 and the name "None" to SetMusic. Cancel
            // never reaches here because it has its own action.
            if (m_iSelected - 1 >= 0)
            {
                name = MusicDisplayList[m_iSelected - 1];
            }
            // For example, item 2 passes 1 and "Driven", while item 0 passes -1 and "None".
            m_pauseMenu.SetMusic(m_iSelected-1, name);
            Game1.PlayAmbientTrack();
        }

        public void Cancel()
        {
            // SetMusic is not called on this path, so the pause menu's music choice is left
            // unchanged by this screen.
            m_cubes.RestoreState();
            ScreenStorage.PopScreen("");
            Game1.PlayAmbientTrack();
        }
    }
}
