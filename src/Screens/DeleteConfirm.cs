/*
 * A modal yes/no prompt that asks whether a named file should be deleted, drawn over a shared cube
 * backdrop and a flat-coloured panel. Up and down move a wrapping highlight between "No" and
 * "Yes", and activation runs the highlighted item's action. Both outcomes close the prompt through
 * ScreenStorage.PopScreen, and the string passed ("" or "ConfirmDelete") is the only thing that
 * tells them apart. Start, B and Back always act as "No".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Renderer;

namespace Screens
{
    public class DeleteConfirm : Screen
    {
        string m_msg;
        List<MenuSelectionItem> m_menuItems;
        int m_iSelected;
        BackdropCubes m_back;
        SpriteInstance m_bg;
        public DeleteConfirm(string fileName, BackdropCubes back)
            : base(false, false, false)
        {
            m_back = back;
            m_msg = "Are you sure you want to\ndelete " + fileName + "?";
            m_menuItems = new List<MenuSelectionItem>();
            m_menuItems.Add(new BasicTextMenuItem("No", new MenuAction(CancelDelete)));
            m_menuItems.Add(new BasicTextMenuItem("Yes", new MenuAction(ConfirmDelete)));
            // The panel is placed once, 50 units below the camera position at construction time,
            // so it does not follow later camera moves, while the text and items are placed from
            // the current camera position every frame.
            m_bg = TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 1000);
            m_bg.SurfaceScale = new Vector2(600.0f, 300.0f);
            m_bg.FlatColor = true;
            m_bg.Position = SceneRenderer.GetCameraPosition() + new Vector2(0.0f, 50.0f);
            m_iSelected = 0;
            // "No" sits at index 0 and starts highlighted, so an immediate activation cancels
            // rather than deletes.
            m_menuItems[0].IsActivated = true;
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);
            m_back.Draw(gameTime);
            SceneRenderer.DrawStringCentered(fonts.menuFont, m_msg, SceneRenderer.GetCameraPosition());
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                // Items stack 50 units apart, starting 90 units below the message: "No" at +90 and
                // "Yes" at +140.
                m_menuItems[i].Draw(gameTime, SceneRenderer.GetCameraPosition() + new Vector2(0.0f, 90.0f + 50.0f * i));
            }
        }

        /// <summary>
        /// The backdrop is updated here as well as drawn, so it keeps animating while this prompt
        /// covers the screen.
        /// </summary>
        public override void Update(TimeTracker gameTime)
        {
            m_back.Update(gameTime);
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].Update(gameTime);
            }
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // Back-style input is checked first, so it wins over any navigation or activation
            // pressed in the same frame.
            if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex)  || ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.B) || ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
            {
                this.CancelDelete();
            }
            else if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].IsActivated = false;
                m_iSelected++;
                if (m_iSelected >= m_menuItems.Count)
                {
                    // The highlight wraps: with two items, Down from "Yes" (1) gives 2, which
                    // resets to 0 ("No").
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
                m_menuItems[m_iSelected].ActivationAction.Invoke();
            }
        }

        /// <summary>
        /// An empty result string reports that nothing should be deleted.
        /// </summary>
        public void CancelDelete()
        {
            ScreenStorage.PopScreen("");
        }

        public void ConfirmDelete()
        {
            ScreenStorage.PopScreen("ConfirmDelete");
        }
    }
}
