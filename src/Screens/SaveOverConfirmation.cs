/*
 * Modal yes/no prompt asking whether to overwrite a named save file. No is highlighted first, so a
 * stray confirm press cancels; start, B and Back also cancel. Either choice pops this screen, and
 * the string passed to PopScreen is the only difference between the two outcomes: "SaveOver" on
 * Yes, empty on No. The backdrop cubes come from the caller and are updated and drawn by this
 * screen while it is shown.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Renderer;
using Microsoft.Xna.Framework.Graphics;
using PixelAnimator3d;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SceneComponents;

namespace Screens
{
    public class SaveOverConfirmation : Screen
    {
        string m_msg;
        List<MenuSelectionItem> m_menuItems;

        int m_iSelected;
        BackdropCubes m_cubes;

        SpriteInstance m_bg;

        public SaveOverConfirmation(string fileName, BackdropCubes cubes)
            : base(false, false, false)
        {
            m_bg = TextureContainer.GetSprite("images/menuBg");
            m_bg.SurfaceScale = (new Vector2(500, 300));
            m_bg.FlatColor = true;
            m_bg.Position = new Vector2(0, 60);

            // The newline splits the question onto two lines, centred on the camera.
            m_msg = "Are you sure you want to\nsave over "+fileName+"?";
            m_menuItems = new List<MenuSelectionItem>();
            
            // No is added first so index 0, the initial selection, is the non-destructive choice.
            m_menuItems.Add(new BasicTextMenuItem("No", new MenuAction(CancelSave)));
            m_menuItems.Add(new BasicTextMenuItem("Yes", new MenuAction(ConfirmSave)));

            m_iSelected = 0;
            
            m_menuItems[0].IsActivated = true;

            m_cubes = cubes;
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);
            m_cubes.Draw(gameTime);
            SceneRenderer.DrawStringCentered(fonts.OutlineVerdana20, m_msg, SceneRenderer.GetCameraPosition(), Color.Black, 1000);

            for (int a = 0; a < m_menuItems.Count; a++)
            {
                // Buttons sit below the message, 90 units under the camera position for No and 140
                // for Yes.
                m_menuItems[a].Draw(gameTime,SceneRenderer.GetCameraPosition() + new Vector2(0, 50+40 + a*50));
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            m_cubes.Update(gameTime);
            for (int a = 0; a < m_menuItems.Count; a++)
            {
                m_menuItems[a].Update(gameTime);
            }
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // Start, B and Back act as No; only one branch of the chain runs per call.
            if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex) || ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B) || ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
            {
                CancelSave();
            }
            else if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].IsActivated = false;

                // Moving past either end wraps; with two items, up and down both simply toggle
                // between No and Yes.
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
                m_menuItems[m_iSelected].ActivationAction();
            }
        }

        public void CancelSave()
        {
            // An empty result string marks the cancelled outcome.
            ScreenStorage.PopScreen("");
        }

        public void ConfirmSave()
        {
            // "SaveOver" is the result string that distinguishes a confirmed overwrite from a
            // cancel.
            ScreenStorage.PopScreen("SaveOver");
        }

    }
}
